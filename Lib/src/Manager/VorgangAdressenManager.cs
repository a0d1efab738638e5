/*
 * Maps the VorgangAdressen table to VorgangAdresse objects through BaseManager; the table links a
 * VorgangId to an AdresseId with an optional RolleId. Links can be listed from either side, by
 * VorgangId or by AdresseId. Each query is the base SELECT with one WHERE clause appended.
 */
using Lib.DB;
using Lib.Model;
using System.Collections.Generic;
using System.Data;

namespace Lib.Manager
{
    public class VorgangAdressenManager : BaseManager<VorgangAdresse>
    {
        #region Public methods
        /// <summary>
        /// Returns every address link of one Vorgang, unsorted, in the order the query delivers
        /// them.
        /// </summary>
        public List<VorgangAdresse> SelectByVorgang(int vorgangId)
        {
            string sql = _getSelectSQL();
            sql = string.Format("{0} WHERE VorgangId={1}", sql, vorgangId);

            return Select(sql);
        }

        public List<VorgangAdresse> SelectByAdresse(int adresseId)
        {
            string sql = _getSelectSQL();
            sql = string.Format("{0} WHERE AdresseId={1}", sql, adresseId);

            return Select(sql);
        }


        public VorgangAdressenManager(Database db)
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
                new TabField("VorgangId", DbType.Int32),
                new TabField("AdresseId", DbType.Int32),
                new TabField("RolleId", DbType.Int32),
            };
        }

        protected override object[] _ItemToValues(VorgangAdresse item)
        {
            return new object[]
            {
                item.Id,
                item.VorgangId,
                item.AdresseId,
                item.RolleId,
            };
        }

        /// <summary>
        /// RolleId is the only column read with GetIntNullable, into a nullable property; Id,
        /// VorgangId and AdresseId are read as plain ints.
        /// </summary>
        protected override VorgangAdresse _ValuesToItem(object[] values)
        {
            VorgangAdresse result = new VorgangAdresse();

            int i = 0;
            result.Id = DbTools.GetInt(values[i++]);
            result.VorgangId = DbTools.GetInt(values[i++]);
            result.AdresseId = DbTools.GetInt(values[i++]);
            result.RolleId = DbTools.GetIntNullable(values[i]);

            return result;
        }

        protected override string _GetTabName()
        {
            return "VorgangAdressen";
        }
        #endregion
    }
}
