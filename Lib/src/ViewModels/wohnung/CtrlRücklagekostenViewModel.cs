/*
 * Edits the reserve contributions of one flat in a grid. SetWohnung loads the flat's
 * Wohnungskosten of type Rücklage, wrapped in KostenViewModel, together with the building's
 * reserve accounts, and drops any pending deletions. Add and Remove change only the in-memory
 * list, and removed rows that already exist in the database are kept in _deletedKosten with
 * EditState Deleted. SaveData sends those deletions plus every row whose EditState is not
 * Unchanged to WohnungskostenManager in one Update call, after DataOk has checked that each pair
 * of account and start date occurs only once.
 */
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Lib.Tasks;
using Lib.ViewModels.frmFlat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;

namespace Lib.ViewModels.wohnung
{
    public class CtrlRücklagekostenViewModel : BaseViewModel
    {
        /// <summary>
        /// Read from Global.Database without a null check.
        /// </summary>
        private readonly Database _database;
        [NotNull]
        private readonly List<Wohnungskosten> _deletedKosten;
        private ObservableCollection<KostenViewModel> _list;
        private KostenViewModel _kosten;
        private ObservableCollection<GebäudekontoViewModel> _gebäudekonten;
        private Wohnung _wohnung;
        private GebäudekontoViewModel _gebäudekonto;

        public CtrlRücklagekostenViewModel()
        {
            _database = Global.Database;
            _deletedKosten = new List<Wohnungskosten>();
        }

        public void Dispose()
        {
        }


        /// <summary>
        /// Sucht die Gesamtrücklage für eine Wohnung im aktuellen Wirtschaftsjahr.
        /// </summary>
        /// <returns>die Gesamtrücklage, 0 falls diese nicht gefunden werden kann</returns>
        public double GetAktuelleKosten()
        {
            // The flat is taken from the WohnungId of the first row. Returns 0 when the list is
            // null or empty, or when the first row has no Original.
            List<Wohnungskosten> myKosten = List?.ToList().Select(x => x?.Original).ToList();
            if (myKosten?.Count > 0 && myKosten[0] != null)
                return WohnungskostenHelper.GetRücklageKosten(myKosten, myKosten[0].WohnungId, DateTime.Today);
            return 0;
        }


        public ObservableCollection<KostenViewModel> List
        {
            get => _list;
            set
            {
                if (Equals(value, _list)) return;
                _list = value;
                OnPropertyChanged();
            }
        }

        public KostenViewModel Kosten
        {
            get => _kosten;
            set
            {
                if (Equals(value, _kosten)) return;
                _kosten = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<GebäudekontoViewModel> Gebäudekonten
        {
            get => _gebäudekonten;
            set
            {
                if (Equals(value, _gebäudekonten)) return;
                _gebäudekonten = value;
                OnPropertyChanged();
            }
        }

        public GebäudekontoViewModel Gebäudekonto
        {
            get => _gebäudekonto;
            set
            {
                if (Equals(value, _gebäudekonto)) return;
                _gebäudekonto = value;
                OnPropertyChanged();
            }
        }

        public Wohnung Wohnung => _wohnung;

        public void SetWohnung(Wohnung wohnung)
        {
            _wohnung = wohnung;
            FillGrid();
            FillRücklagen();
            // Cleared after loading, so deletions still pending from the previous flat are dropped
            // without being written.
            _deletedKosten.Clear();
        }


        /// <summary>
        /// Sets the type to Rücklage and assigns the current flat. The call is ignored when no flat
        /// is set. List always exists after SetWohnung, because FillGrid sets it in both branches.
        /// </summary>
        public void Add([NotNull] Wohnungskosten kosten)
        {
            if (_wohnung == null) return;
            kosten.Typ = EinnahmeArt.Rücklage;
            kosten.WohnungId = _wohnung.Id;
            if(List == null) throw new NullReferenceException(nameof(List));
            List.Add(new KostenViewModel(kosten));
        }

        public void Remove()
        {
            if (Kosten == null) return;
            // Rows without a positive Id were never saved, so they are only removed from the list.
            if (Kosten.Original.Id > 0)
            {
                Kosten.Original.EditState = EditState.Deleted;
                _deletedKosten.Add(Kosten.Original);
            }
            if (List == null) throw new NullReferenceException(nameof(List));
            List.Remove(Kosten);
        }

        public bool DataChanged()
        {
            bool res = false;
            if (List != null)
            {
                res = GetUpdateList().Count > 0;
                
            }
            return res;
        }

        public bool DataOk()
        {
            if(List == null) throw new NullReferenceException(nameof(List));

            // Sorting by account and then by start date places duplicates next to each other, so
            // comparing each row with the previous one finds them. Example: rows (account 3, date
            // A) and (account 3, date A) end up adjacent, and the second one throws.
            var myCollect = List.OrderBy(x => x?.GebäudekontoId).ThenBy(x => x?.GueltigAb).ToList();
            DateTime last = new DateTime();
            // Außer geändertem oder neuem Datensatz keine anderen in Sachen (Gebäudekonto + Gültig Ab) gleichen Datensätze haben.
            int last2 = 0;
            foreach (var k in myCollect)
            {
                // Throws instead of returning false, so the method only ever returns true.
                if (k.GebäudekontoId == last2 && k.GueltigAb == last) throw new ApplicationException("Die Kombination 'Rücklagenkonto + Gültig Ab' muss eindeutig sein!");

                last = k.GueltigAb;
                last2 = k.GebäudekontoId.GetValueOrDefault();
            }
            return true;
        }



        /// <summary>
        /// Always returns true. The deletion list is cleared only after Update returns, so a failed
        /// update keeps the deletions for another attempt.
        /// </summary>
        public bool SaveData()
        {
            if (List != null)
            {
                List<Wohnungskosten> myKosten = GetUpdateList();
                if (myKosten.Count > 0)
                {
                    new WohnungskostenManager(_database).Update(myKosten);
                    _deletedKosten.Clear();
                }
            }

            return true;

        }

        [NotNull]
        private List<Wohnungskosten> GetUpdateList()
        {
            List<Wohnungskosten> myKosten = new List<Wohnungskosten>();
            myKosten.AddRange(_deletedKosten);
            // Reads List without a null check, so callers must check List first, as DataChanged
            // and SaveData do.
            List<Wohnungskosten> updates = List.Where(item => item.Original.EditState != EditState.Unchanged).Select(item => item.Original).ToList();
            myKosten.AddRange(updates);

            return myKosten;
        }


        /// <summary>
        /// Methode baut die Rücklagekosten für eine Wohnung auf.
        /// </summary>
        private void FillGrid()
        {
            // An Id of 0 means the flat has not been saved yet, so the grid is left empty.
            if (_wohnung != null && _wohnung.Id != 0)
            {
                List<Wohnungskosten> myKosten = new WohnungskostenManager(_database).SelectByWohnung(_wohnung.Id).FindAll(x => x?.Typ == EinnahmeArt.Rücklage);
                // Sort uses the comparison defined by Wohnungskosten itself.
                myKosten.Sort();
                List<KostenViewModel> myList = KostenViewModel.GetCollection(myKosten);
                List = new ObservableCollection<KostenViewModel>(myList);
            }
            else
            {
                List = new ObservableCollection<KostenViewModel>();
            }
        }
        
        private void FillRücklagen()
        {
            if (_wohnung != null && _wohnung.Id != 0)
            {
                // Throws if the flat's building cannot be found.
                Gebäude gebäude = new GebäudenManager(_database).Select(_wohnung.GebäudeId, false);
                if(gebäude == null) throw new NullReferenceException(nameof(gebäude));
                List<GebäudekontoViewModel> myKonten = GebäudekontoViewModel.GetList(new GebäudekontenManager(_database).SelectByGebäude(gebäude.Id,GebäudekontoTyp.Rücklage,true));
                Gebäudekonten = new ObservableCollection<GebäudekontoViewModel>(myKonten);
            }
            else
            {
                Gebäudekonten = new ObservableCollection<GebäudekontoViewModel>();
            }
        }
    }
}
