/*
 * Reads the single schema version row from the System table, whose key column ID holds the text
 * SYSTEM. MahngebührenManager maps the same table and row key with other columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class DbVersionManager : BaseManager<DbVersion>
    {
        public DbVersionManager(Database db) : base(db) { }

        /// <summary>
        /// Appends a fixed WHERE on ID to the base select and accepts only exactly one non-null
        /// row. Zero rows or more than one row end in an ApplicationException instead of a default
        /// value.
        /// </summary>
        [NotNull] public DbVersion SelectById()
        {
            string sql = _getSelectSQL();
            sql += " WHERE ID='SYSTEM'";

            var tmp = Select(sql);
            if (tmp.Count == 1 && tmp[0] != null)
                return tmp[0];
            throw new ApplicationException("Datensatz mit dem Schlüssel='SYSTEM' soll ein Datensatz haben!");
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("ID", DbType.String, true, false),
                new TabField("Versionsnummer", DbType.String, true, false)
            };
        }

        protected override object[] _ItemToValues(DbVersion item)
        {
            return new object[]
            {
                item.Id, item.Version
            };
        }

        protected override DbVersion _ValuesToItem(object[] values)
        {
            var tmp = new DbVersion();
            var i = 0;
            tmp.Id = DbTools.GetString(values[i++]);
            // Index 1 holds Versionsnummer, the second field in _GetFields.
            tmp.Version = DbTools.GetString(values[i]);
            return tmp;
        }

        protected override string _GetTabName()
        {
            return "System";
        }
    }
}
