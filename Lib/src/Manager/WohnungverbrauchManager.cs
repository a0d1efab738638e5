/*
 * Reads and writes rows of the "Wohnungsverbräuche" table, one consumption value per pair of
 * WohnungId and UmlageschlüsselId. Columns are mapped by position, and the Betrag column carries
 * the Verbrauch property. The select methods add WHERE clauses to the base SELECT text, with a
 * join to Wohnungen for filtering by building.
 */
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class WohnungverbrauchManager : BaseManager<WohnungVerbrauch>
    {
        public WohnungverbrauchManager(Database db) : base(db)
        {
        }


        [NotNull]
        public List<WohnungVerbrauch> SelectByWohnung(int wohnungId)
        {
            string sql = _getSelectSQL();
            // Returns every consumption row of the given Wohnung.
            sql = $"{sql} WHERE WohnungId={wohnungId}";
            return Select(sql);
        }

        [NotNull]
        public List<WohnungVerbrauch> SelectByGebäude(int gebäudeId)
        {
            string sql = _getSelectSQL();
            // Every occurrence of the table name is replaced by the join expression, so this works
            // only while the base SQL names the table just in its FROM clause.
            sql = sql.Replace(_GetTabName(), $"Wohnungen INNER JOIN {_GetTabName()} ON Wohnungen.Id = {_GetTabName()}.WohnungId");
            sql = sql.Replace(" Id", $" {_GetTabName()}.Id");
            var sqlWhere = $"WHERE Wohnungen.GebäudeId={gebäudeId}";
            sql = $"{sql} {sqlWhere}";
            return Select(sql);
        }

        public override int Update(WohnungVerbrauch model)
        {
            return base.Update(model);
        }

        protected override List<TabField> _GetFields()
        {
            // WohnungId and UmlageschlüsselId carry the same flags and there is no Id column. The
            // order must match _ItemToValues and _ValuesToItem.
            return new List<TabField>
            {
                new TabField("WohnungId", DbType.Int32, true, false,false),
                new TabField("UmlageschlüsselId", DbType.Int32, true, false,false),
                new TabField("Betrag", DbType.Double)
            };
        }

        protected override object[] _ItemToValues([NotNull] WohnungVerbrauch item)
        {
            // The third value goes to the Betrag column but comes from the Verbrauch property.
            return new object[] { item.WohnungId, item.UmlageschlüsselId,item.Verbrauch };
        }

        protected override WohnungVerbrauch _ValuesToItem([NotNull] object[] values)
        {
            var result = new WohnungVerbrauch();
            int i = 0;
            result.WohnungId = DbTools.GetInt(values[i++]);
            result.UmlageschlüsselId= DbTools.GetInt(values[i++]);
            result.Verbrauch = DbTools.GetDouble(values[i]);
            return result;
        }

        [NotNull]
        protected override string _GetTabName()
        {
            return "Wohnungsverbräuche";
        }
    }
}
