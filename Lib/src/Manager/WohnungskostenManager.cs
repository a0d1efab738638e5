/*
 * Reads and writes rows of the "Wohnungskosten" table through the base manager, mapping columns to
 * properties by position in _GetFields, _ItemToValues and _ValuesToItem. The select methods add a
 * WHERE clause to the base SELECT text. SelectByGebäude also swaps its FROM clause for a join with
 * Wohnungen, so it can filter on the Wohnung's GebäudeId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.Manager
{
    public class WohnungskostenManager : BaseManager<Wohnungskosten>
    {
        public WohnungskostenManager(Database db) : base(db)
        {
        }

        [NotNull]
        public List<Wohnungskosten> SelectByGebäude(int gebäudeId)
        {

            var sql = _getSelectSQL();
            // After the join both tables have an Id column, so the selected Id is qualified with
            // the table name. The match needs " Id," to appear in the generated SQL.
            sql = sql.Replace(" Id,", " Wohnungskosten.Id,");
            // The SQL is cut at the first ordinal, case-sensitive "FROM", so the base text must
            // contain it; otherwise Substring gets -1 and throws.
            int i = sql.IndexOf("FROM", StringComparison.Ordinal);
            sql = sql.Substring(0, i);
            var vonSql = $"FROM Wohnungen INNER JOIN {_GetTabName()} ON Wohnungen.Id = {_GetTabName()}.WohnungId";
            var sqlWhere = $"WHERE Wohnungen.GebäudeId={gebäudeId}";
            sql = $"{sql} {vonSql} {sqlWhere}";
            return Select(sql);
        }

        [NotNull]
        public List<Wohnungskosten> SelectByGebäudekonto(int gebäudekontoId)
        {
            var sql = _getSelectSQL();
            // Filters on the GebäudekontoId column, which the mapping below reads as nullable.
            sql = $"{sql} WHERE GebäudekontoId= {gebäudekontoId}";
            return Select(sql);
        }

        [NotNull]
        public List<Wohnungskosten> SelectByWohnung(int wohnungId)
        {
            var sql = _getSelectSQL();
            // Returns only the cost rows of the given Wohnung.
            sql = $"{sql} WHERE WohnungId={wohnungId}";
            return Select(sql);
        }


        public override int Update(Wohnungskosten model)
        {
            return base.Update(model);
        }

        protected override List<TabField> _GetFields()
        {
            // The order here must match the value arrays. The KostentypId column holds the Typ
            // enum stored as int.
            return new List<TabField>
                {
                    new TabField("Id", DbType.Int32, true, true, true),
                    new TabField("WohnungId", DbType.Int32),
                    new TabField("GebäudekontoId", DbType.Int32),
                    new TabField("KostentypId", DbType.Int32),
                    new TabField("ReportfileId", DbType.Int32),
                    new TabField("Betrag", DbType.Double),
                    new TabField("GültigAb", DbType.DateTime),
                    new TabField("DatumSchreiben", DbType.DateTime),
                    new TabField("DatumZustimmung", DbType.DateTime),
                    new TabField("Mieterhöhungstext", DbType.String),
                    new TabField("Bemerkung", DbType.String)
                };
        }

        protected override object[] _ItemToValues([NotNull] Wohnungskosten item)
        {
            // Typ is cast to int for the KostentypId column, and _ValuesToItem casts it back to
            // EinnahmeArt.
            return new object[] { item.Id, item.WohnungId,item.GebäudekontoId,(int)item.Typ,item.ReportfileId,
                    item.Betrag, item.GültigAb,item.DatumSchreiben, item.DatumZustimmung,item.Mieterhöhungstext,item.Bemerkung };
        }

        protected override Wohnungskosten _ValuesToItem([NotNull] object[] values)
        {
            var result = new Wohnungskosten();
            int i = 0;
            result.Id = DbTools.GetInt(values[i++]);
            result.WohnungId = DbTools.GetInt(values[i++]);

            result.GebäudekontoId = DbTools.GetIntNullable(values[i++]);
            result.Typ = (EinnahmeArt)DbTools.GetInt(values[i++]);
            result.ReportfileId = DbTools.GetIntNullable(values[i++]);

            // Betrag and GültigAb are read as non-nullable values, while both Datum fields and the
            // two id fields allow NULL.
            result.Betrag = DbTools.GetDouble(values[i++]);
            result.GültigAb = DbTools.GetDateTime(values[i++]);
            result.DatumSchreiben=DbTools.GetDateTimeNullable(values [i++]);
            result.DatumZustimmung=DbTools.GetDateTimeNullable(values[i++]);
            result.Mieterhöhungstext = DbTools.GetString(values[i++]);
            result.Bemerkung = DbTools.GetString(values[i]);
            return result;
        }

        protected override string _GetTabName()
        {
            return "Wohnungskosten";
        }
    }
}
