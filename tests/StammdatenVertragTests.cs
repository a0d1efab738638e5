using System;
using System.Linq;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using Lib.ViewModels.wohnung;
using Xunit;

namespace Tests
{
	public class StammdatenVertragTests
	{
		internal static int NeueWohnung(Database db, out int gebäudeId)
		{
			var gebäude = Gebäude.GetNewGebäude();
			gebäude.Bezeichnung = "Haus";
			new GebäudenManager(db).Update(gebäude);
			gebäudeId = gebäude.Id;
			var wohnung = Wohnung.GetNewWohnung();
			wohnung.GebäudeId = gebäude.Id;
			wohnung.Bezeichnung = "Whg 1";
			new WohnungenManager(db).Update(wohnung);
			return wohnung.Id;
		}

		internal static Adresse NeueAdresse(Database db, string name)
		{
			var adresse = new Adresse { Nachname = name };
			new AdressenManager(db).Update(adresse);
			return adresse;
		}

		// DlgVertragWechsel.Ok_Click -> CtrlMieter.DoMieterWechsel
		private static void Mieterwechsel(CtrlMieterViewModel vm, int wohnungId, int gebäudeId, Adresse adresse, DateTime datum)
		{
			var dlg = new DlgVertragwechselViewModel(false, wohnungId);
			dlg.Adresse = dlg.Adressen.Single(x => x.Id == adresse.Id);
			dlg.Datum = datum;
			dlg.AnzahlPersonen = 2;
			vm.DoMieterWechsel(dlg.GetParameter(), gebäudeId);
			dlg.Dispose();
		}

		[Fact]
		public void MieterwechselUndMieterLöschen()
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var wohnungId = NeueWohnung(db, out var gebäudeId);
			var alt = NeueAdresse(db, "Alt");
			var neu = NeueAdresse(db, "Neu");
			var vm = new CtrlMieterViewModel();
			vm.FrageMessage += (s, e) => e.Result = MessageboxResult.Yes;
			vm.SetWohnung(wohnungId);

			Mieterwechsel(vm, wohnungId, gebäudeId, alt, new DateTime(2020, 1, 1));
			Mieterwechsel(vm, wohnungId, gebäudeId, neu, new DateTime(2022, 7, 1));

			var mieter = new MieterManager(db).SelectByWohnung(wohnungId).OrderBy(x => x.Von).ToList();
			Assert.Equal(2, mieter.Count);
			Assert.Equal(new DateTime(2022, 6, 30), mieter[0].Bis);
			Assert.Equal(new DateTime(3000, 12, 31), mieter[1].Bis);
			Assert.Equal("Neu", vm.Adressen.Single().Nachname);
			Assert.Equal(2, new WohnungszahlenManager(db).SelectByWohnung(wohnungId).Count(x => x.Typ == WohnungszahlTyp.Personentage));

			// gleiches Anfangsdatum wird abgelehnt
			var ex = Assert.Throws<ApplicationException>(() => Mieterwechsel(vm, wohnungId, gebäudeId, alt, new DateTime(2022, 7, 1)));
			Assert.Contains("gleichem Anfangszeitraum", ex.Message);

			// Löschen des neuen Mieters verlängert den Vorgänger
			vm.DeleteMieter(false);
			var rest = new MieterManager(db).SelectByWohnung(wohnungId).Single();
			Assert.Equal(new DateTime(3000, 12, 31), rest.Bis);
			Assert.Equal(rest.Id, vm.Mieter.Id);
			vm.Dispose();
		}
	}
}
