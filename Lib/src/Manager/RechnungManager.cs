/*
 * Maps invoice records between the Rechnungen table and Rechnung objects on top of BaseManager.
 * BaseManager receives the table name, the column list and two positional converters from this
 * class. _GetFields, _ItemToValues and _ValuesToItem must list the same 21 columns in the same
 * order, because values travel as plain object arrays matched only by position. SelectByGebäude is
 * the one custom query: it appends a WHERE clause to the base select statement and hands the text
 * to the inherited Select.
 */
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Lib.DB;
using Lib.Model;

namespace Lib.Manager
{
    public class RechnungManager : BaseManager<Rechnung>
    {
        public RechnungManager(Database db)
            : base(db)
        {
        }

        /// <summary>
        /// Returns the invoices of one building. Because the id is an int, formatting it into the
        /// SQL text can only produce digits and an optional minus sign. For gebäudeId 12 the
        /// statement ends in "WHERE GebäudeId=12".
        /// </summary>
        public List<Rechnung> SelectByGebäude(int gebäudeId)
        {
            var sql = _getSelectSQL();

            sql = string.Format("{0} WHERE GebäudeId={1}", sql, gebäudeId);

            return Select(sql);
        }

        /// <summary>
        /// The first entry is the Id key, and its three flags are set only here; every other column
        /// uses the short constructor. Adding a column means adding it at the matching position in
        /// both converters below.
        /// </summary>
        protected override List<TabField> _GetFields()
        {
            return new List<TabField>
            {
                new TabField("Id", DbType.Int32, true, true, true),
                new TabField("GebäudeId", DbType.Int32),
                new TabField("UmlagekontoId", DbType.Int32),
                new TabField("BuchungsvorlageId", DbType.Int32),
                new TabField("ImZahlungsverkehrSelektiert", DbType.Boolean),
                new TabField("Betrag", DbType.Double),
                new TabField("Empfänger", DbType.String),
                new TabField("Verwendungszweck1", DbType.String),
                new TabField("Verwendungszweck2", DbType.String),
                new TabField("Institut", DbType.String),
                new TabField("Blz", DbType.String),
                new TabField("Kontonummer", DbType.String),
                new TabField("Bic", DbType.String),
                new TabField("Iban", DbType.String),
                new TabField("FälligAm", DbType.DateTime),
                new TabField("Buchungstext", DbType.String),
                new TabField("Menge", DbType.Double),
                new TabField("Lieferant", DbType.String),
                new TabField("Beleg", DbType.String),
                new TabField("HndType", DbType.Int32),
                new TabField("HndValue", DbType.Double)
            };
        }

        /// <summary>
        /// The Zahlungsverkehr property is written to the ImZahlungsverkehrSelektiert column, the
        /// fifth position. HndType is cast to int so the enum is stored as its number.
        /// </summary>
        protected override object[] _ItemToValues(Rechnung item)
        {
            return new object[]
            {
                item.Id,
                item.GebäudeId,
                item.UmlagekontoId,
                item.BuchungsvorlageId,
                item.Zahlungsverkehr,
                item.Betrag,
                item.Empfänger,
                item.Verwendungszweck1,
                item.Verwendungszweck2,
                item.Institut,
                item.Blz,
                item.Kontonummer,
                item.Bic,
                item.Iban,
                item.FälligAm,
                item.Buchungstext,
                item.Menge,
                item.Lieferant,
                item.Beleg,
                (int) item.HndType,
                item.HndValue
            };
        }

        protected override Rechnung _ValuesToItem(object[] values)
        {
            var item = new Rechnung();
            // cnt walks the array in column order. The last read uses values[cnt] without
            // incrementing because nothing follows it.
            var cnt = 0;

            item.Id = DbTools.GetInt(values[cnt++]);
            item.GebäudeId = DbTools.GetInt(values[cnt++]);
            // UmlagekontoId, BuchungsvorlageId and HndValue are read with the nullable helpers, so
            // a database null stays null instead of becoming a default number.
            item.UmlagekontoId = DbTools.GetIntNullable(values[cnt++]);
            item.BuchungsvorlageId = DbTools.GetIntNullable(values[cnt++]);
            item.Zahlungsverkehr = DbTools.GetBoolean(values[cnt++]);
            item.Betrag = DbTools.GetDouble(values[cnt++]);
            item.Empfänger = DbTools.GetString(values[cnt++]);
            item.Verwendungszweck1 = DbTools.GetString(values[cnt++]);
            item.Verwendungszweck2 = DbTools.GetString(values[cnt++]);
            item.Institut = DbTools.GetString(values[cnt++]);
            item.Blz = DbTools.GetString(values[cnt++]);
            item.Kontonummer = DbTools.GetString(values[cnt++]);
            item.Bic = DbTools.GetString(values[cnt++]);
            item.Iban = DbTools.GetString(values[cnt++]);
            item.FälligAm = DbTools.GetDateTime(values[cnt++]);
            item.Buchungstext = DbTools.GetString(values[cnt++]);
            item.Menge = DbTools.GetDouble(values[cnt++]);
            item.Lieferant = DbTools.GetString(values[cnt++]);
            item.Beleg = DbTools.GetString(values[cnt++]);
            // The stored number is cast back to the HndType enum, mirroring the int cast in
            // _ItemToValues.
            item.HndType = (Enums.HndType)DbTools.GetInt(values[cnt++]);
            item.HndValue = DbTools.GetDoubleNullable(values[cnt]);

            return item;
        }

        protected override string _GetTabName()
        {
            return "Rechnungen";
        }
    }
}
