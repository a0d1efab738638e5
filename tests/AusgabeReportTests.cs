/*
 * Prints reports from seeded test data as text and checks both the output and the data sources
 * behind it. Drucken looks up the report's layout name in the database and writes an empty layout
 * file under Reporting so the print helper finds it. It then prints the list and reads the text
 * file left in the temp folder. AusgabeTestdaten seeds a building, flat, tenant, bank account,
 * booking and open item, and every test starts with Anlegen. Further tests add rows to check
 * due-date filtering, opening balances, multiple accounts and journal contents.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Lib;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using DruckOptionen = Lib.Reports.DruckOptionen;
using Xunit;

namespace Tests
{
	public class AusgabeReportTests
	{
		/// <summary>
		/// Wie ReportHelper.Drucken: Layoutdatei des Reports, Datenquelle an List &amp; Label, Druck als Text.
		/// </summary>
		internal static string Drucken(string reportName, IList daten)
		{
			var report = new ReportManager(Global.Database).SelectByName(reportName, true);
			// A linked report file overrides the stored file name; if that file is not found, the
			// stored name is kept.
			if (report.ReportfileId.HasValue)
				report.FileName = new ReportfileManager(Global.Database).Select(report.ReportfileId.Value, false)?.Bezeichnung ?? report.FileName;
			var layout = Path.Combine(Global.ApplicationPath, "Reporting", report.FilenNameMitExt);
			Directory.CreateDirectory(Path.GetDirectoryName(layout));
			// The layout file is written empty because it only has to exist.
			File.WriteAllText(layout, "");
			var typ = daten.GetType();
			// The data source name is the element type's name for generic lists and "Master" for
			// anything else; a List<Adresse> would pass "Adresse".
			new ListLabelHelper().ProcessReport(IntPtr.Zero, report.FilenNameMitExt, false, daten, false, typ.IsGenericType ? typ.GetGenericArguments()[0].Name : "Master");
			// The text output is read from the temp folder under the layout's name with a .txt
			// extension.
			return File.ReadAllText(Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(report.FilenNameMitExt) + ".txt"));
		}

		/// <summary>
		/// xUnit creates a new instance for each test, so each test fills its own copy of the
		/// seeded ids.
		/// </summary>
		private readonly AusgabeTestdaten _daten = new AusgabeTestdaten();

		[Fact]
		public void AdresslisteDrucktDieAdressenMitStatus()
		{
			_daten.Anlegen();
			// Null passes no address filter to the task.
			var text = Drucken("Kontaktliste", new Lib.Reports.Adressen.AdressenTask().GetData(null));
			Assert.Contains("Nachname: Müller", text);
			Assert.Contains("Status: Mieter", text);
		}

		[Fact]
		public void WohnungslisteDrucktWohnungMitMieter()
		{
			_daten.Anlegen();
			var text = Drucken("Wohnungsliste", new Lib.Reports.Wohnungsliste.WohnungslisteTask().GetData(new DruckOptionen { GebäudeId = _daten.GebäudeId }));
			Assert.Contains("Wohnung.Bezeichnung: EG links", text);
			Assert.Contains("Mieter.Nachname: Müller", text);
		}

		[Fact]
		public void OpListeDrucktDenOffenenPostenDesMieters()
		{
			_daten.Anlegen();
			var text = Drucken("OP-Liste", new Lib.Reports.OpListe.OpListeTask().GetData(_daten.GebäudeId, true));
			Assert.Contains("Personbezeichnung: Müller, Hans", text);
			Assert.Contains("Betrag: 450", text);
		}

		[Fact]
		public void KontoauszugDrucktDieBuchungenDesZeitraums()
		{
			_daten.Anlegen();
			var text = Drucken("Kontoauszug", new Lib.Reports.Kontoauszug.KontoauszugTask().GetData(_daten.BankkontoId, DateTime.Today.AddDays(-10), DateTime.Today));
			Assert.Contains("MieterName: Hans Müller", text);
			Assert.Contains("Buchung.Buchungstext: Miete", text);
		}

		[Theory]
		[InlineData(true, 1)]
		[InlineData(false, 2)]
		public void OpListeNurFälligeLässtKünftigeFälligkeitenWeg(bool nurFällige, int anzahl)
		{
			_daten.Anlegen();
			// Adds an open item due tomorrow; only the due-date filter decides whether it counts,
			// giving 1 item with nurFällige and 2 without.
			new OffenepostenManager(Global.Database).UpdateTrans(new OffenePosten
			{
				GebäudeId = _daten.GebäudeId, MieterId = _daten.MieterId, Betrag = 80, Monat = DateTime.Today.ToString("yyyy-MM"), Einnahmeart = EinnahmeArt.Nebenkosten,
				FälligAm = DateTime.Today.AddDays(1), Mahndatum = DateTime.Today, LastMahndatum = DateTime.Today
			});
			// Index 0 is the building's master row, and Slave holds its open items.
			Assert.Equal(anzahl, new Lib.Reports.OpListe.OpListeTask().GetData(_daten.GebäudeId, nurFällige)[0].Slave.Count);
		}

		[Fact]
		public void KontoauszugBeginntMitDemSaldoVorDemZeitraum()
		{
			_daten.Anlegen();
			// A payment 40 days back lies before the 10-day range, so it goes into the opening
			// balance of 100 and not into the listed bookings.
			new BuchungenManager(Global.Database).UpdateTrans(new Buchung
			{
				GebäudeId = _daten.GebäudeId, MieterId = _daten.MieterId, BankkontoId = _daten.BankkontoId, Betrag = 100, Buchungstext = "Vormonat",
				Buchungsdatum = DateTime.Today.AddDays(-40), Erfassungsdatum = DateTime.Today.AddDays(-40), Buchungstyp = Buchungstyp.Einnahme, Einnahmeart = EinnahmeArt.Miete
			});
			var master = new Lib.Reports.Kontoauszug.KontoauszugTask().GetData(_daten.BankkontoId, DateTime.Today.AddDays(-10), DateTime.Today).Single();
			Assert.Equal(100, master.Startsaldo);
			Assert.Equal("Miete", master.Slave.Single().Buchung.Buchungstext);
		}

		[Fact]
		public void KontoauszugOhneKontoEnthältJedesKontoMitBuchungen()
		{
			_daten.Anlegen();
			var konto = new Bankkonto { Institut = "Volksbank", Iban = "DE02120300000000202051", Kontoinhaber = "WEG Lindenweg" };
			new BankkontenManager(Global.Database).UpdateTrans(konto);
			new BuchungenManager(Global.Database).UpdateTrans(new Buchung
			{
				GebäudeId = _daten.GebäudeId, MieterId = _daten.MieterId, BankkontoId = konto.Id, Betrag = 50, Buchungstext = "Miete",
				Buchungsdatum = DateTime.Today.AddDays(-2), Erfassungsdatum = DateTime.Today.AddDays(-2), Buchungstyp = Buchungstyp.Einnahme, Einnahmeart = EinnahmeArt.Miete
			});
			// A null account gives one master for each account with bookings in the range: the
			// seeded account and the new one.
			var masters = new Lib.Reports.Kontoauszug.KontoauszugTask().GetData(null, DateTime.Today.AddDays(-10), DateTime.Today);
			Assert.Equal(new[] { "Sparkasse", "Volksbank" }, masters.Select(x => x.Bankname).OrderBy(x => x));
		}

		[Fact]
		public void EinnahmenjournalHältNurDieZahlungen()
		{
			_daten.Anlegen();
			// Two claim bookings (IstForderung), one for rent and one for a dunning fee, which the
			// journal must leave out.
			foreach (var (betrag, art) in new[] { (720.0, EinnahmeArt.Miete), (7.5, EinnahmeArt.Mahngebühr) })
				new BuchungenManager(Global.Database).UpdateTrans(new Buchung
				{
					GebäudeId = _daten.GebäudeId, MieterId = _daten.MieterId, Betrag = betrag, Buchungstext = "Forderung", IstForderung = true,
					Buchungsdatum = DateTime.Today.AddDays(-2), Erfassungsdatum = DateTime.Today.AddDays(-2), Buchungstyp = Buchungstyp.Einnahme, Einnahmeart = art
				});
			var optionen = new Lib.Reports.Einnahmenjournal.EinnahmenjournalOptionen { GebäudeId = _daten.GebäudeId, Von = DateTime.Today.AddDays(-10), Bis = DateTime.Today, NachBuchungsdatum = true };
			// Only the seeded payment of 450 remains.
			Assert.Equal(450, new Lib.Reports.Einnahmenjournal.EinnahmenjournalTask().GetData(optionen).Single().Slave.Single().Buchung.Betrag);
		}

		[Fact]
		public void DruckOhneLayoutOderOhneDatenWirdAbgelehnt()
		{
			TestDatenbank.Öffnen();
			// An id with no matching address yields an empty slave list.
			var leer = new Lib.Reports.Adressen.AdressenTask().GetData(4711)[0].Slave;
			// Drucken has written its layout file, so here the only failure left is the empty
			// data.
			var ex = Assert.Throws<ApplicationException>(() => Drucken("Kontaktliste", leer));
			Assert.Equal("Für den angeforderten Report gibt es keine Datensätze", ex.Message);
			// Called directly with a layout name that was never written, the print helper fails on
			// the missing file instead.
			ex = Assert.Throws<ApplicationException>(() => new ListLabelHelper().ProcessReport(IntPtr.Zero, "Gibtsnicht.lst", false, leer, false, "Slave"));
			Assert.StartsWith("Unbekannte Reportdatei", ex.Message);
		}
	}

	/// <summary>
	/// Ein Gebäude mit einer Wohnung, einem Mieter (Hans Müller), einem Bankkonto, einer Buchung und einem offenen Posten.
	/// </summary>
	public class AusgabeTestdaten
	{
		/// <summary>
		/// Ids of the seeded rows, set by Anlegen so tests can refer to them.
		/// </summary>
		public int GebäudeId, WohnungId, MieterId, BankkontoId, AdresseId;

		public void Anlegen()
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var adresse = new Adresse { Vorname = "Hans", Nachname = "Müller", Ort1 = "Berlin" };
			new AdressenManager(db).UpdateTrans(adresse);
			AdresseId = adresse.Id;
			var gebäude = Gebäude.GetNewGebäude();
			gebäude.Bezeichnung = "Lindenweg 3";
			gebäude.Nummer = "1";
			new GebäudenManager(db).UpdateTrans(gebäude);
			GebäudeId = gebäude.Id;
			var wohnung = new Wohnung { GebäudeId = GebäudeId, Nummer = "1", Bezeichnung = "EG links" };
			new WohnungenManager(db).UpdateTrans(wohnung);
			WohnungId = wohnung.Id;
			// The contract runs from one year ago to one year ahead, so it is current and not up
			// for deletion under data protection.
			var mieter = new Mieter { WohnungId = WohnungId, Zahlungsweise = Zahlungsweise.Monatlich, Von = DateTime.Today.AddYears(-1), Bis = DateTime.Today.AddYears(1) };
			new MieterManager(db).UpdateTrans(mieter);
			MieterId = mieter.Id;
			new MieteradressenManager(db).UpdateTrans(new MieterAdresse { MieterId = MieterId, AdresseId = adresse.Id });
			var konto = new Bankkonto { Institut = "Sparkasse", Iban = "DE89370400440532013000", Kontoinhaber = "WEG Lindenweg", IstVerwalterBankkonto = true };
			new BankkontenManager(db).UpdateTrans(konto);
			BankkontoId = konto.Id;
			// A payment three days ago falls inside the ten-day account statement range the tests
			// use.
			new BuchungenManager(db).UpdateTrans(new Buchung
			{
				GebäudeId = GebäudeId, MieterId = MieterId, BankkontoId = BankkontoId, Betrag = 450, Buchungstext = "Miete",
				Buchungsdatum = DateTime.Today.AddDays(-3), Erfassungsdatum = DateTime.Today.AddDays(-3), Buchungstyp = Buchungstyp.Einnahme, Einnahmeart = EinnahmeArt.Miete
			});
			// Due yesterday, so the item counts as due even when the OP list shows only items that
			// are due.
			new OffenepostenManager(db).UpdateTrans(new OffenePosten
			{
				GebäudeId = GebäudeId, MieterId = MieterId, Betrag = 450, Monat = DateTime.Today.ToString("yyyy-MM"), Einnahmeart = EinnahmeArt.Miete,
				FälligAm = DateTime.Today.AddDays(-1), Mahndatum = DateTime.Today, LastMahndatum = DateTime.Today
			});
		}
	}
}
