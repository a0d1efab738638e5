/*
 * Tests meters: creating one for an apartment through the meter panel, two readings with their
 * computed consumption, deleting the meter, and the rules for when a new meter may be added. It
 * also covers the plain consumption calculation with a counter reset and a conversion factor. The
 * panel picks up meters written directly through ZählerManager, so vm.Zähler shows a new meter
 * without a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.CtrlZähler;
using Xunit;

namespace Tests
{
	public class StammdatenZaehlerTests
	{
		[Fact]
		public void ZählerMitZählerständenAnlegenUndLöschen()
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var wohnungId = StammdatenVertragTests.NeueWohnung(db, out var gebäudeId);
			var vm = StammdatenVertragTests.Bedienen(new ZählernViewModel(true));
			vm.Ini();
			vm.SetGebäude(gebäudeId);
			// The building's only apartment becomes the selected one.
			Assert.Equal(wohnungId, vm.Wohnung.Id);
			Assert.True(vm.ZählerNeuDarf(Verbrauchsart.Kaltwasser));

			// DlgZähler.MyViewModel.Speichern
			var zähler = new Zähler { GebäudeId = gebäudeId, WohnungId = wohnungId, Bezeichnung = "Kaltwasser Bad", UmlageschlüsselId = 15, Art = ZählerArt.Normal, Anfangsstand = 100, Umrechnungsfaktor = 1 };
			// The starting reading of 100 is the base for the first reading's consumption.
			new ZählerManager(db).Update(zähler);
			Assert.Equal(zähler.Id, vm.Zähler.Original.Id);
			Assert.Equal("Kaltwasser", vm.Zähler.Zählertyp);

			// DlgZählerstand: zwei Ablesungen
			var stände = new ZählerständeManager(db);
			stände.Update(new Zählerstand { ZählerId = zähler.Id, Stichtag = new DateTime(2023, 12, 31), Stand = 150 });
			stände.Update(new Zählerstand { ZählerId = zähler.Id, Stichtag = new DateTime(2024, 12, 31), Stand = 180 });

			// CtrlZählerStände.FillZählerstände
			var geladen = vm.Zähler.Original;
			geladen.Zählerstände = stände.SelectByZähler(geladen.Id);
			// The readings are sorted before consumption is filled in; from the start of 100,
			// readings of 150 and 180 give 50 and 30.
			geladen.Zählerstände.Sort();
			ZählerverbrauchHelper.FillZählerstandverbräuche(geladen);
			Assert.Equal(new[] { 50.0, 30.0 }, geladen.Zählerstände.Select(x => x.Verbrauch));
			// For a date in 2025, the previous period's reading is the one from the end of 2024,
			// 180.
			Assert.Equal(180, ZählerverbrauchHelper.GetStandVorperiode(geladen, new DateTime(2025, 6, 1)));

			vm.ZählerLöschen();
			Assert.Empty(new ZählerManager(db).SelectByWohnung(wohnungId));
			Assert.Null(vm.Zähler);
			vm.Dispose();
		}
	
		[Fact]
		public void NeuerZählerBrauchtWohnungUndWärmezählerDieVerteilungNachWärmezähler()
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			StammdatenVertragTests.NeueWohnung(db, out var gebäudeId);
			var vm = StammdatenVertragTests.Bedienen(new ZählernViewModel(true));
			vm.Ini();
			vm.SetGebäude(gebäudeId);
			// Without a heat meter distribution setting on the building, a heat meter is refused;
			// with Wohnungen[0] selected, a cold water meter is refused with a request to choose
			// an apartment.
			Assert.Contains("nur bei der Verteilung nach Wärmezähler", Assert.Throws<ApplicationException>(() => vm.ZählerNeuDarf(Verbrauchsart.Wärmezähler)).Message);
			vm.Wohnung = vm.Wohnungen[0];
			Assert.Contains("Wählen Sie bitte eine Wohnung", Assert.Throws<ApplicationException>(() => vm.ZählerNeuDarf(Verbrauchsart.Kaltwasser)).Message);

			// Heizanlage: globaler Wärmezähler
			var gebäude = new GebäudenManager(db).Select(gebäudeId);
			// With a global heat meter distribution a heat meter may be added; once one exists,
			// another is refused with a message about its calibration deadline.
			gebäude.WwVerteilungTyp = WwVerteilungDb.WärmezählerGlobal;
			new GebäudenManager(db).Update(gebäude);
			vm.Wohnung = vm.Wohnungen[0];
			Assert.True(vm.ZählerNeuDarf(Verbrauchsart.Wärmezähler));
			new ZählerManager(db).Update(new Zähler { GebäudeId = gebäudeId, Bezeichnung = "WMZ", UmlageschlüsselId = 13, EichfristAblauf = DateTime.Today.AddYears(2) });
			Assert.Equal("WMZ", vm.Zähler.Bezeichnung);
			Assert.Contains("Eichfrist", Assert.Throws<ApplicationException>(() => vm.ZählerNeuDarf(Verbrauchsart.Wärmezähler)).Message);
			vm.Dispose();
		}

		[Fact]
		public void VerbrauchBerücksichtigtRücksetzungUndUmrechnungsfaktor()
		{
			// With a start of 100 and factor 2, the reset reading of 400 counts (400 − 100) × 2 =
			// 600, and the next reading of 50 counts 50 × 2 = 100, so the 2023 total is 700.
			var zähler = new Zähler { Art = ZählerArt.Normal, Anfangsstand = 100, Umrechnungsfaktor = 2 };
			zähler.Zählerstände = new List<Zählerstand>
			{
				new Zählerstand { Stichtag = new DateTime(2023, 6, 30), Stand = 400, MitReset = true },
				new Zählerstand { Stichtag = new DateTime(2023, 12, 31), Stand = 50 }
			};
			ZählerverbrauchHelper.FillZählerstandverbräuche(zähler);
			Assert.Equal(new[] { 600.0, 100.0 }, zähler.Zählerstände.Select(x => x.Verbrauch));
			Assert.Equal(700, ZählerverbrauchHelper.GetVerbrauch(zähler, new Periode(new DateTime(2023, 1, 1), new DateTime(2023, 12, 31))).Verbrauch);
			// Right after the reset reading, the previous period's reading is 0 and not 400.
			Assert.Equal(0, ZählerverbrauchHelper.GetStandVorperiode(zähler, new DateTime(2023, 7, 1)));
		}
}
}
