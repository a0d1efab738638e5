/*
 * Integration tests for the building accounts. AbrechnungGebäude opens the test database and
 * builds a building through the same view models the forms use, with two flats of 60 and 40 m² and
 * one owner each. The test classes then add tenants, bookings, meters and reserve payments through
 * its helpers. Each test runs one calculation object's DoWork (BwAbrechnung, HkAbrechnung,
 * HndAbrechnung, Wirtschaftsplan and others) and passes the object to the matching report task's
 * GetData, checking amounts to two decimals. Dates come from AbrechnungGebäude.Jahr, so expected
 * shares that depend on the length of the year are worked out at run time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib;
using Lib.Abrechnung;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using Lib.ViewModels.frmGebäude;
using Lib.ViewModels.frmUmlagekonto;
using Lib.ViewModels.frmWirtschaftsplan;
using Lib.ViewModels.frmFlat;
using Lib.ViewModels.Mieterhöhungsassistent;
using Lib.ViewModels.UmlagekontoAssistent;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Ein kleines Gebäude, angelegt wie die Formulare es tun: Gebäude mit Perioden, Kontenplan, zwei Wohnungen mit Eigentümern.
	/// </summary>
	public class AbrechnungGebäude
	{
		/// <summary>
		/// Reloaded from the database at the end of the constructor; every helper takes its Id for
		/// the records it writes.
		/// </summary>
		public Gebäude Gebäude;
		/// <summary>
		/// Main bank account of the building. Rücklage stays null until Rücklagekonto() is called,
		/// and Zahlung reads Rücklage.Id for reserve payments, so that call must come first.
		/// </summary>
		public Bankkonto Girokonto;
		public Gebäudekonto Rücklage;
		/// <summary>
		/// W1 has 60 m² and W2 has 40 m², so every split by area in these tests is 60:40 unless a
		/// test adds another key.
		/// </summary>
		public Wohnung W1, W2;
		public Eigentümer E1, E2;
		/// <summary>
		/// Taken once from today's date when the object is built. All booking dates and expected
		/// period starts derive from it, so the tests always run against the current year and the
		/// previous one.
		/// </summary>
		public int Jahr = DateTime.Today.Year;

		/// <summary>Anteil der Wohnung 1 (60 von 100 m²) an 1000 € für einen Mieter ab 1. Juli (184 Tage).</summary>
		public double AnteilAbJuli => Math.Round(600.0 * 184 / (DateTime.IsLeapYear(Jahr) ? 366 : 365), 2);

		/// <summary>
		/// Each instance opens the test database and builds a fresh building with accounts, two
		/// flats and two owners. heizungSelber and warmwasser only change the building's heating
		/// settings.
		/// </summary>
		public AbrechnungGebäude(bool heizungSelber = false, WwVerteilungDb warmwasser = WwVerteilungDb.Kein)
		{
			// Must run before anything reads Global.Database, which the constructor and every
			// helper below use.
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var gvm = new FrmGebäudeViewModel();
			gvm.LoadData(null);
			gvm.Gebäude.Bezeichnung = "Testhaus";
			gvm.Gebäude.Nummer = "1";
			gvm.Gebäude.HeizkostenabrechnungSelber = heizungSelber;
			// Any warm-water type other than Kein switches central preparation on, so the type and
			// the flag cannot disagree.
			gvm.Gebäude.WwAufbereitungIstZentral = warmwasser != WwVerteilungDb.Kein;
			gvm.Gebäude.WwVerteilungTyp = warmwasser;
			// Heating value per unit of fuel. The kWh checks below rely on it: 2000 units of fuel
			// times 10 gives the 20000 kWh they expect.
			gvm.Gebäude.Heizwert = 10;
			// DataOk is called before SaveData, in the same order the form uses.
			gvm.DataOk();
			gvm.SaveData(db);
			// The account form is run for the new building before any helper looks up an account
			// by number through Konto().
			var uvm = new FrmUmlagekontoViewModel { MitCombo = true };
			uvm.LoadData(0, false);
			uvm.SetGebäudeId(gvm.Gebäude.Id);
			uvm.SaveData();
			uvm.Dispose();
			gvm.Dispose();
			// Reads the stored building back once both forms are disposed, so the tests work with
			// what the managers saved.
			Gebäude = new GebäudenManager(db).Select(gvm.Gebäude.Id);
			Girokonto = new Bankkonto { Kontoinhaber = "WEG Testhaus", Iban = "DE89370400440532013000", Institut = "Bank" };
			new BankkontenManager(db).Update(Girokonto);
			// Marked as main account of the building. The report checks on the Girokonto balance
			// rely on it being the building's bank account.
			new GebäudekontenManager(db).Update(new Gebäudekonto { GebäudeId = Gebäude.Id, BankkontoId = Girokonto.Id, Bezeichnung = "Girokonto", Typ = GebäudekontoTyp.Gebäude, Hauptkonto = true });
			// The flats need Gebäude.Id, so they are created only after the building has been
			// reloaded.
			W1 = Wohnung("1", 60);
			W2 = Wohnung("2", 40);
			// One owner per flat. The expected owner shares follow the flat areas, 600 and 400 of
			// every 1000 € split by area.
			E1 = Eigentümer(W1, "Eigentümer 1");
			E2 = Eigentümer(W2, "Eigentümer 2");
		}

		public Wohnung Wohnung(string nummer, double fläche)
		{
			// The flat is inserted first so that w.Id exists for the three figures stored next.
			var w = Lib.Model.Wohnung.GetNewWohnung();
			w.GebäudeId = Gebäude.Id;
			w.ObjekttypId = 1;
			w.Nummer = nummer;
			w.Bezeichnung = "Wohnung " + nummer;
			new WohnungenManager(Global.Database).InsertNewWohnung(w);
			// Figures valid from 1 Jan 2000, so they cover both the current and the previous year
			// used by the tests.
			new WohnungszahlenManager(Global.Database).UpdateOrInsert(new DateTime(2000, 1, 1), fläche, w.Id, WohnungszahlTyp.Wohnfläche);
			// The co-ownership share is ten times the area: 600 and 400, the same 60:40 ratio as
			// the floor area.
			new WohnungszahlenManager(Global.Database).UpdateOrInsert(new DateTime(2000, 1, 1), fläche * 10, w.Id, WohnungszahlTyp.Miteigentumsanteil);
			// The heated area equals the living area, so heating cost split by heated area is also
			// 60:40.
			new WohnungszahlenManager(Global.Database).UpdateOrInsert(new DateTime(2000, 1, 1), fläche, w.Id, WohnungszahlTyp.BeheizteFläche);
			return w;
		}

		public Eigentümer Eigentümer(Wohnung w, string name)
		{
			var db = Global.Database;
			var a = Adresse.GetNewAdresse();
			a.Nachname = name;
			new AdressenManager(db).Update(a);
			var e = Lib.Model.Eigentümer.GetDefaultEigentümer();
			e.WohnungId = w.Id;
			// Owners start in 2000 and so hold their flat for the whole of every period tested.
			e.Von = new DateTime(2000, 1, 1);
			new EigentümerManager(db).InsertKomplett(e);
			new EigentümeradressenManager(db).Update(new EigentümerAdresse { EigentümerId = e.Id, AdresseId = a.Id });
			return e;
		}

		/// <summary>
		/// Unlike owners, tenants get a start date from the caller. A start of 1 July in Jahr gives
		/// 184 days of tenancy, the basis of AnteilAbJuli.
		/// </summary>
		public Mieter Mieter(Wohnung w, string name, DateTime von)
		{
			var db = Global.Database;
			var a = Adresse.GetNewAdresse();
			a.Nachname = name;
			new AdressenManager(db).Update(a);
			var m = Lib.Model.Mieter.GetDefaultMieter();
			m.WohnungId = w.Id;
			// The start date sets the share of the year the tenant is billed for. A start in the
			// previous year means a full year.
			m.Von = von;
			new MieterManager(db).InsertKomplett(m);
			new MieteradressenManager(db).Update(new MieterAdresse { MieterId = m.Id, AdresseId = a.Id });
			return m;
		}

		public Buchung Einnahme(Mieter m, EinnahmeArt art, double betrag, DateTime datum)
		{
			// A tenant payment with no bank account. Einnahmeart decides whether it counts as a
			// utility advance or as rent.
			var b = new Buchung
			{
				GebäudeId = Gebäude.Id, MieterId = m.Id, Buchungsdatum = datum, Erfassungsdatum = datum,
				Betrag = betrag, Gesamtbetrag = betrag, Buchungstext = "Vorauszahlung", Buchungstyp = Buchungstyp.Einnahme, Einnahmeart = art
			};
			new BuchungenManager(Global.Database).Update(b);
			return b;
		}

		/// <summary>Rücklagenkonto des Gebäudes (Bankkonto mit Gebäudekonto vom Typ Rücklage).</summary>
		public Bankkonto Rücklagekonto()
		{
			// Creates a second bank account and links it to the building as its reserve account.
			// It also sets the Rücklage field that Zahlung needs.
			var bk = new Bankkonto { Kontoinhaber = "WEG Rücklage", Iban = "DE02120300000000202051", Institut = "Bank" };
			new BankkontenManager(Global.Database).Update(bk);
			Rücklage = new Gebäudekonto { GebäudeId = Gebäude.Id, BankkontoId = bk.Id, Bezeichnung = "Rücklage", Typ = GebäudekontoTyp.Rücklage };
			new GebäudekontenManager(Global.Database).Update(Rücklage);
			return bk;
		}

		/// <summary>
		/// bk null leaves the booking without a bank account. forderung true books a claim, not a
		/// payment: in the wealth report a 1200 € claim minus a 1000 € payment leaves 200 € open.
		/// </summary>
		public Buchung Zahlung(Eigentümer e, EinnahmeArt art, double betrag, DateTime datum, Bankkonto bk = null, bool forderung = false)
		{
			// Reserve payments reference Rücklage.Id, which throws if Rücklagekonto() has not been
			// called on this instance.
			var b = new Buchung
			{
				GebäudeId = Gebäude.Id, EigentümerId = e.Id, BankkontoId = bk?.Id, Buchungsdatum = datum, Erfassungsdatum = datum,
				Betrag = betrag, Gesamtbetrag = betrag, Buchungstext = "Zahlung", Buchungstyp = Buchungstyp.Einnahme, Einnahmeart = art, IstForderung = forderung,
				// Rücklagen bucht der Buchungsdialog immer auf das Rücklagenkonto des Gebäudes
				GebäudekontoId = art == EinnahmeArt.Rücklage ? Rücklage.Id : null
			};
			new BuchungenManager(Global.Database).Update(b);
			return b;
		}

		/// <summary>
		/// Single throws unless exactly one account of the building has this number, so a missing
		/// or duplicated number fails the test at once.
		/// </summary>
		public Umlagekonto Konto(string nummer) => new UmlagekontenManager(Global.Database).SelectByGebäude(Gebäude.Id).Single(x => x.Nummer == nummer);

		/// <summary>Heizkostenverteiler mit Anfangsstand 0 und einem Stand zum Jahresende.</summary>
		public void Hkv(Wohnung w, double einheiten, int umlageschlüsselId = 6)
		{
			// One new meter per call, so calling twice for the same flat gives it a second meter.
			// A conversion factor of 1 makes the reading equal the consumption units.
			var z = new Zähler { GebäudeId = Gebäude.Id, WohnungId = w.Id, UmlageschlüsselId = umlageschlüsselId, Bezeichnung = "Zähler " + w.Nummer, Umrechnungsfaktor = 1, Art = ZählerArt.verbrauch };
			new ZählerManager(Global.Database).Update(z);
			// A single reading on 31 Dec of Jahr. With no other reading, the whole value counts as
			// consumption for the year.
			new ZählerständeManager(Global.Database).Update(new Zählerstand { ZählerId = z.Id, Stichtag = new DateTime(Jahr, 12, 31), Stand = einheiten });
		}

		/// <summary>
		/// menge is the fuel quantity the heating tests give with account 4500 (2000). hndBetrag is
		/// the part of the amount marked for the household-services statement.
		/// </summary>
		public Buchung Ausgabe(string kontonummer, double betrag, DateTime datum, double menge = 0, HndType hndType = HndType.Keine, double? hndBetrag = null, Bankkonto bk = null)
		{
			// Konto(kontonummer) is resolved here, so an unknown number throws before anything is
			// saved.
			var b = new Buchung
			{
				GebäudeId = Gebäude.Id, UmlagekontoId = Konto(kontonummer).Id, BankkontoId = bk?.Id, Buchungsdatum = datum, Erfassungsdatum = datum,
				Betrag = betrag, Gesamtbetrag = betrag, Menge = menge, Buchungstext = "Test", Buchungstyp = Buchungstyp.Ausgabe,
				HndType = (int)hndType, HndValue = hndBetrag
			};
			new BuchungenManager(Global.Database).Update(b);
			return b;
		}

		/// <summary>Die Optionen, wie der Abrechnungsoptionen-Dialog sie ohne Änderung übergibt.</summary>
		public AbrechnungsoptionenViewModel Dialog(ReportType typ)
		{
			// The view model starts with its own defaults for the building and report type; only
			// the sorting is copied from the global configuration.
			var vm = new AbrechnungsoptionenViewModel(Gebäude.Id, typ);
			vm.SortierungUmlagekonten = Global.Konfig.AbrechnungSortierungUmlagekonten;
			return vm;
		}

		/// <summary>
		/// Both flats are always passed, so report data has one entry per flat, W1 first and then
		/// W2, which the data[0] and data[1] checks rely on.
		/// </summary>
		public Lib.Reports.DruckOptionen Druckoptionen(ReportType typ = ReportType.Einzelabrechnung) =>
			Lib.Reports.DruckOptionen.ConvertZuDruckOptionen(Dialog(typ), Gebäude.Id, new List<int> { W1.Id, W2.Id });

		public Abrechnungsoptionen Optionen(ReportType typ = ReportType.Einzelabrechnung)
		{
			var vm = Dialog(typ);
			// A custom period is passed only if the dialog marks one as user-defined, otherwise
			// null. The last argument is true only for Einzelabrechnung.
			return new Abrechnungsoptionen(Gebäude.Id, vm.IstNkPeriode, vm.IstBenutzerdefiniertePeriode ? new Periode(vm.Von, vm.Bis) : null, vm.KontenentwicklungDrucken, typ == ReportType.Einzelabrechnung)
			{
				Abrechnungsperiode = vm.Periode, BankkontenMitNullAusblenden = vm.BankkontenMitNullAusblenden, AufteilungProEigentümer = vm.AufteilungProEigentümer
			};
		}
	}

	/// <summary>
	/// Tests of the utility-cost run (BwAbrechnung) and its tenant, owner and control reports.
	/// </summary>
	public class AbrechnungNebenkostenTests
	{
		[Fact]
		public void Abrechnung_OhneKostenImZeitraumWirdAbgebrochen()
		{
			var g = new AbrechnungGebäude();
			// The only cost is dated in the previous year, so the current period has no costs and
			// DoWork throws instead of returning.
			g.Ausgabe("4000", 1000, new DateTime(g.Jahr - 1, 3, 1));
			var abr = new BwAbrechnung(Global.Database, g.Optionen(), ReportType.Einzelabrechnung);
			var ex = Assert.Throws<ApplicationException>(() => abr.DoWork());
			Assert.Contains("keine Kosten gebucht", ex.Message);
		}

		/// <summary>
		/// The handler answers every question with the inline value: 6 lets DoWork return true and
		/// drops 4130 from the accounts, 7 makes it return false and 4130 stays.
		/// </summary>
		[Theory]
		[InlineData(6, true)]
		[InlineData(7, false)]
		public void Abrechnung_FragtBeiKontoOhneUmlageschlüsselUndLässtEsWeg(int antwort, bool weiter)
		{
			var g = new AbrechnungGebäude();
			var ohne = g.Konto("4130");
			// The key id set here, together with a booking on 4130, is what makes the run ask
			// about this account.
			ohne.UmlageschlüsselId1 = 1;
			new UmlagekontenManager(Global.Database).Update(ohne);
			g.Ausgabe("4130", 500, new DateTime(g.Jahr, 3, 1));
			g.Ausgabe("4000", 1000, new DateTime(g.Jahr, 3, 1));
			var abr = new BwAbrechnung(Global.Database, g.Optionen(), ReportType.Einzelabrechnung);
			string frage = null;
			// Only the first question's text is kept (??=), and it must name 4130.
			abr.FrageMessage += (s, e) => { frage ??= e.Message; e.IntResult = antwort; };
			Assert.Equal(weiter, abr.DoWork());
			Assert.Contains("4130", frage);
			Assert.Equal(!weiter, abr.Umlagekonten.Exists(x => x.Nummer == "4130"));
		}

		[Fact]
		public void Kontrollabrechnung_ZeigtJeEigentümerUndMieterDenAnteilAmKonto()
		{
			var g = new AbrechnungGebäude();
			// Both tenants start a year earlier, so they cover the whole period and the control
			// report sees owner and tenant rows for both flats.
			g.Mieter(g.W1, "Mieter 1", new DateTime(g.Jahr - 1, 1, 1));
			g.Mieter(g.W2, "Mieter 2", new DateTime(g.Jahr - 1, 1, 1));
			g.Ausgabe("4000", 1000, new DateTime(g.Jahr, 3, 1));
			var abr = new BwAbrechnung(Global.Database, g.Optionen(ReportType.Gesamtabrechnung), ReportType.Gesamtabrechnung);
			Assert.True(abr.DoWork());
			var data = new Lib.Reports.Gesamtabrechnung.GesamtabrechnungTask().GetData(g.Druckoptionen(ReportType.Gesamtabrechnung), abr);
			var zeilen = data.SelectMany(x => x.Slave).Where(x => x.Umlagekonto?.Nummer == "4000").ToList();
			// Rows are ordered by flat number, so 600 belongs to flat 1 and 400 to flat 2. Each
			// row also shows the full 1000 € as account total.
			Assert.Equal(new[] { 600.0, 400.0 }, zeilen.OrderBy(x => x.Wohnung.Nummer).Select(x => Math.Round(x.Abrechnungsdaten.AntKostSchl1, 2)));
			Assert.All(zeilen, x => Assert.Equal(1000, x.Abrechnungsdaten.GesKostSchl1, 2));
		}

		[Fact]
		public void Mieterabrechnung_LegtTeilumlagefähigesKontoAnteiligUm()
		{
			var g = new AbrechnungGebäude();
			var konto = g.Konto("4100");
			// Umlageprozent 50 makes only half of the account's costs chargeable to tenants.
			konto.Umlageprozent = 50;
			new UmlagekontenManager(Global.Database).Update(konto);
			var m = g.Mieter(g.W1, "Mieter", new DateTime(g.Jahr - 1, 1, 1));
			g.Ausgabe("4100", 1000, new DateTime(g.Jahr, 3, 1));
			var abr = new BwAbrechnung(Global.Database, g.Optionen(ReportType.Mieterabrechnung), ReportType.Mieterabrechnung);
			Assert.True(abr.DoWork());
			// Single(): only W1 has a tenant, so the report has one entry.
			var master = new Lib.Reports.Mieterabrechnung.MieterabrechnungTask().GetData(g.Druckoptionen(ReportType.Mieterabrechnung), abr).Single();
			// 1000 € * 50 % umlagefähig * 60 % Wohnfläche
			Assert.Equal(-300, master.Mieter.Nachzahlung, 2);
		}

		[Fact]
		public void Mieterabrechnung_TeiltNachWohnflächeUndMietdauerUndZiehtVorauszahlungenAb()
		{
			var g = new AbrechnungGebäude();
			// A tenant from 1 July is billed for 184 days. With 365 days this gives 600 × 184 /
			// 365 = 302.47 €.
			var m = g.Mieter(g.W1, "Mieter", new DateTime(g.Jahr, 7, 1));
			g.Ausgabe("4000", 1000, new DateTime(g.Jahr, 3, 1));
			g.Einnahme(m, EinnahmeArt.Nebenkosten, 200, new DateTime(g.Jahr, 8, 1));
			var abr = new BwAbrechnung(Global.Database, g.Optionen(ReportType.Mieterabrechnung), ReportType.Mieterabrechnung);
			Assert.True(abr.DoWork());
			var master = new Lib.Reports.Mieterabrechnung.MieterabrechnungTask().GetData(g.Druckoptionen(ReportType.Mieterabrechnung), abr).Single();
			// 1000 € * 60/100 m² * 184/365 Tage = 302,47 €; abzüglich 200 € Vorauszahlung
			Assert.Equal(200 - g.AnteilAbJuli, master.Mieter.Nachzahlung, 2);
			// The summary line labelled "Nachzahlung:" shows share minus advances, +102.47 for the
			// same year.
			Assert.Equal(g.AnteilAbJuli - 200, master.Slave.Single(x => x.Bezeichnung1 == "Nachzahlung:").Sum11.Value, 2);
		}

		[Fact]
		public void Einzelabrechnung_VerteiltGrundsteuerNachWohnfläche()
		{
			var g = new AbrechnungGebäude();
			// Booked on 4000, which the assertion below looks up by a description containing
			// "Grundsteuer".
			g.Ausgabe("4000", 1000, new DateTime(g.Jahr, 3, 1));
			var abr = new BwAbrechnung(Global.Database, g.Optionen(), ReportType.Einzelabrechnung);
			Assert.True(abr.DoWork());
			var data = new Lib.Reports.Einzelabrechnung.EinzelabrechnungTask().GetData(g.Druckoptionen(), abr);
			Assert.Equal(2, data.Count);
			// The area split of 1000 €: 600 to the owner of W1, 400 to the owner of W2.
			Assert.Equal(600, data[0].Eigentümer.Original.AnteilGesamtAusgaben, 2);
			Assert.Equal(400, data[1].Eigentümer.Original.AnteilGesamtAusgaben, 2);
			Assert.Equal(600, data[0].Slave.Single(x => x.Data?.Bezeichnung?.Contains("Grundsteuer") == true).Data.SummeVerteilt, 2);
		}
	}

	/// <summary>
	/// Heating tests with a building that does its own heating cost billing.
	/// </summary>
	public class AbrechnungHeizkostenTests
	{
		[Fact]
		public void Heizkostenabrechnung_SummiertHeizanlageAufHeizkosten()
		{
			var g = new AbrechnungGebäude(heizungSelber: true);
			// 1000 € of fuel with a quantity of 2000 on 4500, plus 100 € on 4510. Both add up to
			// heating costs, and the quantity becomes fuel use.
			g.Ausgabe("4500", 1000, new DateTime(g.Jahr, 3, 1), 2000);
			g.Ausgabe("4510", 100, new DateTime(g.Jahr, 5, 1));
			var abr = new HkAbrechnung(Global.Database, g.Optionen(ReportType.HeizkostenAbrechnung));
			Assert.True(abr.DoWork());
			var hk = new Lib.Reports.Heizkosten.HeizkostenTask().GetData(g.Druckoptionen(ReportType.HeizkostenAbrechnung), abr).Single().Heizung;
			Assert.Equal(2000, hk.Brennstoffverbrauch, 2);
			Assert.Equal(1100, hk.Heizkosten, 2);
			// With no central warm water in this building, nothing goes to warm water.
			Assert.Equal(0, hk.WwKosten, 2);
		}

		[Fact]
		public void Heizkostenauflistung_ListetDieAusgabenDerHeizanlage()
		{
			var g = new AbrechnungGebäude(heizungSelber: true);
			g.Ausgabe("4500", 1000, new DateTime(g.Jahr, 3, 1), 2000);
			g.Ausgabe("4510", 100, new DateTime(g.Jahr, 5, 1));
			var journal = new HkJournal(Global.Database, g.Optionen(ReportType.HeizkostenAufstellung));
			Assert.True(journal.DoWork());
			// The list holds both heating bookings. It is ordered by amount so the check does not
			// depend on the order of the journal.
			Assert.Equal(new[] { 1000.0, 100.0 }, journal.Data.OrderByDescending(x => x.Kosten).Select(x => x.Kosten));
		}

		[Fact]
		public void Einzelabrechnung_VerteiltHeizkostenNachVerbrauchUndBeheizterFläche()
		{
			var g = new AbrechnungGebäude(heizungSelber: true);
			// HKV readings of 300 and 100 give consumption shares of 0.75 and 0.25.
			g.Hkv(g.W1, 300);
			g.Hkv(g.W2, 100);
			g.Ausgabe("4500", 1000, new DateTime(g.Jahr, 3, 1), 2000);
			var abr = new BwAbrechnung(Global.Database, g.Optionen(), ReportType.Einzelabrechnung);
			Assert.True(abr.DoWork());
			var data = new Lib.Reports.Einzelabrechnung.EinzelabrechnungTask().GetData(g.Druckoptionen(), abr);
			// 70 % nach Verbrauch (300:100), 30 % nach beheizter Fläche (60:40)
			Assert.Equal(700 * 0.75 + 300 * 0.6, data[0].Eigentümer.Original.AnteilGesamtAusgaben, 2);
			Assert.Equal(700 * 0.25 + 300 * 0.4, data[1].Eigentümer.Original.AnteilGesamtAusgaben, 2);
		}

		[Fact]
		public void Lagerberechnung_ZähltKaufAmMesstagUndBewertetDenLetztenTagMitDemNächstenKauf()
		{
			var jahr = DateTime.Today.Year;
			// A three-day period: 1, 2 and 3 January of the current year.
			var periode = new Periode(new DateTime(jahr, 1, 1), new DateTime(jahr, 1, 3));
			var lager = new Lib.Helpers.LagerberechnungHelper(new Lib.Helpers.GradtagePeriodeHelper(periode, new List<Mwst>()), false);
			// Stock readings of 0 at the start, 40 on day two and 0 at the end.
			var messungen = new List<UmlagekontoBestand> { new UmlagekontoBestand(periode.Von, 0), new UmlagekontoBestand(periode.Von.AddDays(1), 40), new UmlagekontoBestand(periode.Bis, 0) };
			// 50 Liter am Tag der Zwischenmessung zu 1 €, 10 Liter am letzten Tag zu 2 €
			var käufe = new List<Lib.Parameters.Bestand> { new Lib.Parameters.Bestand(periode.Von.AddDays(1), 50, 50), new Lib.Parameters.Bestand(periode.Bis, 10, 20) };
			lager.AddLagerKonto(messungen, käufe);
			var bestand = lager.GetBestandFürPeriode(periode);
			// Both purchases count in full: 50 + 10 = 60 units and 50 + 20 = 70 €.
			Assert.Equal(60, bestand.Menge, 2);
			Assert.Equal(70, bestand.Betrag, 2);
		}
	}

	public class AbrechnungWarmwasserTests
	{
		[Fact]
		public void Heizkessel_TeiltBrennstoffNachWarmwasseranteilAuf()
		{
			// 40 m³ Warmwasser bei 60 °C: 2,5 * 40 * 50 = 5000 kWh von 2000 l * 10 kWh/l = 25 %
			var g = new AbrechnungGebäude(heizungSelber: true, warmwasser: WwVerteilungDb.WarmwasserHeizkessel);
			g.Hkv(g.W1, 300);
			g.Hkv(g.W2, 100);
			// A second meter per flat on key 16, with readings of 10 and 30. The formula below
			// treats this 10:30 split as the warm-water consumption.
			g.Hkv(g.W1, 10, 16);
			g.Hkv(g.W2, 30, 16);
			g.Ausgabe("4500", 1000, new DateTime(g.Jahr, 3, 1), 2000);

			var hk = new HkAbrechnung(Global.Database, g.Optionen(ReportType.HeizkostenAbrechnung));
			Assert.True(hk.DoWork());
			// 25 % of 1000 € goes to warm water and the other 75 % to heating.
			Assert.Equal(250, hk.Heizkostenabrechnung.WwKosten, 2);
			Assert.Equal(750, hk.Heizkostenabrechnung.Heizkosten, 2);

			var abr = new BwAbrechnung(Global.Database, g.Optionen(), ReportType.Einzelabrechnung);
			Assert.True(abr.DoWork());
			var data = new Lib.Reports.Einzelabrechnung.EinzelabrechnungTask().GetData(g.Druckoptionen(), abr);
			// Warmwasser 70 % nach Zählern (10:30), 30 % nach Fläche; Heizung 70 % nach HKV (300:100), 30 % nach beheizter Fläche
			var w1 = 250 * 0.7 * 0.25 + 250 * 0.3 * 0.6 + 750 * 0.7 * 0.75 + 750 * 0.3 * 0.6;
			Assert.Equal(w1, data[0].Eigentümer.Original.AnteilGesamtAusgaben, 2);
			Assert.Equal(1000 - w1, data[1].Eigentümer.Original.AnteilGesamtAusgaben, 2);
		}
	}

	public class AbrechnungHndTests
	{
		[Fact]
		public void HndAusweisEigentümer_VerteiltLohnanteilNachWohnfläche()
		{
			var g = new AbrechnungGebäude();
			// 1000 € on 4110, of which 400 € is marked as household service.
			g.Ausgabe("4110", 1000, new DateTime(g.Jahr, 4, 1), hndType: HndType.HaushaltsnaheDienstleistungen, hndBetrag: 400);
			// An unmarked booking. Slave.Single() below shows that it adds no row to the
			// statement.
			g.Ausgabe("4000", 500, new DateTime(g.Jahr, 4, 1));
			var abr = new HndAbrechnung(Global.Database, g.Optionen(ReportType.HaushaltsnaheDienstleistungen));
			Assert.True(abr.DoWork());
			var data = new Lib.Reports.AusweisHndEig.AusweisHndEigTask().GetData(g.Druckoptionen(ReportType.HaushaltsnaheDienstleistungen), abr);
			Assert.Equal(2, data.Count);
			// 400 € split by area: 240 € for W1 and 160 € for W2.
			Assert.Equal(240, data[0].Slave.Single().HndAbrechnung.Ergebnis1.Value, 2);
			Assert.Equal(160, data[1].Slave.Single().HndAbrechnung.Ergebnis1.Value, 2);
		}
	}

	public class AbrechnungRücklagenTests
	{
		[Fact]
		public void Einzelabrechnung_EntwickeltErhaltungsrücklageJeEigentümerNachMiteigentumsanteil()
		{
			var g = new AbrechnungGebäude();
			var bk = g.Rücklagekonto();
			// Paid in the previous year, so these 5000 € form the opening balance, not a payment
			// of this year.
			g.Zahlung(g.E1, EinnahmeArt.Rücklage, 5000, new DateTime(g.Jahr - 1, 6, 1), bk);
			g.Zahlung(g.E1, EinnahmeArt.Rücklage, 600, new DateTime(g.Jahr, 2, 1), bk);
			g.Zahlung(g.E2, EinnahmeArt.Rücklage, 400, new DateTime(g.Jahr, 2, 1), bk);
			// Paid from the reserve bank account on 4950, so the expense is taken from the
			// reserve.
			g.Ausgabe("4950", 300, new DateTime(g.Jahr, 5, 1), bk: bk);
			// An ordinary cost from the main account. The run needs costs in the period, and this
			// one does not touch the reserve.
			g.Ausgabe("4000", 1000, new DateTime(g.Jahr, 5, 1), bk: g.Girokonto);
			var abr = new BwAbrechnung(Global.Database, g.Optionen(), ReportType.Einzelabrechnung);
			Assert.True(abr.DoWork());
			var data = new Lib.Reports.Einzelabrechnung.EinzelabrechnungTask().GetData(g.Druckoptionen(), abr);
			var rücklage = data[0].Slave.Where(x => x.Typ == 30).Select(x => x.Rücklage).ToList();
			// Anfangsbestand 5000 € (60 % = 3000 €), Zuführung 600 €, Entnahme 300 € (60 % = 180 €)
			var bestand = rücklage.Single(x => x.Bezeichnung.StartsWith("Bestand zum"));
			// Building total 5000 + 600 + 400 − 300 = 5700 €. Owner 1's share is 3000 + 600 − 180
			// = 3420 €.
			Assert.Equal(5700, bestand.Summe1, 2);
			Assert.Equal(3420, bestand.Summe2, 2);
			// The payment of owner 1, not the 1000 € paid by both owners.
			Assert.Equal(600, rücklage.Single(x => x.Bezeichnung == "Zuführung lt. Wirtschaftsplan").Summe2, 2);
		}

		[Fact]
		public void Rücklagenübersicht_ZeigtAnfangsbestandEinzahlungenUndEntnahmen()
		{
			var g = new AbrechnungGebäude();
			var bk = g.Rücklagekonto();
			g.Zahlung(g.E1, EinnahmeArt.Rücklage, 5000, new DateTime(g.Jahr - 1, 6, 1), bk);
			g.Zahlung(g.E1, EinnahmeArt.Rücklage, 600, new DateTime(g.Jahr, 2, 1), bk);
			g.Zahlung(g.E2, EinnahmeArt.Rücklage, 400, new DateTime(g.Jahr, 2, 1), bk);
			g.Ausgabe("4950", 300, new DateTime(g.Jahr, 5, 1), bk: bk);
			var abr = new RücklageÜbersicht(Global.Database, g.Optionen(ReportType.RücklagenÜbersicht));
			Assert.True(abr.DoWork());
			var zeilen = new Lib.Reports.Rücklagenübersicht.RücklagenübersichtTask().GetData(abr).Single().Slave;
			// Opening balance is the previous year's 5000 €; payments are 600 + 400; the 300 €
			// expense on 4950 is shown under its account name.
			Assert.Equal(5000, zeilen.Single(x => x.Bezeichnung == "Anfangsbestand").Betrag, 2);
			Assert.Equal(1000, zeilen.Single(x => x.Bezeichnung == "Einzahlungen von Eigentümern").Betrag, 2);
			Assert.Equal(300, zeilen.Single(x => x.Bezeichnung == "Instandhaltungsrücklage").Betrag, 2);
		}
	}

	public class AbrechnungJahresabschlussTests
	{
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void Jahresabschluss_BuchtNachzahlungUndSchaltetPeriodeWeiter(bool mitSpeichern)
		{
			var g = new AbrechnungGebäude();
			var m = g.Mieter(g.W1, "Mieter", new DateTime(g.Jahr, 7, 1));
			g.Ausgabe("4000", 1000, new DateTime(g.Jahr, 3, 1));
			g.Einnahme(m, EinnahmeArt.Nebenkosten, 200, new DateTime(g.Jahr, 8, 1));
			var abr = new BwAbrechnung(Global.Database, g.Optionen(ReportType.Jahresabschluss), ReportType.Jahresabschluss);
			Assert.True(abr.DoWork());
			var jahresabschluss = new Jahresabschluss(abr);
			jahresabschluss.DoWork(mitSpeichern);

			var forderung = jahresabschluss.Buchungen.Single(x => x.MieterId == m.Id);
			// The tenant owes 302.47 − 200 = 102.47 € (in a 365-day year), booked on 1 January of
			// the next year.
			Assert.Equal(g.AnteilAbJuli - 200, forderung.Betrag, 2);
			Assert.Equal(new DateTime(g.Jahr + 1, 1, 1), forderung.Buchungsdatum);
			// Saved closing bookings are found by the voucher text SALDO. Equals compares the
			// saved amount exactly with the calculated one.
			var gespeichert = new BuchungenManager(Global.Database).SelectByGebäude(g.Gebäude.Id, true).FindAll(x => x.Beleg == "SALDO");
			Assert.Equal(mitSpeichern, gespeichert.Exists(x => x.MieterId == m.Id && x.Betrag.Equals(forderung.Betrag)));
			var gebäude = new GebäudenManager(Global.Database).Select(g.Gebäude.Id);
			// The utility period moves to the next year only when the closing was saved.
			Assert.Equal(mitSpeichern ? g.Jahr + 1 : g.Jahr, gebäude.AbrechnungsperiodeNebenkosten.Von.Year);
		}
	}

	public class AbrechnungWirtschaftsplanTests
	{
		/// <summary>Planwerte eingeben und speichern, wie das Wirtschaftsplan-Formular es tut.</summary>
		private static WirtschaftsplanViewModel Planwerte(AbrechnungGebäude g)
		{
			var vm = new WirtschaftsplanViewModel();
			vm.Ini();
			vm.SetGebäudeId(g.Gebäude.Id);
			vm.Umlagekonten.Single(x => x.Original.Nummer == "4000").Original.WpAktJahr = 1000;
			vm.Umlagekonten.Single(x => x.Original.Nummer == "4950").Original.WpAktJahr = 600;
			vm.SaveData(true);
			return vm;
		}

		[Fact]
		public void Wirtschaftsplan_ListetPlanwerteFürDasFolgejahr()
		{
			var g = new AbrechnungGebäude();
			var vm = Planwerte(g);
			// With zero values hidden, only the two planned accounts are listed, in number order.
			vm.NullwerteAusblenden = true;
			var master = new Lib.Reports.Wirtschaftsplan.WirtschaftsplanTask().GetData(new Lib.Reports.DruckOptionen { GebäudeId = g.Gebäude.Id }, vm.NullwerteAusblenden).Single();
			Assert.Equal(new[] { "4000", "4950" }, master.Slave.Select(x => x.Nummer));
			Assert.Equal(1600, master.Slave.Sum(x => x.WpAktJahr), 2);
			// The plan covers the year after Jahr.
			Assert.Equal(new DateTime(g.Jahr + 1, 1, 1), master.Periode.Von);
		}

		[Theory]
		[InlineData(Rundungstyp.NichtRunden, Rundungszahl.Eins, 50, 33.33)]
		[InlineData(Rundungstyp.Aufrunden, Rundungszahl.Fünf, 50, 35)]     // 80 € bleibt, 53,33 € werden 55 €
		[InlineData(Rundungstyp.Abrunden, Rundungszahl.Fünf, 50, 30)]
		public void Einzelwirtschaftsplan_RechnetMonatlichesHausgeldUndRücklageJeEigentümer(Rundungstyp rundung, Rundungszahl zahl, double hausgeld1, double hausgeld2)
		{
			var g = new AbrechnungGebäude();
			var vm = Planwerte(g);
			// The plan is calculated and saved before the report options are taken from the view
			// model.
			var abr = new Wirtschaftsplan(Global.Database, new Abrechnungsoptionen(g.Gebäude.Id, true, null, false, false));
			Assert.True(abr.DoWork());
			abr.Save();
			vm.DruckGesamt = false;
			vm.Rundungstyp = rundung;
			vm.Rundungszahl = zahl;
			var optionen = vm.GetWirtschaftpsplanOptionen();
			optionen.SortierungUmlagekonten = SortierungUmlagekonten.Nummer;
			var data = new Lib.Reports.Einzelwirtschaftsplan.EinzelwirtschaftsplanTask().GetData(abr, optionen);
			// Grundsteuer 1000 € nach Wohnfläche, Rücklage 600 € nach Miteigentumsanteil (60:40), monatlich
			Assert.Equal(hausgeld1, data[0].HausgeldGerundet, 2);
			Assert.Equal(hausgeld2, data[1].HausgeldGerundet, 2);
			// Reserve share of owner 1: 600 × 0.6 / 12 = 30 € a month.
			Assert.Equal(30, data[0].Slave.Single(x => x.Umlagekonto?.Nummer == "4950").ZuZahlen, 2);
		}
	}

	public class AbrechnungBwaTests
	{
		[Fact]
		public void Bwa_StelltAufwendungenUndErträgeDesJahresGegenüber()
		{
			var g = new AbrechnungGebäude();
			var m = g.Mieter(g.W1, "Mieter", new DateTime(g.Jahr, 1, 1));
			g.Ausgabe("4000", 1000, new DateTime(g.Jahr, 3, 1));
			g.Einnahme(m, EinnahmeArt.Miete, 500, new DateTime(g.Jahr, 2, 1));
			g.Einnahme(m, EinnahmeArt.Nebenkosten, 100, new DateTime(g.Jahr, 2, 1));
			g.Zahlung(g.E2, EinnahmeArt.Hausgeld, 300, new DateTime(g.Jahr, 2, 1));
			// Booked in the previous year and so left out. The expected 1000 € on 4000 counts only
			// the booking of this year.
			g.Ausgabe("4000", 999, new DateTime(g.Jahr - 1, 3, 1));
			var abr = new BwAuswertung(Global.Database, g.Optionen(ReportType.BetriebswirtschaftlicheAuswertung));
			Assert.True(abr.DoWork());
			var zeilen = new Lib.Reports.Bwa.BwaTask().GetData(g.Druckoptionen(ReportType.BetriebswirtschaftlicheAuswertung), abr).Single().Slave;
			// Four rows: the 4000 expense, rent, utility advances and the owner's payment.
			Assert.Equal(4, zeilen.Count);
			Assert.Equal(1000, zeilen.Single(x => x.KontoNr == "4000").Saldo.Value, 2);
			Assert.Equal(500, zeilen.Single(x => x.Typ == (int)BwaTyp.ErtragMiete).Saldo.Value, 2);
			Assert.Equal(100, zeilen.Single(x => x.KontoBezeichnung == "NK- und HK-Vorschüsse").Saldo.Value, 2);
			Assert.Equal(300, zeilen.Single(x => x.KontoBezeichnung == "Hausgeld-/Rücklagen-Vorschüsse").Saldo.Value, 2);
		}

		[Fact]
		public void Bwa_NimmtHeizanlageNachErfassungsdatum()
		{
			var g = new AbrechnungGebäude(heizungSelber: true);
			// im Jahr erfasst, auf den Dezember des Vorjahres gebucht
			new BuchungenManager(Global.Database).Update(new Buchung
			{
				GebäudeId = g.Gebäude.Id, UmlagekontoId = g.Konto("4510").Id, Buchungsdatum = new DateTime(g.Jahr - 1, 12, 20), Erfassungsdatum = new DateTime(g.Jahr, 1, 10),
				Betrag = 100, Gesamtbetrag = 100, Buchungstext = "Test", Buchungstyp = Buchungstyp.Ausgabe
			});
			var abr = new BwAuswertung(Global.Database, g.Optionen(ReportType.BetriebswirtschaftlicheAuswertung));
			Assert.True(abr.DoWork());
			Assert.Equal(100, abr.Umlagekonten.Single(x => x.IstHeizkosten).SaldoAktJahr, 2);
		}
	}

	public class AbrechnungMieterhöhungTests
	{
		/// <summary>Assistent bis zur Seite "Fertig" für Wohnung 1 (500 € Miete seit drei Jahren, 60 m²).</summary>
		[Theory]
		[InlineData(MieterhöhungsassistentMode.Alle, Mieterhöhungstyp.Maximal, 0, 0, false, 600)]     // Kappungsgrenze 20 % in drei Jahren
		[InlineData(MieterhöhungsassistentMode.AktuelleWohnung, Mieterhöhungstyp.Maximal, 9, 0, false, 540)]     // Mietspiegel 9 €/m²
		[InlineData(MieterhöhungsassistentMode.AktuellesGebäude, Mieterhöhungstyp.Maximal, 0, 0, true, 520)]      // zweite Erhöhung im selben Jahr
		[InlineData(MieterhöhungsassistentMode.Alle, Mieterhöhungstyp.AufQmPreis, 0, 9.5, false, 570)]
		[InlineData(MieterhöhungsassistentMode.AktuelleWohnung, Mieterhöhungstyp.UmQmPreis, 0, 0.5, false, 530)]
		public void Mieterhöhung_BerechnetNeueMieteNachArt(MieterhöhungsassistentMode mode, Mieterhöhungstyp art, double meterPreis, double wert, bool vorHalbemJahrErhöht, double erwartet)
		{
			var g = new AbrechnungGebäude();
			// The rent-table price of W1. Only the 540 € case sets one; the others pass 0.
			g.W1.MeterPreis = meterPreis;
			g.W1.EditState = EditState.Modified;
			new WohnungenManager(Global.Database).Update(g.W1);
			g.Mieter(g.W1, "Mieter", new DateTime(g.Jahr - 3, 1, 1));
			var vm = new MieterhöhungAssistentViewModel(new Mieterhöhungsparameter { GebäudeId = g.Gebäude.Id, WohnungId = g.W1.Id });
			var kosten = new WohnungskostenManager(Global.Database);
			// The current rent has applied since more than three years before the assistant's
			// date.
			kosten.Update(new Wohnungskosten { WohnungId = g.W1.Id, Typ = EinnahmeArt.Miete, Betrag = 500, GültigAb = vm.Datum.AddYears(-3).AddMonths(-1) });
			if (vorHalbemJahrErhöht)
				kosten.Update(new Wohnungskosten { WohnungId = g.W1.Id, Typ = EinnahmeArt.Miete, Betrag = 520, GültigAb = vm.Datum.AddMonths(-6) });
			vm.Mode = mode;
			// Pages in order: scope, type of increase with its value, then on to the page that
			// lists the new rents.
			vm.NextPage();
			vm.Art = art;
			// Both fields get the value, so either square-metre type reads it.
			vm.MeterAuf = vm.MeterUm = wert;
			vm.NextPage();
			vm.NextPage();
			Assert.Equal(erwartet, vm.Mieterhöhungen.Single().MieteNeu, 2);
		}

		[Fact]
		public void Mieterhöhungsassistent_ErhöhtMieteDerWohnungUmProzent()
		{
			var g = new AbrechnungGebäude();
			g.Mieter(g.W1, "Mieter", new DateTime(g.Jahr - 3, 1, 1));
			new WohnungskostenManager(Global.Database).Update(new Wohnungskosten { WohnungId = g.W1.Id, Typ = EinnahmeArt.Miete, Betrag = 500, GültigAb = new DateTime(g.Jahr - 3, 1, 1) });
			var vm = new MieterhöhungAssistentViewModel(new Mieterhöhungsparameter { GebäudeId = g.Gebäude.Id, WohnungId = g.W1.Id, GebäudeBezeichnung = "Testhaus", WohnungBezeichnung = "Wohnung 1" });
			vm.NextPage();
			vm.Art = Mieterhöhungstyp.UmProzent;
			// Ten percent of 500 € gives 550 €.
			vm.MieteProzent = 10;
			vm.NextPage();
			vm.NextPage();
			Assert.Equal(MieterhöhungsassistentPages.Fertig, vm.SelectedTab);
			Assert.Equal(550, vm.Mieterhöhungen.Single().MieteNeu, 2);
			// Das Mieterhöhungsschreiben wie der Dialog: Text abfragen, Schreiben erzeugen, Erfolg melden
			List<Lib.Reports.Mieterhoehung.Slave> schreiben = null;
			// Handles the assistant's report request as the dialog does: builds the letter data
			// and reports success through e.Value.
			vm.DoReport += (s, e) => { schreiben = new Lib.Reports.Mieterhoehung.MieterhöhungTask().GetData(vm.GetMieterhöhungen("Begründung")); e.Value = true; };
			var fertig = false;
			vm.Fertig += (s, e) => fertig = true;
			// The last step fires the report and Fertig events and stores the new rent, valid from
			// vm.Datum.
			vm.NextPage();
			Assert.True(fertig);
			Assert.Equal(550, schreiben.Single().MieteNeu, 2);
			Assert.Equal(500, schreiben.Single().MieteAlt, 2);
			// The newest rent entry of the building is the one the assistant just wrote.
			var miete = new WohnungskostenManager(Global.Database).SelectByGebäude(g.Gebäude.Id).OrderByDescending(x => x.GültigAb).First();
			Assert.Equal(550, miete.Betrag, 2);
			Assert.Equal(vm.Datum, miete.GültigAb);
		}
	}

	public class AbrechnungVermögensberichtTests
	{
		[Fact]
		public void Vermögensbericht_ZeigtBankbeständeRücklageUndOffeneHausgelder()
		{
			var g = new AbrechnungGebäude();
			var rücklage = g.Rücklagekonto();
			// A claim of 1200 € on owner 1 with no bank account.
			g.Zahlung(g.E1, EinnahmeArt.Hausgeld, 1200, new DateTime(g.Jahr, 1, 1), forderung: true);
			g.Zahlung(g.E1, EinnahmeArt.Hausgeld, 1000, new DateTime(g.Jahr, 2, 1), g.Girokonto);
			g.Ausgabe("4000", 300, new DateTime(g.Jahr, 3, 1), bk: g.Girokonto);
			g.Zahlung(g.E2, EinnahmeArt.Rücklage, 600, new DateTime(g.Jahr, 2, 1), rücklage);
			var zeilen = new Lib.Reports.Vermögensbericht.VermögenTask().GetData(g.Druckoptionen(ReportType.Vermögensbericht)).Single().Slave;
			// The single reserve payment of 600 €.
			Assert.Equal(600, zeilen.Single(x => x.Typ == 10).Summe, 2);
			// The main account balance: 1000 € paid in minus 300 € spent is 700 €.
			Assert.Equal(700, zeilen.Single(x => x.Typ == 20 && x.Untertyp == 20).Summe, 2);
			// Eigentümer 1 schuldet 1200 - 1000 = 200 €
			Assert.Equal(200, zeilen.Single(x => x.Typ == 20 && x.Untertyp == 10).Summe, 2);
		}
	}

	public class AbrechnungAbrechnungsinfoTests
	{
		[Fact]
		public void Abrechnungsinformation_TeiltBrennstoffInKwhNachHeizkostenverteilern()
		{
			var g = new AbrechnungGebäude(heizungSelber: true);
			g.Hkv(g.W1, 300);
			g.Hkv(g.W2, 100);
			g.Ausgabe("4500", 1000, new DateTime(g.Jahr, 3, 1), 2000);
			// Die Fragen beantworten wie das Hauptfenster: Abrechnungsinfo erfassen, ohne Vorperiode drucken
			EventHandler<Lib.Events.AbrechnungsinfoEventArgs> frage = (s, e) =>
			{
				if (e.FrageTyp == FrageTyp.KeineAbrechnungsinfo) new AbrechnungsinfosManager(Global.Database).Update(new Abrechnungsinfo { AbrechnungsperiodeId = e.Abrechnungsperiode.Id, Klimafaktor = 1.1 });
				else e.DruckenOhnePeriode = true;
			};
			List<Lib.Reports.Abrechnungsinfo.Master> data;
			// FrageMessage is static. The handler is removed in finally so that it cannot answer
			// questions in later tests.
			Lib.Reports.Abrechnungsinfo.AbrechnungsinfoTask.FrageMessage += frage;
			try
			{
				using (var task = new Lib.Reports.Abrechnungsinfo.AbrechnungsinfoTask()) data = task.GetData(g.Druckoptionen(ReportType.Abrechnungsinformation));
			}
			finally
			{
				Lib.Reports.Abrechnungsinfo.AbrechnungsinfoTask.FrageMessage -= frage;
			}

			// 2000 l * 10 kWh/l = 20000 kWh, nach dem Heizungsschlüssel des Gebäudes (HKV 300:100) verteilt
			Assert.Equal(20000, data[0].Data.KwhMenge, 2);
			// 200 equals 20000 kWh over the 100 m² of both flats.
			Assert.Equal(200, data[0].Data.Heizung.Referenzverbrauch, 2);
			// 20000 kWh split 300:100 by the HKV readings: 15000 and 5000.
			Assert.Equal(15000, data[0].Verbräuche4.Single(x => x.Type == "Heizung").IhrVerbrauch.Value, 2);
			Assert.Equal(5000, data[1].Verbräuche4.Single(x => x.Type == "Heizung").IhrVerbrauch.Value, 2);
			Assert.Equal(75, data[0].Energiemix.Single(x => x.LineType == 3).Anteil, 2);
			Assert.Equal(1.1, data[0].Verbräuche5[0].Klimafaktor.Value, 2);
		}

		[Fact]
		public void Abrechnungsinformation_TeiltNachBeheizterFlächeMitGradtagen()
		{
			var g = new AbrechnungGebäude(heizungSelber: true);
			// Heizungsschlüssel des Gebäudes: beheizte Fläche (60:40), auf Heizkonten nach Gradtagen
			g.Gebäude.UmlagekeyId = 5;
			g.Gebäude.EditState = EditState.Modified;
			new GebäudenManager(Global.Database).Update(g.Gebäude);
			g.Hkv(g.W1, 300);
			g.Hkv(g.W2, 100);
			g.Ausgabe("4500", 1000, new DateTime(g.Jahr, 3, 1), 2000);
			EventHandler<Lib.Events.AbrechnungsinfoEventArgs> frage = (s, e) =>
			{
				if (e.FrageTyp == FrageTyp.KeineAbrechnungsinfo) new AbrechnungsinfosManager(Global.Database).Update(new Abrechnungsinfo { AbrechnungsperiodeId = e.Abrechnungsperiode.Id, Klimafaktor = 1 });
				else e.DruckenOhnePeriode = true;
			};
			List<Lib.Reports.Abrechnungsinfo.Master> data;
			// The static handler is again removed in finally.
			Lib.Reports.Abrechnungsinfo.AbrechnungsinfoTask.FrageMessage += frage;
			try
			{
				using (var task = new Lib.Reports.Abrechnungsinfo.AbrechnungsinfoTask()) data = task.GetData(g.Druckoptionen(ReportType.Abrechnungsinformation));
			}
			finally
			{
				Lib.Reports.Abrechnungsinfo.AbrechnungsinfoTask.FrageMessage -= frage;
			}

			// 20000 kWh über das ganze Jahr: 60 % und 40 %
			Assert.Equal(12000, data[0].Verbräuche4.Single(x => x.Type == "Heizung").IhrVerbrauch.Value, 2);
			Assert.Equal(8000, data[1].Verbräuche4.Single(x => x.Type == "Heizung").IhrVerbrauch.Value, 2);
		}
	}

	public class AbrechnungUmlagekontenTests
	{
		private static double AnteilEigentümer(AbrechnungGebäude g, Wohnung w, string kontonummer)
		{
			var abr = new BwAbrechnung(Global.Database, g.Optionen(), ReportType.Einzelabrechnung);
			Assert.True(abr.DoWork());
			// The owner's share is the sum of the amounts split by the account's first and second
			// key.
			var kp = abr.KostenVerteiler.GetAnteilKostenEigentümer(w.Id, abr.Periode, g.Konto(kontonummer).Id);
			return kp.K1.BetragVerteilt + kp.K2.BetragVerteilt;
		}

		[Fact]
		public void Umlagekontoassistent_LegtGlobalesKontoAnDasInDerAbrechnungUmgelegtWird()
		{
			var g = new AbrechnungGebäude();
			var vm = new UmlagekontoAssistentViewModel(null, false);
			// The first page keeps its default, creating a global account, which the assertion
			// confirms.
			vm.NextPage();
			Assert.Equal(UmlagekontoanlageArt.Global, vm.UmlagekontoanlageArt);
			vm.NextPage();
			vm.Nummer = "4140";
			vm.Bezeichnung = "Dachrinnenreinigung";
			vm.NextPage();
			vm.NextPage();
			vm.NextPage();
			vm.MwstType = MwstTypen.Voll;
			vm.NextPage();
			vm.Umlagefähigkeit = Umlagefähigkeit.Umlagefähig;
			vm.NextPage();
			// Key id 3. The 400 € booking below gives W1 200 €, half the amount.
			vm.Umlageschlüssel1 = vm.Umlageschlüsseln.Single(x => x.Id == 3);
			vm.NextPage();
			Assert.Equal(UmlagekontoassistentPages.UmlagekontoFertig, vm.SelectedTab);
			vm.NextPage();

			// The account exists once among the global accounts and can then be booked to this
			// building under the same number.
			Assert.Single(new UmlagekontenManager(Global.Database).SelectGlobaleKonten(), x => x.Nummer == "4140");
			g.Ausgabe("4140", 400, new DateTime(g.Jahr, 6, 1));
			Assert.Equal(200, AnteilEigentümer(g, g.W1, "4140"), 2);
		}

		[Fact]
		public void Umlagekontoassistent_TeilumlagefähigesKontoWirdVollUmlagefähig()
		{
			var g = new AbrechnungGebäude();
			var konto = g.Konto("4100");
			konto.Umlageprozent = 50;
			new UmlagekontenManager(Global.Database).Update(konto);
			var vm = new UmlagekontoAssistentViewModel(konto.Id, false);
			// The stored 50 % shows as partly chargeable when the assistant opens the existing
			// account.
			Assert.Equal(Umlagefähigkeit.TeilUmlagefähig, vm.Umlagefähigkeit);
			vm.NextPage();
			vm.NextPage();
			vm.NextPage();
			vm.NextPage();
			vm.MwstType = MwstTypen.Voll;
			vm.NextPage();
			vm.Umlagefähigkeit = Umlagefähigkeit.Umlagefähig;
			vm.NextPage();
			vm.NextPage();
			Assert.Equal(UmlagekontoassistentPages.UmlagekontoFertig, vm.SelectedTab);
			vm.NextPage();

			// Making the account fully chargeable stores an Umlageprozent of 100.
			Assert.Equal(100, g.Konto("4100").Umlageprozent);
		}

		[Fact]
		public void Umlageschlüssel_NeuerGebäudeschlüsselImUmlagekontoVerteiltNachWohnungswerten()
		{
			var g = new AbrechnungGebäude();
			var assistent = new UmlagekontoAssistentViewModel(null, true);
			assistent.NextPage();
			// The new key belongs to this building only, not to all buildings, which the GebäudeId
			// check below confirms.
			assistent.UmlageschlüsselFürAlleGebäude = false;
			assistent.GebäudeUmlageschlüssel = assistent.Gebäuden.Single(x => x.Id == g.Gebäude.Id);
			assistent.NextPage();
			assistent.Verbrauchsart = Verbrauchsart.Wohnungsbezogen;
			assistent.NextPage();
			assistent.UmlageschlüsselBezeichnung = "Balkonfläche";
			assistent.NextPage();
			assistent.NextPage();
			var schlüssel = new UmlageschlüsselManager(Global.Database).SelectByGebäude(g.Gebäude.Id).Single(x => x.Bezeichnung == "Balkonfläche");
			Assert.Equal(g.Gebäude.Id, schlüssel.GebäudeId);

			// Umlagekonto im Formular auf den neuen Schlüssel umstellen
			var form = new FrmUmlagekontoViewModel();
			form.LoadData(g.Konto("4130").Id, false);
			// Account 4130 is switched to the new key through the form, then saved and disposed.
			form.Umlagekonto.UmlageschlüsselId1 = schlüssel.Id;
			form.SaveData();
			form.Dispose();

			// Per-flat values of 3 and 1 for the new key: 400 € split 3:1 gives 300 € and 100 €.
			new WohnungverbrauchManager(Global.Database).Update(new WohnungVerbrauch { WohnungId = g.W1.Id, UmlageschlüsselId = schlüssel.Id, Verbrauch = 3 });
			new WohnungverbrauchManager(Global.Database).Update(new WohnungVerbrauch { WohnungId = g.W2.Id, UmlageschlüsselId = schlüssel.Id, Verbrauch = 1 });
			g.Ausgabe("4130", 400, new DateTime(g.Jahr, 6, 1));
			Assert.Equal(300, AnteilEigentümer(g, g.W1, "4130"), 2);
			Assert.Equal(100, AnteilEigentümer(g, g.W2, "4130"), 2);
		}
	}
}
