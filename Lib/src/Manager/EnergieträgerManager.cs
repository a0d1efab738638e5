/*
 * Maps the Energieträger table to Energieträger objects through BaseManager and lists the rows of
 * one Abrechnungsinfo. Each row ties an info to a BrennstoffId with an Anteil stored as a double.
 * The field list, the value array and the positional read keep one column order.
 */
using Lib.DB;
using Lib.Model;
using System.Collections.Generic;
using System.Data;

namespace Lib.Manager
{
    public class EnergieträgerManager : BaseManager<Energieträger>
    {
        #region Public methods
        /// <summary>
        /// Filters by AbrechnungsinfoId, not by period. To start from a period, first fetch its
        /// info with AbrechnungsinfosManager.SelectByAbrechnungsperiode and pass that info's Id.
        /// </summary>
        public List<Energieträger> SelectByAbrechnungsinfo(int abrechnungsinfoId)
        {
            string sql = _getSelectSQL();
            sql = string.Format("{0} WHERE AbrechnungsinfoId={1}", sql, abrechnungsinfoId);

            return Select(sql);
        }

        public EnergieträgerManager(Database db)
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
                new TabField("AbrechnungsinfoId", DbType.Int32),
                new TabField("BrennstoffId", DbType.Int32),
                new TabField("Anteil", DbType.Double),
            };
        }

        protected override object[] _ItemToValues(Energieträger item)
        {
            return new object[]
            {
                item.Id,
                item.AbrechnungsinfoId,
                item.BrennstoffId,
                item.Anteil,
            };
        }

        /// <summary>
        /// Reads the four columns by index in _GetFields order, all with the non-nullable getters.
        /// </summary>
        protected override Energieträger _ValuesToItem(object[] values)
        {
            Energieträger result = new Energieträger();

            int i = 0;
            result.Id = DbTools.GetInt(values[i++]);
            result.AbrechnungsinfoId = DbTools.GetInt(values[i++]);
            result.BrennstoffId = DbTools.GetInt(values[i++]);
            result.Anteil = DbTools.GetDouble(values[i]);

            return result;
        }

        protected override string _GetTabName()
        {
            return "Energieträger";
        }
        #endregion
    }
}
