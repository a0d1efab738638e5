using System;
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
			var vm = new ZählernViewModel(true);
			vm.Ini();
			vm.SetGebäude(gebäudeId);
			Assert.Equal(wohnungId, vm.Wohnung.Id);
			Assert.True(vm.ZählerNeuDarf(Verbrauchsart.Kaltwasser));

			// DlgZähler.MyViewModel.Speichern
			var zähler = new Zähler { GebäudeId = gebäudeId, WohnungId = wohnungId, Bezeichnung = "Kaltwasser Bad", UmlageschlüsselId = 15, Art = ZählerArt.Normal, Anfangsstand = 100, Umrechnungsfaktor = 1 };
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
			geladen.Zählerstände.Sort();
			ZählerverbrauchHelper.FillZählerstandverbräuche(geladen);
			Assert.Equal(new[] { 50.0, 30.0 }, geladen.Zählerstände.Select(x => x.Verbrauch));
			Assert.Equal(180, ZählerverbrauchHelper.GetStandVorperiode(geladen, new DateTime(2025, 6, 1)));

			vm.ZählerLöschen();
			Assert.Empty(new ZählerManager(db).SelectByWohnung(wohnungId));
			Assert.Null(vm.Zähler);
			vm.Dispose();
		}
	}
}
