using System;
using System.Linq;
using Lib;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.ctrlTerminplaner;
using Xunit;

namespace Tests
{
	public class StammdatenTerminTests
	{
		[Fact]
		public void TerminAnlegenErledigenLöschen()
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var wohnungId = StammdatenVertragTests.NeueWohnung(db, out var gebäudeId);
			new ZählerManager(db).Update(new Zähler { GebäudeId = gebäudeId, WohnungId = wohnungId, Bezeichnung = "WW", UmlageschlüsselId = 16, EichfristAblauf = new DateTime(2027, 3, 31) });
			// CtrlTerminplaner
			var vm = StammdatenVertragTests.Bedienen(new TerminplanerViewModel());
			vm.Ini(true);
			var eichfrist = vm.Termine.Single(x => x.Original.Art == TerminArten.Eichfisten).Original;
			Assert.Equal(new DateTime(2027, 3, 31), eichfrist.FälligAm);

			// DlgTermin.MyViewModel.Speichern
			var termin = Termin.GetNewTermin(new DateTime(2026, 5, 4, 10, 0, 0), new DateTime(2026, 5, 4, 11, 0, 0));
			termin.Betreff = "Begehung";
			termin.GebäudeId = gebäudeId;
			new TermineManager(db).Update(termin.GetItemZumSpeichern());
			var eigener = vm.Termine.Single(x => x.Original.Art == TerminArten.EigeneTermine).Original;
			Assert.Equal("Begehung", eigener.Betreff);
			Assert.Equal(new DateTime(2026, 5, 4, 10, 0, 0), eigener.Von);

			vm.TerminErledigen(eigener);
			Assert.NotNull(new TermineManager(db).Select(eigener.Id).ErledigtAm);
			Assert.DoesNotContain(vm.Termine, x => x.Original.Art == TerminArten.EigeneTermine);
			vm.ErledigteAusblenden = false;
			eigener = vm.Termine.Single(x => x.Original.Art == TerminArten.EigeneTermine).Original;

			vm.Löschen(eigener);
			Assert.Empty(new TermineManager(db).Select());
			vm.Dispose();
		}
	}
}
