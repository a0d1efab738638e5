/*
 * Tests of deposits and special levies in de-DE. The deposit test adds, edits, saves, reloads and
 * deletes entries through the view model and checks the balance text. The levy test adds a second
 * flat, gives the two flats ownership shares of 600 and 400 with one owner each, splits 10000 by
 * those shares and books claims to the reserve account. The last test checks that the reserve
 * account follows the chosen building.
 */
using System;
using System.Linq;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.dlgKautionen;
using Lib.ViewModels.frmBuchungen;
using Xunit;

namespace Tests
{
	public class GeldKautionSonderumlageTests : GeldTest
	{
		[Fact]
		public void KautionWirdErfasstGespeichertUndGelöscht()
		{
			var f = GeldFixture.Anlegen();
			var vm = new KautionenViewModel(f.Db, f.Mieter.Id);
			vm.KautionHinzufügen();
			vm.Kautionen[0].Betrag = 1500;
			vm.Kautionen[0].Bemerkung = "Barkaution";
			// After these two further calls the list holds two entries, so the last call adds
			// nothing.
			vm.KautionHinzufügen();
			vm.KautionHinzufügen();
			Assert.Equal(2, vm.Kautionen.Count);
			vm.Kautionen[1].Betrag = -200;
			vm.Kautionen[1].Bemerkung = "Einbehalt Reparatur";
			// The balance is 1500 - 200 = 1300, formatted as currency in the current culture.
			Assert.Equal($"Saldo: {1300.0:C}", vm.SaldoText);
			vm.SaveData();
			vm.RefreshData();

			var gespeichert = new KautionManager(f.Db).SelectByMieter(f.Mieter.Id);
			// Sorted before comparing, because the stored order is not what is being checked.
			Assert.Equal(new[] { -200.0, 1500.0 }, gespeichert.Select(x => x.Betrag).OrderBy(x => x));
			Assert.Equal(2, vm.Kautionen.Count);
			// Removing the negative entry leaves a balance of 1500, and SaveData then deletes its
			// row.
			vm.KautionLöschen(vm.Kautionen.First(x => x.Betrag < 0));
			Assert.Equal($"Saldo: {1500.0:C}", vm.SaldoText);
			vm.SaveData();
			vm.Dispose();
			Assert.Equal("Barkaution", Assert.Single(new KautionManager(f.Db).SelectByMieter(f.Mieter.Id)).Bemerkung);
		}

		[Fact]
		public void SonderumlageWirdNachMiteigentumsanteilenVerteiltUndGefordert()
		{
			var f = GeldFixture.Anlegen();
			var db = f.Db;
			var zweite = new Wohnung { GebäudeId = f.Gebäude.Id, ObjekttypId = 1, EtageId = 3, Nummer = "2", Bezeichnung = "1. OG", Von = new DateTime(2000, 1, 1), Bis = new DateTime(3000, 12, 31) };
			new WohnungenManager(db).Update(zweite);
			var eigentümer = new[] { f.Wohnung, zweite }.Select((w, i) =>
			{
				// The first flat gets share 600 and the second gets 400, both valid since the year
				// 2000.
				new WohnungszahlenManager(db).Update(new Wohnungszahl { WohnungId = w.Id, Typ = WohnungszahlTyp.Miteigentumsanteil, Anzahl = i == 0 ? 600 : 400, Ab = new DateTime(2000, 1, 1) });
				var e = new Eigentümer { WohnungId = w.Id, Nummer = "E" + i, Von = new DateTime(2000, 1, 1), Bis = new DateTime(3000, 12, 31), Zahlungsweise = Zahlungsweise.Monatlich, Zahlungstag = 1, Zahlungsmonat = 1 };
				new EigentümerManager(db).Update(e);
				new EigentümeradressenManager(db).Update(new EigentümerAdresse { EigentümerId = e.Id, AdresseId = f.Adresse.Id });
				return e;
			}).ToList();
			new GebäudekontenManager(db).Update(new Gebäudekonto { GebäudeId = f.Gebäude.Id, BankkontoId = f.Bankkonto.Id, Bezeichnung = "Rücklage", Typ = GebäudekontoTyp.Rücklage });

			var vm = new SonderumlagenViewModel(f.Gebäude.Id);
			// The view model preselects key 8 and lists one share per owner.
			Assert.Equal(8, vm.Umlageschlüssel.Id);
			Assert.Equal(new[] { 600.0, 400.0 }, vm.Sonderumlagen.Select(x => x.Anteil));
			vm.Betrag = 10000;
			vm.Buchungsziel = vm.Buchungsziele.First(x => x.Bezeichnung == "Dachsanierung");
			vm.Buchungstext = "Sonderumlage Dach";
			// 10000 split 600:400 over a total of 1000 gives 10000 × 600 / 1000 = 6000 and 4000.
			vm.BeträgeBerechnen();
			Assert.Equal(new[] { 6000.0, 4000.0 }, vm.Sonderumlagen.Select(x => x.Betrag));
			// Books one claim per owner, so AnzahlGebucht comes to 2.
			vm.ListeBuchen();
			vm.Dispose();
			Assert.Equal(2, vm.AnzahlGebucht);

			// Each owner gets one special levy claim of their share, marked as reserve and posted
			// to the reserve building account, plus one open item of the same amount.
			foreach (var (e, betrag) in eigentümer.Zip(new[] { 6000.0, 4000.0 }, (e, b) => (e, b)))
			{
				var forderung = Assert.Single(new BuchungenManager(db).SelectByKonto(BuchungskontoType.Eigentümer, e.Id, true));
				Assert.True(forderung.IstForderung);
				Assert.Equal(betrag, forderung.Betrag);
				Assert.Equal(EinnahmeArt.Sonderumlage, forderung.Einnahmeart);
				Assert.Equal(EinnahmeArt.Rücklage, forderung.EinnahmeartSonderumlage);
				Assert.Equal(vm.Rücklage.Id, forderung.GebäudekontoId);
				Assert.Equal(betrag, Assert.Single(new OffenepostenManager(db).SelectByEigentümer(e.Id)).Betrag);
			}
		}

		[Fact]
		public void RücklageFolgtDemGewähltenGebäude()
		{
			var f = GeldFixture.Anlegen();
			var zweites = Gebäude.GetNewGebäude();
			zweites.Nummer = "2";
			zweites.Bezeichnung = "Lindenweg 5";
			zweites.Baujahr = 1995;
			new GebäudenManager(f.Db).Update(zweites);
			foreach (var heizung in new[] { false, true })
			{
				var p = Abrechnungsperiode.GetNewAbrechnungsperiodeAktuell(zweites.Id, heizung);
				p.IstAktiv = true;
				new AbrechnungsperiodenManager(f.Db).Update(p);
			}
			// Both buildings get a reserve account on the same bank account, so only GebäudeId
			// tells the two apart.
			foreach (var gebäude in new[] { f.Gebäude, zweites })
				new GebäudekontenManager(f.Db).Update(new Gebäudekonto { GebäudeId = gebäude.Id, BankkontoId = f.Bankkonto.Id, Bezeichnung = "Rücklage", Typ = GebäudekontoTyp.Rücklage });

			var vm = new SonderumlagenViewModel(f.Gebäude.Id);
			Assert.Equal(f.Gebäude.Id, vm.Rücklage.GebäudeId);
			// Choosing another building has to swap the reserve account for that building's own.
			vm.Gebäude = vm.Gebäuden.Single(x => x.Id == zweites.Id);
			Assert.Equal(zweites.Id, vm.Rücklage.GebäudeId);
			vm.Dispose();
		}
	}
}
