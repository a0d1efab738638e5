/*
 * Tests for booking bank statements, run in de-DE. Miete builds a rent credit line paid from the
 * tenant's IBAN. AuszugAnlegen saves a statement for the building's IBAN together with the given
 * lines and returns its id. The tests cover creating a rule from a line, batch booking of lines
 * matched by rules so that open items close, and rule matching by holder and subject. They also
 * cover expense rules with split amounts, and spreading one import payment over several open items
 * with the rest booked without an item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels;
using Lib.ViewModels.dlgKontoauszugBuchen;
using Lib.ViewModels.dlgKontoauszugPositionen;
using Xunit;

namespace Tests
{
	public class GeldKontoauszugBuchenTests : GeldTest
	{
		/// <summary>
		/// The default of 650 matches the rent claims used in these tests, and another amount can
		/// be passed in.
		/// </summary>
		private static KontoauszugPosition Miete(double betrag = 650) => new KontoauszugPosition
		{
			Buchungsdatum = new DateTime(2024, 3, 4), Zahlungsdatum = new DateTime(2024, 3, 4), Iban = GeldFixture.MieterIban,
			Bic = "BYLADEM1001", Inhaber = "Anna Schmidt", Verwendungszweck = "Miete Lindenweg 3", Betrag = betrag
		};

		private static int AuszugAnlegen(GeldFixture f, params KontoauszugPosition[] positionen)
		{
			// The statement's Iban is the building account's IBAN, and the payments booked from it
			// later carry that account's id.
			var auszug = new Kontoauszug { Iban = GeldFixture.Iban, Datum = DateTime.Now.Date, Von = new DateTime(2024, 3, 1), Bis = new DateTime(2024, 3, 31), AnzahlGesamt = positionen.Length, IstNeu = true };
			var id = new KontoauszugManager(f.Db).Update(auszug);
			// Each line gets the new statement id before all lines are saved in a single call.
			foreach (var p in positionen) p.KontoauszugId = id;
			new KontoauszugpositionManager(f.Db).Update(positionen.ToList());
			return id;
		}

		[Fact]
		public void BuchungsregelWirdAusKontoauszugpositionAngelegt()
		{
			var f = GeldFixture.Anlegen();
			var vm = new BuchungsvorschriftViewModel(f.Gebäude.Id);
			// Filling from the line yields a tenant target, with the fixture's tenant as the only
			// split.
			vm.FillRuleAusKontoauszug(Miete());
			Assert.Equal(BuchungskontoType.Mieter, vm.KontoTyp);
			Assert.Equal(f.Mieter.Id, Assert.Single(vm.Verteilungen).Id);
			Assert.True(vm.Speichern());

			var regel = Assert.Single(new BuchungsregelManager(f.Db).SelectKomplett());
			// The rule takes the line's holder as its name, matches the IBAN exactly and the
			// subject by substring, and keeps the amount of 650.
			Assert.Equal("Anna Schmidt", regel.Bezeichnung);
			Assert.Equal(BuchungsvorschriftRelevanz.Exakt, regel.IbanRelevanz);
			Assert.Equal(BuchungsvorschriftRelevanz.Enthällt, regel.BetreffRelevanz);
			Assert.Equal(650, regel.Betrag);
			Assert.Equal(f.Mieter.Id, Assert.Single(regel.Verteilungen).MieterId);
			// Once saved, the view model reports no unsaved changes.
			Assert.False(vm.DataChanged());
		}

		[Fact]
		public void KontoauszugWirdNachRegelImStapelGebuchtUndGleichtDenOpAus()
		{
			var f = GeldFixture.Anlegen();
			var forderung = new Buchungshelper(f.Db);
			forderung.LoadData(f.Gebäude.Id);
			// A rent claim of 650 becomes an open item, so the payment on the statement has
			// something to settle.
			forderung.DoBuchung(new Buchung { GebäudeId = f.Gebäude.Id, MieterId = f.Mieter.Id, IstForderung = true, Buchungstyp = Buchungstyp.Einnahme, Einnahmeart = EinnahmeArt.Miete, Betrag = 650, Buchungsdatum = new DateTime(2024, 3, 1), Erfassungsdatum = new DateTime(2024, 3, 1), Buchungstext = "Miete 03/2024" });
			forderung.SaveChanges();
			var regel = Buchungsregel.GetDefaultRegel();
			regel.GebäudeId = f.Gebäude.Id;
			regel.Bezeichnung = "Miete Schmidt";
			regel.Iban = GeldFixture.MieterIban;
			// The rule matches on the exact tenant IBAN and sends the whole amount to the tenant.
			regel.IbanRelevanz = BuchungsvorschriftRelevanz.Exakt;
			regel.Verteilungen = new List<Buchungsregelverteilung> { new Buchungsregelverteilung { MieterId = f.Mieter.Id } };
			new BuchungsregelManager(f.Db).UpdateKomplett(regel);
			// A debit line whose IBAN no rule knows. It has to stay unbooked.
			var strom = new KontoauszugPosition { Buchungsdatum = new DateTime(2024, 3, 5), Zahlungsdatum = new DateTime(2024, 3, 5), Iban = "DE44500105175407324931", Inhaber = "Stadtwerke", Verwendungszweck = "Strom", Betrag = -120.5 };
			var auszugId = AuszugAnlegen(f, Miete(), strom);

			var vm = new KontoauszugpositionenViewModel(auszugId);
			// Only the rent line matches a rule, so the caption counts one green line.
			Assert.Equal("1 Umsätze (Grün) im Stapel buchen", vm.StapelbuttonBezeichnung);
			KontoauszugbuchenViewModel vorschau = null;
			// The event hands over the created bookings for preview, and the handler keeps them so
			// they can be checked after the run.
			vm.KontoauszugBuchen += (s, e) => vorschau = new KontoauszugbuchenViewModel(f.Db, e.Buchungen);
			vm.BucheStapel();
			vm.OnClose();
			vm.Dispose();

			var b = Assert.Single(vorschau.Buchungen);
			Assert.Equal(650, b.Betrag);
			Assert.Equal("1", b.Gebäude);
			Assert.StartsWith("Mieter: ", b.Ziel);
			Assert.Equal("Miete Schmidt", b.Regel);
			var zahlung = new BuchungenManager(f.Db).SelectByKonto(BuchungskontoType.Mieter, f.Mieter.Id, true).Single(x => !x.IstForderung);
			Assert.Equal(650, zahlung.Betrag);
			Assert.Equal(f.Bankkonto.Id, zahlung.BankkontoId);
			Assert.Equal(EinnahmeArt.Miete, zahlung.Einnahmeart);
			// Payments booked from the batch carry the Beleg Import.
			Assert.Equal("Import", zahlung.Beleg);
			Assert.Empty(new OffenepostenManager(f.Db).SelectByGebäude(f.Gebäude.Id));
			var positionen = new KontoauszugpositionManager(f.Db).SelectByKontoauszug(auszugId);
			Assert.True(positionen.Single(x => x.Betrag > 0).Gebucht);
			Assert.False(positionen.Single(x => x.Betrag < 0).Gebucht);
			// The statement counter and the line flags both show one booked line, while the debit
			// line stays unbooked.
			Assert.Equal(1, new KontoauszugManager(f.Db).Select(auszugId).AnzahlGebucht);
		}

		/// <summary>
		/// The line's holder and subject are those built by Miete. Exakt needs the whole string and
		/// Beliebig ignores the field. Enthällt needs a substring, and the lowercase holder part
		/// fails, so the match is case-sensitive. Exakt on Miete fails against the longer subject.
		/// </summary>
		[Theory]
		[InlineData(BuchungsvorschriftRelevanz.Exakt, "Anna Schmidt", BuchungsvorschriftRelevanz.Beliebig, null, true)]
		[InlineData(BuchungsvorschriftRelevanz.Exakt, "Anna", BuchungsvorschriftRelevanz.Beliebig, null, false)]
		[InlineData(BuchungsvorschriftRelevanz.Enthällt, "Schmidt", BuchungsvorschriftRelevanz.Beliebig, null, true)]
		[InlineData(BuchungsvorschriftRelevanz.Enthällt, "schmidt", BuchungsvorschriftRelevanz.Beliebig, null, false)]
		[InlineData(BuchungsvorschriftRelevanz.Beliebig, "Meier", BuchungsvorschriftRelevanz.Enthällt, "Lindenweg", true)]
		[InlineData(BuchungsvorschriftRelevanz.Beliebig, null, BuchungsvorschriftRelevanz.Exakt, "Miete", false)]
		public void RegelPasstNachInhaberUndBetreff(BuchungsvorschriftRelevanz inhaberRelevanz, string inhaber, BuchungsvorschriftRelevanz betreffRelevanz, string betreff, bool passt)
		{
			var regel = Buchungsregel.GetDefaultRegel();
			regel.Inhaber = inhaber;
			regel.InhaberRelevanz = inhaberRelevanz;
			regel.Betreff = betreff;
			regel.BetreffRelevanz = betreffRelevanz;
			var position = Miete();
			// FillRegeln sets IstGrün on the line when the rule matches it.
			KontoauszugHelper.FillRegeln(new List<KontoauszugPosition> { position }, new List<Buchungsregel> { regel });
			Assert.Equal(passt, position.IstGrün);
		}

		[Fact]
		public void RegelAufUmlagekontoBuchtAusgabeUndSplitMussDenBetragTreffen()
		{
			var f = GeldFixture.Anlegen();
			var strom = new KontoauszugPosition { Buchungsdatum = new DateTime(2024, 3, 5), Zahlungsdatum = new DateTime(2024, 3, 5), Iban = "DE44500105175407324931", Inhaber = "Stadtwerke", Verwendungszweck = "Strom", Betrag = -120.5 };
			// KontoauszugZuBuchung works on the saved statement, and GetBuchungen turns one line
			// and one rule into bookings.
			var zuBuchung = new KontoauszugZuBuchung(f.Db, AuszugAnlegen(f, strom));
			var regel = Buchungsregel.GetDefaultRegel();
			regel.GebäudeId = f.Gebäude.Id;
			regel.Verteilungen = new List<Buchungsregelverteilung> { new Buchungsregelverteilung { UmlagekontoId = f.Umlagekonto.Id } };

			// A negative line with a levy account target becomes an expense with the positive
			// amount 120.5 on the building's bank account.
			var ausgabe = Assert.Single(zuBuchung.GetBuchungen(strom, regel));
			Assert.Equal(Buchungstyp.Ausgabe, ausgabe.Buchungstyp);
			Assert.Equal(120.5, ausgabe.Betrag);
			Assert.Equal(f.Bankkonto.Id, ausgabe.BankkontoId);
			// The booking text starts with the subject, followed by a bank note in brackets.
			Assert.StartsWith("Strom (Bank ", ausgabe.Buchungstext);

			// With a split, each target carries its own amount. Here -100 and -20 add up to -120,
			// not -120.5, so the rule is refused.
			regel.MitSplit = true;
			regel.Verteilungen = new List<Buchungsregelverteilung>
			{
				new Buchungsregelverteilung { UmlagekontoId = f.Umlagekonto.Id, Betrag = -100 },
				new Buchungsregelverteilung { UmlagekontoId = f.Umlagekonto.Id, Betrag = -20 }
			};
			Assert.Throws<ApplicationException>(() => zuBuchung.GetBuchungen(strom, regel));
			// -100 plus -20.5 equals -120.5, so two expenses of 100 and 20.5 result.
			regel.Verteilungen[1].Betrag = -20.5;
			Assert.Equal(new[] { 100.0, 20.5 }, zuBuchung.GetBuchungen(strom, regel).Select(x => x.Betrag));
		}

		[Fact]
		public void ZahlungAusDemAuszugWirdAufDieOpsVerteiltUndDerRestOhneOpGebucht()
		{
			var f = GeldFixture.Anlegen();
			// Two claims of 650 each leave 1300 open.
			GeldOffenePostenTests.Fordern(f, new DateTime(2024, 1, 1), 650);
			GeldOffenePostenTests.Fordern(f, new DateTime(2024, 2, 1), 650);
			var h = new Buchungshelper(f.Db);
			h.LoadData(f.Gebäude.Id);
			// The import payment of 1400 goes first to the open items as two rent parts of 650.
			// The remaining 1400 - 1300 = 100 keeps the type Sonstiges and has no item.
			h.DoImportBuchung(new Buchung { GebäudeId = f.Gebäude.Id, MieterId = f.Mieter.Id, BankkontoId = f.Bankkonto.Id, Buchungstyp = Buchungstyp.Einnahme, Einnahmeart = EinnahmeArt.Sonstiges, Betrag = 1400, Buchungsdatum = new DateTime(2024, 2, 5), Erfassungsdatum = new DateTime(2024, 2, 5), Buchungstext = "Miete" });
			var neu = h.GetNewBuchungen();
			// The first part is dated on day 3, the tenant's payment day, in February.
			Assert.Equal(new[] { 650.0, 650.0, 100.0 }, neu.Select(x => x.Betrag));
			Assert.Equal(new[] { EinnahmeArt.Miete, EinnahmeArt.Miete, EinnahmeArt.Sonstiges }, neu.Select(x => x.Einnahmeart).ToArray());
			// Voreinstellung der OP-Sortierung: nach Einnahmeart, jüngster OP zuerst
			Assert.Equal(new DateTime(2024, 2, 3), neu[0].Buchungsdatum);
			h.SaveChanges();
			// The leftover 100 appears as one open item of -100.
			Assert.Equal(-100, Assert.Single(new OffenepostenManager(f.Db).SelectByGebäude(f.Gebäude.Id)).Betrag);
		}

		[Fact]
		public void ZahlungEinesVierteljährlichenMietersGleichtDenOpAusDessenFälligkeitInEinenAnderenMonatFällt()
		{
			var f = GeldFixture.Anlegen();
			// The tenant becomes a quarterly payer with payment month 2.
			f.Mieter.Zahlungsweise = Zahlungsweise.Vierteljährlich;
			f.Mieter.Zahlungsmonat = 2;
			new MieterManager(f.Db).Update(f.Mieter);
			// OP 01.2024, fällig am 03.02.2024
			GeldOffenePostenTests.Fordern(f, new DateTime(2024, 1, 1), 650);
			var h = new Buchungshelper(f.Db);
			h.LoadData(f.Gebäude.Id);
			h.DoImportBuchung(new Buchung { GebäudeId = f.Gebäude.Id, MieterId = f.Mieter.Id, BankkontoId = f.Bankkonto.Id, Buchungstyp = Buchungstyp.Einnahme, Einnahmeart = EinnahmeArt.Sonstiges, Betrag = 650, Buchungsdatum = new DateTime(2024, 2, 5), Erfassungsdatum = new DateTime(2024, 2, 5), Buchungstext = "Miete" });
			// The payment takes the item's date of January 1 and closes the item, even though the
			// item falls due in another month.
			Assert.Equal(new DateTime(2024, 1, 1), Assert.Single(h.GetNewBuchungen()).Buchungsdatum);
			h.SaveChanges();
			Assert.Empty(new OffenepostenManager(f.Db).SelectByGebäude(f.Gebäude.Id));
		}
	}
}
