/*
 * Reads and writes fuel records (Brennstoff) in the Brennstoffe table using the BaseManager
 * pattern. _GetFields lists the columns, _ItemToValues and _ValuesToItem convert a record to and
 * from a positional value array in that same column order, and _GetTabName names the table.
 * SelectWithEinheiten extends the plain select by attaching each fuel's consumption unit, loaded
 * through VerbrauchseinheitenManager. SelectSortiert returns the plain select in sorted order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    /// <summary>
    /// Management von Brennstoffen
    /// </summary>
    public class BrennstoffeManager : BaseManager<Brennstoff>
    {
        public BrennstoffeManager(Database db) : base(db) {}

        /// <summary>
        /// Runs two selects, one for all fuels and one for all units, then links them in memory by
        /// matching VerbrauchseinheitId to the unit Id. A fuel whose unit is not found keeps its
        /// Verbrauchseinheit unchanged.
        /// </summary>
        [NotNull] public List<Brennstoff> SelectWithEinheiten()
        {
            Logger.Log("BrennstoffManager.SelectWithEinheiten()");
            // Raises the log indent so that any log lines written during the selects appear
            // indented under this entry.
            Logger.IndentLevel++;

            List<Brennstoff> brennstoffe = Select();
            var einheiten = new VerbrauchseinheitenManager(Database).Select();
            foreach (Brennstoff brennstoff in brennstoffe)
            {
                Verbrauchseinheit tmp = einheiten.Find(x => x != null && x.Id == brennstoff.VerbrauchseinheitId);
                if (tmp != null)
                    brennstoff.Verbrauchseinheit = tmp;
            }

            Logger.IndentLevel--;
            Logger.Log("BrennstoffManager.SelectWithEinheiten()-finisch");
            return brennstoffe;
        }

        public List<Brennstoff> SelectSortiert()
        {
            var list = Select();
            // Sorts with Brennstoff's default comparison, so the resulting order depends on how
            // Brennstoff compares itself.
            list.Sort();
            return list;
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true),
                new TabField("VerbrauchseinheitId", DbType.Int32), new TabField("Bezeichnung", DbType.String),
                new TabField("Heizwert", DbType.Double), new TabField("IstVorrat", DbType.Boolean),
                new TabField("IstSystem", DbType.Boolean), new TabField("Co2Pflicht", DbType.Boolean)
            };
        }

        protected override object[] _ItemToValues([NotNull] Brennstoff item)
        {
            return new object[]
            {
                item.Id, item.VerbrauchseinheitId, item.Bezeichnung, item.Heizwert, item.IstVorratsbrennstoff,
                item.IstSystem, item.Co2Pflicht
            };
        }

        protected override Brennstoff _ValuesToItem([NotNull] object[] values)
        {
            var tmp = new Brennstoff();
            var i = 0;
            tmp.Id = DbTools.GetInt(values[i++]);
            tmp.VerbrauchseinheitId = DbTools.GetInt(values[i++]);
            tmp.Bezeichnung = DbTools.GetString(values[i++]);
            tmp.Heizwert = DbTools.GetDouble(values[i++]);
            // The column IstVorrat fills the property IstVorratsbrennstoff.
            tmp.IstVorratsbrennstoff = DbTools.GetBoolean(values[i++]);
            tmp.IstSystem = DbTools.GetBoolean(values[i++]);
            tmp.Co2Pflicht = DbTools.GetBoolean(values[i]);
            return tmp;
        }

        protected override string _GetTabName()
        {
            return "Brennstoffe";
        }
    }
}
