/*
 * Reads and writes building-account rows in the Gebaudekonten table, and adds selection by
 * building ids and account type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lib.Model;
using System.Data;
using Lib.DB.Update._2016;

namespace Lib.DB.Update._2016
{
    class GebäudekontenManager2016 : BaseManager2016<Gebäudekonto2016>
    {
        public GebäudekontenManager2016(Database db) : base(db)
        {
        }

        public List<Gebäudekonto2016> SelectByGebäude(int gebäudeId, Lib.Enums.GebäudekontoTyp typ)
        {
            // A single id is wrapped in a one-element list so both entry points share the same
            // query.
            var gebäudenIds = new List<int>(new int[] { gebäudeId });
            return SelectByGebäuden(gebäudenIds, typ);
        }

        public List<Gebäudekonto2016> SelectByGebäuden(List<int> gebäudeIdList, Lib.Enums.GebäudekontoTyp typ)
        {
            var sql = _getSelectSQL();
            // The ids are joined with commas into the IN list. For example, ids 3 and 7 give
            // "3,7".
            var gebäudeIds = String.Join(",", gebäudeIdList) ?? "";
            // The enum is written as its integer value to match the Int32 Typ column. A call with
            // typ 2 and ids 3 and 7 appends WHERE Typ=2 AND GebaudeId in (3,7).
            sql = String.Format("{0} WHERE Typ={1} AND GebaudeId in ({2})", sql, ((int)typ), gebäudeIds);
            var rückgabe = Select(sql);
            // Sorts with the default comparer of Gebäudekonto2016, so the order depends on how
            // that type compares.
            rückgabe.Sort();
            return rückgabe;
        }

        /// <summary>
        /// GebaudeId is the first field, so UPDATE and DELETE match rows by GebaudeId alone.
        /// </summary>
        protected override List<TabField> _GetFields()
        {
            var result = new List<TabField>()
            {
                new TabField("GebaudeId", DbType.Int32, false, false, false), 
                new TabField("BankkontoId", DbType.Int32, false, false, false)
                , new TabField("Typ", DbType.Int32, false, false, false)
                , new TabField("Bezeichnung", DbType.String)
                , new TabField("Hauptkonto", DbType.Boolean)
            };

            return result;
        }

        /// <summary>
        /// wandelt ein Gebäudekonto in ein Objektarray um, um es in die Datenbank schreiben zu können 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override object[] _ItemToValues(Gebäudekonto2016 item)
        {
            // Order must match _GetFields, and Typ is cast to int for the Int32 column.
            var result = new object[] { item.GebaudeId, item.BankkontoId, (int)item.Typ, item.Bezeichnung, item.Hauptkonto };
            return result;
        }

        /// <summary>
        /// wandelt ein Objektarray, das man von einem Reader der Datenbank erhält, in ein Gebäudekonto um
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        protected override Gebäudekonto2016 _ValuesToItem(object[] values)
        {
            var result = new Gebäudekonto2016();

            int i = 0;
            result.GebaudeId = DbTools.GetInt(values[i++]);
            result.BankkontoId = DbTools.GetInt(values[i++]);
            // The stored integer is cast back to the enum without a range check.
            result.Typ = (Lib.Enums.GebäudekontoTyp)DbTools.GetInt(values[i++]);
            result.Bezeichnung = DbTools.GetString(values[i++]);
            result.Hauptkonto = DbTools.GetBoolean(values[i]);
            return result;
        }

        protected override string _GetTabName()
        {
            return "Gebaudekonten";
        }
    }
}
