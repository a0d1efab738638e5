/*
 * Imports a CSV of contacts through the address import view model, page by page as the dialog
 * does. It checks that existing contacts are detected and that the column mappings are saved. A
 * mapping is made by moving a file column so it sits directly after its target field in the model
 * column list. The second pass reuses the saved mappings and expects every row to be marked as
 * already present.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Lib;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.CsvImport;
using Lib.ViewModels.CsvImport.CsvImportAdressen;
using Xunit;

namespace Tests
{
	public class AusgabeCsvImportTests
	{
		/// <summary>
		/// DlgCsvImportAdressen.BtnZuordnen_Click: CSV-Spalte aus der Dateiliste hinter das Adressfeld ziehen.
		/// </summary>
		private static void Zuordnen(CsvImportBaseViewModel vm, string csvSpalte, AdresseFelder feld)
		{
			// First throws if the CSV header has no column with that name.
			var spalte = vm.FileSpalten.First(x => x.Bezeichnung1 == csvSpalte);
			var index = vm.ModelSpalten.ToList().FindIndex(x => x.Bezeichnung1 == feld.ToString());
			vm.FileSpalten.Remove(spalte);
			// Inserting at index + 1 puts the column right after the field; if the field is
			// missing, FindIndex gives -1 and the column lands at position 0.
			vm.ModelSpalten.Insert(index + 1, spalte);
		}

		[Fact]
		public void KontakteAusCsvOhneDieSchonVorhandenenImportieren()
		{
			var pfad = TestDatenbank.Öffnen();
			var db = Global.Database;
			// Seeds a contact identical to the first CSV row, so the preview flags that row as a
			// duplicate.
			new AdressenManager(db).UpdateTrans(new Adresse { Nachname = "Müller", Vorname = "Hans", Ort1 = "Berlin" });
			var csv = Path.Combine(Path.GetDirectoryName(pfad), "Kontakte.csv");
			File.WriteAllText(csv, "Name;Vorname;Wohnort\r\nMüller;Hans;Berlin\r\nSchmidt;Eva;Köln\r\n", Encoding.UTF8);

			var vm = new CsvImportAdressenViewModel();
			vm.DateiVerarbeiten(csv);
			// NextPage returns false while pages remain and true once the import has run.
			Assert.False(vm.NextPage()); // Spaltenformat
			Assert.False(vm.NextPage()); // Spaltenzuordnung
			Zuordnen(vm, "Name", AdresseFelder.Nachname);
			Zuordnen(vm, "Vorname", AdresseFelder.Vorname);
			Zuordnen(vm, "Wohnort", AdresseFelder.Ort1);
			Assert.False(vm.NextPage()); // Fertig: Vorschau
			// Two CSV rows minus one duplicate leaves one contact to import.
			Assert.Equal("1 (grün) Kontakte importieren", vm.ButtonNextText);
			Assert.True(vm.Adressen.Single(x => x.Nachname == "Müller").IstRed);
			Assert.True(vm.NextPage());

			var namen = new AdressenManager(db).Select().Select(x => x.Nachname).ToList();
			Assert.Equal(1, namen.Count(x => x == "Müller"));
			Assert.Contains("Schmidt", namen);
			// Mappings are stored as "column-field" pairs joined by semicolons, in the order they
			// were made.
			Assert.Equal("Name-Nachname;Vorname-Vorname;Wohnort-Ort1", Global.Konfig.CsvImportAdressenZuordnungen);

			// dieselbe Datei noch einmal mit den gespeicherten Zuordnungen: alles schon vorhanden
			vm = new CsvImportAdressenViewModel();
			vm.DateiVerarbeiten(csv);
			vm.NextPage();
			vm.NextPage();
			Assert.True(vm.ButtonZuordnungenEnabled);
			vm.ZuordnungenWiederholen();
			vm.NextPage();
			Assert.True(vm.Adressen.All(x => x.IstRed));
			// With every row red there is nothing left to import, so the next button is disabled.
			Assert.False(vm.ButtonNextEnabled);
		}
	}
}
