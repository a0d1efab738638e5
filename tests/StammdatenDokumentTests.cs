/*
 * Drives the document panel and the edit dialog for one address the way the screens do. The dialog
 * only saves a document whose file exists, and both the panel list and the stored rows are checked
 * after the add and after the delete.
 */
using System;
using System.IO;
using System.Threading;
using Lib;
using Lib.Enums;
using Lib.Manager;
using Lib.ViewModels;
using Xunit;

namespace Tests
{
	public class StammdatenDokumentTests
	{
		private static void Warten(DokumentenPanelViewModel vm)
		{
			// Polls every 50 ms for at most 100 rounds, about five seconds, while the panel loads;
			// on timeout it returns without failing.
			for (var i = 0; i < 100 && vm.IsInProgress; i++) Thread.Sleep(50);
		}

		[Fact]
		public void DokumentZurAdresseHinzufügenUndLöschen()
		{
			var pfad = TestDatenbank.Öffnen();
			var db = Global.Database;
			var adresse = StammdatenVertragTests.NeueAdresse(db, "Meier");
			// CtrlDokumentenPanel.LoadDokuments
			var panel = StammdatenVertragTests.Bedienen(new DokumentenPanelViewModel());
			panel.SetParent(InfoTyp.Adresse, adresse.Id);
			Warten(panel);
			Assert.Empty(panel.Items);

			// BtnDokumentHinzufügen -> DlgDokumentBearbeiten
			var dokument = panel.GetNewDokument();
			var dlg = new DokumentBearbeitenViewModel(dokument);
			dokument.Bezeichnung = "Mietvertrag";
			dokument.DokumentKategorieId = dlg.DokumentKategorien[0].Id;
			dlg.Pfad = Path.Combine(Path.GetDirectoryName(pfad), "fehlt.pdf");
			// Save refuses a path that does not exist, then the same dialog saves once the file is
			// written.
			var ex = Assert.Throws<ApplicationException>(() => dlg.Save());
			Assert.Contains("existiert nicht", ex.Message);
			File.WriteAllText(dlg.Pfad, "pdf");
			dlg.Save();

			var item = Assert.Single(panel.Items);
			Assert.Equal("Mietvertrag", item.Original.Bezeichnung);
			Assert.Equal(adresse.Id, Assert.Single(new DokumentenManager(db).SelectByParent(InfoTyp.Adresse, adresse.Id)).AdresseId);

			panel.DokumentLöschen(item);
			Assert.Empty(panel.Items);
			Assert.Empty(new DokumentenManager(db).SelectByParent(InfoTyp.Adresse, adresse.Id));
			panel.Dispose();
		}
	}
}
