/*
 * Keeps the explorer tree of the main control up to date by rebuilding Items in a background
 * worker through ExplorerHelper. A full reload is triggered when the database changes, when a
 * building update transaction ends, and at a commit after address, flat, tenant or owner changes
 * were reported during that transaction. Searching and ending a search rebuild the tree without
 * reloading the data. The constructor subscribes to all of these events, and only Dispose
 * unsubscribes them, so an instance stays hooked up until Dispose is called.
 */
using System;
using System.Collections.ObjectModel;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.ctrlExplorer
{
    /// <summary>
    /// Der Explorer im ctrlMain
    /// </summary>
    public class CtrlExplorerViewModel : BaseWorkerViewModel
    {
        private ObservableCollection<ItemViewModel> _items;
        [NotNull] private readonly ExplorerHelper _helper;
        private string _searchText;
        private bool _dataChanged;
        /// <summary>
        /// These two fields carry the arguments of Refresh over to Worker_DoWork.
        /// </summary>
        private string? _suchString;
        private bool _datenNeuLaden;
        private bool _treeEnabled;

        public CtrlExplorerViewModel()
        {
            AddEvents();
            _helper = new ExplorerHelper();
        }

        private void AddEvents()
        {
            DatabaseFactory.DatabaseChanged += Global_DatabaseChanged;
            Database.TransactionBegin += Database_TransactionBegin;
            Database.TransactionCommit += DatabaseOnTransactionCommit;
            GebäudenManager.UpdateTransactionBeendet += GebäudenManager_UpdateTransactionBeendet;
            //da wenn Adressen on der Stammdatendatenbank geändert wurden, evtl. auch Gebäudeadressen geändert werden
            AdressenManager.Deleted += DataChanged;
            AdressenManager.Inserted += DataChanged;
            AdressenManager.Updated += DataChanged;
            //Wenn im RW Mieter geändert wurden, kann sich der Eigentümer ändern
            WohnungenManager.Deleted += DataChanged;
            WohnungenManager.Inserted += DataChanged;
            WohnungenManager.Updated += DataChanged;
            MieterManager.Deleted += DataChanged;
            MieterManager.Inserted += DataChanged;
            MieterManager.Updated += DataChanged;
            EigentümerManager.Deleted += DataChanged;
            EigentümerManager.Inserted += DataChanged;
            EigentümerManager.Updated += DataChanged;
        }

        private void RemoveEvents()
        {
            // The worker is disposed before the handlers are detached.
            DisposeWorker();
            DatabaseFactory.DatabaseChanged -= Global_DatabaseChanged;
            Database.TransactionBegin -= Database_TransactionBegin;
            Database.TransactionCommit -= DatabaseOnTransactionCommit;
            GebäudenManager.UpdateTransactionBeendet -= GebäudenManager_UpdateTransactionBeendet;
            AdressenManager.Deleted -= DataChanged;
            AdressenManager.Inserted -= DataChanged;
            AdressenManager.Updated -= DataChanged;
            WohnungenManager.Deleted -= DataChanged;
            WohnungenManager.Inserted -= DataChanged;
            WohnungenManager.Updated -= DataChanged;
            MieterManager.Deleted -= DataChanged;
            MieterManager.Inserted -= DataChanged;
            MieterManager.Updated -= DataChanged;
            EigentümerManager.Deleted -= DataChanged;
            EigentümerManager.Inserted -= DataChanged;
            EigentümerManager.Updated -= DataChanged;
        }
        private void GebäudenManager_UpdateTransactionBeendet(object sender, EventArgs e)
        {
            // A reload with no search text, so any active search is dropped.
            Refresh("", true);
        }

        private void DataChanged(object sender, EventArgs e)
        {
            // Only sets a flag; the refresh waits for the commit, so many changes cost one
            // rebuild.
            _dataChanged = true;
        }

        private void DatabaseOnTransactionCommit(object sender, EventArgs e)
        {
            // For example, three tenant updates in one transaction raise DataChanged three times
            // but lead to a single Refresh at the commit.
            if (_dataChanged)
            {
                Refresh("", true);
                _dataChanged = false;
            }
        }

        private void Database_TransactionBegin(object sender, EventArgs e)
        {
            // Resetting here also drops a flag that was set outside any transaction. Such a change
            // on its own therefore never causes a refresh.
            _dataChanged = false;
        }

        public void Dispose()
        {
            RemoveEvents();
        }

        private void Global_DatabaseChanged(object sender, EventArgs e)
        {
            Refresh(string.Empty, true);
        }

        public string Suchtext
        {
            get { return _searchText; }
            set
            {
                if (value == _searchText) return;
                _searchText = value;
                OnPropertyChanged(nameof(Suchtext));
            }
        }

        public ObservableCollection<ItemViewModel> Items
        {
            get { return _items; }
            set
            {
                if (Equals(value, _items)) return;
                _items = value;
                OnPropertyChanged(nameof(Items));
                // Every new item list recomputes whether the tree can be used.
                SetControlEnabled();
            }
        }

        private void SetControlEnabled()
        {
            // The tree is disabled when Items is null, or when it holds exactly one item that has
            // no Original. With zero items, or with a single null item, it stays enabled.
            TreeEnabled = Items != null && (Items.Count != 1 || Items[0] == null || Items[0].Original != null);
        }

        public bool TreeEnabled
        {
            get { return _treeEnabled; }
            set
            {
                if (value == _treeEnabled) return;
                _treeEnabled = value;
                OnPropertyChanged(nameof(TreeEnabled));
            }
        }

        public void SucheStarten()
        {
            // Filters by the current Suchtext without reloading data from the database.
            Refresh(Suchtext, false);
        }

        public void SucheBeenden()
        {
            Refresh(string.Empty, false);
        }

        /// <summary>
        /// The arguments are stored in fields and the worker is started. Calling Refresh again
        /// before the worker reads them overwrites these values.
        /// </summary>
        public void Refresh(string? suchString, bool datenNeuLaden)
        {
            Logger.Log($"CtrlExplorerViewModel.Refresh()");
            _suchString = suchString;
            _datenNeuLaden = datenNeuLaden;
            StartWorker();
        }

        protected override void Worker_DoWork(object? sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Assigning the result goes through the Items setter, so TreeEnabled is recalculated
            // as well.
            Items = _helper.GetItems(_suchString, _datenNeuLaden);
        }

        protected override void BackgroundWork(Database db)
        {
        }
    }
}
