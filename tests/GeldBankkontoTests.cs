using System;
using Lib;
using Lib.Enums;
using Lib.Manager;
using Lib.ViewModels;
using Xunit;

namespace Tests
{
	public class GeldBankkontoTests
	{
		[Fact]
		public void BankverbindungWirdAngelegtGeändertUndGelöscht()
		{
			TestDatenbank.Öffnen();
			var vm = new CtrlBankkontoViewModel();
			vm.Init(true, true);
			vm.LoadData(null, null);
			vm.Kontoinhaber = "Hausgemeinschaft Lindenweg";
			vm.Blz = "37040044";
			vm.Kontonummer = "0532013000";
			vm.IbanBerechnen();
			Assert.Equal("DE89370400440532013000", vm.Iban);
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
			Assert.True(Lib.Tasks.BankkontoHelper.BankkontoNotInUse(Global.Database, konto));
			konto.EditState = EditState.Deleted;
			manager.Update(konto);
			Assert.DoesNotContain(manager.Select(), x => x.Id == id);
		}
	}
}
