/*
 * Backs a dialog for editing Vorgangsart records and their ordered VorgangAktivität rows, and also
 * supplies display and edit wrappers for Vorgang records. DlgVorgangsartenViewModel loads every
 * Vorgangsart with its activities and wraps each one in a VorgangsartViewModel. Deletions and
 * additions are kept as EditState marks plus side lists of removed items. On save, these are
 * gathered into one change set and written in a single transaction, and then the grid is reloaded
 * from the database. VorgangViewModel resolves foreign ids into display labels once, while
 * VorgangViewModel2 writes each property straight through to its Vorgang and raises change
 * notifications.
 */
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lib.ViewModels.Vorgänge
{
    /// <summary>
    /// Dialog state: the observable grid of Vorgangsart wrappers, the current selection, and a list
    /// of removed rows. Together the grid and that list make up everything Speichern has to write.
    /// </summary>
    public class DlgVorgangsartenViewModel : BaseViewModel
    {
        private readonly Database _database;
        /// <summary>
        /// Holds wrappers that were removed from the grid but already existed in the database, with
        /// their Original marked Deleted. They have left Vorgangsarten, so this list is the only
        /// way GetChangeList still finds them. It is cleared only after a successful save.
        /// </summary>
        private readonly List<VorgangsartViewModel> _removedList;
        private ObservableCollection<VorgangsartViewModel> _vorgangsarten;
        private VorgangsartViewModel _vorgangsart;

        public DlgVorgangsartenViewModel()
        {
            _database = Global.Database;
            _removedList = new List<VorgangsartViewModel>();
            // Loaded once when the dialog is built; FillGrid does not reload it after a save.
            Aktivitätsarten = new AktivitätsartenManager(_database).SelectSortiert();
            FillGrid();
        }

        public ObservableCollection<VorgangsartViewModel> Vorgangsarten
        {
            get => _vorgangsarten;
            set
            {
                if (Equals(value, _vorgangsarten)) return;
                _vorgangsarten = value;
                OnPropertyChanged(nameof(Vorgangsarten));
            }
        }

        /// <summary>
        /// Computed from the selection, so the Vorgangsart setter raises its change notification by
        /// hand.
        /// </summary>
        public bool DeleteEnabled => Vorgangsart != null;
        
        public VorgangsartViewModel Vorgangsart
        {
            get => _vorgangsart;
            set
            {
                if (Equals(value, _vorgangsart)) return;
                _vorgangsart = value;
                OnPropertyChanged(nameof(Vorgangsart));
                OnPropertyChanged(nameof(DeleteEnabled));
            }
        }

        public List<Aktivitätsart> Aktivitätsarten { get; set; }

        /// <summary>
        /// Appends a new, empty Vorgangsart with no activities and selects it. When saving, DataOk
        /// checks its Bezeichnung like every other row.
        /// </summary>
        public VorgangsartViewModel AddItem()
        {
            var vorgangsartViewModel = new VorgangsartViewModel(new Vorgangsart(), new List<VorgangAktivität>());
            Vorgangsarten.Add(vorgangsartViewModel);
            Vorgangsart = vorgangsartViewModel;
            return vorgangsartViewModel;
        }

        public VorgangAktivität AddAktivität()
        {
            if (Vorgangsart == null) throw new System.ApplicationException("Wählen Sie eine Vorgangsart!");
            // New activities start with AktivitätsartId 1. OrderNr is not assigned here; the list
            // is renumbered only when an activity is moved.
            var vorgangAktivität = new VorgangAktivität {AktivitätsartId = 1};
            Vorgangsart.Aktivitäten.Add(vorgangAktivität);
            // Setting the selection also refreshes DeleteEnabled and the up/down state through the
            // Aktivität setter.
            Vorgangsart.Aktivität = vorgangAktivität;
            return vorgangAktivität;
        }

        public void DeleteItem()
        {
            if (Vorgangsart == null) throw new System.ApplicationException("Wählen Sie bitte eine Vorgangsart zum Löschen!");
            // IstLöschbar reports a blocked delete by throwing an ApplicationException, so the row
            // stays in the grid and the message reaches the caller.
            if (!IstLöschbar(Vorgangsart.Original)) return;
            var question = "Soll die Vorgangsart '" + Vorgangsart.Bezeichnung + "' wirklich gelöscht werden?";
            if (!AntwortIstPositiv(question, "Vorgangsart löschen")) return;

            // A row that was never stored is simply dropped. A stored row is marked Deleted and
            // parked in _removedList so the manager still receives it on save.
            if (Vorgangsart.Original.EditState != EditState.New)
            {
                Vorgangsart.Original.EditState = EditState.Deleted;
                _removedList.Add(Vorgangsart);
            }

            Vorgangsarten?.Remove(Vorgangsart);
        }

        public void DeleteAktivität()
        {
            if (Vorgangsart?.Aktivität == null) throw new System.ApplicationException("Wählen Sie bitte eine Aktivität zum Löschen!");
            // Removes the selected activity of the selected Vorgangsart, tracking it for deletion
            // if it was already stored.
            Vorgangsart.Delete();
        }

        /// <summary>
        /// Writes only when something changed. DataOk throws on invalid names instead of returning
        /// false, so an invalid grid aborts here. After the write, the grid is rebuilt from the
        /// database with fresh wrappers.
        /// </summary>
        public void Speichern()
        {
            var changeList = GetChangeList();
            if (changeList.Count > 0 && DataOk())
            {
                Speichern_(changeList);
                // Runs only after Speichern_ returns normally. If the write throws, the removed
                // rows stay listed, so a retry sends the deletions again.
                _removedList.Clear();
                FillGrid();
            }
        }

        /// <summary>
        /// Uses the same change set as Speichern but skips validation.
        /// </summary>
        public bool DataChanged() => GetChangeList().Count > 0;

        public void MoveAktivitätDown()
        {
            if (Vorgangsart?.Aktivität != null)
                Vorgangsart.MoveAktivitätDown();
        }

        public void MoveAktivitätUp()
        {
            if (Vorgangsart?.Aktivität != null)
                Vorgangsart.MoveAktivitätUp();
        }

        /// <summary>
        /// Writes the change set inside one transaction, one wrapper at a time: first the
        /// Vorgangsart itself when its EditState is not Unchanged, then its changed activities.
        /// </summary>
        private void Speichern_(List<VorgangsartViewModel> list)
        {
            Logger.Log("DlgVorgangsartenViewModel.Speichern()");
            Logger.IndentLevel++;
            try
            {
                _database.BeginTransaction();
                var manager = new VorgangsartenManager(_database);
                var aktivitäteManager = new VorgangAktivitätenManager(_database);
                foreach (var viewModel in list)
                {
                    if (viewModel.Original.EditState != EditState.Unchanged)
                        manager.Update(viewModel.Original);

                    // IdZuweisen runs after manager.Update and reads Original.Id at that moment.
                    // Any Id the update sets on Original therefore reaches every current activity
                    // before the activities are written.
                    if (viewModel.Original.EditState != EditState.Deleted)
                        viewModel.IdZuweisen(viewModel.Original.Id);

                    // This includes activities the wrapper removed earlier, even when the
                    // Vorgangsart itself is being deleted.
                    var aktivitäten = viewModel.GetChangedList();
                    if (aktivitäten.Count > 0)
                        aktivitäteManager.Update(aktivitäten);
                }

                _database.Commit();
            }
            catch
            {
                // Any failure undoes every write made so far in this save, then rethrows to the
                // caller.
                _database.Rollback();
                throw;
            }
            Logger.IndentLevel--;
            Logger.Log("DlgVorgangsartenViewModel.Speichern()-finisch");
        }

        /// <summary>
        /// Loads all Vorgangsarten in sorted order plus every VorgangAktivität, then lets GetList
        /// group the activities under their Vorgangsart. The collection is replaced, not refilled.
        /// </summary>
        private void FillGrid()
        {
            var alleVorgangsarten = new VorgangsartenManager(_database).SelectSortiert();
            var vorgangAktivitäten = new VorgangAktivitätenManager(_database).Select();
            
            var list = VorgangsartViewModel.GetList(alleVorgangsarten, vorgangAktivitäten);
            Vorgangsarten = new ObservableCollection<VorgangsartViewModel>(list);
        }

        /// <summary>
        /// Either throws or returns true. Names are compared exactly: "A", "B", "A" gives 2
        /// distinct against 3 rows and throws, while "a" and "A" count as different.
        /// </summary>
        private bool DataOk()
        {
            var all = Vorgangsarten.ToList();

            if (all.Exists(x => string.IsNullOrWhiteSpace(x.Bezeichnung)))
                throw new System.ApplicationException("Vorgangsarten dürfen nicht leere Bezeichnungen haben!");

            if (all.Where(x => x != null).Select(x => x.Bezeichnung).Distinct().Count() < all.Count)
                throw new System.ApplicationException("Alle Bezeichnungen müssen sich unterscheiden!");

            return true;
        }

        /// <summary>
        /// Removed rows come first, then grid rows whose own EditState or activity list reports a
        /// change.
        /// </summary>
        private List<VorgangsartViewModel> GetChangeList()
        {
            if (Vorgangsarten == null)
                throw new NullReferenceException(nameof(Vorgangsarten));

            var changeList = new List<VorgangsartViewModel>();
            changeList.AddRange(_removedList);
            changeList.AddRange(Vorgangsarten.ToList().FindAll(x => x != null && x.IsChanged()));
            return changeList;
        }

        /// <summary>
        /// New rows can always be removed. A stored row is blocked when it is a system entry or
        /// when any Vorgang in the database refers to its Id. The second check loads all Vorgänge
        /// and filters them in memory.
        /// </summary>
        private bool IstLöschbar(Vorgangsart vorgangsart)
        {
            if (vorgangsart.EditState != EditState.New)
            {
                if (vorgangsart.IstSystem)
                    throw new System.ApplicationException("Die Vorgangsart '" + vorgangsart.Bezeichnung +
                                                          "' ist eine System-Vorgangsart und kann nicht gelöscht werden!");

                var all = new VorgängeManager(_database).Select();
                var list = all.FindAll(x => x.VorgangsartId == vorgangsart.Id);
                if (list.Count > 0)
                    throw new System.ApplicationException("Die Vorgangsart '" + vorgangsart.Bezeichnung +
                                                          "' kann nicht gelöscht werden, da sie bereits mindestens einem Vorgang zugeordnet " +
                                                          "wurde. Bitte wählen Sie in den entsprechenden Vorgänge eine andere Vorgangsart aus " +
                                                          "und probieren Sie es dann erneut!");
            }

            return true;
        }
    }

    /// <summary>
    /// Wraps one Vorgangsart with its activity list, the selected activity, and a list of stored
    /// activities removed since loading. It keeps OrderNr in step with list position after moves
    /// and exposes the enabled state for the move buttons.
    /// </summary>
    public class VorgangsartViewModel : NotifyPropertyChange
    {
        private ObservableCollection<VorgangAktivität> _aktivitäten;
        private VorgangAktivität _aktivität;
        /// <summary>
        /// Stored activities removed from Aktivitäten, each marked Deleted. GetChangedList reports
        /// them so the manager can delete them.
        /// </summary>
        private readonly List<VorgangAktivität> _deletedList;
        private bool _upEnabled;
        private bool _downEnabled;

        public VorgangsartViewModel(Vorgangsart vorgangsart, List<VorgangAktivität> vorgangAktivitäten)
        {
            Original = vorgangsart;
            // The ObservableCollection copies the passed list, so later edits to Aktivitäten do
            // not touch the caller's list.
            Aktivitäten = new ObservableCollection<VorgangAktivität>(vorgangAktivitäten);
            _deletedList = new List<VorgangAktivität>();
        }

        /// <summary>
        /// New activities are only dropped from the list. Stored ones are also marked Deleted and
        /// kept for the next save.
        /// </summary>
        public void Delete()
        {
            if (Aktivität != null)
            {
                if (Aktivität.EditState != EditState.New)
                {
                    Aktivität.EditState = EditState.Deleted;
                    _deletedList.Add(Aktivität);
                }

                Aktivitäten.Remove(Aktivität);
            }
        }

        /// <summary>
        /// Sets the parent Id on every activity still in the list. Activities in _deletedList are
        /// left unchanged.
        /// </summary>
        public void IdZuweisen(int id)
        {
            foreach (var aktivität in Aktivitäten)
            {
                aktivität.VorgangsartId = id;
            }
        }

        public void MoveAktivitätUp()
        {
            MoveAktivität(false);
        }

        public void MoveAktivitätDown()
        {
            MoveAktivität(true);
        }

        public Vorgangsart Original { get; }

        /// <summary>
        /// Writes through to the wrapped Vorgangsart, which is what DataOk and the manager later
        /// read.
        /// </summary>
        public string Bezeichnung
        {
            get => Original.Bezeichnung;
            set
            {
                if (value == Original.Bezeichnung) return;
                Original.Bezeichnung = value;
                OnPropertyChanged(nameof(Bezeichnung));
            }
        }

        public bool IsEnabled => Original.IsEnabled;

        public ObservableCollection<VorgangAktivität> Aktivitäten
        {
            get => _aktivitäten;
            set
            {
                if (Equals(value, _aktivitäten)) return;
                _aktivitäten = value;
                OnPropertyChanged(nameof(Aktivitäten));
            }
        }

        public VorgangAktivität Aktivität
        {
            get => _aktivität;
            set
            {
                if (Equals(value, _aktivität)) return;
                _aktivität = value;
                OnPropertyChanged(nameof(Aktivität));
                OnPropertyChanged(nameof(DeleteEnabled));
                // The position of the new selection decides whether it can move up or down.
                SetMoveState();
            }
        }

        public bool DeleteEnabled => Aktivität != null;

        public bool UpEnabled
        {
            get => _upEnabled;
            set
            {
                if (value == _upEnabled) return;
                _upEnabled = value;
                OnPropertyChanged(nameof(UpEnabled));
            }
        }

        public bool DownEnabled
        {
            get => _downEnabled;
            set
            {
                if (value == _downEnabled) return;
                _downEnabled = value;
                OnPropertyChanged(nameof(DownEnabled));
            }
        }

        /// <summary>
        /// Builds one wrapper per Vorgangsart in the given order. Each wrapper gets the activities
        /// whose VorgangsartId matches its Id, sorted with the element type's default comparison.
        /// Activities that match no Vorgangsart are left out.
        /// </summary>
        public static List<VorgangsartViewModel> GetList(List<Vorgangsart> list, List<VorgangAktivität> vorgangAktivitäten)
        {
            var result = new List<VorgangsartViewModel>();
             
            foreach(var vorgangsart in list)
            {
                var aktivitäten = vorgangAktivitäten.FindAll(x => x.VorgangsartId == vorgangsart.Id);
                aktivitäten.Sort();
                result.Add(new VorgangsartViewModel(vorgangsart, aktivitäten));
            }

            return result;
        }

        /// <summary>
        /// Deleted activities first, then every listed activity not Unchanged, which includes new
        /// ones.
        /// </summary>
        public List<VorgangAktivität> GetChangedList()
        {
            var changeList = new List<VorgangAktivität>();
            changeList.AddRange(_deletedList);
            changeList.AddRange(Aktivitäten.ToList().FindAll(x => x.EditState != EditState.Unchanged));
            return changeList;
        }

        /// <summary>
        /// A wrapper counts as changed if the Vorgangsart itself or any of its activities needs
        /// writing.
        /// </summary>
        public bool IsChanged()
        {
            if (Original.EditState != EditState.Unchanged) return true;
            return GetChangedList().Count > 0;
        }

        /// <summary>
        /// Swaps the selected activity with its neighbour when one exists. For example, with three
        /// activities and index 1 selected, moving down calls Move(1, 2). The list is then
        /// renumbered 0, 1, 2 in its new order. At the last index, moving down does nothing.
        /// </summary>
        private void MoveAktivität(bool down)
        {
            if (Aktivität != null)
            {
                var index = Aktivitäten.IndexOf(Aktivität);
                if (down ? index < Aktivitäten.Count - 1 : index > 0)
                {
                    var neuIndex = down ? index + 1 : index - 1;
                    Aktivitäten.Move(index, neuIndex);
                    // Needed because Move does not go through the Aktivität setter, so the button
                    // state would otherwise be stale.
                    SetMoveState();
                    SetNewAktivitätenOrder();
                }
            }
        }

        /// <summary>
        /// Renumbers every activity from 0 by its current position, so OrderNr always matches the
        /// list order after a move.
        /// </summary>
        private void SetNewAktivitätenOrder()
        {
            var orderNr = 0;
            foreach(var aktivitäte in Aktivitäten)
                aktivitäte.OrderNr = orderNr++;
        }

        /// <summary>
        /// With no selection, both buttons are disabled. Otherwise, up needs a position above 0 and
        /// down needs one before the last.
        /// </summary>
        private void SetMoveState()
        {
            UpEnabled = Aktivität != null && Aktivitäten.IndexOf(Aktivität) > 0;
            DownEnabled = Aktivität != null && Aktivitäten.IndexOf(Aktivität) < Aktivitäten.Count - 1;
        }
    }

    /// <summary>
    /// Read-only row for a Vorgang list. The type, building, flat and contract labels are resolved
    /// once when the row is built and do not follow later changes.
    /// </summary>
    public class VorgangViewModel
    {
        public VorgangViewModel(Vorgang vorgang, string art, string gebäude, string wohnung, string vertrag)
        {
            Original = vorgang;
            Art = art;
            Gebäude = gebäude;
            Wohnung = wohnung;
            Vertrag = vertrag;
        }

        public Vorgang Original { get; }
        public string Bezeichnung => Original.Bezeichnung;
        public string Art { get; }
        public string Gebäude { get; }
        public string Wohnung { get; }
        public string Vertrag { get; }
        public DateTime? FälligAm => Original.FälligAm;
        public string Prio => Original.Priorität.ToString();
        public bool Erledigt => Original.ErledigtAm.HasValue;
        public bool IstTermin => Original.IstTermin;

        /// <summary>
        /// Resolves the labels for each Vorgang from the passed lists. The matching Vorgangsart and
        /// Gebäude must be present, because their properties are read directly from the Find
        /// result.
        /// </summary>
        public static List<VorgangViewModel> GetList(
            List<Vorgang> list, 
            List<Vorgangsart> vorgangsarten,
            List<Gebäude> gebäuden,
            List<Wohnung> wohnungen,
            List<Mieter> mieters,
            List<Eigentümer> eigentümers)
        {
            var viewModels = new List<VorgangViewModel>();

            foreach (var vorgang in list)
            {
                var art = vorgangsarten.Find(x => x.Id == vorgang.VorgangsartId);
                var gebäude = gebäuden.Find(x => x.Id == vorgang.GebäudeId);
                var wohnung = GetWohnungBezeichnung(vorgang.WohnungId, wohnungen);
                var vertrag = GetVertragBezeichnung(vorgang, mieters, eigentümers);
                viewModels.Add(new VorgangViewModel(vorgang, art.Bezeichnung, gebäude.BezeichnungMitNummer, wohnung, vertrag));
            }

            return viewModels;
        }

        /// <summary>
        /// Returns an empty string when the Vorgang has no WohnungId or the id matches no Wohnung
        /// in the list.
        /// </summary>
        private static string GetWohnungBezeichnung(int? wohnungId, List<Wohnung> wohnungen)
        {
            string wohnungsBezeichnung = "";
            if (wohnungId.HasValue)
            {
                var wohnung = wohnungen.Find(x => x.Id == wohnungId);
                if (wohnung != null)
                    wohnungsBezeichnung = wohnung.BezeichnungMitNummer;
            }

            return wohnungsBezeichnung;
        }

        /// <summary>
        /// A MieterId takes precedence: if both ids are set, only "Mieter: " and the tenant's
        /// Bezeichnung are returned. A Vorgang with neither id yields an empty string.
        /// </summary>
        private static string GetVertragBezeichnung(Vorgang vorgang, List<Mieter> mieters, List<Eigentümer> eigentümers)
        {
            if (vorgang.MieterId.HasValue)
            {
                var mieter = mieters.Find(x => x.Id == vorgang.MieterId);
                return "Mieter: " + mieter.Bezeichnung;
            }

            if (vorgang.EigentümerId.HasValue)
            {
                var eigentümer = eigentümers.Find(x => x.Id == vorgang.EigentümerId);
                return "Eigentümer: " + eigentümer.Bezeichnung;
            }

            return "";
        }
    }

    /// <summary>
    /// Editable wrapper around one Vorgang. Each setter skips equal values, writes to the wrapped
    /// object, and then raises its notification.
    /// </summary>
    public class VorgangViewModel2 : NotifyPropertyChange
    {
        public VorgangViewModel2(Vorgang vorgang)
        {
            Original = vorgang;
        }

        public Vorgang Original { get; }

        public int VorgangsartId
        {
            get => Original.VorgangsartId;
            set
            {
                if (value == Original.VorgangsartId) return;
                Original.VorgangsartId = value;
                OnPropertyChanged(nameof(VorgangsartId));
            }
        }

        public int GebäudeId
        {
            get => Original.GebäudeId;
            set
            {
                if (value == Original.GebäudeId) return;
                Original.GebäudeId = value;
                OnPropertyChanged(nameof(GebäudeId));
            }
        }

        public int? WohnungId
        {
            get => Original.WohnungId;
            set
            {
                if (value == Original.WohnungId) return;
                Original.WohnungId = value;
                OnPropertyChanged(nameof(WohnungId));
            }
        }

        public string Bezeichnung
        {
            get => Original.Bezeichnung;
            set
            {
                if (value == Original.Bezeichnung) return;
                Original.Bezeichnung = value;
                OnPropertyChanged(nameof(Bezeichnung));
            }
        }

        public string Beschreibung
        {
            get => Original.Beschreibung;
            set
            {
                if (value == Original.Beschreibung) return;
                Original.Beschreibung = value;
                OnPropertyChanged(nameof(Beschreibung));
            }
        }

        /// <summary>
        /// Exposes the VorgangPrio enum as its integer value. Any integer is cast back without a
        /// range check.
        /// </summary>
        public int Priorität
        {
            get => (int)Original.Priorität;
            set
            {
                if (value == (int)Original.Priorität) return;
                Original.Priorität = (VorgangPrio)value;
                OnPropertyChanged(nameof(Priorität));
            }
        }

        public DateTime? FälligAm
        {
            get => Original.FälligAm;
            set
            {
                if (Equals(value, Original.FälligAm)) return;
                Original.FälligAm = value;
                OnPropertyChanged(nameof(FälligAm));
            }
        }

        public bool Termin
        {
            get => Original.IstTermin;
            set
            {
                if (value == Original.IstTermin) return;
                Original.IstTermin = value;
                OnPropertyChanged(nameof(Termin));
            }
        }

        /// <summary>
        /// Setting true stores today's date with no time part. Setting false clears it. Setting
        /// true when the date is already set keeps the existing date because of the early return.
        /// </summary>
        public bool IstErledigt
        {
            get => Original.ErledigtAm.HasValue;
            set
            {
                if (value == Original.ErledigtAm.HasValue) return;

                if (value)
                    Original.ErledigtAm = DateTime.Today;
                else
                    Original.ErledigtAm = null;

                OnPropertyChanged(nameof(IstErledigt));
            }
        }

        /// <summary>
        /// One wrapper per Vorgang, in the same order as the input list.
        /// </summary>
        public static List<VorgangViewModel2> GetList(List<Vorgang> vorgänge)
        {
            var viewModels = new List<VorgangViewModel2>();
            foreach (var vorgang in vorgänge)
            {
                viewModels.Add(new VorgangViewModel2(vorgang));
            }
            return viewModels;
        }
    }
}
