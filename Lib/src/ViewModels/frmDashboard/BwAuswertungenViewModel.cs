/*
 * Keeps the list of per-building evaluations in step with database changes, loading it on a
 * background worker through Refresh and BackgroundWork. Events feed the _operation field, which
 * decides whether a refresh happens at all and whether it covers every building or just one. A
 * transaction start clears it, an inserted, updated or deleted Buchung records that booking's
 * building, and the commit refreshes only if something was recorded. A finished building update
 * transaction or a database switch clears it and refreshes everything. The handlers subscribed in
 * the constructor stay attached until Dispose runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Events;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.frmDashboard
{
  public class BwAuswertungenViewModel : BaseWorkerViewModel
  {
    private ObservableCollection<BwAuswertung> _bwAuswertungen;

    private BwAuswertung _selectedBwAuswertung;

    private string _progressBezeichnung;

    private Operation _operation;

    private Database _database;

    public BwAuswertungenViewModel()
    {
      AddEvents();
    }

    private void AddEvents()
    {
      Database.TransactionBegin += Database_TransactionBegin;
      Database.TransactionCommit += Database_TransactionCommit;
    
      GebäudenManager.UpdateTransactionBeendet += GebäudenManager_UpdateTransactionBeendet;
      BuchungenManager.Deleted += BuchungenManager_;
      BuchungenManager.Updated += BuchungenManager_;
      BuchungenManager.Inserted += BuchungenManager_;

      DatabaseFactory.DatabaseChanged+= Global_DatabaseChanged;
    }

    private void RemoveEvents()
    {
      DisposeWorker();
      Database.TransactionBegin -= Database_TransactionBegin;
      Database.TransactionCommit -= Database_TransactionCommit;
    
      GebäudenManager.UpdateTransactionBeendet -= GebäudenManager_UpdateTransactionBeendet;
      BuchungenManager.Deleted -= BuchungenManager_;
      BuchungenManager.Updated -= BuchungenManager_;
      BuchungenManager.Inserted -= BuchungenManager_;

      DatabaseFactory.DatabaseChanged -= Global_DatabaseChanged;
    }

    private void GebäudenManager_UpdateTransactionBeendet(object sender, EventArgs e)
    {
      // A null _operation makes BackgroundWork reload every building rather than patch one.
      _operation = null;
      Refresh();
    }
    private void Global_DatabaseChanged(object sender, EventArgs e)
    {
      _operation = null;
      Refresh();
    } 

    private void BuchungenManager_(object sender, EventArgs e)
    {
      // Only a Buchung sender marks a building; if several bookings change before the commit, only
      // the last one's GebäudeId is kept.
      if (sender is Buchung buchung)
      {
        _operation = new Operation
        {
          GebäudeId = buchung.GebäudeId
        };
      }
    }

    private void Database_TransactionBegin(object sender, EventArgs e)
    {
      // Reset at each transaction start so the commit refreshes only when bookings changed inside
      // that transaction.
      _operation = null;
    }

    private void Database_TransactionCommit(object sender, EventArgs e)
    {
      Logger.Log("BwAuswertungenViewModel.Database_TransactionCommit()");
      
      // Commits that touched no booking leave the list as it is.
      if (_operation != null)
      {
        Refresh();  
      }
    }

    public string ProgressBezeichnung
    {
      get => _progressBezeichnung;
      set
      {
        if (value == _progressBezeichnung)
          return;
        _progressBezeichnung = value;
        OnPropertyChanged("ProgressBezeichnung");
      }
    }

    public ObservableCollection<BwAuswertung> BwAuswertungen
    {
      get => _bwAuswertungen;
      set
      {
        if (Equals(value, _bwAuswertungen))
          return;
        _bwAuswertungen = value;
        OnPropertyChanged();
      }
    }

    public BwAuswertung SelectedBwAuswertung
    {
      get => _selectedBwAuswertung;
      set
      {
        if (Equals(value, _selectedBwAuswertung))
          return;
        _selectedBwAuswertung = value;
        OnPropertyChanged();
      }
    }

    public void Refresh()
    {
      StartWorker();
    }

    protected override void BackgroundWork(Database db)
    {
      // Remembered so Dispose can ask the worker's connection to dispose itself.
      _database = db;
      BwAuswertungHelper bwah = null;
      try
      {
        bwah = new BwAuswertungHelper(db);
        bwah.ProgressBezeichnung += ProgressBezeichnungChange;
       
        // A null _operation or null GebäudeId leads to a full reload that replaces the whole
        // collection.
        if (_operation?.GebäudeId == null)
        {
          BwAuswertungen = bwah.GetBwAuswertungen();
          return;
        }

        if (BwAuswertungen == null)
          throw new NullReferenceException("BwAuswertungen");
        // A partial refresh updates the matching item in place through Ini, which keeps the
        // collection instance and the selected item; if the building is not in the list, nothing
        // changes.
        BwAuswertung bwa = BwAuswertungen.FirstOrDefault(x => x?.Gebäude?.Id == _operation.GebäudeId);
        if (bwa != null)
        {
          BwAuswertung bwa2 = bwah.GetBwAuswertung(_operation.GebäudeId.Value);
          bwa.Ini(bwa2);
        }
      }
      finally
      {
        if (bwah != null)
        {
          // Detached in finally so later progress texts from this helper no longer reach this view
          // model, even after an exception.
          bwah.ProgressBezeichnung -= ProgressBezeichnungChange;
        }
      }
    }

    private void ProgressBezeichnungChange(object sender, [NotNull] StringEventArgs e)
    {
      ProgressBezeichnung = e.String;
    }
    
    public void Dispose()
    {
      // The worker's database is disposed first, then all handlers are detached.
      if (_database != null && !_database.Disposed)
      {
        _database.PleaseDispose();
      }
      RemoveEvents();
    }

    /// <summary>
    /// Carries the building whose bookings changed, read by BackgroundWork to choose a partial
    /// refresh.
    /// </summary>
    private class Operation
    {
      public int? GebäudeId { get; set; }
    }
  }
}
