/*
 * Tests SEPA mandates and payment runs. Mandat stores a fully filled, active mandate through the
 * manager and is reused by the later tests. The mandate view model tests check creation, the error
 * when the payer has no account, and that a window bound to no tenant does not block other saves.
 * The payment-run tests select a direct debit and a transfer made from open items, expect online
 * banking to fail without an HBCI contact, and write pain.008 and pain.001 files. They then book
 * the payments, which clears the items. The last test expects XmlErzeugen to report failure when a
 * file cannot be created.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lib;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Optionen;
using Lib.ViewModels.frmSepaMandate;
using Lib.ViewModels.frmZahlunsverkehr;
using Xunit;

namespace Tests
{
	public class GeldSepaTests : GeldTest
	{
		/// <summary>
		/// Starts from the default mandate and fills the fields that the tests below compare.
		/// Update stores it, and callers compare the returned object's Id with what the manager
		/// selects.
		/// </summary>
		internal static SepaMandat Mandat(GeldFixture f)
		{
			var m = SepaMandat.GetDefaultMandat();
			m.MieterId = f.Mieter.Id;
			m.BankkontoId = f.MieterBankkonto.Id;
			m.Referenznummer = "M-000001";
			m.Kontoinhaber = "Anna Schmidt";
			m.Iban = GeldFixture.MieterIban;
			m.GläubigerId = GeldFixture.GläubigerId;
			m.GläubigerName = "WEG Lindenweg 3";
			m.UnterschriebenAm = new DateTime(2024, 1, 2);
			m.GültigAb = new DateTime(2024, 1, 2);
			m.Status = SepamandatState.Aktiv;
			new SepamandateManager(f.Db).Update(m);
			return m;
		}

		[Fact]
		public void SepaMandatWirdFürDenMieterAngelegtUndAktivGeschaltet()
		{
			var f = GeldFixture.Anlegen();
			var vm = new SepamandateViewModel(f.Mieter.Id, true);
			var fragen = 0;
			// The handler answers every question with yes and counts the calls. Exactly one
			// question is expected during Speichern.
			vm.FrageMessage += (s, e) => { fragen++; e.Result = MessageboxResult.Yes; };
			Assert.Equal(SepamandatState.Wartend, vm.Main.Status);
			Assert.Equal(f.MieterBankkonto.Id, Assert.Single(vm.BankkontenZahler).Id);
			vm.BankkontoZahler = vm.BankkontenZahler[0];
			vm.SelectedBankkontoGläubiger = Assert.Single(vm.BankkontenGläubiger);
			// The mandate is signed today, and the stored mandate must be active from this date,
			// as the GültigAb assertion checks.
			vm.Main.UnterschriebenAm = DateTime.Today;
			var referenz = vm.Main.Referenznummer;
			vm.Speichern();
			vm.Dispose();

			Assert.Equal(1, fragen);
			var mandat = Assert.Single(new SepamandateManager(f.Db).SelectByVertrag(f.Mieter.Id, true));
			Assert.Equal(SepamandatState.Aktiv, mandat.Status);
			Assert.Equal(DateTime.Today, mandat.GültigAb);
			Assert.Equal(referenz, mandat.Referenznummer);
			Assert.Equal(GeldFixture.MieterIban, mandat.Iban);
			Assert.Equal(GeldFixture.GläubigerId, mandat.GläubigerId);
			Assert.Equal("WEG Lindenweg 3", mandat.GläubigerName);
			// die nächste Referenznummer ist eine andere
			Assert.NotEqual(referenz, new Lib.Tasks.SepamandatNrHelper(f.Db).GetNextReferenceNumber());
		}

		[Fact]
		public void MandatsfensterOhneSepaKontoHörtNachDemFehlerNichtWeiterMit()
		{
			var f = GeldFixture.Anlegen();
			// das Konto der Mieterin gehört keiner Adresse mehr: sie hat kein eigenes Konto
			var konten = new BankkontenManager(f.Db);
			var konto = konten.Select(f.MieterBankkonto.Id);
			// Removing the address from the account leaves the tenant without an own account, so
			// the view model constructor must throw ApplicationException.
			konto.AdresseId = null;
			konten.Update(konto);
			Assert.Throws<ApplicationException>(() => new SepamandateViewModel(f.Mieter.Id, true));

			// nach dem Wechsel der Datei legt ein anderer Dialog ein Mandat an
			var g = GeldFixture.Anlegen();
			// A second fixture plays the next data file. A mandate saved there must still be found
			// after the failed window.
			var mandat = Mandat(g);
			Assert.Equal(mandat.Id, Assert.Single(new SepamandateManager(g.Db).SelectByVertrag(g.Mieter.Id, true)).Id);
		}

		[Fact]
		public void UnzugeordnetesMandatsfensterStörtDasSpeichernAndererMandateNicht()
		{
			var f = GeldFixture.Anlegen();
			// Tenant id 0 binds the window to no tenant. It stays open while another mandate is
			// saved and is disposed in finally.
			var vm = new SepamandateViewModel(0, true);
			try
			{
				var mandat = Mandat(f);
				Assert.Equal(mandat.Id, Assert.Single(new SepamandateManager(f.Db).SelectByVertrag(f.Mieter.Id, true)).Id);
			}
			finally
			{
				vm.Dispose();
			}
		}

		[Fact]
		public async Task LastschriftUndÜberweisungWerdenAlsSepaDateiGeschriebenUndGebucht()
		{
			var f = GeldFixture.Anlegen();
			var mandat = Mandat(f);
			// A credit of -80 and a claim of 650 produce one transfer of 80 and one direct debit
			// of 650.
			GeldOffenePostenTests.Fordern(f, new DateTime(2024, 1, 1), -80);
			GeldOffenePostenTests.Fordern(f, new DateTime(2024, 2, 1), 650);

			var vm = new ZahlungsverkehrViewModel();
			vm.IniOrAktiviereGebäude(f.Gebäude.Id);
			Assert.Equal(f.Bankkonto.Id, vm.Bankkonto.Id);
			var lastschrift = vm.PaymentsLastschriften.Single().KontoPayments.Single().Payments.Single();
			var überweisung = vm.PaymentsÜberweisungen[0].KontoPayments.Single().Payments.Single();
			Assert.Equal(650, lastschrift.Betrag);
			Assert.Equal(80, überweisung.Betrag);
			lastschrift.Ausgewählt = true;
			überweisung.Ausgewählt = true;
			// ohne HBCI-Kontakt auf diesem Rechner wird nichts online gesendet
			Assert.Contains("HBCI-Kontakt", (await Assert.ThrowsAsync<ApplicationException>(() => vm.OnlineBanking())).Message);
			// The failed online attempt must leave both open items in place. The payment lists are
			// read again and selected again before the file run.
			Assert.Equal(2, new OffenepostenManager(f.Db).SelectByGebäude(f.Gebäude.Id).Count);
			lastschrift = vm.PaymentsLastschriften.Single().KontoPayments.Single().Payments.Single();
			überweisung = vm.PaymentsÜberweisungen[0].KontoPayments.Single().Payments.Single();
			lastschrift.Ausgewählt = true;
			überweisung.Ausgewählt = true;

			var transfer = vm.AufträgeErzeugenSepa();
			var einzug = Assert.Single(transfer.Lastschriften);
			Assert.Equal("M-000001", einzug.Empfaenger.MandatNr);
			// The debit runs on the claim's due date, 03.02.2024.
			Assert.Equal(new DateTime(2024, 2, 3), einzug.Ausführungsdatum);
			Assert.Single(transfer.Überweisungen);
			var optionen = new DtaOptionen
			{
				SelectedPath = f.Ordner, VerbucheLastschriften = true, VerbucheUeberweisungen = true,
				MarkiereLastschriftenAsFinished = true, MarkiereUeberweisungenAsFinished = true
			};
			Assert.True(vm.XmlErzeugen(optionen, transfer));
			// File names combine the account IBAN and the execution date, plus the SEPA code and
			// sequence type for debits. FRST marks the mandate's first use, and 03.02.2024 is then
			// stored as its FirstUsageDate.
			var lastschriftXml = File.ReadAllText($"{f.Ordner}\\LASTSCHRIFTEN_IBAN_{GeldFixture.Iban}_fuer_den_03.02.2024_SEPACode_CORE_SEPASeqType_FRST.xml");
			Assert.Contains("pain.008", lastschriftXml);
			Assert.Contains(GeldFixture.MieterIban, lastschriftXml);
			Assert.Contains("650.00", lastschriftXml);
			Assert.Contains("M-000001", lastschriftXml);
			// The transfer file is dated the day after today.
			var überweisungXml = File.ReadAllText($"{f.Ordner}\\GUTSCHRIFTEN_IBAN_{GeldFixture.Iban}_fuer_den_{DateTime.Today.AddDays(1):dd.MM.yyyy}.xml");
			Assert.Contains("pain.001", überweisungXml);
			Assert.Contains("80.00", überweisungXml);
			Assert.Equal(new DateTime(2024, 2, 3), new SepamandateManager(f.Db).Select(mandat.Id).FirstUsageDate);

			// Booking both runs must clear every open item and leave two bank bookings with
			// receipt ZV. The account balance is 650 - 80 = 570.
			vm.MarkierenUndVerbuchen(transfer, optionen);
			vm.Dispose();
			Assert.Empty(new OffenepostenManager(f.Db).SelectByGebäude(f.Gebäude.Id));
			var zahlungen = new BuchungenManager(f.Db).SelectByBank(f.Bankkonto.Id);
			Assert.Equal(new[] { -80.0, 650.0 }, zahlungen.Select(x => x.Betrag).OrderBy(x => x));
			Assert.All(zahlungen, x => Assert.Equal("ZV", x.Beleg));
			Assert.Equal(570, new BankkontenManager(f.Db).Select(f.Bankkonto.Id).Saldo);
		}

		[Fact]
		public void LastschriftDateiDesErstenTagesScheitertDannMeldetXmlErzeugenKeinenErfolg()
		{
			var f = GeldFixture.Anlegen();
			Mandat(f);
			GeldOffenePostenTests.Fordern(f, new DateTime(2024, 1, 1), -80);
			GeldOffenePostenTests.Fordern(f, new DateTime(2024, 2, 1), 650);
			GeldOffenePostenTests.Fordern(f, new DateTime(2024, 3, 1), 650);

			var vm = new ZahlungsverkehrViewModel();
			vm.IniOrAktiviereGebäude(f.Gebäude.Id);
			foreach (var lastschrift in vm.PaymentsLastschriften.Single().KontoPayments.Single().Payments)
				lastschrift.Ausgewählt = true;
			vm.PaymentsÜberweisungen[0].KontoPayments.Single().Payments.Single().Ausgewählt = true;
			// jede Lastschrift ein eigener Auftrag, an ihrem eigenen Tag
			vm.SammelbuchungenProKonto = false;
			var transfer = vm.AufträgeErzeugenSepa();
			Assert.Equal(new[] { new DateTime(2024, 2, 3), new DateTime(2024, 3, 3) }, transfer.Lastschriften.Select(x => x.Ausführungsdatum).OrderBy(x => x));
			// wo die Datei für den ersten Tag hin soll, liegt schon ein Ordner: sie kann nicht angelegt werden
			Directory.CreateDirectory($"{f.Ordner}\\LASTSCHRIFTEN_IBAN_{GeldFixture.Iban}_fuer_den_{transfer.Lastschriften[0].Ausführungsdatum:dd.MM.yyyy}_SEPACode_CORE_SEPASeqType_FRST.xml");

			// A directory already sits on the first debit file's path, so XmlErzeugen must return
			// false. The transfer file for tomorrow is expected to be absent afterwards.
			Assert.False(vm.XmlErzeugen(new DtaOptionen { SelectedPath = f.Ordner }, transfer));
			vm.SammelbuchungenProKonto = true;
			vm.Dispose();
			Assert.False(File.Exists($"{f.Ordner}\\GUTSCHRIFTEN_IBAN_{GeldFixture.Iban}_fuer_den_{DateTime.Today.AddDays(1):dd.MM.yyyy}.xml"));
		}
	}
}
