/*
 * Maps rows of the Kontoauszugpositionen table to KontoauszugPosition objects through BaseManager
 * and adds two ways to narrow down statement lines. SelectByKontoauszug filters in SQL by
 * statement id, while the static StatementsAufPeriodeBegrenzen filters an already loaded list by
 * booking date. The twelve columns in _GetFields, _ItemToValues and _ValuesToItem are matched by
 * position.
 */
#region using

using Lib.DB;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;

#endregion

namespace Lib.Manager
{
    public class KontoauszugpositionManager : BaseManager<KontoauszugPosition>
    {
        #region Constructors
        public KontoauszugpositionManager(Database db) : base(db)
        {
        }
        #endregion // Constructors

        /// <summary>
        /// Keeps entries whose Buchungsdatum day lies between von and bis, both ends inclusive.
        /// Times are dropped from all three values, so a booking late in the evening on the bis day
        /// still counts. For a null entry, x?.Buchungsdatum.Date is null, the comparison is false
        /// and the entry is dropped. FindAll returns a new list.
        /// </summary>
        [NotNull]
        public static List<KontoauszugPosition> StatementsAufPeriodeBegrenzen([NotNull]List<KontoauszugPosition> list, DateTime von, DateTime bis)
        {
            return list.FindAll(x => x?.Buchungsdatum.Date >= von.Date && x.Buchungsdatum.Date <= bis.Date);
        }

        /// <summary>
        /// accountId is an int and is formatted directly into the filter on KontoauszugId, giving
        /// e.g. WHERE KontoauszugId=42.
        /// </summary>
        [NotNull]
        public List<KontoauszugPosition> SelectByKontoauszug(int accountId)
        {
            string sql = _getSelectSQL();
            sql = $"{sql} WHERE KontoauszugId={accountId}";
            return Select(sql);
        }

        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true, true),
                new TabField("KontoauszugId", DbType.Int32),
                new TabField("Buchungsdatum", DbType.DateTime),
                new TabField("Zahlungsdatum", DbType.DateTime),
                new TabField("Bic", DbType.String),
                new TabField("Iban", DbType.String),
                new TabField("Inhaber", DbType.String),
                new TabField("Betrag", DbType.Double),
                new TabField("Verwendungszweck", DbType.String),
                new TabField("Gebucht", DbType.Boolean),
                new TabField("BusinessCode", DbType.Int32),
                new TabField("BusinessText", DbType.String)
            };
        }

        protected override object[] _ItemToValues([NotNull]KontoauszugPosition item)
        {
            return new object[]
            {
                item.Id,
                item.KontoauszugId,
                item.Buchungsdatum,
                item.Zahlungsdatum,
                item.Bic,
                item.Iban,
                item.Inhaber,
                item.Betrag,
                item.Verwendungszweck,
                item.Gebucht,
                item.BusinessCode,
                item.BusinessText
            };
        }

        protected override KontoauszugPosition _ValuesToItem([NotNull]object[] values)
        {
            KontoauszugPosition item = new KontoauszugPosition();
            int i = 0;
            item.Id = DbTools.GetInt(values[i++]);
            item.KontoauszugId = DbTools.GetInt(values[i++]);
            item.Buchungsdatum = DbTools.GetDateTime(values[i++]);
            item.Zahlungsdatum = DbTools.GetDateTime(values[i++]);
            item.Bic = DbTools.GetString(values[i++]);
            item.Iban = DbTools.GetString(values[i++]);
            item.Inhaber = DbTools.GetString(values[i++]);
            // A null Betrag in the database becomes 0.
            item.Betrag = DbTools.GetDoubleNullable(values[i++]).GetValueOrDefault();
            item.Verwendungszweck = DbTools.GetString(values[i++]);
            item.Gebucht = DbTools.GetBoolean(values[i++]);
            item.BusinessCode = DbTools.GetInt(values[i++]);
            item.BusinessText = DbTools.GetString(values[i]);
            return item;
        }

        protected override string _GetTabName()
        {
            return "Kontoauszugpositionen";
        }
    }
}
