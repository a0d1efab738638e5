/*
 * Keeps the building-and-allocation-account tree for the allocation account view up to date. A
 * background load fills Items and caches the allocation keys; later, static manager events either
 * trigger a full reload or patch single account rows in the existing tree. The insert, update and
 * delete handlers find the building row by GebäudeId and change its Umlagekonten collection in
 * place, so only the affected rows change. Dispose must be called to detach the static handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Abrechnung;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.DataOverview {
    public class UmlagekontenViewModel : BaseWorkerViewModel {
        private ObservableCollection<GebäudeUmlagen> _items;
        private object                               _selectedItem;
        /// <summary>
        /// Cache of allocation keys, loaded on first background run and cleared only by a database
        /// change; the event handlers reuse it without loading it themselves.
        /// </summary>
        private List<Umlageschlüssel>                _umlageschlüsseln;

        private bool _ribbonVisible;

        /// <summary>
        /// Subscribes to static events, which keep this instance reachable and reacting until
        /// Dispose detaches them.
        /// </summary>
        public UmlagekontenViewModel() {
            AddEvents();
        }

        private void AddEvents() {
            DatabaseFactory.DatabaseChanged += DatabaseFactory_DatabaseChanged;
            BaseManager<Gebäude>.UpdateTransactionBeendet += GebäudenManager_UpdateTransactionBeendet;
            BaseManager<Umlagekonto>.Deleted              += UmlagekontenManager_Deleted;
            BaseManager<Umlagekonto>.Updated              += UmlagekontenManager_Updated;
            BaseManager<Umlagekonto>.Inserted             += UmlagekontenManager_Inserted;
        }

        private void RemoveEvents() {
            // Stops the worker before detaching, so no load finishes after teardown.
            DisposeWorker();
            DatabaseFactory.DatabaseChanged               -= DatabaseFactory_DatabaseChanged;
            BaseManager<Gebäude>.UpdateTransactionBeendet -= GebäudenManager_UpdateTransactionBeendet;
            BaseManager<Umlagekonto>.Deleted              -= UmlagekontenManager_Deleted;
            BaseManager<Umlagekonto>.Updated              -= UmlagekontenManager_Updated;
            BaseManager<Umlagekonto>.Inserted             -= UmlagekontenManager_Inserted;
        }

        private void UmlagekontenManager_Inserted(object sender, EventArgs e) {
            Umlagekonto neuesObjekt = sender as Umlagekonto;
            if (neuesObjekt != null) {
                if (Items != null) {
                    // An account with no GebäudeId goes to Items[0], so Items must hold at least
                    // one building; otherwise the matching building row is used, and an unknown Id
                    // leaves the event ignored.
                    GebäudeUmlagen gebäude = neuesObjekt.GebäudeId == null ? Items[0] : Items.FirstOrDefault(x => x?.Original.Id == neuesObjekt.GebäudeId);

                    if (gebäude != null) {
                        if (gebäude.Umlagekonten != null) {
                            // The cached key list is handed to the helper before wrapping, since
                            // the row's key columns read from the account.
                            UmlagekontoHelper.KomplettiereUmlageschlüsseln(neuesObjekt, _umlageschlüsseln);
                            UmlagekontoOverview umlagekonto = new UmlagekontoOverview(neuesObjekt);
                            gebäude.Umlagekonten.Add(umlagekonto);
                        }
                    }
                }
            }
        }

        private void UmlagekontenManager_Updated(object sender, EventArgs e) {
            Umlagekonto neuesObjekt = sender as Umlagekonto;
            if (neuesObjekt != null) {
                if (Items != null) {
                    // Looks the account up by Id under any building, so an account that moved to
                    // another building is taken from its old building and added to the new one.
                    GebäudeUmlagen gebäude = neuesObjekt.GebäudeId == null ? Items[0] : Items.FirstOrDefault(x => x?.Original.Id == neuesObjekt.GebäudeId);
                    // Searches every building for the row with this account Id; if no row exists,
                    // the update is ignored rather than treated as an insert.
                    GebäudeUmlagen altesGebäude = Items.FirstOrDefault(x => x?.Umlagekonten?.Any(y => y?.Original.Id == neuesObjekt.Id) == true);

                    UmlagekontoOverview alterUmlagekonto = altesGebäude?.Umlagekonten?.FirstOrDefault(x => x?.Original.Id == neuesObjekt.Id);
                    if (alterUmlagekonto != null) {
                        int index = altesGebäude.Umlagekonten.IndexOf(alterUmlagekonto);
                        if (index >= 0) {
                            UmlagekontoHelper.KomplettiereUmlageschlüsseln(neuesObjekt, _umlageschlüsseln);
                            UmlagekontoOverview neuerUmlagekonto = new UmlagekontoOverview(neuesObjekt);
                            // Same building: replacing at index keeps the row's position. Moved:
                            // the row is removed and appended to the new building; if that
                            // building is not in Items, the row just disappears.
                            if (altesGebäude == gebäude) gebäude.Umlagekonten[index] = neuerUmlagekonto;
                            else {
                                altesGebäude.Umlagekonten.Remove(alterUmlagekonto);
                                gebäude?.Umlagekonten?.Add(neuerUmlagekonto);
                            }
                        }
                    }
                }
            }
        }

        private void UmlagekontenManager_Deleted(object sender, EventArgs e) {
            Umlagekonto umlagekonto = sender as Umlagekonto;
            if (umlagekonto != null) {
                if (Items != null) {
                    // Unlike Updated, only the building named by GebäudeId is searched, so a row
                    // filed under another building stays.
                    GebäudeUmlagen gebäude = umlagekonto.GebäudeId == null ? Items[0] : Items.FirstOrDefault(x => x?.Original.Id == umlagekonto.GebäudeId);

                    UmlagekontoOverview alterUmlagekonto = gebäude?.Umlagekonten?.FirstOrDefault(x => x?.Original.Id == umlagekonto.Id);
                    if (alterUmlagekonto != null) gebäude.Umlagekonten.Remove(alterUmlagekonto);
                }
            }
        }

        private void DatabaseFactory_DatabaseChanged(object sender, EventArgs e) {
            // Clears the key cache so BackgroundWork reloads keys from the new database instead of
            // reusing the old ones.
            _umlageschlüsseln = null;
            Refresh();
        }

        private void GebäudenManager_UpdateTransactionBeendet(object sender, EventArgs e) {
            // A finished building transaction triggers a full reload rather than a row patch.
            Refresh();
        }

        public bool RibbonVisible {
            get => _ribbonVisible;
            set {
                if (value == _ribbonVisible) return;
                _ribbonVisible = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<GebäudeUmlagen> Items {
            get => _items;
            set {
                // Replaced as a whole by each background load; the event handlers change the
                // current collection instead.
                if (Equals(value, _items)) return;
                _items = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Typed as object because a selection can be either a building row or an account row.
        /// </summary>
        public object SelectedItem {
            get => _selectedItem;
            set {
                if (Equals(value, _selectedItem)) return;
                _selectedItem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns the wrapped model: null when nothing is selected, an Umlagekonto or a Gebäude
        /// otherwise, and it throws ApplicationException for any other selected type.
        /// </summary>
        public object GetSelectedGebäudeOderUmlagekonto() {
            object           selectedObject = null;
            if (SelectedItem == null) return selectedObject;
            UmlagekontoOverview u            = SelectedItem as UmlagekontoOverview;
            if (u != null) selectedObject = u.Original;
            else {
                GebäudeUmlagen g = SelectedItem as GebäudeUmlagen;
                if (g != null) selectedObject = g.Original;
                else throw new ApplicationException("Objekt ist unbekannt!!");
            }

            return selectedObject;
        }

        public void Refresh() {
            // Does no loading itself; it only starts the base class worker.
            StartWorker();
        }

        public void Dispose() {
            RemoveEvents();
        }

        /// <summary>
        /// Runs on the worker; the allocation keys are cached after the first load and reloaded
        /// only after a database change.
        /// </summary>
        protected override void BackgroundWork(Database db) {
            if (_umlageschlüsseln == null) _umlageschlüsseln = new UmlageschlüsselManager(db).Select();
            // Items is replaced in one step, so one PropertyChanged fires for the whole new tree.
            Items = GetData(db);
        }

        private ObservableCollection<GebäudeUmlagen> GetData(Database db) {
            GebäudenManager gebäudenManager = new GebäudenManager(db);
            // The cached keys are passed to the query, so they must be loaded before GetData runs,
            // as BackgroundWork ensures.
            return GebäudeUmlagen.GetCollection(gebäudenManager.SelectMitUmlagekonten(_umlageschlüsseln));
        }
    }
}
