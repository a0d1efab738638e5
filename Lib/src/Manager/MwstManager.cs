/*
 * Maps VAT rate rows of the Mwst table to Mwst objects for BaseManager, with five columns listed
 * in the same order in all three overrides. MieterManager.KomplettiereBuchungen uses these rows,
 * matching each booking date against Von..Bis.
 */
using System.Collections.Generic;
using System.Data;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class MwstManager : BaseManager<Mwst>
    {
        public MwstManager(Database db) : base(db) { }

        #region Overrides

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true),
                new TabField("MwstTypId", DbType.Int32),
                new TabField("Prozent", DbType.Double),
                new TabField("Von", DbType.DateTime),
                new TabField("Bis", DbType.DateTime)
            };
        }

        protected override object[] _ItemToValues(Mwst item)
        {
            return new object[]
            {
                item.Id,
                item.MwstTypId,
                item.Prozent,
                item.Von,
                item.Bis
            };
        }

        protected override Mwst _ValuesToItem(object[] values)
        {
            Mwst ret = new Mwst();
            int index = 0;
            ret.Id = DbTools.GetInt(values[index++]);
            ret.MwstTypId = DbTools.GetInt(values[index++]);
            ret.Prozent = DbTools.GetDouble(values[index++]);
            // Von and Bis are read with GetDateTime rather than a nullable reader, so no open-end
            // defaults are filled in here, unlike the tenant mapping.
            ret.Von = DbTools.GetDateTime(values[index++]);
            ret.Bis = DbTools.GetDateTime(values[index]);
            return ret;
        }

        protected override string _GetTabName()
        {
            return "Mwst";
        }

        #endregion
    }
}
