/*
 * Keeps a bindable list of active buildings, each with the summed amounts of its open items.
 * _gebäudeId is the shared state that chooses between a full reload and a single-building update.
 * TransactionBegin and DatabaseChanged clear it, any insert, update or delete of an open item
 * records that item's building, and TransactionCommit refreshes only if a building was recorded.
 * BackgroundWork then recomputes either the whole list or just the recorded building's Summe.
 * Dispose removes the static event subscriptions and disposes the worker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.frmDashboard;

public class OffenePostenViewModel : BaseWorkerViewModel
{
	private int? _gebäudeId;
	private ObservableCollection<OffenepostenGebäude> _gebäuden;
	private OffenepostenGebäude _selectedGebäude;

	public OffenePostenViewModel()
	{
		Logger.Log(nameof(OffenePostenViewModel) + ".Constructor()");
		Logger.IndentLevel++;
		AddEvents();
		Logger.IndentLevel--;
	}

	private void AddEvents()
	{
		Logger.Log(nameof(OffenePostenViewModel) + ".AddEvents()");
		GebäudenManager.UpdateTransactionBeendet += GebäudenManager_UpdateTransactionBeendet;
		OffenepostenManager.Deleted += OffenepostenManager_;
		OffenepostenManager.Inserted += OffenepostenManager_;
		OffenepostenManager.Updated += OffenepostenManager_;
		Database.TransactionBegin += Database_TransactionBegin;
		Database.TransactionCommit += Database_TransactionCommit;
		DatabaseFactory.DatabaseChanged += Global_DatabaseChanged;
	}

	private void RemoveEvents()
	{
		Logger.Log(nameof(OffenePostenViewModel) + ".RemoveEvents()");
		DisposeWorker();
		GebäudenManager.UpdateTransactionBeendet -= GebäudenManager_UpdateTransactionBeendet;
		OffenepostenManager.Deleted -= OffenepostenManager_;
		OffenepostenManager.Inserted -= OffenepostenManager_;
		OffenepostenManager.Updated -= OffenepostenManager_;
		Database.TransactionBegin -= Database_TransactionBegin;
		Database.TransactionCommit -= Database_TransactionCommit;
		DatabaseFactory.DatabaseChanged -= Global_DatabaseChanged;
	}

	/// <summary>
	/// The last changed item wins: if several buildings change in one transaction, only the last
	/// one's id is kept.
	/// </summary>
	private void OffenepostenManager_(object sender, EventArgs e)
	{
		if (sender is OffenePosten opa) _gebäudeId = opa.GebäudeId;
	}

	/// <summary>
	/// Refreshes with whatever _gebäudeId currently holds, so this can be either a full or a
	/// single-building refresh.
	/// </summary>
	private void GebäudenManager_UpdateTransactionBeendet(object sender, EventArgs e)
	{
		Refresh();
	}

	private void Global_DatabaseChanged(object sender, EventArgs e)
	{
		_gebäudeId = null;
		Refresh();
	}

	private void Database_TransactionBegin(object sender, EventArgs e)
	{
		_gebäudeId = null;
	}

	private void Database_TransactionCommit(object sender, EventArgs e)
	{
		Logger.Log(nameof(BwAuswertungenViewModel) + ".Database_TransactionCommit()");
		// _gebäudeId is not cleared here; it stays set until the next TransactionBegin or
		// DatabaseChanged.
		if (_gebäudeId != null) Refresh();
	}

	public ObservableCollection<OffenepostenGebäude> Gebäuden
	{
		get => _gebäuden;
		set
		{
			if (Equals(value, _gebäuden)) return;
			_gebäuden = value;
			OnPropertyChanged(nameof(Gebäuden));
		}
	}

	public OffenepostenGebäude SelectedGebäude
	{
		get => _selectedGebäude;
		set
		{
			if (Equals(value, _selectedGebäude)) return;
			_selectedGebäude = value;
			OnPropertyChanged(nameof(SelectedGebäude));
		}
	}

	public void Refresh()
	{
		StartWorker();
	}

	protected override void BackgroundWork(Database db)
	{
		if (_gebäudeId == null)
		{
			List<Gebäude> gebäuden = new GebäudenManager(db).SelectSortiertAktive();
			List<OffenePosten> offenePosten = new OffenepostenManager(db).Select();
			// Assigning null first makes listeners see two changes: the list going away, then the
			// new collection.
			Gebäuden = null;
			Gebäuden = GetCollection(gebäuden, offenePosten);
		}
		else
		{
			// Example: after an item for building 7 changes, only the entry whose Gebäude.Id is 7
			// gets a new Summe; if no such entry exists, nothing changes.
			var element = Gebäuden?.FirstOrDefault(x => x?.Gebäude?.Id == _gebäudeId.Value);
			if (element != null)
				element.Summe = GetSumme(db, _gebäudeId.Value);
		}
	}

	private decimal GetSumme(Database db, int gebäudeId)
	{
		var opas = new OffenepostenManager(db)
			.SelectByGebäude(gebäudeId);
		// Null items add nothing and an empty result gives 0; amounts of 100.5 and -20 yield 80.5.
		var summe = Convert.ToDecimal(opas.Sum(x => x?.Betrag));
		return summe;
	}

	private ObservableCollection<OffenepostenGebäude> GetCollection([NotNull] List<Gebäude> gebäuden,
		[NotNull] List<OffenePosten> offenePosten)
	{
		ObservableCollection<OffenepostenGebäude> ret = new ObservableCollection<OffenepostenGebäude>();

		// Buildings without open items get a Summe of 0.
		foreach (Gebäude gebäude in gebäuden.Where(x => x != null))
		{
			double summe =
				offenePosten.FindAll(x => x != null && x.GebäudeId == gebäude.Id).Sum(x => x.Betrag);
			OffenepostenGebäude og = new OffenepostenGebäude(gebäude);
			og.Summe = Convert.ToDecimal(summe);
			ret.Add(og);
		}

		return ret;
	}

	public void Dispose()
	{
		RemoveEvents();
	}
}
