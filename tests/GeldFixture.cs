/*
 * Shared setup for the money tests. GeldTest switches the thread culture to de-DE in its
 * constructor and restores the earlier culture in Dispose, which xUnit calls after each test.
 * GeldFixture.Anlegen opens a fresh test database and saves the following through the managers: a
 * building with active periods and its main bank account, one flat, an address with its own
 * account, a tenant of the flat linked to that address, and one levy account. Each saved object is
 * kept, with its id, in a public field for the tests to use.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Tests
{
	/// <summary>
	/// The program runs on a German Windows: dates and amounts are read and written in de-DE. Each
	/// test of this area runs in that culture and gives the previous one back afterwards.
	/// </summary>
	public abstract class GeldTest : IDisposable
	{
		/// <summary>
		/// Field initializers run before the constructor body, so this captures the culture that
		/// was active before the switch.
		/// </summary>
		private readonly CultureInfo _kultur = Thread.CurrentThread.CurrentCulture;

		protected GeldTest()
		{
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
		}

		public void Dispose()
		{
			Thread.CurrentThread.CurrentCulture = _kultur;
		}
	}

	/// <summary>
	/// A building with one flat, a tenant and the building's bank account, saved through the
	/// managers the way the building, flat and tenant dialogs save them.
	/// </summary>
	public class GeldFixture
	{
		/// <summary>
		/// IBAN of the building's account. Tests reuse it to provoke a duplicate IBAN and as the
		/// IBAN of imported statements.
		/// </summary>
		public const string Iban = "DE89370400440532013000";
		/// <summary>
		/// IBAN of the tenant's own account. Statement lines and booking rules match the tenant by
		/// this value.
		/// </summary>
		public const string MieterIban = "DE02120300000000202051";
		public const string GläubigerId = "DE98ZZZ09999999999";

		public Database Db;
		public string Ordner;
		public Gebäude Gebäude;
		public Bankkonto Bankkonto;
		public Bankkonto MieterBankkonto;
		public Wohnung Wohnung;
		public Mieter Mieter;
		public Adresse Adresse;
		public Umlagekonto Umlagekonto;

		public static GeldFixture Anlegen()
		{
			var pfad = TestDatenbank.Öffnen();
			// Ordner is the folder that holds the new test database file.
			var f = new GeldFixture { Db = Global.Database, Ordner = Path.GetDirectoryName(pfad) };
			var db = f.Db;
			f.Gebäude = Gebäude.GetNewGebäude();
			f.Gebäude.Nummer = "1";
			f.Gebäude.Bezeichnung = "Lindenweg 3";
			f.Gebäude.Baujahr = 1990;
			// Saving assigns the Id that the periods, accounts, flat and levy account below refer
			// to.
			new GebäudenManager(db).Update(f.Gebäude);
			var perioden = new AbrechnungsperiodenManager(db);
			// One active period is saved for each of the two heizung values, false and true.
			foreach (var heizung in new[] { false, true })
			{
				var p = Abrechnungsperiode.GetNewAbrechnungsperiodeAktuell(f.Gebäude.Id, heizung);
				p.IstAktiv = true;
				perioden.Update(p);
			}
			f.Bankkonto = new Bankkonto { Kontoinhaber = "WEG Lindenweg 3", Iban = Iban, Bic = "COBADEFFXXX", Institut = "Commerzbank", GläubigerId = GläubigerId, Onlinebanking = true };
			new BankkontenManager(db).Update(f.Bankkonto);
			// Links the bank account to the building as its main account of type Gebäude.
			new GebäudekontenManager(db).Update(new Gebäudekonto { GebäudeId = f.Gebäude.Id, BankkontoId = f.Bankkonto.Id, Bezeichnung = "Girokonto", Typ = GebäudekontoTyp.Gebäude, Hauptkonto = true });
			// Flat and tenant both run from the year 2000 to 3000, so every date used in the tests
			// falls inside.
			f.Wohnung = new Wohnung { GebäudeId = f.Gebäude.Id, ObjekttypId = 1, EtageId = 2, Nummer = "1", Bezeichnung = "EG links", Von = new DateTime(2000, 1, 1), Bis = new DateTime(3000, 12, 31) };
			new WohnungenManager(db).Update(f.Wohnung);
			f.Adresse = new Adresse { AnredeId = 1, Vorname = "Anna", Nachname = "Schmidt", Strasse1 = "Lindenweg 3", Plz1 = "10115", Ort1 = "Berlin" };
			new AdressenManager(db).Update(f.Adresse);
			f.MieterBankkonto = new Bankkonto { AdresseId = f.Adresse.Id, Kontoinhaber = "Anna Schmidt", Iban = MieterIban, Bic = "BYLADEM1001" };
			new BankkontenManager(db).Update(f.MieterBankkonto);
			// A monthly payer with payment day 3 and payment month 1. The quarterly test overrides
			// the rhythm and the month.
			f.Mieter = new Mieter { WohnungId = f.Wohnung.Id, BankkontoId = f.MieterBankkonto.Id, ZahlungsartId = 3, Nummer = "M1", Von = new DateTime(2000, 1, 1), Bis = new DateTime(3000, 12, 31), Zahlungsweise = Zahlungsweise.Monatlich, Zahlungstag = 3, Zahlungsmonat = 1, Mahnwesen = true };
			new MieterManager(db).Update(f.Mieter);
			// Ties the tenant to the address through a MieterAdresse record.
			new MieteradressenManager(db).Update(new MieterAdresse { MieterId = f.Mieter.Id, AdresseId = f.Adresse.Id });
			f.Umlagekonto = Umlagekonto.GetNewKonto();
			f.Umlagekonto.GebäudeId = f.Gebäude.Id;
			f.Umlagekonto.Nummer = "10";
			f.Umlagekonto.Bezeichnung = "Grundsteuer";
			new UmlagekontenManager(db).Update(f.Umlagekonto);
			return f;
		}
	}
}
