/*
 * Maps Gebaude2016 records to and from rows of the Gebäude table. _GetFields, _ItemToValues and
 * _ValuesToItem describe the same 27 columns by position, so the base manager can pair each value
 * with its column. Adding, removing or reordering an entry in one of these lists needs the same
 * change in the other two. Update gives new records a GUID string id before passing them to the
 * base class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lib.Enums;
using Lib.Model;

#nullable disable

namespace Lib.DB.Update._2016
{
	public class GebaudeManager2016 : BaseManager2016<Gebaude2016>
	{
		public GebaudeManager2016(Database db) : base(db)
		{ }

		/// <summary>
		/// Only new records with no StringId get a fresh GUID, so existing ids and ids set by the
		/// caller are kept.
		/// </summary>
		public override int Update(Gebaude2016 model)
		{
			if (model.EditState == EditState.New && string.IsNullOrEmpty(model.StringId))
			{
				model.StringId = Guid.NewGuid().ToString();
			}
			return base.Update(model);
		}

		/// <summary>
		/// Several column names differ from the properties they feed: GnrExtern holds Nummer,
		/// Azvon/Azbis hold the Nk period, AZ2von/AZ2bis hold the Hk period, and bkID holds
		/// BankkontoId.
		/// </summary>
		protected override List<TabField> _GetFields()
		{
			return new List<TabField>
			{
				new TabField("Id", DbType.Int64, true, true, true),
				new TabField("GebId", DbType.String, true, false, true),
				new TabField("GnrExtern", DbType.String),
				new TabField("Bezeichnung", DbType.String),
				new TabField("Strasse", DbType.String),
				new TabField("Plz", DbType.String),
				new TabField("Ort", DbType.String),
				new TabField("DiffAbrZeiträume", DbType.Boolean),
				new TabField("Heizkostenabrechnung", DbType.Byte),
				new TabField("Azvon", DbType.DateTime),
				new TabField("Azbis", DbType.DateTime),
				new TabField("AZ2von", DbType.DateTime),
				new TabField("AZ2bis", DbType.DateTime),
				new TabField("RuecklagenKontoId", DbType.String),
				new TabField("RuecklagenSaldo", DbType.Double),
				new TabField("PrintKontenentwicklung", DbType.Boolean),
				new TabField("AppName", DbType.String),
				new TabField("bkID", DbType.String),
				new TabField("AZvonVorjahr", DbType.DateTime),
				new TabField("AZbisVorjahr", DbType.DateTime),
				new TabField("AZ2vonVorjahr", DbType.DateTime),
				new TabField("AZ2bisVorjahr", DbType.DateTime),
				new TabField("Heizwert", DbType.Double),
				new TabField("Brauchwassertemperatur", DbType.Double),
				new TabField("Brauchwasser", DbType.Int32),
				new TabField("Baujahr", DbType.Int32),
				new TabField("Notiz", DbType.String)
			};
		}

		protected override object[] _ItemToValues(Gebaude2016 item)
		{
			return new object[]
			{
				item.Id,
				item.StringId,
				item.Nummer,
				item.Bezeichnung,
				item.Strasse,
				item.Plz,
				item.Ort,
				item.DiffAbrZeitraume,
				item.HeizkostenabrechnungTyp,
				item.PeriodeVonNk,
				item.PeriodeBisNk,
				item.PeriodeVonHk,
				item.PeriodeBisHk,
				item.RuecklagenkontoId,
				item.RuecklagenSaldo,
				item.PrintKontenentwicklung,
				item.AppName,
				item.BankkontoId,
				item.PeriodeVonNkVorjahr,
				item.PeriodeBisNkVorjahr,
				item.PeriodeVonHkVorjahr,
				item.PeriodeBisHkVorjahr,
				item.Heizwert,
				item.Brauchwassertemperatur,
				item.Brauchwasser,
				item.Baujahr,
				item.Notiz
			};
		}

		/// <summary>
		/// Values are read strictly in column order through the running index i; the last read uses
		/// i without incrementing it.
		/// </summary>
		protected override Gebaude2016 _ValuesToItem(object[] values)
		{
			var i = 0;
			// The Nk period is captured in these locals inside the initializer, which runs in
			// order, so the Hk period can fall back to it. For example, a row with AZ2von null and
			// Azvon set gets a PeriodeVonHk equal to its PeriodeVonNk.
			DateTime periodeVonNk, periodeBisNk;
			// A null Baujahr becomes 1900 and a null RuecklagenSaldo stays null. The
			// Heizkostenabrechnung column is declared as Byte but is read as an int and cast to
			// Abrechnungsart.
			var result = new Gebaude2016
			{
				Id = DbTools.GetInt(values[i++]),
				StringId = DbTools.GetString(values[i++]),
				Nummer = DbTools.GetString(values[i++]),
				Bezeichnung = DbTools.GetString(values[i++]),
				Strasse = DbTools.GetString(values[i++]),
				Plz = DbTools.GetString(values[i++]),
				Ort = DbTools.GetString(values[i++]),
				DiffAbrZeitraume = DbTools.GetBoolean(values[i++]),
				HeizkostenabrechnungTyp = (Abrechnungsart)DbTools.GetInt(values[i++]),
				PeriodeVonNk = periodeVonNk = DbTools.GetDateTime(values[i++]),
				PeriodeBisNk = periodeBisNk = DbTools.GetDateTime(values[i++]),
				PeriodeVonHk = DbTools.GetDateTimeNullable(values[i++]) ?? periodeVonNk,
				PeriodeBisHk = DbTools.GetDateTimeNullable(values[i++]) ?? periodeBisNk,
				RuecklagenkontoId = DbTools.GetString(values[i++]),
				RuecklagenSaldo = DbTools.GetDoubleNullable(values[i++]),
				PrintKontenentwicklung = DbTools.GetBoolean(values[i++]),
				AppName = DbTools.GetString(values[i++]),
				BankkontoId = DbTools.GetString(values[i++]),
				PeriodeVonNkVorjahr = DbTools.GetDateTime(values[i++]),
				PeriodeBisNkVorjahr = DbTools.GetDateTime(values[i++]),
				PeriodeVonHkVorjahr = DbTools.GetDateTimeNullable(values[i++]),
				PeriodeBisHkVorjahr = DbTools.GetDateTimeNullable(values[i++]),
				Heizwert = DbTools.GetDouble(values[i++]),
				Brauchwassertemperatur = DbTools.GetDouble(values[i++]),
				Brauchwasser = DbTools.GetInt(values[i++]),
				Baujahr = DbTools.GetIntNullable(values[i++]) ?? 1900,
				Notiz = DbTools.GetString(values[i])
			};
			return result;
		}

		protected override string _GetTabName()
		{
			return "Gebäude";
		}
	}
}
