/*
 * Maps Aktivität objects to rows of the Aktivitäten table for the shared BaseManager logic, and
 * adds one query that loads the activities of a single Vorgang in sorted order. The field list,
 * the value array and the reader must list the columns in the same order, because values are
 * matched by position.
 */
using System.Collections.Generic;
using System.Data;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class AktivitätenManager : BaseManager<Aktivität>
    {
        public AktivitätenManager(Database db) : base(db)
        {
        }

        /// <summary>
        /// Takes the base select text, appends a filter on VorgangId, then sorts the loaded list in
        /// memory with the element type's default comparison. For vorgangId 42 the query ends in
        /// "WHERE VorgangId=42". An id with no rows gives an empty list.
        /// </summary>
        public List<Aktivität> SelectSortiert(int vorgangId)
        {
            var sql = _getSelectSQL(); 
            sql = $"{sql} WHERE VorgangId={vorgangId}";

            var result = Select(sql); 
            result.Sort();
            return result;
        }

        #region Basics

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
                   {
                       new TabField(nameof(Aktivität.Id), DbType.Int32, true, true, true),
                       new TabField(nameof(Aktivität.VorgangId), DbType.Int32),
                       new TabField(nameof(Aktivität.AktivitätsartId), DbType.Int32),
                       new TabField(nameof(Aktivität.OrderNr), DbType.Int32),
                       new TabField(nameof(Aktivität.Beschreibung), DbType.String),
                       new TabField(nameof(Aktivität.FälligAm), DbType.DateTime),
                       new TabField(nameof(Aktivität.ErledigtAm), DbType.DateTime),
                       new TabField(nameof(Aktivität.IstTermin), DbType.Boolean),
                   };
        }

        /// <summary>
        /// Returns the values in the exact order of _GetFields, so index 5 is FälligAm in both.
        /// Adding a column means inserting it at the same position in all three methods.
        /// </summary>
        protected override object[] _ItemToValues(Aktivität item)
        {
            return new object[]
                   {
                       item.Id,
                       item.VorgangId,
                       item.AktivitätsartId,
                       item.OrderNr,
                       item.Beschreibung,
                       item.FälligAm,
                       item.ErledigtAm,
                       item.IstTermin,
                   };
        }

        protected override Aktivität _ValuesToItem(object[] values)
        {
            var item = new Aktivität();
            // i walks the row positions 0 to 7 in the _GetFields order. The last read uses
            // values[i] without an increment because nothing follows it.
            var i = 0;
            item.Id = DbTools.GetInt(values[i++]);
            item.VorgangId = DbTools.GetInt(values[i++]);
            item.AktivitätsartId = DbTools.GetInt(values[i++]);
            item.OrderNr = DbTools.GetInt(values[i++]);
            item.Beschreibung = DbTools.GetString(values[i++]);
            // Both dates are read with the nullable date helper rather than a plain one.
            item.FälligAm = DbTools.GetDateTimeNullable(values[i++]);
            item.ErledigtAm = DbTools.GetDateTimeNullable(values[i++]);
            item.IstTermin = DbTools.GetBoolean(values[i]);            
            return item;
        }

        protected override string _GetTabName()
        {
            return "Aktivitäten";
        }

        #endregion Basics
    }
}
