/*
 * Maps accounting entries (Buchung) to the Buchungen table. It offers queries by account,
 * building, bank account and period, plus static balance helpers over lists already in memory.
 * Each query adds a WHERE clause to the select text from _getSelectSQL and passes it to Select,
 * and some filters, such as periods, then run in memory. When cancelled entries are wanted,
 * FillStornos adds a counter-entry for each of them. The column list in _GetFields, the array in
 * _ItemToValues and the reads in _ValuesToItem share one order, so a new column must go at the
 * same position in all three.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DDBAC.Net.FinTS;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Extensions;
using Lib.Model;

namespace Lib.Manager
{
	public class BuchungenManager : BaseManager<Buchung>
	{
		public BuchungenManager(Database db)
			: base(db)
		{ }


		/// <summary>
		/// For a new entry, a non-zero result from base.Update is taken as the generated key and
		/// written to model.Id; for any other edit state the Id is left as it is.
		/// </summary>
		public override int Update(Buchung model)
		{
			var result = base.Update(model);

			if (result != 0 && model.EditState == EditState.New)
				model.Id = result;

			return result;
		}


		/// <summary>
		/// Returns a new list holding every input entry plus, for each cancelled entry whose text
		/// does not start with "STORNO", the entry from GetStornoBuchung; a null from it adds
		/// nothing, and the input list itself is not changed.
		/// </summary>
		private static List<Buchung> FillStornos(List<Buchung> buchungen)
		{
			var resultList = new List<Buchung>();
			resultList.AddRange(buchungen);

			foreach (var storniert in buchungen.FindAll(x => x.Storniert && !x.Buchungstext.StartsWithEx("STORNO")))
			{
				var storno = storniert.GetStornoBuchung();
				if (storno != null)
					resultList.Add(storno);
			}

			return resultList;
		}


		[NotNull]
		public List<Buchung> SelectNichtStornierte()
		{
			var sql = _getSelectSQL();
			sql += " WHERE Storniert=False";

			return Select(sql);
		}


		/// <summary>
		/// The SQL narrows by Umlagekonto, text and non-cancelled state; Find then also requires an
		/// exact Buchungsdatum match including time of day, Beleg "SALDO", no claim and type
		/// Ausgabe, and returns the first such entry or null.
		/// </summary>
		public Buchung SelectAnfangsbestandBuchungByUmlage(int umlageId, DateTime dateTime)
		{
			var sql = _getSelectSQL();
			sql = string.Format("{0} WHERE UmlagekontoId={1} AND Buchungstext = '{2}' AND Storniert=False", sql, umlageId, Buchung.AutomaticAnfangsstandText);
			return Select(sql).Find(x => x != null && (x.Buchungsdatum == dateTime && x.Beleg == "SALDO" && x.Buchungstext == Buchung.AutomaticAnfangsstandText && !x.IstForderung && x.Buchungstyp == Buchungstyp.Ausgabe));
		}


		[NotNull]
		public List<Buchung> SelectByBank(int bankkontoId)
		{
			var sql = _getSelectSQL();
			sql = string.Format("{0} WHERE BankkontoId={1} AND Storniert=False", sql, bankkontoId);

			return Select(sql);
		}


		/// <summary>
		/// Unlike SelectByBank, cancelled entries count here too, so an account whose entries are
		/// all cancelled still reports true.
		/// </summary>
		public bool BankbuchungenExistieren(int bankkontoId)
		{
			var sql = _getSelectSQL();
			sql = string.Format("{0} WHERE BankkontoId={1}", sql, bankkontoId);

			return (Select(sql).Count > 0);
		}


		/// <summary>
		/// Cancelled entries count as well, and all matching rows are loaded only to test whether
		/// any exist.
		/// </summary>
		public bool BuchungenMitBuchungszielExistieren(int buchungszielId)
		{
			var sql = _getSelectSQL();
			sql = string.Format("{0} WHERE BuchungszielId={1}", sql, buchungszielId);

			return (Select(sql).Count > 0);
		}


		[NotNull]
		public List<Buchung> SelectByKonto(BuchungskontoType kontoType, int kontoId, bool nichtStornierte)
		{
			var sql = _getSelectSQL();
			var fieldname = GetFieldName(kontoType);
			sql = string.Format("{0} WHERE {1} ={2}", sql, fieldname, kontoId);

			var liste = Select(sql);
			// With nichtStornierte the cancelled rows are dropped after loading; otherwise they
			// stay and their counter-entries are added, so the list can be longer than the rows
			// read.
			if (nichtStornierte)
				liste = liste.FindAll(x => !x.Storniert);
			else
				liste = FillStornos(liste);
				
			return liste;
		}


		/// <summary>
		/// Sets the text of every entry of the account, cancelled ones included, to 'xxx' and
		/// returns the value of Database.Execute.
		/// </summary>
		public int BuchungenVerfremden(BuchungskontoType kontoType, int kontoId)
		{
			var fieldname = GetFieldName(kontoType);
			var sql = $"UPDATE Buchungen SET Buchungstext = 'xxx' WHERE {fieldname} = {kontoId}";

			return Database.Execute(sql);
		}


		public double GetBuchungssummeByKonto(BuchungskontoType kontoType, int kontoId)
		{
			// Only non-cancelled entries with IstZahlung are summed, and Betrag is added as
			// stored, without the minus sign that GetSaldo gives to Ausgabe entries.
			var buchungen = new BuchungenManager(Database).SelectByKonto(kontoType, kontoId, true);
			return buchungen.FindAll(x => x != null && x.IstZahlung).Sum(x => x.Betrag);
		}


		public bool EsGibtNichtStornierteBuchungenByKonto(BuchungskontoType kontoType, int kontoId)
		{
			var sql = _getSelectSQL();
			// String.Replace changes every "SELECT" in the text, so at most one row is fetched;
			// only whether a row exists matters.
			sql = sql.Replace("SELECT", "SELECT TOP 1");
			var fieldname = GetFieldName(kontoType);
			sql = string.Format("{0} WHERE {1} ={2}", sql, fieldname, kontoId);
			sql += " AND Storniert=False";

			return (Select(sql).Count > 0);
		}


		[NotNull]
		public List<Buchung> SelectByKontoUndPeriode(BuchungskontoType kontoType, int kontoId, [NotNull] Periode periode)
		{
			var sql = _getSelectSQL();
			var fieldname = GetFieldName(kontoType);
			sql = string.Format("{0} WHERE {1} ={2}", sql, fieldname, kontoId);
			// Both period bounds are inclusive, cancelled entries are removed in memory, and no
			// counter-entries are added.
			return Select(sql).FindAll(x => x.Buchungsdatum <= periode.Bis && x.Buchungsdatum >= periode.Von && !x.Storniert);
		}


		/// <summary>
		/// Only owner, tenant and Umlagekonto map to a column; any other account type throws.
		/// </summary>
		private string GetFieldName(BuchungskontoType kontoType)
		{
			switch (kontoType)
			{
				case BuchungskontoType.Eigentümer:
					return "EigentümerId";
				case BuchungskontoType.Mieter:
					return "MieterId";
				case BuchungskontoType.Umlagekonto:
					return "UmlagekontoId";
				default:
					throw new ApplicationException($"Buchungenmanager.GetFieldName: KontoTyp=={kontoType} wird nicht behandelt!");
			}
		}


		[NotNull]
		public List<Buchung> SelectByGebäude(int gebäudeId, bool nichtStorniert)
		{
			var sql = _getSelectSQL();
			sql = string.Format("{0} WHERE GebäudeId={1}", sql, gebäudeId);

			// With nichtStorniert the database drops cancelled rows; otherwise all rows are loaded
			// and FillStornos adds their counter-entries.
			if (nichtStorniert)
				sql += " AND Storniert=False";

			var result = Select(sql);
			if (!nichtStorniert)
				result = FillStornos(result);

			return result;
		}


		[NotNull]
		public List<Buchung> SelectByGebäude(int gebäudeId, [NotNull] Periode periode, bool nichtStorniert = false)
		{
			// This overload filters on Buchungsdatum.
			return SelectByGebäude(gebäudeId, periode, nichtStorniert, true);
		}


		[NotNull]
		public List<Buchung> SelectByGebäude(int gebäudeId, [NotNull] Periode periode, bool nichtStorniert, bool nachBuchungsdatum)
		{
			Logger.Log("BuchungenManager.SelectByGebäude()");

			var buchungen = SelectByGebäude(gebäudeId, nichtStorniert);
			// The period, inclusive at both ends, is checked against Buchungsdatum or, when
			// nachBuchungsdatum is false, against Erfassungsdatum; counter-entries added by
			// FillStornos are filtered by the same date.
			if (nachBuchungsdatum)
				buchungen = buchungen.FindAll(x => x != null && x.Buchungsdatum <= periode.Bis && x.Buchungsdatum >= periode.Von);
			else
				buchungen = buchungen.FindAll(x => x != null && x.Erfassungsdatum <= periode.Bis && x.Erfassungsdatum >= periode.Von);

			return buchungen;
		}


		public bool BelegExistiert(int gebäudeId, string beleg)
		{
			var sql = _getSelectSQL();
			// Single quotes in beleg are doubled so that the value stays one SQL string literal.
			sql = string.Format("{0} WHERE GebäudeId={1} AND Beleg='{2}'", sql, gebäudeId, beleg?.Replace("'", "''"));

			return Select(sql).Count > 0;
		}


		public static List<Buchung> FiltereSaldoBuchungenRaus(List<Buchung> buchungen, Periode periode)
		{
			// An entry is dropped when its Beleg is "SALDO" and its Buchungsdatum equals
			// periode.Bis exactly, or when IstJahresabschlussForderungNk is set; a "SALDO" entry
			// on any other day is kept.
			return buchungen.FindAll(x => x.Beleg != "SALDO" || x.Buchungsdatum != periode.Bis).FindAll(x => !x.IstJahresabschlussForderungNk);
		}


		/// <summary>
		/// Builds a new list of ShallowCopy results in input order.
		/// </summary>
		public static List<Buchung> GetBuchungskopien(List<Buchung> buchungen)
		{
			var result = new List<Buchung>();

			foreach (var buchung in buchungen)
			{
				result.Add(buchung.ShallowCopy());
			}

			return result;
		}


		public static double GetSaldo([NotNull] List<Buchung> buchungen)
		{
			// Ausgabe amounts count as negative, every other type as positive, and null entries as
			// zero; for example, an Einnahme of 100 and an Ausgabe of 30 give 70.
			return buchungen.Sum(buchung => buchung?.Buchungstyp == Buchungstyp.Ausgabe ? -buchung.Betrag : buchung?.Betrag ?? 0);
		}


		public static double GetSaldoAm(List<Buchung> buchungen, int kontoId, DateTime date)
		{
			// GetStartsaldo keeps only entries strictly before its date, so moving the bound one
			// day on also takes in the entries captured on date itself when date is at midnight.
			return GetStartsaldo(buchungen, kontoId, date.AddDays(1));
		}


		public static double GetStartsaldo(List<Buchung> buchungen, int kontoId, DateTime date)
		{
			if (buchungen == null)
				throw new ArgumentNullException(nameof(buchungen));

			// Filters by bank account and non-cancelled state, and compares Erfassungsdatum rather
			// than Buchungsdatum.
			return GetSaldo(buchungen.FindAll(x => x.BankkontoId == kontoId && !x.Storniert && x.Erfassungsdatum < date));
		}


		/// <summary>
		/// The position of each field here fixes the index of its value in _ItemToValues and
		/// _ValuesToItem.
		/// </summary>
		protected override List<TabField> _GetFields()
		{
			var result = new List<TabField>();
			result.Add(new TabField("Id", DbType.Int32, true, true, true));
			result.Add(new TabField("GebäudeId", DbType.Int32));
			result.Add(new TabField("MieterId", DbType.Int32));
			result.Add(new TabField("EigentümerId", DbType.Int32));
			result.Add(new TabField("UmlagekontoId", DbType.Int32));
			result.Add(new TabField("BankkontoId", DbType.Int32));
			result.Add(new TabField("GebäudekontoId", DbType.Int32));
			result.Add(new TabField("BuchungszielId", DbType.Int32));
			result.Add(new TabField("Buchungsdatum", DbType.DateTime));
			result.Add(new TabField("Erfassungsdatum", DbType.DateTime));
			result.Add(new TabField("Betrag", DbType.Double));
			result.Add(new TabField("Gesamtbetrag", DbType.Double));
			result.Add(new TabField("Menge", DbType.Double));
			result.Add(new TabField("Buchungstext", DbType.String));
			result.Add(new TabField("Buchungstyp", DbType.Int32));
			result.Add(new TabField("Einnahmeart", DbType.Int32));
			result.Add(new TabField("EinnahmeartSonderumlage", DbType.Int32));
			result.Add(new TabField("Beleg", DbType.String));
			result.Add(new TabField("IstForderung", DbType.Boolean));
			result.Add(new TabField("HndType", DbType.Int32));
			result.Add(new TabField("HndValue", DbType.Double));
			result.Add(new TabField("Storniert", DbType.Boolean));
			return result;
		}


		protected override object[] _ItemToValues([NotNull] Buchung item)
		{
			// Einnahmeart Sonstiges is written as NULL, and EinnahmeartSonderumlage is written
			// only when Einnahmeart is Sonderumlage and the value itself is not Sonstiges;
			// otherwise it is NULL too.
			return new object[]
				{
					item.Id,
					item.GebäudeId,
					item.MieterId,
					item.EigentümerId,
					item.UmlagekontoId,
					item.BankkontoId,
					item.GebäudekontoId,
					item.BuchungszielId,
					item.Buchungsdatum,
					item.Erfassungsdatum,
					item.Betrag,
					item.Gesamtbetrag,
					item.Menge,
					item.Buchungstext,
					(int)item.Buchungstyp,
					(int?)(item.Einnahmeart == EinnahmeArt.Sonstiges ? null : (EinnahmeArt?)item.Einnahmeart),
					(int?)(item.EinnahmeartSonderumlage == EinnahmeArt.Sonstiges || item.Einnahmeart != EinnahmeArt.Sonderumlage ? null : (EinnahmeArt?)item.EinnahmeartSonderumlage),
					item.Beleg,
					item.IstForderung,
					item.HndType,
					item.HndValue,
					item.Storniert
				};
		}


		protected override Buchung _ValuesToItem([NotNull] object[] values)
		{
			var result = new Buchung();

			var i = 0;
			result.Id = DbTools.GetInt(values[i++]);
			result.GebäudeId = DbTools.GetInt(values[i++]);
			result.MieterId = DbTools.GetIntNullable(values[i++]);
			result.EigentümerId = DbTools.GetIntNullable(values[i++]);
			result.UmlagekontoId = DbTools.GetIntNullable(values[i++]);
			result.BankkontoId = DbTools.GetIntNullable(values[i++]);
			result.GebäudekontoId = DbTools.GetIntNullable(values[i++]);
			result.BuchungszielId = DbTools.GetIntNullable(values[i++]);
			result.Buchungsdatum = DbTools.GetDateTime(values[i++]);
			result.Erfassungsdatum = DbTools.GetDateTime(values[i++]);
			result.Betrag = DbTools.GetDouble(values[i++]);
			result.Gesamtbetrag = DbTools.GetDoubleNullable(values[i++]);
			result.Menge = DbTools.GetDouble(values[i++]);
			result.Buchungstext = DbTools.GetString(values[i++]);
			result.Buchungstyp = (Buchungstyp)DbTools.GetInt(values[i++]);
			// A NULL column becomes (EinnahmeArt)-1, not Sonstiges.
			result.Einnahmeart = (EinnahmeArt)(DbTools.GetIntNullable(values[i++]) ?? -1);
			result.EinnahmeartSonderumlage = (EinnahmeArt)(DbTools.GetIntNullable(values[i++]) ?? -1);
			result.Beleg = DbTools.GetString(values[i++]);
			result.IstForderung = DbTools.GetBoolean(values[i++]);
			result.HndType = DbTools.GetInt(values[i++]);
			result.HndValue = DbTools.GetDoubleNullable(values[i++]);
			// The last value is read without advancing i.
			result.Storniert = DbTools.GetBoolean(values[i]);
			return result;
		}


		protected override string _GetTabName()
		{
			return "Buchungen";
		}
	}
}
