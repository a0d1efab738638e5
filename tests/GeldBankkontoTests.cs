/*
 * Bank account tests, run in de-DE through GeldTest, that work through the bank account view model
 * the way the dialog does. They cover creating an account with an IBAN built from bank code and
 * account number, then editing and deleting it. They also cover taking over a balance computed
 * from bookings, refusing a second general account with the same IBAN, and refusing manual bank
 * days whose minimum is above the maximum.
 */
using System;
using Lib;
using Lib.Enums;
using Lib.Manager;
using Lib.ViewModels;
using Lib.ViewModels.dlgBanksalden;
using Xunit;

namespace Tests
{
	public class GeldBankkontoTests : GeldTest
	{
		[Fact]
		public void BankverbindungWirdAngelegtGeändertUndGelöscht()
		{
			TestDatenbank.Öffnen();
			var vm = new CtrlBankkontoViewModel();
			// Init followed by LoadData(null, null) prepares a new general account that is not
			// tied to an address.
			vm.Init(true, true);
			vm.LoadData(null, null);
			vm.Kontoinhaber = "Hausgemeinschaft Lindenweg";
			vm.Blz = "37040044";
			vm.Kontonummer = "0532013000";
			// Builds the IBAN from Blz and Kontonummer, and the assert pins the result for these
			// two inputs.
			vm.IbanBerechnen();
			Assert.Equal("DE89370400440532013000", vm.Iban);
			// Speichern is called with true for the new record, while the edit below passes false.
			Assert.True(vm.Speichern(true));

			var id = vm.Bankkonto.Id;
			var manager = new BankkontenManager(Global.Database);
			var gelesen = manager.Select(id);
			Assert.Equal("DE89370400440532013000", gelesen.Iban);
			Assert.Equal("Hausgemeinschaft Lindenweg", gelesen.Kontoinhaber);

			vm.LoadData(id, null);
			vm.Kontoinhaber = "WEG Lindenweg 3";
			Assert.True(vm.Speichern(false));
			Assert.Equal("WEG Lindenweg 3", manager.Select(id).Kontoinhaber);

			var konto = manager.Select(id);
			// The account was just created, so BankkontoNotInUse has to report it as unused before
			// it is deleted.
			Assert.True(Lib.Tasks.BankkontoHelper.BankkontoNotInUse(Global.Database, konto));
			konto.EditState = EditState.Deleted;
			manager.Update(konto);
			Assert.DoesNotContain(manager.Select(), x => x.Id == id);
		}

		[Fact]
		public void BanksaldoAusDenBuchungenWirdÜbernommen()
		{
			var f = GeldFixture.Anlegen();
			// The 650 claim moves no money. Of the two bookings below, 650 comes in and 200 goes
			// out, so the balance computed from bookings is 650 - 200 = 450.
			GeldOffenePostenTests.Fordern(f, new DateTime(2024, 2, 1), 650);
			var h = new Lib.Tasks.Buchungshelper(f.Db);
			h.LoadData(f.Gebäude.Id);
			h.DoBuchung(new Lib.Model.Buchung { GebäudeId = f.Gebäude.Id, MieterId = f.Mieter.Id, BankkontoId = f.Bankkonto.Id, Buchungstyp = Buchungstyp.Einnahme, Einnahmeart = EinnahmeArt.Miete, Betrag = 650, Buchungsdatum = new DateTime(2024, 2, 1), Erfassungsdatum = new DateTime(2024, 2, 4) });
			h.DoBuchung(new Lib.Model.Buchung { GebäudeId = f.Gebäude.Id, UmlagekontoId = f.Umlagekonto.Id, BankkontoId = f.Bankkonto.Id, Buchungstyp = Buchungstyp.Ausgabe, Betrag = 200, Buchungsdatum = new DateTime(2024, 2, 10), Erfassungsdatum = new DateTime(2024, 2, 10) });
			h.SaveChanges();
			var konto = new BankkontenManager(f.Db).Select(f.Bankkonto.Id);
			// The stored balance is set to zero so that the dialog has a difference to take over.
			konto.Saldo = 0;
			new BankkontenManager(f.Db).Update(konto);

			// DlgBanksalden, geöffnet aus CtrlBankkonto
			var vm = new BanksaldenViewModel(f.Bankkonto.Id);
			var zeile = vm.Banksalden[0];
			Assert.Equal(f.Bankkonto.Id, zeile.Original.Id);
			Assert.Equal(450, zeile.SaldoBerechnet);
			Assert.Equal("(1) Salden übernehmen", vm.ButtonCaption);
			vm.Übernehmen();
			Assert.Equal(450, new BankkontenManager(f.Db).Select(f.Bankkonto.Id).Saldo);
			// Once the balance is taken over, no line is left selected.
			Assert.Equal(0, vm.AnzahlAusgewählt);
		}

		[Fact]
		public void ZweitesAllgemeinesKontoMitGleicherIbanWirdAbgelehnt()
		{
			var f = GeldFixture.Anlegen();
			var vm = new CtrlBankkontoViewModel();
			vm.Init(true, true);
			vm.LoadData(null, null);
			vm.Iban = GeldFixture.Iban;
			// A general account carrying the fixture's IBAN clashes with the building's account
			// and must be refused.
			Assert.Contains("Es gibt schon ein Bankkonto", Assert.Throws<ApplicationException>(() => vm.Speichern(false)).Message);

			// an einer Adresse darf dieselbe IBAN noch einmal stehen
			vm.LoadData(null, f.Adresse.Id);
			vm.Iban = GeldFixture.Iban;
			vm.Kontoinhaber = "Anna Schmidt";
			Assert.True(vm.Speichern(false));
		}

		[Fact]
		public void ManuelleBanktageMitMinGrößerMaxWerdenNichtGespeichert()
		{
			var f = GeldFixture.Anlegen();
			var vm = new CtrlBankkontoViewModel();
			vm.Init(true, true);
			vm.LoadData(f.Bankkonto.Id, null);
			vm.BanktageManuell = true;
			vm.BanktageMin = 5;
			vm.BanktageMax = 2;
			Assert.Contains("Min-Tage", Assert.Throws<ApplicationException>(() => vm.Speichern(false)).Message);
			// After the refused save, the stored flag is still false.
			Assert.False(new BankkontenManager(f.Db).Select(f.Bankkonto.Id).BanktageManuell);
		}
	}
}
