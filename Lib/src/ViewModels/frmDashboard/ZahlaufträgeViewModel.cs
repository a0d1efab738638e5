/*
 * Keeps the dashboard's list of payment orders up to date. The constructor subscribes to the
 * static update events of the Rechnung, OffenePosten and Gebäude managers and to database changes.
 * Every event calls Refresh, which starts the worker, and BackgroundWork loads fresh orders with
 * ZahlauftragHelper and replaces Zahlaufträge. Dispose stops the worker and removes the
 * subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.frmDashboard
{
   public class ZahlaufträgeViewModel : BaseWorkerViewModel
   {
      private Zahlauftrag _selectedZahlauftrag;
      private ObservableCollection<Zahlauftrag> _zahlaufträge;

      public ZahlaufträgeViewModel()
      {
         AddEvents();
      }

      //region Events
      private void AddEvents()
      {
         // These are static events, so each subscription keeps this instance reachable until
         // RemoveEvents runs.
         BaseManager<Rechnung>.UpdateTransactionBeendet += RechnungManager_;
         BaseManager<OffenePosten>.UpdateTransactionBeendet += OffenepostenManager_;
         BaseManager<Gebäude>.UpdateTransactionBeendet += GebäudenManager_UpdateTransactionBeendet;
         DatabaseFactory.DatabaseChanged += Global_DatabaseChanged;
      }

      private void RemoveEvents()
      {
         BaseManager<Rechnung>.UpdateTransactionBeendet -= RechnungManager_;
         BaseManager<OffenePosten>.UpdateTransactionBeendet -= OffenepostenManager_;
         BaseManager<Gebäude>.UpdateTransactionBeendet -= GebäudenManager_UpdateTransactionBeendet;
         DatabaseFactory.DatabaseChanged -= Global_DatabaseChanged;
      }

      private void GebäudenManager_UpdateTransactionBeendet(object sender, EventArgs e)
      {
         Refresh();
      }

      private void Global_DatabaseChanged(object sender, EventArgs e)
      {
         Refresh();
      }

      private void OffenepostenManager_(object sender, EventArgs e)
      {
         Refresh();
      }

      private void RechnungManager_(object sender, EventArgs e)
      {
         Refresh();
      }
      //endregion Events

      //region properties
      public ObservableCollection<Zahlauftrag> Zahlaufträge
      {
         get => _zahlaufträge;
         set
         {
            if (Equals(value, _zahlaufträge)) return;
            _zahlaufträge = value;
            OnPropertyChanged(nameof(Zahlaufträge));
         }
      }

      public Zahlauftrag SelectedZahlauftrag
      {
         get => _selectedZahlauftrag;
         set
         {
            if (Equals(value, _selectedZahlauftrag)) return;
            _selectedZahlauftrag = value;
            OnPropertyChanged(nameof(SelectedZahlauftrag));
         }
      }
      //endregion

      public void Refresh()
      {
         // Every subscribed event lands here, so the end of an update transaction in any of the
         // three managers, or a database switch, triggers a full reload.
         StartWorker();
      }

      //region Worker
      protected override void BackgroundWork(Database db)
      {
         // The whole collection is swapped rather than edited in place, so the setter raises
         // PropertyChanged for Zahlaufträge, and SelectedZahlauftrag keeps pointing at an object
         // from the old list.
         var zahlaufträge = new ZahlauftragHelper(db).GetZahlaufträge();
         Zahlaufträge = zahlaufträge;
      }
      //endregion

      /// <summary>
      /// Diese Methode muss manuell aufgerufen werden, wenn das ViewModel nicht mehr benötigt wird!
      /// (Unsubscribe Events)
      /// </summary>
      public void Dispose()
      {
         DisposeWorker();
         RemoveEvents();
      }
   }
}
