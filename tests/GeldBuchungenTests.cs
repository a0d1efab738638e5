using System;
using System.Linq;
using Lib;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.frmBuchungen;
using Xunit;

namespace Tests
{
	public class GeldBuchungenTests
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

			vm.IstForderung = true;
			vm.Betrag = 650;
			vm.Buchungstext = "Miete 03/2024";
			vm.Buchen();
			var op = Assert.Single(new OffenepostenManager(f.Db).SelectByGebäude(f.Gebäude.Id));
			Assert.Equal(650, op.Betrag);
			Assert.Equal("03.2024", op.Monat);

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
	}
}
