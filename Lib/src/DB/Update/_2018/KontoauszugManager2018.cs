/*
 * Maps Kontoauszug2018 to the Account table, whose columns have English names. The string Id comes
 * first and is the key for update and delete. Both conversion methods use the same eleven
 * positions.
 */
using System.Collections.Generic;
using System.Text;
using Lib.Model;
using System.Data;
using System;
using Lib.Enums;

namespace Lib.DB.Update._2018
{
    class KontoauszugManager2018 : _2016.BaseManager2016<Kontoauszug2018>
    {
        public KontoauszugManager2018(Database db) : base(db)
        {
        }

        protected override List<TabField> _GetFields()
        {
            // Column to property pairs by position: BankId to Blz, AccountNo to KontoNr, DateLow
            // to Von, DateHigh to Bis, OldBalance and NewBalance to the two balances, Processed
            // and NotProcessed to the two counts.
            var result = new List<TabField>()
            {
                new TabField(
                    "Id", DbType.String, true, false, true), 
                new TabField(
                    "BankId", DbType.String),                 
                new TabField(
                    "AccountNo", DbType.String), 
                new TabField(
                    "DateLow", DbType.DateTime), 
                new TabField(
                    "DateHigh", DbType.DateTime), 
                new TabField(
                    "OldBalance", DbType.Double), 
                new TabField(
                    "NewBalance", DbType.Double), 
                new TabField(
                    "Processed", DbType.Int32), 
                new TabField(
                    "NotProcessed", DbType.Int32), 
                new TabField(
                    "Bic", DbType.String), 
                new TabField(
                    "Iban", DbType.String)
            };

            return result;
        }

        /// <summary>
        /// wandelt einen Kontoauszug in ein Objektarray um, um es in die Datenbank schreiben zu können 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override object[] _ItemToValues(Kontoauszug2018 item)
        {
            // Nullable balances and counts are passed as boxed values. An unset nullable becomes a
            // null reference in the array.
            var result = new object[]
            {
                item.Id, item.Blz, item.KontoNr, item.Von, item.Bis, item.KontostandAlt, item.KontostandNeu, item.Verarbeitet, item.NichtVerarbeitet, item.Bic, item.Iban
            };
            return result;
        }

        /// <summary>
        /// wandelt ein Objektarray, das man von einem Reader der Datenbank erhält, in einen Kontoauszug um
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        protected override Kontoauszug2018 _ValuesToItem(object[] values)
        {
            var result = new Kontoauszug2018();
            int i = 0;
            result.Id = DbTools.GetString(values[i++]);
            result.Blz = DbTools.GetString(values[i++]);
            result.KontoNr = DbTools.GetString(values[i++]);
            // The date columns go through DbTools.GetDateTime and so yield a non-nullable
            // DateTime.
            result.Von = DbTools.GetDateTime(values[i++]);
            result.Bis = DbTools.GetDateTime(values[i++]);
            // The balances and counts use the nullable readers, so a NULL column stays null
            // instead of becoming 0.
            result.KontostandAlt = DbTools.GetDoubleNullable(values[i++]);
            result.KontostandNeu = DbTools.GetDoubleNullable(values[i++]);
            result.Verarbeitet = DbTools.GetIntNullable(values[i++]);
            result.NichtVerarbeitet = DbTools.GetIntNullable(values[i++]);
            result.Bic = DbTools.GetString(values[i++]);
            result.Iban = DbTools.GetString(values[i]);
            return result;
        }

        protected override string _GetTabName()
        {
            // The table name is used unbracketed in every generated statement.
            return "Account";
        }
    }
}
