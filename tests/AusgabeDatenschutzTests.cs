/*
 * Covers the data protection features: the information report for one address, printed as text,
 * and deletion through the deletion view model. The deletion tests seed contracts or documents and
 * check what the view model preselects through its (contracts, addresses) count tuple. They then
 * call LöscheDaten and check the rows, the tenants flagged as deleted and the files on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lib;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.dlgDatenschutzLöschen;
using Xunit;

namespace Tests
{
	public class AusgabeDatenschutzTests
	{
		[Fact]
		public void AuskunftDrucktDieGespeichertenDatenDerAdresse()
		{
			var daten = new AusgabeTestdaten();
			daten.Anlegen();
			// DlgAdressenAuswahl (Auskunft): ReportHelper.ProcessAuskunft mit den gewählten Adressen
			var adressen = new List<Adresse> { new AdressenManager(Global.Database).Select(daten.AdresseId) };
			var text = AusgabeReportTests.Drucken("Auskunft", new Lib.Reports.Datenschutz.Auskunft.AuskunftTask().GetData(adressen));
			// Carriage returns are removed so the line-break expectation holds whichever line
			// ending the text output uses.
			Assert.Contains("Bezeichnung: Name\n    Text: Müller", text.Replace("\r", ""));
			Assert.Contains("Bezeichnung: Ort\n    Text: Berlin", text.Replace("\r", ""));
			// leere Felder und die leere zweite Anschrift erscheinen nicht
			Assert.DoesNotContain("Bezeichnung: Telefon privat", text);
			Assert.DoesNotContain("Bezeichnung: Weitere Anschrift", text);
		}

		[Fact]
		public void LöschenEntferntNurVerträgeDieLängerAlsZehnJahreBeendetSind()
		{
			var daten = new AusgabeTestdaten();
			daten.Anlegen();
			var db = Global.Database;
			var alt = new Adresse { Vorname = "Anna", Nachname = "Alt" };
			new AdressenManager(db).UpdateTrans(alt);
			// This contract ended eleven years ago, past the ten-year limit; the seeded contract
			// runs until next year and must stay.
			var altMieter = new Mieter { WohnungId = daten.WohnungId, Zahlungsweise = Zahlungsweise.Monatlich, Von = DateTime.Today.AddYears(-15), Bis = DateTime.Today.AddYears(-11) };
			new MieterManager(db).UpdateTrans(altMieter);
			new MieteradressenManager(db).UpdateTrans(new MieterAdresse { MieterId = altMieter.Id, AdresseId = alt.Id });

			// DlgDatenschutzLöschen: Liste mit Verträgen, die grünen sind vorausgewählt
			var vm = new DatenschutzlöschenViewModel();
			// Only the address of the expired contract is listed; the seeded tenant's address does
			// not appear.
			Assert.Equal(new[] { alt.Id }, vm.Adressen.Select(x => x.Adresse.Id));
			// One contract and one address are preselected for deletion.
			Assert.Equal(Tuple.Create(1, 1), vm.GetVerträgeAdressenZuLöschen());
			vm.LöscheDaten();

			Assert.Null(new AdressenManager(db).Select(alt.Id));
			// The contract row stays and is only flagged as deleted, while its address is removed
			// completely.
			Assert.True(new MieterManager(db).Select(altMieter.Id).IstGelöscht);
			Assert.NotNull(new AdressenManager(db).Select(daten.AdresseId));
			// The seeded tenant's link to its address is untouched.
			Assert.Single(new MieteradressenManager(db).SelectByAdresse(daten.AdresseId));
			Assert.Empty(vm.Adressen);
		}

		[Fact]
		public void LöschenEntferntAlleDokumenteDerAdresse()
		{
			var pfad = TestDatenbank.Öffnen();
			var db = Global.Database;
			var adresse = new Adresse { Vorname = "Anna", Nachname = "Alt" };
			new AdressenManager(db).UpdateTrans(adresse);
			// The files are written next to the test database so they can be created and then
			// checked on disk.
			var dateien = new[] { "Brief.pdf", "Vertrag.pdf" }.Select(x => Path.Combine(Path.GetDirectoryName(pfad), x)).ToList();
			foreach (var datei in dateien)
			{
				File.WriteAllText(datei, "pdf");
				new DokumentenManager(db).UpdateTrans(new Dokument { AdresseId = adresse.Id, Bezeichnung = Path.GetFileName(datei), Pfad = datei });
			}

			// DlgDatenschutzLöschen: Adressen ohne Vertrag, die grünen sind vorausgewählt
			var vm = new DatenschutzlöschenViewModel { FilterOhneVertrag = true };
			Assert.Equal(Tuple.Create(0, 1), vm.GetVerträgeAdressenZuLöschen());
			vm.LöscheDaten();

			Assert.Null(new AdressenManager(db).Select(adresse.Id));
			Assert.Empty(new DokumentenManager(db).SelectByParent(InfoTyp.Adresse, adresse.Id));
			// Deletion removes the document files from disk as well as their rows.
			Assert.All(dateien, x => Assert.False(File.Exists(x)));
		}
	}
}
