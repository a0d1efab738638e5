/*
 * Manages the MieterAdressen link table, where each row joins a tenant Id to an address Id.
 * Lookups by either side append a WHERE clause to the base select. DeleteByMieter clears all links
 * of one tenant with a direct DELETE.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class MieteradressenManager : BaseManager<MieterAdresse>
    {
        public MieteradressenManager(Database db) : base(db) {}

        [NotNull] public List<MieterAdresse> SelectByAdresse(int adresseId)
        {
            var sql = _getSelectSQL();
            sql = string.Format("{0} WHERE AdresseId={1}", sql, adresseId);
            return Select(sql);
        }

        [NotNull] public List<MieterAdresse> SelectByMieter(int mieterId)
        {
            var sql = _getSelectSQL();
            sql = string.Format("{0} WHERE MieterId={1}", sql, mieterId);
            return Select(sql);
        }

        public int DeleteByMieter(int mieterId)
        {
            // For mieterId 8 this gives DELETE FROM MieterAdressen WHERE MieterId = 8, which
            // removes every link row of that tenant in one statement.
            var sql = string.Format("DELETE FROM {0} WHERE MieterId = {1}", _GetTabName(), mieterId);

            if (Database != null)
                return Database.Execute(sql);
            // A missing Database throws instead of returning a value.
            throw new NullReferenceException(nameof(Database));
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true),
                new TabField("MieterId", DbType.Int32),
                new TabField("AdresseId", DbType.Int32)
            };
        }

        protected override object[] _ItemToValues([NotNull] MieterAdresse item)
        {
            return new object[] {item.Id, item.MieterId, item.AdresseId};
        }

        /// <summary>
        /// Index 0 is Id, 1 is MieterId and 2 is AdresseId, the order of _GetFields.
        /// </summary>
        protected override MieterAdresse _ValuesToItem([NotNull] object[] values)
        {
            var tmp = new MieterAdresse();
            var i = 0;
            tmp.Id = DbTools.GetInt(values[i++]);
            tmp.MieterId = DbTools.GetInt(values[i++]);
            tmp.AdresseId = DbTools.GetInt(values[i]);
            return tmp;
        }

        protected override string _GetTabName()
        {
            return "MieterAdressen";
        }
    }
}
