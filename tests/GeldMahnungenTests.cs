/*
 * Tests dunning letters built from open items that GeldOffenePostenTests.Fordern creates.
 * MahnschreibenTask builds the letters from print options, and MahnungenHelper raises the dunning
 * level and saves it; the next letter must show the higher level. A theory checks how each print
 * selection keeps credit items out of the letters.
 */
using System;
using System.Linq;
using Lib;
using Lib.Enums;
using Lib.Manager;
using Lib.Reports;
using Lib.Reports.Mahnschreiben;
using Lib.Tasks;
using Lib.ViewModels.MahnungenDrucken;
using Xunit;

namespace Tests
{
	public class GeldMahnungenTests : GeldTest
	{
		[Fact]
		public void FälligeMieteWirdGemahntUndDieMahnstufeHeraufgesetzt()
		{
			var f = GeldFixture.Anlegen();
			GeldOffenePostenTests.Fordern(f, new DateTime(2024, 2, 1), 650);
			// This item falls due two months from today, so it is not overdue and must not appear
			// in the letter. Only the February item does.
			GeldOffenePostenTests.Fordern(f, DateTime.Today.AddMonths(2), 650);

			// DlgPrintMahnungen.Mahnen
			var vm = new MahnungendruckenViewModel(f.Gebäude.Id);
			vm.MieterDrucken = true;
			// The options are copied from the view model's settings. GebäudeId is null when all
			// buildings are selected.
			var optionen = new DruckOptionen
			{
				MieterDrucken = vm.MieterDrucken, EigentümerDrucken = vm.EigentümerDrucken, Archivieren = vm.Archivieren,
				GebäudeId = vm.AlleGebäude ? null : (int?)vm.SelectedGebäude.Id, MahnungenDruckAuswahl = vm.MahnungenDruckAuswahl
			};
			var mahnstufen = new MahngebührenManager(f.Db).SelectById();
			var brief = Assert.Single(new MahnschreibenTask().GetData(optionen));
			Assert.Equal(f.Adresse.Id, brief.Adresse.Id);
			Assert.Equal(1, brief.MaxMahnstufe);
			Assert.Equal(mahnstufen.Titel1, brief.MahnstufeTitel);
			var posten = Assert.Single(brief.Slave);
			Assert.Equal(650, posten.Betrag);
			Assert.Equal("02.2024", posten.Monat);
			Assert.Single(Assert.Single(new MahnschreibenTask().GetDataUebersicht(optionen)).Slave);

			var helper = new MahnungenHelper(Global.Database);
			helper.LoadData(optionen.GebäudeId, optionen.MieterDrucken, optionen.EigentümerDrucken);
			// LoadData takes the same building and flags as the letters did. SaveData must report
			// success before the stored items are checked.
			helper.MahnungenAufNächsteStufeSetzen();
			Assert.True(helper.SaveData());
			vm.SaveEinstellungen();
			Assert.True(Global.Konfig.MahnungenMieterDrucken);

			var ops = new OffenepostenManager(f.Db).SelectByGebäude(f.Gebäude.Id).OrderBy(x => x.FälligAm).ToList();
			Assert.Equal(new[] { 1, 0 }, ops.Select(x => x.Mahnstufe));
			// The February item is due on 03.02.2024 and is now expected at level 1. Its new
			// dunning date adds the day counts of levels one and two; if each were 10, it would be
			// 23.02.2024.
			Assert.Equal(new DateTime(2024, 2, 3).AddDays(mahnstufen.Tage1 + mahnstufen.Tage2), ops[0].Mahndatum);
			brief = Assert.Single(new MahnschreibenTask().GetData(optionen));
			Assert.Equal(2, brief.MaxMahnstufe);
			Assert.Equal(mahnstufen.Text2, brief.MahnstufeText);
		}

		[Theory]
		[InlineData(MahnungenDruckAuswahl.Alle, 2)]
		[InlineData(MahnungenDruckAuswahl.AlleGutschriftenAusschliessen, 1)]
		[InlineData(MahnungenDruckAuswahl.GesamtgutschriftenAusschliessen, 0)]
		public void GutschriftenWerdenNachDruckauswahlVomMahnenAusgeschlossen(MahnungenDruckAuswahl auswahl, int posten)
		{
			var f = GeldFixture.Anlegen();
			GeldOffenePostenTests.Fordern(f, new DateTime(2024, 1, 1), -700);
			GeldOffenePostenTests.Fordern(f, new DateTime(2024, 2, 1), 650);
			var optionen = new DruckOptionen { MieterDrucken = true, GebäudeId = f.Gebäude.Id, MahnungenDruckAuswahl = auswahl };
			// There is a 700 credit and a 650 claim. Alle keeps both items,
			// AlleGutschriftenAusschliessen keeps only the claim, and
			// GesamtgutschriftenAusschliessen leaves none.
			Assert.Equal(posten, new MahnschreibenTask().GetData(optionen).Sum(x => x.Slave.Count));
		}
	}
}
