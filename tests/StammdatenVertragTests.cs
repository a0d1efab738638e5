/*
 * Covers tenant and owner changes through the contract change dialog and the tenant and owner
 * panels, the dialog's input checks, and the rollback of a tenant change that fails partway
 * through. NeueWohnung, NeueAdresse and Bedienen are shared helpers that the other test classes
 * call as well. The first two write a building with one apartment, or a bare address, straight
 * through their managers. The third wires a view model's question and error events the way a
 * dialog would.
 */
using System;
using System.Linq;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using Lib.ViewModels.wohnung;
using Xunit;

namespace Tests
{
	public class StammdatenVertragTests
	{
		/// <summary>
		/// Returns the apartment Id and passes the building Id back through gebäudeId; both Ids are
		/// read after Update, which fills them in.
		/// </summary>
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

		// Wie der Dialog: Fragen mit Ja beantworten, gemeldete Fehler nicht verschlucken.
		internal static T Bedienen<T>(T vm) where T : BaseViewModel
		{
			// Every question is answered with Yes, so flows that would stop at a confirmation run
			// through to the end.
			vm.FrageMessage += (s, e) => e.Result = MessageboxResult.Yes;
			// Reported errors are rethrown wrapped in a new Exception, so a view model that only
			// reports a failure still fails the test.
			vm.ExceptionPassiert += (s, e) => throw new Exception("ExceptionPassiert", e.Exception);
			return vm;
		}

		// DlgVertragWechsel.Ok_Click -> CtrlMieter.DoMieterWechsel
		private static void Mieterwechsel(CtrlMieterViewModel vm, int wohnungId, int gebäudeId, Adresse adresse, DateTime datum)
		{
			// The address is taken from dlg.Adressen, the dialog's own list, by Id; the person
			// count is fixed at 2, and the dialog is disposed after each change.
			var dlg = Bedienen(new DlgVertragwechselViewModel(false, wohnungId));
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
			var vm = Bedienen(new CtrlMieterViewModel());
			vm.SetWohnung(wohnungId);

			Mieterwechsel(vm, wohnungId, gebäudeId, alt, new DateTime(2020, 1, 1));
			Mieterwechsel(vm, wohnungId, gebäudeId, neu, new DateTime(2022, 7, 1));

			var mieter = new MieterManager(db).SelectByWohnung(wohnungId).OrderBy(x => x.Von).ToList();
			Assert.Equal(2, mieter.Count);
			// A new start of 2022-07-01 ends the previous tenancy one day earlier, on 2022-06-30,
			// and the newest tenancy keeps the end date 3000-12-31.
			Assert.Equal(new DateTime(2022, 6, 30), mieter[0].Bis);
			Assert.Equal(new DateTime(3000, 12, 31), mieter[1].Bis);
			Assert.Equal("Neu", vm.Adressen.Single().Nachname);
			// Two person-days entries are expected after two changes, one for each change.
			Assert.Equal(2, new WohnungszahlenManager(db).SelectByWohnung(wohnungId).Count(x => x.Typ == WohnungszahlTyp.Personentage));
			// Adressmaske (Objekte) und Adressliste zeigen den Vertrag
			var vertrag = Assert.Single(AdresseHelper.GetVerträge(neu.Id));
			Assert.Equal("Mieter", vertrag.Rolle.Bezeichnung);
			Assert.Equal(new DateTime(2022, 7, 1), vertrag.Von);
			Assert.Equal("Mieter", new AdressenManager(db).SelectMitRollen().Single(x => x.Id == neu.Id).RollenString);

			// gleiches Anfangsdatum wird abgelehnt
			var ex = Assert.Throws<ApplicationException>(() => Mieterwechsel(vm, wohnungId, gebäudeId, alt, new DateTime(2022, 7, 1)));
			Assert.Contains("gleichem Anfangszeitraum", ex.Message);

			// Löschen des neuen Mieters verlängert den Vorgänger
			vm.DeleteMieter(false);
			// After the delete, the panel's Mieter is the remaining tenancy.
			var rest = new MieterManager(db).SelectByWohnung(wohnungId).Single();
			Assert.Equal(new DateTime(3000, 12, 31), rest.Bis);
			Assert.Equal(rest.Id, vm.Mieter.Id);
			vm.Dispose();
		}
	
		[Fact]
		public void EigentümerwechselUndEigentümerLöschen()
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var wohnungId = NeueWohnung(db, out var gebäudeId);
			var vm = Bedienen(new CtrlEigentümerViewModel());
			vm.SetWohnung(wohnungId);
			// DlgVertragWechsel (Eigentümerwechsel) -> CtrlEigentümer.DoEigentümerWechsel
			foreach (var (name, datum) in new[] { ("Erster", new DateTime(2019, 1, 1)), ("Zweiter", new DateTime(2023, 1, 1)) })
			{
				var adresse = NeueAdresse(db, name);
				var dlg = Bedienen(new DlgVertragwechselViewModel(true, wohnungId));
				dlg.Adresse = dlg.Adressen.Single(x => x.Id == adresse.Id);
				dlg.Datum = datum;
				dlg.AnzahlPersonen = 1;
				vm.DoEigentümerWechsel(dlg.GetParameter(), gebäudeId);
				dlg.Dispose();
			}
			// The second owner, starting 2023-01-01, closes the first owner's period on
			// 2022-12-31.
			Assert.Equal(new DateTime(2022, 12, 31), new EigentümerManager(db).SelectByWohnung(wohnungId).Single(x => x.Von.Year == 2019).Bis);
			Assert.Equal("Zweiter", vm.Adressen.Single().Nachname);

			// Deleting the current owner restores the first owner's end date and makes that owner
			// the panel's address again.
			vm.DeleteEigentümer();
			Assert.Equal(new DateTime(3000, 12, 31), new EigentümerManager(db).SelectByWohnung(wohnungId).Single().Bis);
			Assert.Equal("Erster", vm.Adressen.Single().Nachname);
			vm.Dispose();
		}

		/// <summary>
		/// Each row leaves out or breaks one input (no date, a date in year 3000, no address, no
		/// person count), and GetParameter must throw an ApplicationException whose message
		/// contains the given text.
		/// </summary>
		[Theory]
		[InlineData(null, 2.0, true, "gültiges Datum")]
		[InlineData("3000-01-01", 2.0, true, "kleiner als 3000")]
		[InlineData("2024-01-01", 2.0, false, "Adresse aus")]
		[InlineData("2024-01-01", null, true, "Anzahl Personen")]
		public void VertragwechselVerlangtDatumAdresseUndPersonen(string datum, double? personen, bool mitAdresse, string meldung)
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var wohnungId = NeueWohnung(db, out _);
			var adresse = NeueAdresse(db, "A");
			var dlg = Bedienen(new DlgVertragwechselViewModel(false, wohnungId));
			dlg.Adresse = mitAdresse ? dlg.Adressen.Single(x => x.Id == adresse.Id) : null;
			dlg.Datum = datum == null ? (DateTime?)null : DateTime.Parse(datum);
			dlg.AnzahlPersonen = personen;
			Assert.Contains(meldung, Assert.Throws<ApplicationException>(() => dlg.GetParameter()).Message);
			dlg.Dispose();
		}

		[Fact]
		public void LeerstandBrauchtKeineAdresseUndPersonenKommenAusDenWohnungszahlen()
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var wohnungId = NeueWohnung(db, out _);
			// Stores 3 persons from this date; setting Datum in the dialog below then fills
			// AnzahlPersonen with that value.
			new WohnungszahlenManager(db).UpdateOrInsert(new DateTime(2024, 4, 1), 3, wohnungId, WohnungszahlTyp.Personentage);
			var dlg = Bedienen(new DlgVertragwechselViewModel(false, wohnungId));
			dlg.Datum = new DateTime(2024, 4, 1);
			Assert.Equal(3, dlg.AnzahlPersonen);
			dlg.Adresse = dlg.Adressen.FirstOrDefault();
			// With IstLeerstand set, GetParameter drops the chosen address and uses 1 person in
			// place of the 3 shown.
			dlg.IstLeerstand = true;
			var par = dlg.GetParameter();
			Assert.Null(par.Adresse);
			Assert.Equal(1, par.AnzahlPersonen);
			dlg.Dispose();
		}

		[Fact]
		public void MieterwechselMitGelöschterAdresseWirdZurückgerollt()
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var wohnungId = NeueWohnung(db, out var gebäudeId);
			var vm = Bedienen(new CtrlMieterViewModel());
			vm.SetWohnung(wohnungId);
			Mieterwechsel(vm, wohnungId, gebäudeId, NeueAdresse(db, "Alt"), new DateTime(2020, 1, 1));
			var weg = NeueAdresse(db, "Weg");
			var dlg = Bedienen(new DlgVertragwechselViewModel(false, wohnungId));
			dlg.Adresse = dlg.Adressen.Single(x => x.Id == weg.Id);
			dlg.Datum = new DateTime(2023, 1, 1);
			dlg.AnzahlPersonen = 1;
			// die Adresse wird gelöscht, während der Dialog offen ist
			var gelöscht = new AdressenManager(db).Select(weg.Id);
			// The address is deleted through UpdateTrans while the dialog still holds it as the
			// chosen address.
			gelöscht.EditState = EditState.Deleted;
			new AdressenManager(db).UpdateTrans(gelöscht);

			// The change must fail without leaving a transaction open, the old tenancy's end date
			// changed, or a person-days entry for the new start, so all steps of DoMieterWechsel
			// are undone together.
			Assert.ThrowsAny<Exception>(() => vm.DoMieterWechsel(dlg.GetParameter(), gebäudeId));
			dlg.Dispose();
			vm.Dispose();
			Assert.False(db.TransactionIsOpen());
			var mieter = Assert.Single(new MieterManager(db).SelectByWohnung(wohnungId));
			Assert.Equal(new DateTime(3000, 12, 31), mieter.Bis);
			Assert.DoesNotContain(new WohnungszahlenManager(db).SelectByWohnung(wohnungId), x => x.Ab == new DateTime(2023, 1, 1));
		}
}
}
