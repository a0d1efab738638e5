/*
 * Maps the BuchungsvorlageVerteilungen table to BuchungsvorlageVerteilung objects through
 * BaseManager and lists the distributions of one template.
 * BuchungsvorlagenManager.SelectMitVerteilungen calls SelectByBuchungsvorlage to fill a template's
 * Verteilungen. Column order in _GetFields, _ItemToValues and _ValuesToItem must agree.
 */
using Lib.DB;
using Lib.Model;
using System.Collections.Generic;
using System.Data;

namespace Lib.Manager
{
    public class BuchungsvorlageVerteilungenManager : BaseManager<BuchungsvorlageVerteilung>
    {
        #region Public methods
        public List<BuchungsvorlageVerteilung> SelectByBuchungsvorlage(int buchungsvorlageId)
        {
            string sql = _getSelectSQL();
            sql = string.Format("{0} WHERE BuchungsvorlageId={1}", sql, buchungsvorlageId);

            return Select(sql);
        }

        public BuchungsvorlageVerteilungenManager(Database db)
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
                new TabField("BuchungsvorlageId", DbType.Int32),
                new TabField("UmlagekontoId", DbType.Int32),
                new TabField("Betrag", DbType.Double),
                new TabField("Menge", DbType.Double),
            };
        }

        /// <summary>
        /// The BuchungsvorlageId column is filled from the property BuchunngsvorlageId and read
        /// back into it, in the second position of both arrays.
        /// </summary>
        protected override object[] _ItemToValues(BuchungsvorlageVerteilung item)
        {
            return new object[]
            {
                item.Id,
                item.BuchunngsvorlageId,
                item.UmlagekontoId,
                item.Betrag,
                item.Menge,
            };
        }

        /// <summary>
        /// Unlike the rule distributions, UmlagekontoId, Betrag and Menge are read here with the
        /// non-nullable getters.
        /// </summary>
        protected override BuchungsvorlageVerteilung _ValuesToItem(object[] values)
        {
            BuchungsvorlageVerteilung result = new BuchungsvorlageVerteilung();

            int i = 0;
            result.Id = DbTools.GetInt(values[i++]);
            result.BuchunngsvorlageId = DbTools.GetInt(values[i++]);
            result.UmlagekontoId = DbTools.GetInt(values[i++]);
            result.Betrag = DbTools.GetDouble(values[i++]);
            result.Menge = DbTools.GetDouble(values[i]);

            return result;
        }

        protected override string _GetTabName()
        {
            return "BuchungsvorlageVerteilungen";
        }
        #endregion
    }
}
