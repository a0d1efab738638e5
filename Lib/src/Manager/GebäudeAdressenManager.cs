/*
 * Maps the GebäudeAdressen table to GebäudeAdresse objects through BaseManager; the table links a
 * GebäudeId to an AdresseId with a RolleId and a Bemerkung. The two public queries read the link
 * from either side: all addresses of a building, or all buildings an address is linked to. The
 * field list, the value array and the positional read agree on one column order.
 */
using Lib.DB;
using Lib.Model;
using System.Collections.Generic;
using System.Data;

namespace Lib.Manager
{
    public class GebäudeAdressenManager : BaseManager<GebäudeAdresse>
    {
        #region Public methods

        /// <summary>
        /// Filters on GebäudeId only, so the result holds one entry per stored link, unsorted.
        /// </summary>
        public List<GebäudeAdresse> SelectByGebäude(int gebäudeId)
        {
            string sql = _getSelectSQL();
            sql = string.Format("{0} WHERE GebäudeId={1}", sql, gebäudeId);

            return Select(sql);
        }

        /// <summary>
        /// Reverse lookup over the same table, filtered on AdresseId.
        /// </summary>
        public List<GebäudeAdresse> SelectByAdresse(int adresseId)
        {
            string sql = _getSelectSQL();
            sql = string.Format("{0} WHERE AdresseId={1}", sql, adresseId);

            return Select(sql);
        }

        public GebäudeAdressenManager(Database db)
            : base(db)
        {
        }
        #endregion

        #region Protected methods
        protected override List<TabField> _GetFields()
        {
            return new List<TabField>()
            {
                new TabField("Id", DbType.Int32, true, true, true),
                new TabField("GebäudeId", DbType.Int32),
                new TabField("AdresseId", DbType.Int32),
                new TabField("RolleId", DbType.Int32),
                new TabField("Bemerkung", DbType.String),
            };
        }

        protected override object[] _ItemToValues(GebäudeAdresse item)
        {
            return new object[]
            {
                item.Id,
                item.GebäudeId,
                item.AdresseId,
                item.RolleId,
                item.Bemerkung,
            };
        }

        /// <summary>
        /// RolleId is read here as a plain int, while VorgangAdressenManager reads its RolleId with
        /// the nullable getter.
        /// </summary>
        protected override GebäudeAdresse _ValuesToItem(object[] values)
        {
            GebäudeAdresse result = new GebäudeAdresse();

            int i = 0;
            result.Id = DbTools.GetInt(values[i++]);
            result.GebäudeId = DbTools.GetInt(values[i++]);
            result.AdresseId = DbTools.GetInt(values[i++]);
            result.RolleId = DbTools.GetInt(values[i++]);
            result.Bemerkung = DbTools.GetString(values[i]);

            return result;
        }

        protected override string _GetTabName()
        {
            return "GebäudeAdressen";
        }
        #endregion

    }
}
