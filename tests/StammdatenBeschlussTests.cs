/*
 * Records, edits, prints and deletes resolutions for a building made by NeueWohnung. Erfassen
 * fills a dialog view model with a fixed type, state, place, date and agenda item. The list view
 * model shows the saved resolutions, BeschlussSammlungTask turns them into print rows, and
 * deleting the first must leave the second with its number.
 */
using System;
using System.Linq;
using Lib;
using Lib.Enums.Beschluss;
using Lib.Manager;
using Lib.Reports.BeschlussSammlung;
using Lib.ViewModels;
using Xunit;

namespace Tests
{
	public class StammdatenBeschlussTests
	{
		private static DlgBeschlussViewModel Erfassen(int gebäudeId, string text)
		{
			var dlg = new DlgBeschlussViewModel(gebäudeId, null);
			dlg.Typ = Beschlusstypen.VersammlungOrdentlich;
			dlg.Main.Zustand = Zustände.angenommen;
			dlg.Main.Kurzbeschreibung = text;
			dlg.Main.Ort = "Köln";
			dlg.Main.Datum = new DateTime(2024, 5, 6);
			dlg.Main.Tagungsordnungspunkt = 3;
			dlg.Main.Wortlaut = "Die Eigentümer beschließen " + text;
			return dlg;
		}

		[Fact]
		public void BeschlüsseErfassenDruckenLöschen()
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			StammdatenVertragTests.NeueWohnung(db, out var gebäudeId);
			// DlgBeschlüsse mit nur einem Gebäude
			var liste = new DlgBeschlusseViewModel();
			// With only one building present, the list view model is expected to select it.
			Assert.Equal(gebäudeId, liste.Gebäude.Id);

			Erfassen(gebäudeId, "Dachsanierung").Speichern();
			var zweiter = Erfassen(gebäudeId, "Fassade");
			// The dialog proposes the next number, 2. Forcing 1 must make Speichern throw, with
			// Nummer=1 in the message.
			Assert.Equal(2, zweiter.Nummer);
			zweiter.Nummer = 1;
			var ex = Assert.Throws<ApplicationException>(() => zweiter.Speichern());
			Assert.Contains("Nummer=1", ex.Message);
			zweiter.Nummer = 2;
			zweiter.Speichern();
			Assert.Equal(new[] { 1, 2 }, liste.Beschlüsse.Select(x => x.Nummer));

			// Bearbeiten
			var ändern = new DlgBeschlussViewModel(null, liste.Beschlüsse[0].Id);
			ändern.Main.Zustand = Zustände.bestandskräftig;
			ändern.Speichern();
			Assert.Equal(Zustände.bestandskräftig, new BeschlusseManager(db).Select(liste.Beschlüsse[0].Id).Zustand);

			// Drucken: BeschlussSammlungTask.GetData
			var master = Assert.Single(new BeschlussSammlungTask().GetData(liste.Beschlüsse.ToList()));
			// The first print row joins number and short text, as in 1 Dachsanierung. Later rows
			// are label and content pairs, such as TOP: with 3, and the wording of the second
			// resolution appears in the same list.
			Assert.Equal("1 Dachsanierung", master.Slave[0].Bezeichnung);
			Assert.Contains(master.Slave, x => x.Bezeichnung == "TOP:" && x.Inhalt == "3");
			Assert.Contains(master.Slave, x => x.Bezeichnung == "Wortlaut:" && x.Inhalt == "Die Eigentümer beschließen Fassade");

			liste.Beschluss = liste.Beschlüsse[0];
			liste.Löschen();
			// The remaining resolution keeps number 2, so numbers are not closed up after a
			// deletion.
			Assert.Equal(2, Assert.Single(new BeschlusseManager(db).SelectByGebäude(gebäudeId)).Nummer);
			liste.Dispose();
		}
	}
}
