/*
 * Reads and writes the dunning settings (Mahngebühren) kept in the System table row whose ID is
 * SYSTEM, the same row key that DbVersionManager reads. Each of three dunning stages has a day
 * count, a title, a text and a fee, stored in columns MFälligStufe1-3, MStufe1-3Titel,
 * MStufe1-3Text and MStufe1-3Gebuhren. One further flag is stored in MBankVomGebäude. The mapping
 * methods handle these fourteen values in that column order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class MahngebührenManager : BaseManager<Mahngebühren>
    {
        /// <summary>
        /// Row key used by SelectById; the constructor sets it to SYSTEM.
        /// </summary>
        private readonly string _id;
        public MahngebührenManager(Database db) : base(db) { _id = "SYSTEM"; }

        /// <summary>
        /// Appends WHERE ID='SYSTEM' to the base select and demands exactly one non-null row. A
        /// missing or duplicated row throws an ApplicationException.
        /// </summary>
        [NotNull] public Mahngebühren SelectById()
        {
            string sql = _getSelectSQL();
            sql += " WHERE ID='" + _id + "'";
            var tmp = Select(sql);
            if (tmp.Count == 1 && tmp[0] != null)
                return tmp[0];
            throw new ApplicationException("Datensatz mit dem Schlüssel='" + _id + "' soll ein Datensatz haben!");
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("ID", DbType.String, true, false),
                new TabField("MFälligStufe1", DbType.Byte), new TabField("MFälligStufe2", DbType.Byte), new TabField("MFälligStufe3", DbType.Byte),
                new TabField("MStufe1Titel", DbType.String), new TabField("MStufe2Titel", DbType.String), new TabField("MStufe3Titel", DbType.String),
                new TabField("MStufe1Text", DbType.String), new TabField("MStufe2Text", DbType.String), new TabField("MStufe3Text", DbType.String),
                new TabField("MStufe1Gebuhren", DbType.Double), new TabField("MStufe2Gebuhren", DbType.Double), new TabField("MStufe3Gebuhren", DbType.Double),
                new TabField("MBankVomGebäude", DbType.Boolean)
            };
        }

        protected override object[] _ItemToValues([NotNull]Mahngebühren item)
        {
            return new object[]
            {
                item.StringId,
                item.Tage1, item.Tage2, item.Tage3,
                item.Titel1, item.Titel2, item.Titel3,
                item.Text1, item.Text2, item.Text3,
                item.Gebühren1, item.Gebühren2, item.Gebühren3,
                item.BankVomGebäude
            };
        }

        protected override Mahngebühren _ValuesToItem([NotNull] object[] values)
        {
            var tmp = new Mahngebühren();
            var i = 0;
            tmp.StringId = DbTools.GetString(values[i++]);
            // GetValueOrDefault turns a NULL day count into 0.
            tmp.Tage1 = DbTools.GetIntNullable(values[i++]).GetValueOrDefault();
            tmp.Tage2 = DbTools.GetIntNullable(values[i++]).GetValueOrDefault();
            tmp.Tage3 = DbTools.GetIntNullable(values[i++]).GetValueOrDefault();
            tmp.Titel1 = DbTools.GetString(values[i++]);
            tmp.Titel2 = DbTools.GetString(values[i++]);
            tmp.Titel3 = DbTools.GetString(values[i++]);
            tmp.Text1 = DbTools.GetString(values[i++]);
            tmp.Text2 = DbTools.GetString(values[i++]);
            tmp.Text3 = DbTools.GetString(values[i++]);
            // Fees follow the same rule, so a NULL fee is read as 0.0.
            tmp.Gebühren1 = DbTools.GetDoubleNullable(values[i++]).GetValueOrDefault();
            tmp.Gebühren2 = DbTools.GetDoubleNullable(values[i++]).GetValueOrDefault();
            tmp.Gebühren3 = DbTools.GetDoubleNullable(values[i++]).GetValueOrDefault();
            // The last value, at index 13, is the bank flag, so i is not incremented here.
            tmp.BankVomGebäude = DbTools.GetBoolean(values[i]);
            return tmp;
        }

        protected override string _GetTabName()
        {
            return "System";
        }
    }
}
