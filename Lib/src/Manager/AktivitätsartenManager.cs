/*
 * Maps Aktivitätsart objects to the three columns of the Aktivitätsarten table for BaseManager and
 * offers a sorted read of every row. As in the other managers, the column list, the value array
 * and the reader share one positional order.
 */
using System.Collections.Generic;
using System.Data;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class AktivitätsartenManager : BaseManager<Aktivitätsart>
    {
        public AktivitätsartenManager(Database db) : base(db)
        {
        }

        /// <summary>
        /// Loads every row with no filter and sorts the whole list in memory using the type's
        /// default comparison, so the result order does not depend on the database.
        /// </summary>
        public List<Aktivitätsart> SelectSortiert()
        {
            var result = Select();
            result.Sort();
            return result;
        }

        #region Basics

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
                   {
                       new TabField(nameof(Aktivitätsart.Id), DbType.Int32, true, true, true),
                       new TabField(nameof(Aktivitätsart.Bezeichnung), DbType.String),
                       new TabField(nameof(Aktivitätsart.IstSystem), DbType.Boolean),
                   };
        }

        protected override object[] _ItemToValues(Aktivitätsart item)
        {
            return new object[]
                   {
                       item.Id,
                       item.Bezeichnung,
                       item.IstSystem,
                   };
        }

        protected override Aktivitätsart _ValuesToItem(object[] values)
        {
            var item = new Aktivitätsart();
            // Reads positions 0 to 2 in the _GetFields order: Id, Bezeichnung, IstSystem.
            var i = 0;
            item.Id = DbTools.GetInt(values[i++]);
            item.Bezeichnung = DbTools.GetString(values[i++]);
            item.IstSystem = DbTools.GetBoolean(values[i]);
            return item;
        }

        protected override string _GetTabName()
        {
            return "Aktivitätsarten";
        }

        #endregion Basics
    }
}
