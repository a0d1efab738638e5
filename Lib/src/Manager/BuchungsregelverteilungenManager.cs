/*
 * Maps the Buchungsregelverteilungen table to Buchungsregelverteilung objects through BaseManager
 * and adds a filter by rule. Each row ties a BuchungsregelId to an optional MieterId, EigentümerId
 * or UmlagekontoId with an optional Betrag, read into nullable properties. The field list, the
 * value array and the positional read-back must keep the same column order.
 */
using Lib.Annotations;
using Lib.DB;
using Lib.Model;
using System.Collections.Generic;
using System.Data;

namespace Lib.Manager
{
    public class BuchungsregelverteilungenManager : BaseManager<Buchungsregelverteilung>
    {
        public BuchungsregelverteilungenManager(Database db)
            : base(db)
        {
        }
        /// <summary>
        /// Returns every distribution row of the rule without sorting, in the order the query
        /// delivers them.
        /// </summary>
        [NotNull]
        public List<Buchungsregelverteilung> SelectByRegel(int regelId)
        {
            string sql = _getSelectSQL();
            sql = string.Format("{0} WHERE BuchungsregelId={1}", sql, regelId);

            return Select(sql);
        }

        #region Protected methods
        protected override List<TabField> _GetFields()
        {
            return new List<TabField>()
            {
                new TabField("Id", DbType.Int32, true, true, true),
                new TabField("BuchungsregelId", DbType.Int32),
                new TabField("MieterId", DbType.Int32),
                new TabField("EigentümerId", DbType.Int32),
                new TabField("UmlagekontoId", DbType.Int32),
                new TabField("Betrag", DbType.Double),
            };
        }

        [NotNull]
        protected override object[] _ItemToValues([NotNull] Buchungsregelverteilung item)
        {
            return new object[]
            {
                item.Id,
                item.BuchungsregelId,
                item.MieterId,
                item.EigentümerId,
                item.UmlagekontoId,
                item.Betrag,
            };
        }

        /// <summary>
        /// MieterId, EigentümerId, UmlagekontoId and Betrag use the nullable getters, while Id and
        /// BuchungsregelId are read as plain ints.
        /// </summary>
        [NotNull]
        protected override Buchungsregelverteilung _ValuesToItem([NotNull] object[] values)
        {
            Buchungsregelverteilung result = new Buchungsregelverteilung();

            int i = 0;
            result.Id = DbTools.GetInt(values[i++]);
            result.BuchungsregelId = DbTools.GetInt(values[i++]);
            result.MieterId = DbTools.GetIntNullable(values[i++]);
            result.EigentümerId = DbTools.GetIntNullable(values[i++]);
            result.UmlagekontoId = DbTools.GetIntNullable(values[i++]);
            result.Betrag = DbTools.GetDoubleNullable(values[i]);

            return result;
        }

        protected override string _GetTabName()
        {
            return "Buchungsregelverteilungen";
        }
        #endregion
    }
}
