/*
 * Tests bank-statement import end to end, each on a fresh fixture. An MT940 text or a semicolon
 * CSV is written to the fixture folder, passed to an import view model, imported, and then read
 * back through the statement and statement-line managers. The MT940 tests check parsing, duplicate
 * detection on a second run, and that only the last chosen file is imported. The CSV test walks
 * the wizard pages and maps file columns onto model columns before importing. The last test
 * deletes an imported statement through the statements view model.
 */
using System;
using System.IO;
using System.Linq;
using Lib;
using Lib.Manager;
using Lib.ViewModels;
using Lib.ViewModels.CsvImport;
using Lib.ViewModels.CsvImport.CsvImportKontoauszüge;
using Xunit;

namespace Tests
{
	public class GeldKontoauszugTests : GeldTest
	{
		/// <summary>
		/// The statement holds one credit of 650,00 and one debit of 120,50. The opening balance
		/// 1000,00 plus 650,00 minus 120,50 gives the closing balance 1529,50, which the first test
		/// reads back as KontostandNeu.
		/// </summary>
		private const string Mt940 =
			":20:STARTUMS\r\n" +
			":25:37040044/0532013000\r\n" +
			":28C:00012/001\r\n" +
			":60F:C240301EUR1000,00\r\n" +
			":61:2403040304CR650,00NTRFNONREF//\r\n" +
			":86:166?00GUTSCHR. UEBERWEISUNG?20SVWZ+Miete Lindenweg 3?30BYLADEM1001?31DE02120300000000202051?32Anna Schmidt\r\n" +
			":61:2403050305DR120,50NDDTNONREF//\r\n" +
			":86:105?00FOLGELASTSCHRIFT?20SVWZ+Strom Treppenhaus?32Stadtwerke\r\n" +
			":62F:C240305EUR1529,50\r\n" +
			"-";

		[Fact]
		public void Mt940DateiWirdGelesenUndNurEinmalImportiert()
		{
			var f = GeldFixture.Anlegen();
			var datei = Path.Combine(f.Ordner, "umsatz.sta");
			File.WriteAllText(datei, Mt940);

			var vm = new ImportkontoauszügeViewModel();
			vm.DateiVerarbeiten(datei);
			// Each parsed line must be green and the import button enabled before Importieren is
			// called.
			Assert.Equal(2, vm.Positionen.Count);
			Assert.True(vm.Positionen.All(x => x.IstGrün));
			Assert.True(vm.ImportbuttonEnabled);
			vm.Importieren();

			var auszug = Assert.Single(new KontoauszugManager(f.Db).Select());
			Assert.Equal(GeldFixture.Iban, auszug.Iban);
			Assert.Equal(1000, auszug.KontostandAlt);
			Assert.Equal(1529.5, auszug.KontostandNeu);
			Assert.Equal(2, auszug.AnzahlGesamt);
			var positionen = new KontoauszugpositionManager(f.Db).SelectByKontoauszug(auszug.Id);
			// The credit line is picked by its positive sign. The debit is stored with a negative
			// amount, as the last assertion of this block checks.
			var miete = positionen.Single(x => x.Betrag > 0);
			Assert.Equal(GeldFixture.MieterIban, miete.Iban);
			Assert.Equal("Anna Schmidt", miete.Inhaber);
			Assert.Equal("Miete Lindenweg 3", miete.Verwendungszweck);
			Assert.Equal(new DateTime(2024, 3, 4), miete.Buchungsdatum);
			Assert.Equal(-120.5, positionen.Single(x => x.Betrag < 0).Betrag);

			// derselbe Auszug noch einmal: alle Umsätze sind schon importiert
			vm = new ImportkontoauszügeViewModel();
			vm.DateiVerarbeiten(datei);
			// A new view model on the same file must flag every line red and leave the import
			// button disabled, so a second run imports nothing.
			Assert.True(vm.Positionen.All(x => x.IstRed));
			Assert.False(vm.ImportbuttonEnabled);
		}

		[Fact]
		public void NurDieZuletztGewählteDateiWirdImportiert()
		{
			var f = GeldFixture.Anlegen();
			var andere = Path.Combine(f.Ordner, "anderes.sta");
			// This file differs only in its account number. Processing the real file afterwards
			// must take its place, leaving one statement with two lines.
			File.WriteAllText(andere, Mt940.Replace("/0532013000", "/0532013001"));
			var datei = Path.Combine(f.Ordner, "umsatz.sta");
			File.WriteAllText(datei, Mt940);

			var vm = new ImportkontoauszügeViewModel();
			vm.DateiVerarbeiten(andere);
			vm.DateiVerarbeiten(datei);
			vm.Importieren();

			var auszug = Assert.Single(new KontoauszugManager(f.Db).Select());
			Assert.Equal(2, new KontoauszugpositionManager(f.Db).SelectByKontoauszug(auszug.Id).Count);
		}

		[Fact]
		public void CsvDateiWirdNachSpaltenzuordnungImportiert()
		{
			var f = GeldFixture.Anlegen();
			var datei = Path.Combine(f.Ordner, "umsatz.csv");
			// The file is written in code page 1252, with a header row whose column names are the
			// ones mapped below.
			File.WriteAllLines(datei, new[]
			{
				"Buchungstag;Empfaenger;IBAN;BIC;Betrag;Zweck",
				"04.03.2024;Anna Schmidt;DE02120300000000202051;BYLADEM1001;650,00;Miete Maerz",
				"05.03.2024;Stadtwerke;DE44500105175407324931;INGDDEFFXXX;-120,50;Strom"
			}, System.Text.Encoding.GetEncoding(1252));

			var vm = new CsvImportKontoauszügeViewModel(f.Bankkonto);
			vm.DateiVerarbeiten(datei);
			// The first two NextPage calls return false and only move the wizard on to the
			// column-mapping page. NextPage returns true only at the end, after the import.
			Assert.False(vm.NextPage());
			Assert.False(vm.NextPage());
			Assert.Equal(ImportPages.Spaltenzuordnung, vm.SelectedTab);
			// wie DlgCsvImportKontoauszüge.BtnZuordnen_Click: Dateispalte hinter die Modellspalte ziehen
			foreach (var (modell, datei_) in new[] { ("Datum", "Buchungstag"), ("Inhaber", "Empfaenger"), ("Iban", "IBAN"), ("Bic", "BIC"), ("Betrag", "Betrag"), ("Verwendungszweck", "Zweck") })
			{
				// Each file column is removed from FileSpalten and inserted directly after its
				// model column, so its position in ModelSpalten carries the mapping.
				var spalte = vm.FileSpalten.First(x => x.Bezeichnung1 == datei_);
				var index = vm.ModelSpalten.IndexOf(vm.ModelSpalten.First(x => x.Bezeichnung1 == modell));
				vm.FileSpalten.Remove(spalte);
				vm.ModelSpalten.Insert(index + 1, spalte);
			}
			Assert.False(vm.NextPage());
			Assert.Equal(2, vm.KontoauszugPositionen.Count(x => x.IstGrün));
			Assert.True(vm.NextPage());

			var auszug = Assert.Single(new KontoauszugManager(f.Db).Select());
			Assert.Equal(GeldFixture.Iban, auszug.Iban);
			// The statement period is expected to run from the earliest to the latest booking
			// date, 04.03 to 05.03.
			Assert.Equal(new DateTime(2024, 3, 4), auszug.Von);
			Assert.Equal(new DateTime(2024, 3, 5), auszug.Bis);
			var positionen = new KontoauszugpositionManager(f.Db).SelectByKontoauszug(auszug.Id);
			Assert.Equal(new[] { -120.5, 650 }, positionen.Select(x => x.Betrag).OrderBy(x => x));
			Assert.Contains(positionen, x => x.Inhaber == "Anna Schmidt" && x.Iban == GeldFixture.MieterIban && x.Verwendungszweck == "Miete Maerz");
			// die Zuordnung wird für "Zuordnungen wiederholen" gemerkt
			Assert.Contains("Buchungstag-Datum", Global.Konfig.CsvImportKontoauszügeZuordnungen.Split(';'));
		}

		[Fact]
		public void KontoauszugDesKontosWirdAngezeigtUndMitSeinenPositionenGelöscht()
		{
			var f = GeldFixture.Anlegen();
			var datei = Path.Combine(f.Ordner, "umsatz.sta");
			File.WriteAllText(datei, Mt940);
			var import = new ImportkontoauszügeViewModel();
			import.DateiVerarbeiten(datei);
			import.Importieren();

			// CtrlBankauszüge
			var vm = new BankauszügeViewModel();
			vm.SetBankkonto(f.Bankkonto.Id);
			var auszug = Assert.Single(vm.Kontoauszüge);
			vm.Kontoauszug = auszug;
			// After DeleteKontoauszug, both the statement table and the line table must be empty,
			// so the lines are deleted with their statement.
			vm.DeleteKontoauszug();
			vm.Dispose();
			Assert.Empty(vm.Kontoauszüge);
			Assert.Empty(new KontoauszugManager(f.Db).Select());
			Assert.Empty(new KontoauszugpositionManager(f.Db).Select());
		}
	}
}
