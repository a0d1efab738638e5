/*
 * Manages the EigentümerAdressen link table, where each row ties an owner Id to an address Id;
 * selects on either side return lists. The two select methods append a WHERE on one side of the
 * link to the base select. DeleteByEigentümer removes all links of one owner with a direct DELETE
 * statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class EigentümeradressenManager : BaseManager<EigentümerAdresse>
    {
        public EigentümeradressenManager(Database db) : base(db) {}

        [NotNull] public List<EigentümerAdresse> SelectByAdresse(int adresseId)
        {
            var sql = _getSelectSQL();
            sql = string.Format("{0} WHERE AdresseId={1}", sql, adresseId);
            return Select(sql);
        }

        [NotNull] public List<EigentümerAdresse> SelectByEigentümer(int eigentümerId)
        {
            var sql = _getSelectSQL();
            sql = string.Format("{0} WHERE EigentümerId={1}", sql, eigentümerId);
            return Select(sql);
        }

        public int DeleteByEigentümer(int eigentümerId)
        {
            // Builds the statement from the table name and the integer id. For example,
            // eigentümerId 5 gives DELETE FROM EigentümerAdressen WHERE EigentümerId=5, and the
            // method returns whatever Database.Execute returns.
            var sql = string.Format("DELETE FROM {0} WHERE EigentümerId={1}", _GetTabName(), eigentümerId);

            if (Database != null)
                return Database.Execute(sql);
            // Without a Database the delete cannot run, so it throws instead of returning a count.
            throw new NullReferenceException(nameof(Database));
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true),
                new TabField("EigentümerId", DbType.Int32),
                new TabField("AdresseId", DbType.Int32)
            };
        }

        protected override object[] _ItemToValues([NotNull] EigentümerAdresse item)
        {
            return new object[] {item.Id, item.EigentümerId, item.AdresseId};
        }

        protected override EigentümerAdresse _ValuesToItem([NotNull] object[] values)
        {
            var tmp = new EigentümerAdresse();
            var i = 0;
            tmp.Id = DbTools.GetInt(values[i++]);
            tmp.EigentümerId = DbTools.GetInt(values[i++]);
            tmp.AdresseId = DbTools.GetInt(values[i]);
            return tmp;
        }

        protected override string _GetTabName()
        {
            return "EigentümerAdressen";
        }
    }
}
