/*
 * Fordern books a claim through Buchungshelper and is reused by the other money tests to create
 * open items. The test pays part of one item from the bookings view model, then checks that
 * recalculating the open items keeps the remaining amount.
 */
using System;
using System.Linq;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels;
using Lib.ViewModels.frmBuchungen;
using Xunit;

namespace Tests
{
	public class GeldOffenePostenTests : GeldTest
	{
		/// <summary>
		/// The building is loaded before DoBuchung, and the changes are saved after it. A negative
		/// amount books a credit, which other tests use.
		/// </summary>
		internal static void Fordern(GeldFixture f, DateTime monat, double betrag, EinnahmeArt art = EinnahmeArt.Miete)
		{
			var h = new Buchungshelper(f.Db);
			h.LoadData(f.Gebäude.Id);
			h.DoBuchung(new Buchung { GebäudeId = f.Gebäude.Id, MieterId = f.Mieter.Id, IstForderung = true, Buchungstyp = Buchungstyp.Einnahme, Einnahmeart = art, Betrag = betrag, Buchungsdatum = monat, Erfassungsdatum = monat, Buchungstext = "Forderung" });
			h.SaveChanges();
		}

		[Fact]
		public void OpWirdAusDerListeTeilweiseBezahltUndNeuBerechnetBleibtGleich()
		{
			var f = GeldFixture.Anlegen();
			Fordern(f, new DateTime(2024, 2, 1), 650);
			Fordern(f, new DateTime(2024, 3, 1), 650);

			var vm = new BuchungenViewModel();
			vm.AktiviereGebäude(f.Gebäude.Id);
			vm.SelectedTab = BuchungenTabs.OffenePosten;
			Assert.Equal(2, vm.OffenePosten.Count);
			// ältester zuerst, fällig am Zahlungstag 3
			Assert.Equal(new DateTime(2024, 2, 3), vm.OffenePosten[0].Original.FälligAm);
			vm.OffenePostenSelected = new object[] { vm.OffenePosten[0] };
			Assert.Equal(650, vm.BetragOp);
			// Paying 400 of the selected 650 must leave 250 open for February, while March stays
			// at 650.
			vm.BetragOp = 400;
			vm.Zahlungsdatum = new DateTime(2024, 2, 10);
			vm.Buchungstext = "Teilzahlung";
			vm.Buchen();
			vm.Dispose();

			var ops = new OffenepostenManager(f.Db).SelectByGebäude(f.Gebäude.Id).OrderBy(x => x.FälligAm).ToList();
			Assert.Equal(new[] { 250.0, 650.0 }, ops.Select(x => x.Betrag));
			var zahlung = new BuchungenManager(f.Db).SelectByBank(f.Bankkonto.Id).Single();
			// The payment is expected under the claim's booking date, 01.02.2024, not under the
			// entered payment date, 10.02.2024.
			Assert.Equal(new DateTime(2024, 2, 1), zahlung.Buchungsdatum);
			Assert.Equal(EinnahmeArt.Miete, zahlung.Einnahmeart);

			// Recalculation must give the same amounts and months, so the partial payment is kept
			// and the item is not reset to the full claim.
			new OffenenpostenBerechnenViewModel(f.Gebäude.Id).Berechnen();
			ops = new OffenepostenManager(f.Db).SelectByGebäude(f.Gebäude.Id).OrderBy(x => x.FälligAm).ToList();
			Assert.Equal(new[] { 250.0, 650.0 }, ops.Select(x => x.Betrag));
			Assert.Equal(new[] { "02.2024", "03.2024" }, ops.Select(x => x.Monat));
		}
	}
}
