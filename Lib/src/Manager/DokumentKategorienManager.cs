/*
 * Reads and writes document categories in the DokumentKategorien table through BaseManager. On top
 * of the base methods it offers a sorted listing and a lookup by name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{

    public class DokumentKategorienManager : BaseManager<DokumentKategorie>
    {

        public DokumentKategorienManager(Database db) : base(db) { }

        /// <summary>
        /// Die DokKat holen und nach Bezeichnung sortieren.
        /// </summary>
        public List<DokumentKategorie> SelectSortiert()
        {

            var all = Select();

            // List.Sort without a comparer uses the comparison that DokumentKategorie itself
            // defines, so that implementation decides the order.
            all.Sort();

            return all;
        }

        /// <summary>
        /// Nach einer definierten DokKat suchen.
        /// </summary>
        public DokumentKategorie SelectNachBezeichnung(string bezeichnung)
        {

            var sql = _getSelectSQL();
            // Doubling every single quote keeps a name that contains an apostrophe inside the SQL
            // string literal instead of ending it early.
            sql = sql + " Where Bezeichnung='" + bezeichnung?.Replace("'", "''") + "'";


            var data = Select(sql);

            // Returns null both when no category has that name and when several do, so callers
            // cannot tell the two cases apart.
            if (data.Count == 1)
                return data[0];

            return null;
        }


        protected override List<TabField> _GetFields()
        {
            return new List<TabField>()
            {
                new TabField(nameof(DokumentKategorie.Id), DbType.Int32, true, true, true),
                new TabField(nameof(DokumentKategorie.Bezeichnung), DbType.String ),
                new TabField(nameof(DokumentKategorie.IstSystem), DbType.Boolean ),
            };
        }

        protected override object[] _ItemToValues(DokumentKategorie item)
        {

            return new object[]{
				item.Id,
				item.Bezeichnung,
				item.IstSystem,
			};
        }
        protected override DokumentKategorie _ValuesToItem(object[] values)
        {

            var result = new DokumentKategorie();

            var i = 0;

            // Reads in the same order as _ItemToValues writes, and the last index is not
            // incremented.
            result.Id = DbTools.GetInt(values[i++]);
            result.Bezeichnung = DbTools.GetString(values[i++]);
            result.IstSystem = DbTools.GetBoolean(values[i]);

            return result;

        }

        protected override string _GetTabName()
        {
            return "DokumentKategorien";
        }
    }

}
