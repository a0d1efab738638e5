/*
 * Presents a tree of buildings with their apartments and occupants, reloading it through the base
 * worker when the data behind it changes. Change events from the apartment, owner, tenant and
 * address managers only raise a shared _dataChanged flag. That flag is cleared at transaction
 * begin and turned into a single reload at commit. The building manager's finished-update event
 * and a database switch reload at once. The NurAktuelleAnzeigen option is read from and written
 * back to Global.Konfig. It feeds the query together with the display type, which is read from
 * system data on each load.
 */
#nullable enable

using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using System;
using System.Collections.ObjectModel;

namespace Lib.ViewModels.DataOverview
{
    public class GebäudenViewModel : BaseWorkerViewModel
    {
        /// <summary>
        /// Raised only for a non-null selection, after PropertyChanged.
        /// </summary>
        public EventHandler<EventArgs>? SelectedItemChanged;

        private VertragShowType _showType;
        private ObservableCollection<GebäudeWohnungen>? _gebäuden;
        private object? _selectedItem;
        /// <summary>
        /// Set by any watched apartment or person event. It decides whether the next commit
        /// reloads.
        /// </summary>
        private bool _dataChanged;
        private bool _ribbonVisible;
        private bool _nurAktuelleAnzeigen;

        public GebäudenViewModel()
        {
            AddEvents();
            // LoadOptionen goes through the property setter. A stored true differs from the
            // default false, so it immediately saves and starts a load; a stored false changes
            // nothing and starts no load here.
            LoadOptionen();
        }

        private void LoadOptionen()
        {
            NurAktuelleAnzeigen = Global.Konfig.WohnungenNurAktuelleAnzeigen;
        }

        private void SaveOptionen()
        {
            Global.Konfig.WohnungenNurAktuelleAnzeigen = NurAktuelleAnzeigen;
        }

        private void AddEvents()
        {
            // All handlers attach to static events, so this instance stays subscribed until
            // RemoveEvents runs from Dispose.
            Database.TransactionBegin          += Database_TransactionBegin;
            Database.TransactionCommit         += Database_TransactionCommit;
            DatabaseFactory.DatabaseChanged += DatabaseFactory_DatabaseChanged;
            GebäudenManager.UpdateTransactionBeendet        += GebäudenManager_UpdateTransactionBeendet;
            WohnungenManager.Deleted           += WohnungenManager_;
            WohnungenManager.Updated           += WohnungenManager_;
            WohnungenManager.Inserted          += WohnungenManager_;
            EigentümerManager.Deleted          += PersonManager_;
            EigentümerManager.Updated          += PersonManager_;
            EigentümerManager.Inserted         += PersonManager_;
            MieterManager.Deleted              += PersonManager_;
            MieterManager.Updated              += PersonManager_;
            MieterManager.Inserted             += PersonManager_;
            MieteradressenManager.Inserted     += PersonManager_;
            MieteradressenManager.Deleted      += PersonManager_;
            EigentümeradressenManager.Inserted  += PersonManager_;
            EigentümeradressenManager.Deleted   += PersonManager_;
        }

        private void RemoveEvents()
        {
            Database.TransactionBegin          -= Database_TransactionBegin;
            Database.TransactionCommit         -= Database_TransactionCommit;
            DatabaseFactory.DatabaseChanged -= DatabaseFactory_DatabaseChanged;
            GebäudenManager.UpdateTransactionBeendet -= GebäudenManager_UpdateTransactionBeendet;
            WohnungenManager.Deleted           -= WohnungenManager_;
            WohnungenManager.Updated           -= WohnungenManager_;
            WohnungenManager.Inserted          -= WohnungenManager_;
            EigentümerManager.Deleted          -= PersonManager_;
            EigentümerManager.Updated          -= PersonManager_;
            EigentümerManager.Inserted         -= PersonManager_;
            MieterManager.Deleted              -= PersonManager_;
            MieterManager.Updated              -= PersonManager_;
            MieterManager.Inserted             -= PersonManager_;
            MieteradressenManager.Inserted     -= PersonManager_;
            MieteradressenManager.Deleted      -= PersonManager_;
            EigentümeradressenManager.Inserted  -= PersonManager_;
            EigentümeradressenManager.Deleted   -= PersonManager_;
        }

        private void PersonManager_(object? sender, EventArgs e) => _dataChanged = true;

        private void WohnungenManager_(object? sender, EventArgs e) => _dataChanged = true;

        private void DatabaseFactory_DatabaseChanged(object? sender, EventArgs e) => Refresh();

        /// <summary>
        /// Batches changes per transaction. For example, three tenant updates between one begin and
        /// commit set the flag three times but trigger one Refresh. A commit with no watched change
        /// does nothing.
        /// </summary>
        private void Database_TransactionCommit(object? sender, EventArgs e)
        {
            if (_dataChanged)
            {
                Refresh();
                _dataChanged = false;
            }
        }

        /// <summary>
        /// Reloads unconditionally. Clearing the flag keeps a commit that follows from starting a
        /// second load for the same changes.
        /// </summary>
        private void GebäudenManager_UpdateTransactionBeendet(object? sender, EventArgs e)
        {
            Refresh();
            _dataChanged = false;
        }

        private void Database_TransactionBegin(object? sender, EventArgs e)
        {
            _dataChanged = false;
        }


        public bool RibbonVisible
        {
            get => _ribbonVisible;
            set
            {
                if (value == _ribbonVisible)
                {
                    return;
                }
                _ribbonVisible = value;
                OnPropertyChanged(nameof(RibbonVisible));
            }
        }

        public ObservableCollection<GebäudeWohnungen>? Gebäuden
        {
            get => _gebäuden;
            private set
            {
                if (Equals(value, _gebäuden))
                {
                    return;
                }
                _gebäuden = value;
                OnPropertyChanged(nameof(Gebäuden));
            }
        }

        public object? SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(value, _selectedItem))
                {
                    return;
                }
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
                if (_selectedItem != null) SelectedItemChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool NurAktuelleAnzeigen
        {
            get => _nurAktuelleAnzeigen;
            set
            {
                if (value == _nurAktuelleAnzeigen)
                {
                    return;
                }
                _nurAktuelleAnzeigen = value;
                OnPropertyChanged(nameof(NurAktuelleAnzeigen));
                // Each change is persisted to Global.Konfig and reloads the tree, since the flag
                // is passed to SelectKomplett.
                SaveOptionen();
                Refresh();
            }
        }

        /// <summary>
        /// The first matching type wins. An occupant row reaches its building through its Wohnung,
        /// and any other selection gives null.
        /// </summary>
        public int? GetSelectedGebäudeId()
        {
            if (SelectedItem is GebäudeWohnungen obGebäude) return obGebäude.Original.Id;
            if (SelectedItem is WohnungOverview obWohnung) return obWohnung.Original.GebäudeId;
            if (SelectedItem is Nutzer obNutzer) return obNutzer.Original.Wohnung.GebäudeId;
            return null;
        }

        public Wohnung? GetSelectedWohnung()
        {
            if (SelectedItem is WohnungOverview obWohnung) return obWohnung.Original;
            return null;
        }

        public void Refresh() => StartWorker();
        
        /// <summary>
        /// The option is saved once more on disposal, before the worker and the static handlers are
        /// released.
        /// </summary>
        public void Dispose()
        {
            SaveOptionen();
            DisposeWorker();
            RemoveEvents();
        }

        protected override void BackgroundWork(Database db)
        {
            // The display type is read on every load and stored before GetGebäuden runs, which
            // passes it to SelectKomplett.
            _showType = new SystemdataManager(db).SelectById().MieterEigentümerZeigen;
            var gebäude = GetGebäuden(db);
            // A single building is expanded before the collection is published, so the tree shows
            // it opened without user action.
            if (gebäude.Count == 1 && gebäude[0] != null) gebäude[0].IsExpanded = true;
            Gebäuden   = gebäude;
        }

        [NotNull]
        private ObservableCollection<GebäudeWohnungen> GetGebäuden(Database db)
        {
            var manager  = new GebäudenManager(db);
            var gebäuden = manager.SelectKomplett(_showType, NurAktuelleAnzeigen);
            return GebäudeWohnungen.GetCollection(gebäuden);
        }
    }
}
