/*
 * Stores each apartment's heating and hot water consumption per billing period in the
 * Periodenverbrauch table via BaseManager. Records can be looked up by period and apartment
 * together, or by apartment alone.
 */
using Lib.DB;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.Data;

namespace Lib.Manager
{

    public class PeriodenverbrauchManager : BaseManager<Periodeverbrauch>
    {
        /// <summary>
        /// Overloads the base Select for a pair of period and apartment. The result is null when no
        /// row matches and also when more than one does, so only a unique pair returns a record.
        /// </summary>
        public Periodeverbrauch Select(int abrechnungsperiodeId, int wohnungId)
        {
            var sql = _getSelectSQL();
            sql = $"{sql} WHERE AbrechnungsperiodeId={abrechnungsperiodeId} AND WohnungId={wohnungId}";

            var data = Select(sql);
            return data.Count == 1 ? data[0] : null;
        }

        public List<Periodeverbrauch> SelectByWohnung(int wohnungId)
        {
            var sql = _getSelectSQL();
            sql = $"{sql} WHERE WohnungId={wohnungId}";

            return Select(sql);

        }

        public PeriodenverbrauchManager(Database db) : base(db) { }

        /// <summary>
        /// Id is declared with the same three true flags that every manager here uses for its key
        /// column. The columns follow the order of the value arrays below.
        /// </summary>
        protected override List<TabField> _GetFields()
        {
            return new List<TabField>()
            {
                new TabField(nameof(Periodeverbrauch.Id), DbType.Int32, true, true, true),
                new TabField(nameof(Periodeverbrauch.AbrechnungsperiodeId), DbType.Int32),
                new TabField(nameof(Periodeverbrauch.WohnungId), DbType.Int32),
                new TabField(nameof(Periodeverbrauch.VerbrauchHeizung), DbType.Double),
                new TabField(nameof(Periodeverbrauch.VerbrauchWarmwasser), DbType.Double),
            };
        }

        protected override object[] _ItemToValues(Periodeverbrauch item)
        {

            return new object[] {
                   item.Id,
                   item.AbrechnungsperiodeId,
                   item.WohnungId,
                   item.VerbrauchHeizung,
                   item.VerbrauchWarmwasser,
            };
        }
        protected override Periodeverbrauch _ValuesToItem(object[] values)
        {

            var result = new Periodeverbrauch();

            var i = 0;

            result.Id = DbTools.GetInt(values[i++]);
            result.AbrechnungsperiodeId = DbTools.GetInt(values[i++]);
            result.WohnungId = DbTools.GetInt(values[i++]);
            // Both consumption values are read as non-nullable doubles. The last read uses i
            // directly because it is the fifth and final column.
            result.VerbrauchHeizung = DbTools.GetDouble(values[i++]);
            result.VerbrauchWarmwasser = DbTools.GetDouble(values[i]);

            return result;

        }

        protected override string _GetTabName()
        {
            return "Periodenverbrauch";
        }

    }

}
