/*
 * Manages payment methods in the Zahlungsarten table and resolves a payment method id to its
 * display name.
 */
using Lib.DB;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.Data;

namespace Lib.Manager
{

    public class ZahlungsartenManager : BaseManager<Zahlungsart>
    {

        public ZahlungsartenManager(Database db) : base(db) { }

        /// <summary>
        /// Die Zahlungsart holen und nach Bezeichnung sortieren.
        /// </summary>
        public List<Zahlungsart> SelectSortiert()
        {

            var all = Select();

            // Sort without a comparer relies on the comparison defined by Zahlungsart itself.
            all.Sort();

            return all;
        }

        /// <summary>
        /// Loads the whole table on every call. Callers resolving many ids can load the list once
        /// and use the static overload instead.
        /// </summary>
        public string GetZahlungsart(int? zahlungsartId)
        {

            var all = Select();

            return GetZahlungsart(all, zahlungsartId);
        }

        /// <summary>
        /// A null id yields an empty string. An id not in the list makes Find return null, and
        /// reading Bezeichnung on that null then throws a NullReferenceException.
        /// </summary>
        public static string GetZahlungsart(List<Zahlungsart> zahlungsarten, int? zahlungsartId)
        {

            if (zahlungsartId != null)
                return (zahlungsarten.Find(x => x.Id == zahlungsartId.Value)).Bezeichnung;

            return "";

        }

        protected override List<TabField> _GetFields()
        {

            return new List<TabField>()
            {
                new TabField(nameof(Zahlungsart.Id), DbType.Int32, true, true, true),
                new TabField(nameof(Zahlungsart.Bezeichnung), DbType.String ),
                new TabField(nameof(Zahlungsart.IstSystem), DbType.Boolean ),
            };

        }

        protected override object[] _ItemToValues(Zahlungsart item)
        {

            return new object[] {
                item.Id,
                item.Bezeichnung,
                item.IstSystem,
            };
        }
        protected override Zahlungsart _ValuesToItem(object[] values)
        {

            var result = new Zahlungsart();

            var i = 0;

            // Reads the three columns in the order _GetFields lists them, and uses the final index
            // without incrementing.
            result.Id = DbTools.GetInt(values[i++]);
            result.Bezeichnung = DbTools.GetString(values[i++]);
            result.IstSystem = DbTools.GetBoolean(values[i]);

            return result;

        }

        protected override string _GetTabName()
        {
            return "Zahlungsarten";
        }

    }

}
