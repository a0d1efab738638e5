/*
 * A view model for a dialog that lists mail-merge templates ("Vorlagen") from a database and
 * filters them by active flag, letter type, recipient group and a quick-search text. All templates
 * are loaded once into _alleVorlagen, and every filter change rebuilds the visible Vorlagen
 * collection from that list through GetFilteredData. Edits to the selected template are saved just
 * before the selection moves to another one. Static manager events keep the list current when
 * records change elsewhere. The _interneÄnderung flag stops this instance from reacting to the
 * saves and deletes it makes itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Lib.Manager.Serienbriefe;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model.Serienbirefe;
using Lib.Reports.Serienbriefe;

namespace Lib.ViewModels.Serienbriefe
{
    public class DlgEigeneSerienbriefeViewModel : BaseViewModel
    {
        /// <summary>
        /// True while this instance itself saves or deletes a template. While it is set,
        /// VorlageVorDemChange skips the save-before-switch step and the VorlagenManager event
        /// handlers ignore their notifications.
        /// </summary>
        private bool _interneÄnderung;

        #region Databases
        #region Database
        /// <summary>
        /// Obtained in the constructor and disposed in Dispose. Every manager this class creates is
        /// given this same instance, so Löschen's transaction covers the manager update it makes.
        /// </summary>
        [NotNull]
        private readonly Database _database;
        [NotNull]
        public Database Database { get { return _database; } }
        #endregion

        /// <summary>
        /// The order matters: EmptyFilter reads BriefartenMitAlle[0], and GetFilteredData needs
        /// _alleVorlagen to be non-null, so both lists must be filled first.
        /// </summary>
        public void RefreshData()
        {
            FillBriefarten();
            FillVorlagen();
            EmptyFilter();
        }
        #endregion

        #region Vorlagen
        #region Vorlagen
        private ObservableCollection<VorlageViewModel> _vorlagen;
        public ObservableCollection<VorlageViewModel> Vorlagen
        {
            get { return _vorlagen; }
            set
            {
                if (Equals(value, _vorlagen)) return;
                _vorlagen = value;
                OnPropertyChanged("Vorlagen");
            }
        }
        #endregion

        #region Vorlage
        private VorlageViewModel _vorlage;

        public VorlageViewModel Vorlage
        {
            get { return _vorlage; }
            set
            {
                if (Equals(value, _vorlage)) return;
                // Runs before _vorlage is reassigned, so VorlageVorDemChange still sees the
                // outgoing selection and can store its pending edits.
                VorlageVorDemChange();
                _vorlage = value;
                OnPropertyChanged("Vorlage");
                // VorlageAusgewählt is computed from Vorlage, so its change has to be raised here
                // by hand.
                OnPropertyChanged("VorlageAusgewählt");
            }
        }
        #endregion

        public bool VorlageAusgewählt { get{return Vorlage != null;} }
        #endregion

        public void Löschen()
        {
            Logger.Log("DlgEigeneSerienbriefeViewModel.Löschen()");
            Logger.IndentLevel++;

            if (Vorlage == null) throw new ApplicationException("Wählen Sie bitte eine Vorlage zum löschen!");

            // Keeps its own reference because removing the item from Vorlagen may cause the
            // selection to be changed.
            VorlageViewModel vvm = Vorlage;
            if (AntwortIstPositiv(string.Format("Soll die ausgewählte Vorlage '{0}' wirklich gelöscht werden?", vvm.Original), "Vorlage löschen"))
            {
                try
                {
                    // Set before anything is removed. Any Vorlage setter call during the delete
                    // then skips the save-before-switch, and manager notifications raised
                    // meanwhile are ignored.
                    _interneÄnderung = true;
                    _database.BeginTransaction();
                    // The file name is taken only when the template has a file on disk. Otherwise
                    // the file step further down is skipped.
                    string dateiname = vvm.Original.DateiVorhanden ? vvm.Dateiname : null;
                    if (Vorlagen == null) throw new NullReferenceException("Vorlagen");
                    int i = Vorlagen.IndexOf(Vorlage);
                    Vorlagen.RemoveAt(i);
                    _alleVorlagen.Remove(vvm.Original);
                    // Id 0 marks a template that was never stored, so it only has to leave the
                    // in-memory lists.
                    if (vvm.Id != 0)
                    {
                        vvm.Original.EditState = EditState.Deleted;
                        new VorlagenManager(_database).Update(vvm.Original);
                    }
                    // The database update comes before the file delete. A missing file, or a
                    // failing File.Delete, throws into the catch block, which rolls the
                    // transaction back.
                    if (!string.IsNullOrEmpty(dateiname))
                    {
                        string path = Path.Combine(VorlagenManager.GetEigeneSerienbriefeVerzeichnis(), dateiname);
                        if (!File.Exists(path))
                        {
                            throw new ApplicationException("Die Datei '" + path + "' existiert nicht!");
                        }
                        File.Delete(path);
                    }
                    _database.Commit();
                }
                catch
                {
                    _database.Rollback();
                    throw;
                }
                finally
                {
                    _interneÄnderung = false;
                    Logger.IndentLevel--;
                    Logger.Log("DlgEigeneSerienbriefeViewModel.Löschen()-finisch");
                }
            }
        }

        #region OnUnloaded
        public void Dispose()
        {
            // The manager events are static, so the subscriptions keep this instance attached
            // until they are removed. Detaching comes before the database is disposed so that no
            // handler runs against a closed database.
            RemoveEvents();
            _database.Dispose();
        }
        #endregion

        #region Events
        private void AddEvents()
        {
            BriefartenManager.Inserted += BriefartenManager_Inserted;
            BriefartenManager.Deleted += BriefartenManager_Deleted;
            BriefartenManager.Updated += BriefartenManager_Updated;
            VorlagenManager.Inserted += VorlagenManager_Inserted;
            VorlagenManager.Updated += VorlagenManager_Updated;
            VorlagenManager.Deleted += VorlagenManager_Deleted;
            VorlageViewModel.BezeichnungChange += BezeichnungChange;
        }

        private void RemoveEvents()
        {
            BriefartenManager.Inserted -= BriefartenManager_Inserted;
            BriefartenManager.Deleted -= BriefartenManager_Deleted;
            BriefartenManager.Updated -= BriefartenManager_Updated;
            VorlagenManager.Inserted -= VorlagenManager_Inserted;
            VorlagenManager.Updated -= VorlagenManager_Updated;
            VorlagenManager.Deleted -= VorlagenManager_Deleted;
            // BezeichnungChange is attached in AddEvents and detached here.
            VorlageViewModel.BezeichnungChange -= BezeichnungChange;
        }

        private void BriefartenManager_Updated(object sender, EventArgs e)
        {
            // Briefarten and BriefartenMitAlle hold the same Briefart objects, because
            // FillBriefarten builds both from one list. Copying the fields onto the existing
            // instance updates both lists and the selected Briefart without replacing any
            // reference.
            Briefart briefart = sender as Briefart;
            if (briefart != null)
            {
                if (Briefarten == null)
                {
                    throw new NullReferenceException("Briefarten");
                }
                Briefart b = Briefarten.FirstOrDefault(x => x != null && x.Id == briefart.Id);
                if (b != null)
                {
                    b.Bezeichnung = briefart.Bezeichnung;
                    b.Beschreibung = briefart.Beschreibung;
                }
            }
        }

        private void BriefartenManager_Deleted(object sender, EventArgs e)
        {
            Briefart briefart = sender as Briefart;
            if (briefart != null)
            {
                if (Briefarten == null)
                {
                    throw new NullReferenceException("Briefarten");
                }
                if (BriefartenMitAlle == null)
                {
                    throw new NullReferenceException("BriefartenMitAlle");
                }
                // The object found is the shared instance, so the same reference can be removed
                // from both collections. The "<Alle>" entry exists only in BriefartenMitAlle.
                Briefart b = Briefarten.FirstOrDefault(x => x != null && x.Id == briefart.Id);
                if (b != null)
                {
                    Briefarten.Remove(b);
                    BriefartenMitAlle.Remove(b);
                }
            }
        }

        private void BriefartenManager_Inserted(object sender, EventArgs e)
        {
            Briefart briefart = sender as Briefart;
            if (briefart != null)
            {
                if (Briefarten == null)
                {
                    throw new NullReferenceException("Briefarten");
                }
                // Appending keeps the "<Alle>" entry at index 0 of BriefartenMitAlle, which
                // EmptyFilter relies on.
                Briefarten.Add(briefart);
                if (BriefartenMitAlle == null)
                {
                    throw new NullReferenceException("Briefarten");
                }
                BriefartenMitAlle.Add(briefart);
            }
        }

        private void BezeichnungChange(object sender, [NotNull] VorlageChangeEventArgs e)
        {
            // An empty or null name is refused by setting Cancel on the event arguments. The error
            // goes to OnException instead of being thrown inside the event.
            if (string.IsNullOrEmpty(e.NewBezeichnung))
            {
                e.Cancel = true;
                ApplicationException ex= new ApplicationException("Die Bezeichnung darf nicht leer sein!");
                OnException(ex);
            }
        }

        private void VorlagenManager_Deleted(object sender, EventArgs e)
        {
            Logger.Log("DlgEigeneSerienbriefeViewModel.VorlagenManager_Deleted()");
            Logger.IndentLevel++;
            if(!_interneÄnderung)
            {
                Vorlage vorlage = sender as Vorlage;
                if (vorlage != null)
                {
                    if (Vorlagen == null)
                    {
                        throw new NullReferenceException("Vorlagen");
                    }
                    // Only the visible, filtered list is searched, and _alleVorlagen is left
                    // unchanged here.
                    VorlageViewModel vvm = Vorlagen.FirstOrDefault(x => x != null && x.Id == vorlage.Id);
                    if (vvm != null)
                    {
                        Vorlagen.Remove(vvm);
                    }
                }
            }
            Logger.IndentLevel--;
            Logger.Log("DlgEigeneSerienbriefeViewModel.VorlagenManager_Deleted()-finisch");
        }

        private void VorlagenManager_Updated(object sender, EventArgs e)
        {
            Logger.Log("DlgEigeneSerienbriefeViewModel.VorlagenManager_Updated()");
            Logger.IndentLevel++;
            if (!_interneÄnderung)
            {
                Vorlage vorlage = sender as Vorlage;
                if (vorlage != null)
                {
                    if (Vorlagen == null)
                    {
                        throw new NullReferenceException("Vorlagen");
                    }
                    VorlageViewModel vvm = Vorlagen.FirstOrDefault(x => x != null && x.Id == vorlage.Id);
                    if (vvm != null)
                    {
                        // The old entry's EditState is reset and the whole view model is replaced.
                        // The replacement wraps the sender object, so DateiVorhanden is copied
                        // over from the old entry to keep its file flag.
                        vvm.Original.EditState = EditState.Unchanged;
                        int i = Vorlagen.IndexOf(vvm);
                        vorlage.DateiVorhanden = vvm.Original.DateiVorhanden;
                        // Assigning by index raises a replace notification on the
                        // ObservableCollection, so bound views redraw that row.
                        Vorlagen[i] = new VorlageViewModel(vorlage);
                    }
                }
            }
            Logger.IndentLevel--;
            Logger.Log("DlgEigeneSerienbriefeViewModel.VorlagenManager_Updated()-finisch");
        }

        private void VorlagenManager_Inserted(object sender, EventArgs e)
        {
            Logger.Log("DlgEigeneSerienbriefeViewModel.VorlagenManager_Inserted()");
            Logger.IndentLevel++;
            if(!_interneÄnderung)
            {
                Vorlage vorlage = sender as Vorlage;
                if (vorlage != null)
                {
                    VorlagenManager vm = new VorlagenManager(_database);
                    // The full list is reloaded with file information, and the entry is looked up
                    // by the inserted record's Id. If that Id is not found, nothing changes.
                    Vorlage vorlage2 = vm.SelectMitDateien().Find(x => x != null && x.Id == vorlage.Id);
                    if (vorlage2 != null)
                    {
                        VorlageViewModel vvm = new VorlageViewModel(vorlage2);
                        if (Vorlagen == null)
                        {
                            throw new NullReferenceException("Vorlagen");
                        }
                        // The match is by Dateiname, not by Id. A locally added template still has
                        // Id 0 until it is stored, so matching by file name lets the stored record
                        // replace that unsaved entry instead of appearing twice.
                        int j = _alleVorlagen.FindIndex(x => x != null && x.Dateiname == vorlage.Dateiname);
                        if (j >= 0) _alleVorlagen[j] = vorlage2; else _alleVorlagen.Add(vorlage2);
                        VorlageViewModel vvm2 = Vorlagen.FirstOrDefault(x => x != null && x.Dateiname == vorlage.Dateiname);
                        if (vvm2 != null)
                        {
                            int i = Vorlagen.IndexOf(vvm2);
                            vvm2.Original.EditState = EditState.Unchanged;
                            // The replacement is built from the reloaded vorlage2, so the file
                            // information from the reload is kept here.
                            Vorlagen[i] = vvm;
                        }
                        else
                        {
                            // With no matching file name in the visible list, the new entry is
                            // appended even if it does not pass the current filters.
                            Vorlagen.Add(vvm);
                        }
                    }
                }
            }
            Logger.IndentLevel--;
            Logger.Log("DlgEigeneSerienbriefeViewModel.VorlagenManager_Inserted-finisch");
        }
        #endregion

        #region Filtern

        #region EmptyFilter
        public void EmptyFilter()
        {
            Logger.Log("DlgEigeneSerienbriefeViewModel.EmptyFilter()");
            Logger.IndentLevel++;
            // While this flag is set, each filter setter below skips its own rebuild. For example,
            // resetting all four filters costs one SetFilteredData call at the end instead of up
            // to four.
            _beiFilterChangingProgrammatically = true;
            NurAktiveAnzeigen = false;
            if (BriefartenMitAlle == null)
            {
                throw new NullReferenceException("BriefartenMitAlle");
            }
            // Index 0 is the "<Alle>" placeholder with Id 0 added by FillBriefarten, which
            // GetFilteredData treats as no letter-type filter.
            Briefart = BriefartenMitAlle[0];

            #region Empfängerkreis
            Empfängerkreis = EmpfängerkreisAlle.Alle;
            #endregion

            Schnellsuche = null;
            _beiFilterChangingProgrammatically = false;
            SetFilteredData();
            Logger.IndentLevel--;
            Logger.Log("DlgEigeneSerienbriefeViewModel.EmptyFilter()-finisch");
        }
        #endregion

        #region SaveData
        /// <summary>
        /// Only templates in the visible, filtered list are considered, because GetChangeList reads
        /// Vorlagen. Entries hidden by the filter are not saved here.
        /// </summary>
        public void SaveData()
        {
            Logger.Log("DlgEigeneSerienbriefeViewModel.SaveData()");
            Logger.IndentLevel++;
            List<Vorlage> l = GetChangeList();
            if (l.Count > 0)
            {
                foreach (Vorlage v in l)
                {
                    // Id 0 means the record was never stored, so it is marked New before the batch
                    // update.
                    if (v.Id == 0)
                    {
                        v.EditState = EditState.New;
                    }
                }
                new VorlagenManager(_database).Update(l);
            }
            Logger.IndentLevel--;
            Logger.Log("DlgEigeneSerienbriefeViewModel.SaveData()-finisch");
        }

        public bool DataChanged()
        {
            return GetChangeList().Count > 0;
        }

        [NotNull]
        private List<Vorlage> GetChangeList()
        {
            if (Vorlagen == null) throw new NullReferenceException("Vorlagen");
            // Collects the underlying Vorlage of every visible entry whose EditState is anything
            // other than Unchanged. DataChanged and SaveData both depend on this list.
            return Vorlagen.ToList().FindAll(x => x != null && x.Original.EditState != EditState.Unchanged).Select(x => x.Original).ToList();
        }
        #endregion

        #region Briefarten
        private ObservableCollection<Briefart> _briefarten;
        public ObservableCollection<Briefart> Briefarten
        {
            get { return _briefarten; }
            set
            {
                if (Equals(value, _briefarten)) return;
                _briefarten = value;
                OnPropertyChanged("Briefarten");
            }
        }
        #endregion

        #region NurAktiveAnzeigen
        private bool _nurAktiveAnzeigen;

        public bool NurAktiveAnzeigen
        {
            get { return _nurAktiveAnzeigen; }
            set
            {
                // The filter setters return early when the value is unchanged, so FilterChanged
                // runs only on a real change.
                if (value == _nurAktiveAnzeigen) return;
                _nurAktiveAnzeigen = value;
                OnPropertyChanged("NurAktiveAnzeigen");
                FilterChanged();
            }
        }
        #endregion

        #region BriefartenMitAlle
        private ObservableCollection<Briefart> _briefartenMitAlle;

        public ObservableCollection<Briefart> BriefartenMitAlle
        {
            get { return _briefartenMitAlle; }
            set
            {
                if (Equals(value, _briefartenMitAlle)) return;
                _briefartenMitAlle = value;
                OnPropertyChanged("BriefartenMitAlle");
            }
        }
        #endregion

        #region Briefart
        [CanBeNull]
        private Briefart _briefart;

        [CanBeNull]
        public Briefart Briefart
        {
            get { return _briefart; }
            set
            {
                if (Equals(value, _briefart)) return;
                _briefart = value;
                OnPropertyChanged("Briefart");
                FilterChanged();
            }
        }
        #endregion

        #region Empfängerkreis
        private EmpfängerkreisAlle _empfängerkreis;

        public EmpfängerkreisAlle Empfängerkreis
        {
            get { return _empfängerkreis; }
            set
            {
                if (value == _empfängerkreis) return;
                _empfängerkreis = value;
                OnPropertyChanged("Empfängerkreis");
                FilterChanged();
            }
        }
        #endregion

        #region Schnellsuche
        private string _schnellsuche;

        public string Schnellsuche
        {
            get { return _schnellsuche; }
            set
            {
                if (value == _schnellsuche) return;
                _schnellsuche = value;
                OnPropertyChanged("Schnellsuche");
                FilterChanged();
            }
        }
        #endregion

        #region SetFilteredData
        private void SetFilteredData()
        {
            Logger.Log("DlgEigeneSerienbriefeViewModel.SetFilteredData()");
            Logger.IndentLevel++;
            // A new collection replaces the old one rather than being edited in place. The
            // Vorlagen setter therefore raises PropertyChanged, and anyone still holding the
            // previous collection sees no later changes.
            Vorlagen = new ObservableCollection<VorlageViewModel>(GetFilteredData());
            Logger.IndentLevel--;
            Logger.Log("DlgEigeneSerienbriefeViewModel.SetFilteredData()-finisch");
        }
        #endregion

        #region GetFilteredData
        [NotNull]
        private List<VorlageViewModel> GetFilteredData()
        {
            Logger.Log("DlgEigeneSerienbriefeViewModel.GetFilteredData()");
            Logger.IndentLevel++;
            List<Vorlage> l = new List<Vorlage>();
            if (_alleVorlagen == null)
            {
                throw new NullReferenceException("_alleVorlagen");
            }
            // Works on a copy, so the FindAll steps below narrow the result without touching
            // _alleVorlagen.
            l.AddRange(_alleVorlagen);

            #region NurAktiveAnzeigen
            if (NurAktiveAnzeigen)
            {
                l = l.FindAll(x => x != null && x.Aktiv);
            }
            #endregion

            #region Briefart
            // A null Briefart or Id 0 (the "<Alle>" entry) applies no letter-type filter.
            if (Briefart != null && Briefart.Id != 0)
            {
                l = l.FindAll(x => x != null && x.BriefartId == Briefart.Id);
            }
            #endregion

            #region Empfängerkreis
            if (Empfängerkreis != EmpfängerkreisAlle.Alle)
            {
                // The two enum types are compared by their integer values, and
                // EmpfängerkreisAlle.Alle turns this filter off.
                l = l.FindAll(x => x != null && (int)x.EmpfängerkreisId == (int)Empfängerkreis);
            }
            #endregion

            #region Schnellsuche
            if (!string.IsNullOrEmpty(Schnellsuche))
            {
                // The search is case-insensitive and matches a substring in any of three fields.
                // For example, "Mahn" becomes "mahn" and matches a Bezeichnung of "Mahnung 1" or a
                // Dateiname of "mahnung.docx". A null or empty search string skips this step.
                string such = Schnellsuche.ToLower();
                l = l.FindAll(x => x != null && (x.Bezeichnung != null && x.Bezeichnung.ToLower().Contains(such) ||
                    x.Dateiname != null && x.Dateiname.ToLower().Contains(such) ||
                    x.Beschreibung != null && x.Beschreibung.ToLower().Contains(such)));
            }
            #endregion

            List<VorlageViewModel> r = VorlageViewModel.GetList(l);
            Logger.IndentLevel--;
            Logger.Log("DlgEigeneSerienbriefeViewModel.GetFilteredData()-finisch");
            return r;
        }
        #endregion

        #region FilterChanged
        private bool _beiFilterChangingProgrammatically;

        private void FilterChanged()
        {
            Logger.Log("DlgEigeneSerienbriefeViewModel.FilterChanged()");
            Logger.IndentLevel++;
            // Set only by EmptyFilter while it resets several filters at once.
            if (!_beiFilterChangingProgrammatically)
            {
                SetFilteredData();
            }
            Logger.IndentLevel--;
            Logger.Log("DlgEigeneSerienbriefeViewModel.FilterChanged()-finisch");
        }
        #endregion

        #region VorlageVorDemChange
        private void VorlageVorDemChange()
        {
            // Skipped during this instance's own saves and deletes, so an internal change to the
            // selection triggers no nested save.
            if (!_interneÄnderung)
            {
                VorlageVorDemChange_();
            }
        }

        private void VorlageVorDemChange_()
        {
            Logger.Log("DlgEigeneSerienbriefeViewModel.VorlageVorDemChange_()");
            Logger.IndentLevel++;
            _interneÄnderung = true;
            try
            {
                if (_vorlage != null)
                {
                    // Only an outgoing selection with pending edits is written. An unchanged
                    // template costs no database call.
                    if (_vorlage.Original.EditState != EditState.Unchanged)
                    {
                        Vorlage v = _vorlage.Original;
                        // The Id-0 check is kept in b because the update may assign an Id. The
                        // check decides both the New state before the update and the IstGrün
                        // refresh after it.
                        bool b = v.Id == 0;
                        if (b)
                        {
                            v.EditState = EditState.New;
                        }
                        new VorlagenManager(_database).Update(v);
                        if (b)
                        {
                            _vorlage.PropertyChangedCall("IstGrün");
                        }
                        // Once stored, the template counts as clean, so GetChangeList no longer
                        // returns it.
                        v.EditState = EditState.Unchanged;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported rather than rethrown. The setter then still assigns the new
                // selection even if saving the old one failed.
                OnException(ex);
            }
            finally
            {
                _interneÄnderung = false;
                Logger.IndentLevel--;
                Logger.Log("DlgEigeneSerienbriefeViewModel.VorlageVorDemChange()-finisch");
            }
        }
        #endregion

        #region FillBriefarten
        private void FillBriefarten()
        {
            Logger.Log("DlgEigeneSerienbriefeViewModel.FillBriefarten()");
            Logger.IndentLevel++;
            // Both collections below are built from this one list l and therefore share the same
            // Briefart objects.
            List<Briefart> l = new BriefartenManager(_database).Select();
            Briefarten = new ObservableCollection<Briefart>(l);
            List<Briefart> al = new List<Briefart>();
            // The placeholder has Id 0, so it never equals a stored Briefart's Id and is always at
            // index 0.
            al.Add(new Briefart{Id = 0, Bezeichnung = "<Alle>"});
            al.AddRange(l);
            BriefartenMitAlle = new ObservableCollection<Briefart>(al);
            Logger.IndentLevel--;
            Logger.Log("DlgEigeneSerienbriefeViewModel.FillBriefarten()-finisch");
        }
        #endregion

        private void FillVorlagen()
        {
            // Holds every template, unfiltered. It is the source that each filter pass copies
            // from.
            _alleVorlagen = new VorlagenManager(_database).SelectMitDateien();
        }
        private List<Vorlage> _alleVorlagen;

        public DlgEigeneSerienbriefeViewModel()
        {
            // Loading must happen only after the database is assigned and ImportHelper.DoWork has
            // run on it. Events are attached before RefreshData, so changes raised during the load
            // are already handled.
            _database = DatabaseFactory.GetVorlagenDatabase();
            ImportHelper.DoWork(_database);
            AddEvents();

            RefreshData();
        }

        /// <summary>
        /// Setzt die Vorlage anhand der uebergebenen Id
        /// </summary>
        /// <param name="id">Die Id der Vorlage</param>
        public bool SelectVorlage(int id)
        {
            // Only the currently filtered list is searched. The method returns false when no
            // visible entry has the Id, even if the template exists but is hidden by a filter. On
            // success, the Vorlage setter first saves any pending edits of the previous selection.
            if (Vorlagen == null)
            {
                throw new NullReferenceException("Vorlagen");
            }
            VorlageViewModel v = Vorlagen.FirstOrDefault(x => x != null && x.Id == id);
            if (v != null)
            {
                Vorlage = v;
                return true;
            }
            return false;
        }

        #endregion
    }
}
