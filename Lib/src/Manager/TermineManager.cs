/*
 * Maps appointments to the Termine table through BaseManager. An appointment may be linked to a
 * building, an apartment or neither. The model uses 0 for "no link" while the table holds NULL,
 * and _ItemToValues and _ValuesToItem convert between the two.
 */
using Lib.DB;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.Data;

namespace Lib.Manager
{
    public class TermineManager : BaseManager<Termin>
    {

        public TermineManager(Database db) : base(db) { }

        /// <summary>
        /// Art is stored as the int value of TerminArten, and IstPrio and Ganztägig are stored as
        /// booleans.
        /// </summary>
        protected override List<TabField> _GetFields()
        {
            return new List<TabField>()
            {
                new TabField(nameof(Termin.Id), DbType.Int32, true, true, true),
                new TabField(nameof(Termin.GebäudeId), DbType.Int32 ),
                new TabField(nameof(Termin.WohnungId), DbType.Int32 ),
                new TabField(nameof(Termin.Art), DbType.Int32 ),
                new TabField(nameof(Termin.Betreff), DbType.String ),
                new TabField(nameof(Termin.Von), DbType.DateTime ),
                new TabField(nameof(Termin.Bis), DbType.DateTime ),
                new TabField(nameof(Termin.Details), DbType.String ),
                new TabField(nameof(Termin.IstPrio), DbType.Boolean ),
                new TabField(nameof(Termin.Ort), DbType.String ),
                new TabField(nameof(Termin.ErledigtAm), DbType.DateTime ),
                new TabField(nameof(Termin.Ganztägig), DbType.Boolean ),
            };
        }

        protected override object[] _ItemToValues(Termin item)
        {

            return new object[] {
                   item.Id,
                   item.GebäudeId==0?(int?)null:item.GebäudeId,
                   item.WohnungId==0?(int?)null:item.WohnungId,
                   (int)item.Art,
                   item.Betreff,
                   item.Von,
                   item.Bis,
                   item.Details,
                   item.IstPrio,
                   item.Ort,
                   item.ErledigtAm,
                   item.Ganztägig,
               };
        }
        protected override Termin _ValuesToItem(object[] values)
        {

            var result = new Termin();

            var i = 0;

            result.Id = DbTools.GetInt(values[i++]);
            // The reverse mapping turns NULL back into 0, so a zero id survives a save and reload
            // unchanged. A stored 0 would also read back as 0.
            result.GebäudeId = DbTools.GetIntNullable(values[i++]) ?? 0;
            result.WohnungId = DbTools.GetIntNullable(values[i++]) ?? 0;
            result.Art = (Enums.TerminArten)DbTools.GetInt(values[i++]);
            result.Betreff = DbTools.GetString(values[i++]);
            // Von and Bis are read as required dates. ErledigtAm uses the nullable helper, so a
            // missing completion date stays null.
            result.Von = DbTools.GetDateTime(values[i++]);
            result.Bis = DbTools.GetDateTime(values[i++]);
            result.Details = DbTools.GetString(values[i++]);
            result.IstPrio = DbTools.GetBoolean(values[i++]);
            result.Ort = DbTools.GetString(values[i++]);
            result.ErledigtAm = DbTools.GetDateTimeNullable(values[i++]);
            result.Ganztägig = DbTools.GetBoolean(values[i]);

            return result;

        }

        protected override string _GetTabName()
        {
            return "Termine";
        }

    }

}
