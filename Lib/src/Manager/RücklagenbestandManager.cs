/*
 * Persists reserve fund balances per apartment and building account in the RücklagenBestände table
 * through BaseManager. Queries filter by apartment directly, or by building through a join with
 * Wohnungen. Update writes the generated Id of a new record back into the model.
 */
using System.Collections.Generic;
using System.Data;
using Lib.DB;
using Lib.Enums;
using Lib.Model;
using static Lib.DB.DbTools;
using Lib.Annotations;

namespace Lib.Manager
{

    public class RücklagenbestandManager : BaseManager<RücklagenBestand>
    {

        public RücklagenbestandManager(Database db) : base(db) { }

        [NotNull]
        public List<RücklagenBestand> SelectByGebäude(int gebäudeId)
        {
            var sql = _getSelectSQL();
            // Joining Wohnungen brings in a second Id column, so the table's own Id is qualified.
            // Only the text " Id," is replaced, which leaves WohnungId and GebäudekontoId alone
            // because they have no space before Id.
            sql = sql.Replace(" Id,", " RücklagenBestände.Id,");
            // Rows are chosen through the apartment's GebäudeId, so balances of apartments in
            // other buildings never appear.
            sql = $"{sql} INNER JOIN Wohnungen ON RücklagenBestände.WohnungId=Wohnungen.Id WHERE Wohnungen.GebäudeId={gebäudeId}";

            return Select(sql);
        }

        [NotNull]
        public List<RücklagenBestand> SelectByWohnung(int wohnungId)
        {
            var sql = _getSelectSQL();
            sql = $"{sql} WHERE WohnungId={wohnungId}";

            return Select(sql);
        }

        public override int Update(RücklagenBestand model)
        {
            var result = base.Update(model);
            // For a model still marked New, a nonzero return of base.Update is taken as the new
            // key; for example, a return of 57 sets model.Id to 57. A zero result leaves Id
            // unchanged.
            if (result != 0 && model.EditState == EditState.New) model.Id = result;
            return result;
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField(nameof(RücklagenBestand.Id), DbType.Int32, true, true, true),
                new TabField(nameof(RücklagenBestand.WohnungId), DbType.Int32),
                new TabField(nameof(RücklagenBestand.GebäudekontoId), DbType.Int32),
                new TabField(nameof(RücklagenBestand.BestandAm), DbType.DateTime),
                new TabField(nameof(RücklagenBestand.BestandIst), DbType.Double),
                new TabField(nameof(RücklagenBestand.BestandSoll), DbType.Double),
            };
        }

        protected override object[] _ItemToValues([NotNull]RücklagenBestand item)
        {

            return new object[]
            {
                    item.Id,
                    item.WohnungId,
                    item.GebäudekontoId,
                    item.BestandAm,
                    item.BestandIst,
                    item.BestandSoll,
            };
        }
        protected override RücklagenBestand _ValuesToItem([NotNull]object[] values)
        {

            var result = new RücklagenBestand();

            var i = 0;

            result.Id = GetInt(values[i++]);
            result.WohnungId = GetInt(values[i++]);
            result.GebäudekontoId = GetInt(values[i++]);
            // BestandAm is read as a required date, not a nullable one.
            result.BestandAm = GetDateTime(values[i++]);
            result.BestandIst = GetDouble(values[i++]);
            result.BestandSoll = GetDouble(values[i]);

            return result;

        }

        protected override string _GetTabName()
        {
            return "RücklagenBestände";
        }
    }

}
