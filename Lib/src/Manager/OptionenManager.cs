/*
 * Stores key/value options in the Optionen table, with Key_ as the key column and Value_ as the
 * value. SelectByKey builds a WHERE clause on Key_, returns the first row it finds, and returns
 * null when nothing matches, unless the caller requires the key to exist.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class OptionenManager : BaseManager<Option>
    {
        public OptionenManager(Database db) : base(db) { }

        public const string KeyOpSortierung = "OpSortierung";

        public Option SelectByKey(string key, bool mustExists = false)
        {
            string sql = this._getSelectSQL();
            // Single quotes in the key are doubled for the SQL literal, so a key a'b becomes
            // 'a''b'.
            sql += " WHERE Key_='" + key?.Replace("'", "''") + "'";
            List<Option> options = this.Select(sql);
            if (options.Count > 0)
            {
                return options[0];
            }
            // With mustExists, a missing key throws instead of returning null.
            if (mustExists)
            {
                throw new ApplicationException("Es existiert keine Option mit dem Key='" + key + "'");
            }
            return null;
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Key_", DbType.String, true, false),
                new TabField("Value_", DbType.String)
            };
        }

        protected override object[] _ItemToValues(Option item)
        {
            return new object[]
            {
                item.Key,
                item.Value
            };
        }

        protected override Option _ValuesToItem(object[] values)
        {
            Option ret = new Option();
            int index = 0;
            ret.Key = DbTools.GetString(values[index++]);
            ret.Value = DbTools.GetString(values[index]);
            return ret;
        }

        protected override string _GetTabName()
        {
            return "Optionen";
        }
    }
}
