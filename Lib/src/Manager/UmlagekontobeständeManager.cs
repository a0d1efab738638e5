/*
 * Stores dated balances of allocation accounts (UmlagekontoBestand) and offers two filters. The
 * filter by account uses a SQL WHERE clause. The filter by period tests each row's Datum in
 * memory.
 */
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class UmlagekontobeständeManager : BaseManager<UmlagekontoBestand>
    {
        public UmlagekontobeständeManager(Database db) : base(db) {}

        [NotNull] public List<UmlagekontoBestand> SelectByUmlagekonto(int umlagekontoId)
        {
            string sql = _getSelectSQL();
            sql = string.Format("{0} WHERE UmlagekontoId={1}", sql, umlagekontoId);
            return Select(sql);
        }

        /// <summary>
        /// Loads all balances of every account and keeps those whose Datum the period accepts
        /// through IstInPeriode, so Periode, not SQL, decides the period bounds. A null periode
        /// throws as soon as a row is tested, and an empty table gives an empty result.
        /// </summary>
        public List<UmlagekontoBestand> SelectByPeriode(Periode periode)
        {
            var tmp = Select();
            List<UmlagekontoBestand> result = tmp.FindAll(x => periode.IstInPeriode(x.Datum));
            return result;
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true),
                new TabField("UmlagekontoId", DbType.Int32), new TabField("Datum", DbType.DateTime),
                new TabField("Bestand", DbType.Double)
            };
        }

        protected override object[] _ItemToValues([NotNull] UmlagekontoBestand item)
        {
            return new object[]
            {
                item.Id, item.UmlagekontoId, item.Datum, item.Bestand
            };
        }

        /// <summary>
        /// Values come in the column order of _GetFields: Id, UmlagekontoId, Datum, Bestand.
        /// </summary>
        protected override UmlagekontoBestand _ValuesToItem([NotNull] object[] values)
        {
            var tmp = new UmlagekontoBestand();
            var i = 0;
            tmp.Id = DbTools.GetInt(values[i++]);
            tmp.UmlagekontoId = DbTools.GetInt(values[i++]);
            tmp.Datum = DbTools.GetDateTime(values[i++]);
            tmp.Bestand = DbTools.GetDouble(values[i]);
            return tmp;
        }

        protected override string _GetTabName()
        {
            return "UmlagekontoBestände";
        }
    }
}
