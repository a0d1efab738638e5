/*
 * Manages bank accounts in the BankKonten table. It selects accounts without a parent and gives
 * new accounts a string id before they are inserted. The numeric Id column is the first field, so
 * update and delete match rows by it. The other fifteen columns map one to one onto Bankkonto2018
 * properties, in the same order in both conversion methods.
 */
using System;
using System.Collections.Generic;
using Lib.Model;
using System.Data;
using Lib.Enums;
using Lib.DB.Update._2016;

namespace Lib.DB.Update._2018
{
    class BankkontenManager2018 : BaseManager2016<Bankkonto2018>
    {
        public BankkontenManager2018(Database db) : base(db)
        {
        }

        /// <summary>
        /// liefert die Bankkonten der DB, die keine Parent-Id haben
        /// </summary>
        /// <returns></returns>
        public List<Bankkonto2018> SelectOhneParent()
        {
            var sql = _getSelectSQL();
            // Top-level accounts are those whose bkParentID is NULL. Accounts with a parent id,
            // even an empty string, are excluded.
            sql += " WHERE bkParentID is NULL";
            return Select(sql);
        }

        /// <summary>
        /// Also runs for each item of Update(List), because the base list method calls this virtual
        /// method.
        /// </summary>
        public override int Update(Bankkonto2018 model)
        {
            // Only new accounts without a StringId get a fresh GUID string, so bkID is filled on
            // insert. Existing ids are never replaced.
            if (model.EditState == EditState.New && String.IsNullOrEmpty(model.StringId))
            {
                model.StringId = Guid.NewGuid().ToString();
            }

            // For an insert the base call can return the new identity value. This method does not
            // write that value into model.Id.
            return base.Update(model);
        }

        /// <summary>
        /// Sixteen columns in total. The C# names differ from several column names: bkID holds
        /// StringId, bkInhaber holds Kontoinhaber, onlinebankingid holds Benutzerkennung and
        /// CreditorId holds GläubigerId.
        /// </summary>
        protected override List<TabField> _GetFields()
        {
            var result = new List<TabField>()
            {
                new TabField(
                    "Id", DbType.Int64, true, true, true), 
                new TabField(
                    "bkID", DbType.String),                 
                new TabField(
                    "bkBLZ", DbType.String), 
                new TabField(
                    "bkKonto", DbType.String), 
                new TabField(
                    "Bic", DbType.String), 
                new TabField(
                    "Iban", DbType.String), 
                new TabField(
                    "bkBank", DbType.String), 
                new TabField(
                    "bkInhaber", DbType.String), 
                new TabField(
                    "Onlinebanking", DbType.Int32), 
                new TabField(
                    "onlinebankingid", DbType.String),
                new TabField(
                    "bkParentID", DbType.String),
                new TabField(
                    "Virtual", DbType.Boolean),
                new TabField(
                "bkSaldo", DbType.Double),
                new TabField(
                "CreditorId", DbType.String),
                new TabField(
                "Sammelimport", DbType.Boolean),
                new TabField(
                "IstVerwalterBankkonto", DbType.Boolean)
            };
            return result;
        }

        /// <summary>
        /// wandelt ein Bankkonto in ein Objektarray um, um es in die Datenbank schreiben zu können 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override object[] _ItemToValues(Bankkonto2018 item)
        {
            // Positions must match _GetFields. Id is an int although the column type is Int64.
            var result = new object[]
            {
                 item.Id, item.StringId, item.Blz, item.Kontonummer, item.Bic, 
                 item.Iban, item.Institut, item.Kontoinhaber, item.Onlinebanking, 
                 item.Benutzerkennung, item.ParentId, item.Virtual, item.Saldo, 
                 item.GläubigerId, item.Sammelimport, item.IstVerwalterBankkonto
            };
            return result;
        }

        /// <summary>
        /// wandelt ein Objektarray, das man von einem Reader der Datenbank erhält, in ein Bankkonto um
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        protected override Bankkonto2018 _ValuesToItem(object[] values)
        {
            var result = new Bankkonto2018();

            int i = 0;
            
            // The value is converted with DbTools.GetInt even though the field is declared Int64.
            result.Id = DbTools.GetInt(values[i++]);
            result.StringId = DbTools.GetString(values[i++]);
            result.Blz = DbTools.GetString(values[i++]);
            result.Kontonummer = DbTools.GetString(values[i++]);
            result.Bic = DbTools.GetString(values[i++]);
            result.Iban = DbTools.GetString(values[i++]);
            result.Institut = DbTools.GetString(values[i++]);
            result.Kontoinhaber = DbTools.GetString(values[i++]);
            // A NULL Onlinebanking value is read as 0.
            result.Onlinebanking = DbTools.GetIntNullable(values[i++]) ?? 0;
            result.Benutzerkennung = DbTools.GetString(values[i++]);
            result.ParentId = DbTools.GetString(values[i++]);
            result.Virtual = DbTools.GetBoolean(values[i++]);
            result.Saldo = DbTools.GetDouble(values[i++]);
            result.GläubigerId = DbTools.GetString(values[i++]);
            result.Sammelimport = DbTools.GetBoolean(values[i++]);
            result.IstVerwalterBankkonto = DbTools.GetBoolean(values[i++]);
            
            return result;
        }

        protected override string _GetTabName()
        {
            return "BankKonten";
        }
    }
}
