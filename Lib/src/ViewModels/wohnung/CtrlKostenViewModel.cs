/*
 * Edits the cost entries of one EinnahmeArt for one flat, each wrapped in a KostenViewModel. Ini
 * must run first: it sets the database and creates the list of deleted entries that SetWohnungId,
 * Remove and saving rely on. SetWohnungId then loads the entries. Added and edited entries are
 * found through their EditState, and removed stored entries are kept aside. SaveData sends both
 * groups to WohnungskostenManager in one call. A static date-change event lets this view model
 * refuse a second entry with the same GültigAb.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.frmFlat;

namespace Lib.ViewModels.wohnung
{
    public class CtrlKostenViewModel : BaseViewModel
    {
        private Database _database;
        private EinnahmeArt _einnahmeArt;
        /// <summary>
        /// The value 0 stands for no flat: Add does nothing, and the grid stays empty.
        /// </summary>
        private int _wohnungId;
        /// <summary>
        /// Holds removed entries that were already stored, marked Deleted, until the next save or
        /// flat change. They are no longer in List, so only this field carries their deletion to
        /// SaveData.
        /// </summary>
        private List<Wohnungskosten> _deletedKosten;

        private string _bezeichnung;
        private ObservableCollection<KostenViewModel> _list;
        private KostenViewModel _kosten;

        public CtrlKostenViewModel()
        {
            AddEvents();
        }

        public void Ini(Database database, EinnahmeArt einnahmeArt)
        {
            _database = database;
            _einnahmeArt = einnahmeArt;
            _deletedKosten = new List<Wohnungskosten>();

            Bezeichnung = _einnahmeArt.GetDescription();
        }

        public void Dispose()
        {
            RemoveEvents();
        }

        private void AddEvents()
        {
            // KostenViewModel.DatumChanging is static, so this instance hears the date changes of
            // every KostenViewModel until Dispose unsubscribes it.
            KostenViewModel.DatumChanging+=KostenViewModel_DatumChange;
        }

        private void RemoveEvents()
        {
            KostenViewModel.DatumChanging-=KostenViewModel_DatumChange;
        }

        private void KostenViewModel_DatumChange(object sender, [NotNull] DatumEventArgs e)
        {
            KostenViewModel m = sender as KostenViewModel;

            // Acts only for the selected entry, and cancels when another listed entry already has
            // the new date. For example, with entries on day 1 and day 5, moving the selected
            // day-1 entry to day 5 sets Cancel and reports the error.
            if (m != null && List != null && Kosten != null && m.Original.Id == Kosten.Original.Id && List.ToList().Exists(x => x?.Original != null && x.Original.GültigAb == e.Datum && x.Original.Id != Kosten.Original.Id))
            {
                e.Cancel = true;

                ApplicationException ex = new ApplicationException("Ein Eintrag mit diesem Gültigkeitsdatum ist bereits vorhanden. Es darf immer nur einen Eintrag mit diesem Datum geben! Änderung wird rückgängig gemacht.");
                OnException(ex);
            }
        }

        public void SetWohnungId(int wohnungId)
        {
            _wohnungId = wohnungId;

            FillGrid();

            if (_deletedKosten == null)
            {
                throw new NullReferenceException("_deletedKosten");
            }

            // Unsaved deletions are discarded, because the grid has just been reloaded from
            // storage for the new flat.
            _deletedKosten.Clear();
        }

        public string Bezeichnung
        {
            get { return _bezeichnung; }
            set
            {
                if (value == _bezeichnung)
                {
                    return;
                }

                _bezeichnung = value;
                OnPropertyChanged(nameof(Bezeichnung));
            }
        }

        public ObservableCollection<KostenViewModel> List
        {
            get { return _list; }
            set
            {
                if (Equals(value, _list))
                {
                    return;
                }

                _list = value;
                OnPropertyChanged(nameof(List));
            }
        }

        public KostenViewModel Kosten
        {
            get { return _kosten; }
            set
            {
                if (Equals(value, _kosten))
                {
                    return;
                }

                _kosten = value;
                OnPropertyChanged(nameof(Kosten));
            }
        }

        public EinnahmeArt EinnahmeArt
        {
            get { return _einnahmeArt; }
        }

        public int? WohnungId
        {
            get { return _wohnungId; }
        }

        public void Add([NotNull] Wohnungskosten kosten)
        {
            if (_wohnungId != 0)
            {
                if (List == null)
                {
                    throw new NullReferenceException(nameof(this.List));
                }

                // The entry gets this list's type and flat so that it shows up here after a
                // reload. It is stored only by SaveData.
                kosten.Typ = EinnahmeArt;
                kosten.WohnungId = _wohnungId;
                List.Add(new KostenViewModel(kosten));
            }
        }

        public void Remove()
        {
            if (Kosten?.Original != null)
            {
                if (List == null)
                {
                    throw new NullReferenceException(nameof(this.List));
                }

                // An entry that was never stored is simply dropped from the list. A stored entry
                // is marked Deleted and kept in _deletedKosten so that the save removes it.
                if (Kosten.Original.EditState != EditState.New)
                {
                    if (_deletedKosten == null)
                    {
                        throw new NullReferenceException("_deletedKosten");
                    }

                    Kosten.Original.EditState = EditState.Deleted;
                    _deletedKosten.Add(Kosten.Original);
                }

                List.Remove(Kosten);
            }
        }

        public bool DataChanged()
        {
            bool ret = false;

            if (List != null)
            {
                ret = GetUpdateList().Count > 0;
            }

            return ret;
        }

        public bool SaveData()
        {
            if (List != null)
            {
                List<Wohnungskosten> updateList = GetUpdateList();

                if (updateList.Count > 0)
                {
                    WohnungskostenManager m = new WohnungskostenManager(_database);
                    m.Update(updateList);
                    // Clearing after the update keeps deleted entries from being sent a second
                    // time.
                    _deletedKosten.Clear();
                }
            }

            return true;
        }

        public double GetAktuelleKosten()
        {
            if (List == null)
            {
                throw new NullReferenceException(nameof(this.List));
            }

            // Takes the first entry in list order whose GültigAb is not after today, so the result
            // depends on the order that kosten.Sort() produces. Returns 0 when no entry qualifies.
            KostenViewModel k = List.FirstOrDefault(x => x != null && x.Original.GültigAb <= DateTime.Today);
            double ret = k?.Betrag ?? 0;

            return ret;
        }

        public void Refresh()
        {
            FillGrid();
        }

        private void FillGrid()
        {
            List= new ObservableCollection<KostenViewModel>(GetKosten());
        }

        [NotNull]
        private List<KostenViewModel> GetKosten()
        {
            List<KostenViewModel> ret;

            if (_wohnungId != 0)
            {
                WohnungskostenManager m = new WohnungskostenManager(_database);
                // Loads all costs of the flat and keeps only those of this list's type.
                List<Wohnungskosten> kosten = m.SelectByWohnung(_wohnungId).FindAll(x=>x != null && x.Typ == _einnahmeArt);
                kosten.Sort();
                ret = KostenViewModel.GetCollection(kosten);
            }
            else
            {
                ret = new List<KostenViewModel>();
            }

            return ret;
        }

        [NotNull]
        private List<Wohnungskosten> GetUpdateList()
        {
            if (_deletedKosten == null)
            {
                throw new NullReferenceException("_deletedKosten");
            }

            List<Wohnungskosten> ret = new List<Wohnungskosten>();
            ret.AddRange(_deletedKosten);
            // Deleted entries come first, followed by every listed entry whose EditState is not
            // Unchanged, new entries included.
            List<Wohnungskosten> updatedKosten = List.ToList().Where(item => item.Original.EditState != EditState.Unchanged).Select(item => item.Original).ToList();
            ret.AddRange(updatedKosten);
            return ret;
        }
    }
}
