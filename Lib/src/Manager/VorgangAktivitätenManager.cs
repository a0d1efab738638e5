/*
 * Maps the VorgangAktivitäten table to VorgangAktivität objects through BaseManager. Each row ties
 * an AktivitätsartId and a Beschreibung to a Vorgangsart, together with an OrderNr.
 * SelectByVorgangsart returns the activities of one Vorgangsart already sorted.
 */
using Lib.DB;
using Lib.Model;
using System.Collections.Generic;
using System.Data;

namespace Lib.Manager
{
    public class VorgangAktivitätenManager : BaseManager<VorgangAktivität>
    {
        #region Public methods
        /// <summary>
        /// Filters on VorgangsartId, then sorts in memory with the VorgangAktivität type's own
        /// comparison. List.Sort is not stable, so items that compare equal may change places.
        /// </summary>
        public List<VorgangAktivität> SelectByVorgangsart(int vorgangsartId)
        {
            string sql = _getSelectSQL();
            sql = string.Format("{0} WHERE VorgangsartId={1}", sql, vorgangsartId);

            List<VorgangAktivität> result = Select(sql);
            result.Sort();

            return result;
        }

        public VorgangAktivitätenManager(Database db) 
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
                new TabField("VorgangsartId", DbType.Int32),
                new TabField("AktivitätsartId", DbType.Int32),
                new TabField("Beschreibung", DbType.String),
                new TabField("OrderNr", DbType.Int32),
            };
        }

        protected override object[] _ItemToValues(VorgangAktivität item)
        {
            return new object[]
            {
                item.Id,
                item.VorgangsartId,
                item.AktivitätsartId,
                item.Beschreibung,
                item.OrderNr,
            };
        }

        /// <summary>
        /// OrderNr is the last column and is read as a plain int. The positional order must stay in
        /// step with _GetFields and _ItemToValues.
        /// </summary>
        protected override VorgangAktivität _ValuesToItem(object[] values)
        {
            VorgangAktivität result = new VorgangAktivität();

            int i = 0;
            result.Id = DbTools.GetInt(values[i++]);
            result.VorgangsartId = DbTools.GetInt(values[i++]);
            result.AktivitätsartId = DbTools.GetInt(values[i++]);
            result.Beschreibung = DbTools.GetString(values[i++]);
            result.OrderNr = DbTools.GetInt(values[i]);

            return result;
        }

        protected override string _GetTabName()
        {
            return "VorgangAktivitäten";
        }
        #endregion
    }
}
