/*
 * Keeps a bindable list of bank balances, one Banksaldo per bank account returned by
 * BankkontenManager.SelectGlobaleBenutzt, sorted by display text. Refresh hands off to
 * StartWorker, and BackgroundWork rebuilds the whole list from the database it is given. Between
 * reloads, the static BankkontenManager events patch single entries in place, and DatabaseChanged
 * triggers a full reload. Dispose must be called, because the static event subscriptions otherwise
 * keep the instance reachable.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.frmDashboard;

public class BanksaldenViewModel : BaseWorkerViewModel
{
	private ObservableCollection<Banksaldo> _banksalden;
	private Banksaldo _selectedBanksaldo;

	public BanksaldenViewModel()
	{
		AddEvents();
	}

	private void AddEvents()
	{
		BankkontenManager.Deleted += BankkontenManager_Deleted;
		BankkontenManager.Inserted += BankkontenManager_Inserted;
		BankkontenManager.Updated += BankkontenManager_Updated;
		DatabaseFactory.DatabaseChanged += Global_DatabaseChanged;
	}

	private void Global_DatabaseChanged(object sender, EventArgs e)
	{
		Refresh();
	}

	private void RemoveEvents()
	{
		BankkontenManager.Deleted -= BankkontenManager_Deleted;
		BankkontenManager.Inserted -= BankkontenManager_Inserted;
		BankkontenManager.Updated -= BankkontenManager_Updated;
		DatabaseFactory.DatabaseChanged -= Global_DatabaseChanged;
	}

	private void BankkontenManager_Updated(object sender, EventArgs e)
	{
		// Events that arrive before the first load, while Banksalden is still null, are ignored;
		// the later full load reads the current data anyway.
		if (sender is Bankkonto bk && Banksalden != null)
		{
			// Entries are matched by account Id; if no entry matches, the update is dropped.
			var saldo = Banksalden.FirstOrDefault(x => x?.Bankkonto?.Id == bk.Id);
			saldo?.Ini(bk);
		}
	}

	private void BankkontenManager_Inserted(object sender, EventArgs e)
	{
		if (sender is Bankkonto bk && Banksalden != null)
		{
			// The new entry is appended at the end, without the ordering that BackgroundWork
			// applies.
			Banksaldo saldo = new Banksaldo(bk);
			Banksalden.Add(saldo);
		}
	}

	private void BankkontenManager_Deleted(object sender, EventArgs e)
	{
		if (sender is Bankkonto bk && Banksalden != null)
		{
			var saldo = Banksalden.FirstOrDefault(x => x?.Bankkonto?.Id == bk.Id);
			if (saldo != null) Banksalden.Remove(saldo);
		}
	}

	public ObservableCollection<Banksaldo> Banksalden
	{
		get => _banksalden;
		set
		{
			if (Equals(value, _banksalden)) return;
			_banksalden = value;
			OnPropertyChanged(nameof(Banksalden));
		}
	}

	public Banksaldo SelectedSaldo
	{
		get => _selectedBanksaldo;
		set
		{
			if (Equals(value, _selectedBanksaldo)) return;
			_selectedBanksaldo = value;
			OnPropertyChanged(nameof(SelectedSaldo));
		}
	}

	public void Refresh()
	{
		Logger.Log(nameof(BanksaldenViewModel) + ".Refresh()");
		StartWorker();
	}

	protected override void BackgroundWork(Database db)
	{
		List<Bankkonto> bankkonten = new BankkontenManager(db)
			.SelectGlobaleBenutzt().OrderBy(x => x?.DisplayTextohneSaldo)
			.ToList();
		// Assigns a fresh collection, so bound views get one property change rather than per-item
		// collection notifications.
		Banksalden = GetCollection(bankkonten);
	}

	private ObservableCollection<Banksaldo> GetCollection([NotNull] List<Bankkonto> bankkonten)
	{
		ObservableCollection<Banksaldo> ret = new ObservableCollection<Banksaldo>();

		foreach (Bankkonto bk in bankkonten)
		{
			ret.Add(new Banksaldo(bk));
		}

		return ret;
	}

	public void Dispose()
	{
		DisposeWorker();
		RemoveEvents();
	}
}
