/*
 * Booking tests in de-DE, each on a new fixture. Through the bookings view model, rent is claimed
 * and paid, which closes the open item. Through the manager, a booking is written, read, changed
 * and deleted inside transactions. An expense is booked and reversed, and a second reversal is
 * refused. The due date is derived from payment rhythm, day and month. The automatic run claims
 * one quarter and asks before claiming again.
 */
using System;
using System.Linq;
using Lib;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels.frmBuchungen;
using Xunit;

namespace Tests
{
	public class GeldBuchungenTests : GeldTest
	{
		[Fact]
		public void MieteWirdGefordertUndBezahltDerOpGehtAufNull()
		{
			var f = GeldFixture.Anlegen();
			var vm = new BuchungenViewModel();
			vm.AktiviereGebäude(f.Gebäude.Id);
			vm.SelectedTab = BuchungenTabs.Einnahmen;
			vm.Konto = vm.Konten.First(x => x.MieterId == f.Mieter.Id);
			vm.Einnahmeart = EinnahmeArt.Miete;
			vm.BuchenFür = new DateTime(2024, 3, 1);
			vm.Zahlungsdatum = new DateTime(2024, 3, 1);

			// With IstForderung true the booking is a claim. It creates one open item for month
			// 03.2024 and leaves the bank balance untouched.
			vm.IstForderung = true;
			vm.Betrag = 650;
			vm.Buchungstext = "Miete 03/2024";
			vm.Buchen();
			var op = Assert.Single(new OffenepostenManager(f.Db).SelectByGebäude(f.Gebäude.Id));
			Assert.Equal(650, op.Betrag);
			Assert.Equal("03.2024", op.Monat);

			// Paying the same amount closes the open item and raises the bank balance from 0 to
			// 650.
			vm.IstForderung = false;
			vm.Betrag = 650;
			vm.Buchungstext = "Zahlung Miete 03/2024";
			vm.Buchen();
			var buchungen = new BuchungenManager(f.Db).SelectByKonto(BuchungskontoType.Mieter, f.Mieter.Id, true);
			Assert.Equal(2, buchungen.Count);
			Assert.Contains(buchungen, b => !b.IstForderung && b.BankkontoId == f.Bankkonto.Id && b.Betrag == 650);
			Assert.Empty(new OffenepostenManager(f.Db).SelectByGebäude(f.Gebäude.Id));
			Assert.Equal(650, new BankkontenManager(f.Db).Select(f.Bankkonto.Id).Saldo);
			vm.Dispose();
		}

		[Fact]
		public void BuchungWirdÜberDenManagerInTransaktionGeschriebenGelesenGeändertUndGelöscht()
		{
			var f = GeldFixture.Anlegen();
			var manager = new BuchungenManager(f.Db);
			Buchung Neu() => new Buchung { GebäudeId = f.Gebäude.Id, UmlagekontoId = f.Umlagekonto.Id, BankkontoId = f.Bankkonto.Id, Buchungstyp = Buchungstyp.Ausgabe, Betrag = 99.9, Buchungsdatum = new DateTime(2024, 5, 2), Erfassungsdatum = new DateTime(2024, 5, 3), Buchungstext = "Grundsteuer Q2", Beleg = "R-17" };

			// Update runs inside an explicit transaction here, whereas UpdateTrans below handles
			// its own.
			f.Db.BeginTransaction();
			var buchung = Neu();
			manager.Update(buchung);
			f.Db.Commit();
			var gelesen = manager.Select(buchung.Id);
			Assert.Equal("Grundsteuer Q2", gelesen.Buchungstext);
			Assert.Equal(99.9, gelesen.Betrag);
			Assert.Equal(new DateTime(2024, 5, 2), gelesen.Buchungsdatum);
			Assert.Equal(Buchungstyp.Ausgabe, gelesen.Buchungstyp);
			Assert.False(gelesen.Storniert);

			gelesen.Betrag = 120.5;
			manager.UpdateTrans(gelesen);
			Assert.Equal(120.5, manager.Select(buchung.Id).Betrag);

			f.Db.BeginTransaction();
			manager.Update(Neu());
			// The rolled-back insert leaves only the first booking on the levy account.
			f.Db.Rollback();
			Assert.Single(manager.SelectByKonto(BuchungskontoType.Umlagekonto, f.Umlagekonto.Id, true));

			gelesen.EditState = EditState.Deleted;
			manager.UpdateTrans(gelesen);
			Assert.Null(manager.Select(buchung.Id));
		}

		[Fact]
		public void AusgabeWirdGebuchtUndStorniertEinZweitesStornoWirdAbgelehnt()
		{
			var f = GeldFixture.Anlegen();
			var vm = new BuchungenViewModel();
			vm.AktiviereGebäude(f.Gebäude.Id);
			vm.SelectedTab = BuchungenTabs.Ausgaben;
			vm.Umlagekonto = vm.Umlagekonten.First(x => x.Id == f.Umlagekonto.Id);
			vm.Betrag = 240;
			vm.Buchungstext = "Grundsteuer 2024";
			vm.Belegnummer = "GS-2024";
			vm.Buchen();
			// An expense lowers the balance from 0 to 0 - 240 = -240.
			Assert.Equal(-240, new BankkontenManager(f.Db).Select(f.Bankkonto.Id).Saldo);

			var ausgabe = Assert.Single(vm.Ausgabebuchungen);
			vm.AusgabenSelected = new object[] { ausgabe };
			// All bookings on the account, reversals included, sum to zero, and the bank balance
			// is back at 0.
			vm.DoStorno();
			Assert.True(new BuchungenManager(f.Db).Select(ausgabe.Original.Id).Storniert);
			Assert.Equal(0, new BankkontenManager(f.Db).Select(f.Bankkonto.Id).Saldo);
			var mitStorno = new BuchungenManager(f.Db).SelectByKonto(BuchungskontoType.Umlagekonto, f.Umlagekonto.Id, false);
			Assert.Equal(0, mitStorno.Sum(x => x.Betrag));

			// The wrapper is rebuilt from the reread booking so that it carries Storniert true,
			// and a second reversal must then be refused with this message.
			vm.AusgabenSelected = new object[] { new Lib.ViewModels.frmBooking.Ausgaben(new BuchungenManager(f.Db).Select(ausgabe.Original.Id), null, null) };
			Assert.Equal("Die ausgewählte Buchung ist bereits storniert!", Assert.Throws<ApplicationException>(() => vm.DoStorno()).Message);
			// Booking again with Belegnummer set to Auto must throw.
			vm.Belegnummer = "Auto";
			vm.Betrag = 10;
			Assert.Throws<ApplicationException>(() => vm.Buchen());
			vm.Dispose();
		}

		/// <summary>
		/// Parameters are rhythm, payment day, payment month, open item month and expected due
		/// date. Quarterly from month 1 puts item 12.2023 in the quarter that starts in October, so
		/// it is due on the 1st. Half-yearly from month 2 puts item 09.2023 in the half that starts
		/// in August, so it is due on the 10th. Monthly uses the item's own month with the given
		/// day.
		/// </summary>
		[Theory]
		[InlineData(Zahlungsweise.Monatlich, 3, 1, "08.2023", "03.08.2023")]
		[InlineData(Zahlungsweise.Vierteljährlich, 15, 2, "08.2023", "15.08.2023")]
		[InlineData(Zahlungsweise.Vierteljährlich, 1, 1, "12.2023", "01.10.2023")]
		[InlineData(Zahlungsweise.Halbjährlich, 1, 1, "05.2023", "01.01.2023")]
		[InlineData(Zahlungsweise.Halbjährlich, 10, 2, "09.2023", "10.08.2023")]
		[InlineData(Zahlungsweise.Jährlich, 1, 3, "11.2023", "01.03.2023")]
		public void FälligkeitRichtetSichNachZahlungsweiseMonatUndTag(Zahlungsweise weise, int tag, int monat, string opMonat, string fällig)
		{
			Assert.Equal(DateTime.Parse(fällig), Buchungshelper.GetFälligkeitsdatum(weise, tag, monat, opMonat));
		}

		[Fact]
		public void AutomatikFordertDieMieteEinesQuartalsUndFragtBeiVorhandenerForderung()
		{
			var f = GeldFixture.Anlegen();
			new WohnungskostenManager(f.Db).Update(new Wohnungskosten { WohnungId = f.Wohnung.Id, Typ = EinnahmeArt.Miete, Betrag = 650, GültigAb = new DateTime(2000, 1, 1) });
			var vm = new BuchungenViewModel();
			vm.AktiviereGebäude(f.Gebäude.Id);
			vm.SelectedTab = BuchungenTabs.Automatik;
			// Rent is claimed for the first quarter of 2024, taken from the flat's rent cost of
			// 650.
			vm.Forderungen.Miete = true;
			vm.AutomatikKalenderJahr = 2024;
			vm.ZeitraumTyp = ZeitraumTyp.Quartal;
			vm.Zeitraum = vm.Zeiträume.First();
			vm.Buchen();
			var ops = new OffenepostenManager(f.Db).SelectByGebäude(f.Gebäude.Id).OrderBy(x => x.FälligAm).ToList();
			Assert.Equal(new[] { "01.2024", "02.2024", "03.2024" }, ops.Select(x => x.Monat));
			Assert.All(ops, x => Assert.Equal(650, x.Betrag));

			// zweiter Lauf: der Benutzer lehnt eine weitere Forderung ab
			var gefragt = 0;
			// The handler declines and sets DontAskAgain, so it runs once and no further claim is
			// booked.
			vm.ForderungVorhanden += (s, e) => { gefragt++; e.Buchen = false; e.DontAskAgain = true; };
			vm.Buchen();
			vm.Dispose();
			Assert.Equal(1, gefragt);
			Assert.Equal(3, new BuchungenManager(f.Db).SelectByKonto(BuchungskontoType.Mieter, f.Mieter.Id, true).Count);
			// Every automatic claim carries the Beleg AUTO.
			Assert.All(new BuchungenManager(f.Db).SelectByKonto(BuchungskontoType.Mieter, f.Mieter.Id, true), x => Assert.Equal("AUTO", x.Beleg));
		}
	}
}
