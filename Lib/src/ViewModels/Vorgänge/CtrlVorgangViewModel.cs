/*
 * Edits one Vorgang together with its ordered Aktivitäten and its Beteiligten, and cascades a
 * Gebäude → Wohnung → Konto selection that adds an automatic Beteiligte entry for the chosen
 * Konto. LoadData builds the view model. The Vorgang setter then reloads activities and addresses
 * and keeps copies of them, and DataChanged and SaveData compare against those copies to find
 * edits and removals. SaveData writes the Vorgang, the changed activities and the changed address
 * links in one database transaction and rolls back on any exception. Static manager events refresh
 * the lookup lists, so Dispose must be called to detach them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Manager;
using Lib.Model;
using System.Collections.ObjectModel;
using Lib.DB;
using Lib.Enums;
using Lib.Extensions;
using Lib.ViewModels.frmBooking;

namespace Lib.ViewModels.Vorgänge
{
    public class CtrlVorgangViewModel : BaseViewModel
    {
        private readonly Database _database;
        /// <summary>
        /// Loaded once in the constructor and attached to each Wohnung in GetWohnungen; no event
        /// handler here reloads these lists.
        /// </summary>
        private readonly List<Mieter> _mieters;
        private readonly List<Eigentümer> _eigentümers;
        /// <summary>
        /// Every address from the database. Beteiligten entries are built from it and AddAdresse
        /// looks ids up in it; it is reloaded when AdressenManager reports a finished update.
        /// </summary>
        private List<Adresse> _adressenAll;
        /// <summary>
        /// Set when an activity is moved up or down. It counts as a change in DataChanged and makes
        /// SaveData renumber OrderNr; only LoadData resets it.
        /// </summary>
        private bool _aktivitätMoved;
        private bool _ribbonVisible;
        private VorgangViewModel2 _vorgang;
        private ObservableCollection<Vorgangsart> _vorgangsarten;
        private ObservableCollection<Aktivitätsart> _aktivitätsarten;
        private ObservableCollection<AktivitätViewModel> _aktivitäten;
        private AktivitätViewModel _aktivität;
        private ObservableCollection<BeteiligteViewModel> _beteiligten;
        private BeteiligteViewModel _beteiligte;
        private ObservableCollection<Gebäude> _gebäuden;
        private Gebäude _gebäude;
        private ObservableCollection<Wohnung> _wohnungen;
        private Wohnung _wohnung;
        private ObservableCollection<Konto> _konten;
        private Konto _konto;
        /// <summary>
        /// Id of the Vorgangsart selected before the latest change; AktivitätenGeändert compares
        /// the current activities with that type's template.
        /// </summary>
        private int? _lastVorgangsartId;
        /// <summary>
        /// True only while VorgangKopieren swaps in the copy, so that VorgangsartChanged does not
        /// replace the copied activities.
        /// </summary>
        private bool _kopieErstellung;
        /// <summary>
        /// Activities as loaded for the current Vorgang; any of them missing from Aktivitäten at
        /// save time is written as deleted.
        /// </summary>
        private List<Aktivität> _originalAktivitäten;
        /// <summary>
        /// Address links of the current Vorgang as loaded; they play the same role for Beteiligten
        /// as _originalAktivitäten does for activities.
        /// </summary>
        private List<VorgangAdresse> _originalVorgangAdressen;
        private Vorgangsart _vorgangsart;
        private VorgangTabs _selectedTab;
        private bool _upEnabled;
        private bool _downEnabled;
        private ObservableCollection<Rolle> _rollen;

        /// <summary>
        /// Only the lookup lists are filled here. Gebäuden is assigned without selecting a Gebäude,
        /// so no Wohnung or Konto cascade runs, and Aktivitäten and Beteiligten stay null until a
        /// Vorgang is set.
        /// </summary>
        public CtrlVorgangViewModel()
        {
            _database = Global.Database;
            Prioritäten = GetPrioritäten();
            Vorgangsarten = GetVorgangsarten();
            Aktivitätsarten = GetAktivitätsarten();
            Gebäuden = GetGebäuden();
            FillRollen();
            _mieters = new MieterManager(_database).SelectKomplett(); 
            _eigentümers = new EigentümerManager(_database).SelectKomplett(); 
            _adressenAll = new AdressenManager(_database).Select(false);
            AddEvents();
        }

        /// <summary>
        /// The manager events are reached through their type, so they are static and keep a
        /// reference to this instance until RemoveEvents runs.
        /// </summary>
        private void AddEvents()
        {
            VorgangsartenManager.UpdateTransactionBeendet += VorgangsartenManager_UpdateTransactionBeendet;
            AktivitätsartenManager.UpdateTransactionBeendet += AktivitätsartenManager_UpdateTransactionBeendet;
            AdressenManager.UpdateTransactionBeendet += AdressenManager_UpdateTransactionBeendet;
            RollenManager.UpdateTransactionBeendet += RollenManager_UpdateTransactionBeendet;
        }

        private void RemoveEvents()
        {
            VorgangsartenManager.UpdateTransactionBeendet -= VorgangsartenManager_UpdateTransactionBeendet;
            AktivitätsartenManager.UpdateTransactionBeendet -= AktivitätsartenManager_UpdateTransactionBeendet;
            AdressenManager.UpdateTransactionBeendet -= AdressenManager_UpdateTransactionBeendet;
            RollenManager.UpdateTransactionBeendet -= RollenManager_UpdateTransactionBeendet;
        }
        
        #region Ereignishandler
        private void RollenManager_UpdateTransactionBeendet(object sender, EventArgs e)
        {
            FillRollen();
        }

        private void AdressenManager_UpdateTransactionBeendet(object sender, EventArgs e)
        {
            // The address cache is reloaded first because GetBeteiligten builds entries from it.
            // Only the user-added links are passed on; GetBeteiligten adds the automatic entry
            // again from the current Konto.
            _adressenAll = new AdressenManager(_database).Select(false);
            Beteiligten = GetBeteiligten(GetAktuelleVorgangAdressen());
        }

        private void AktivitätsartenManager_UpdateTransactionBeendet(object sender, EventArgs e)
        {
            Aktivitätsarten = GetAktivitätsarten();
        }

        private void VorgangsartenManager_UpdateTransactionBeendet(object sender, EventArgs e)
        {
            Logger.Log("CtrlVorgangViewModel.VorgangsartenManager_UpdateTransactionBeendet()");
            Logger.IndentLevel++;
            // The selected id is read before the list is replaced, because the new list holds new
            // instances; First requires that this id is still present in the reloaded list.
            int? id = Vorgangsart?.Id;
            Vorgangsarten = GetVorgangsarten();

            if (Vorgangsarten.Count > 0 && id.HasValue)
            {
                // Setting Vorgangsart records the old id in _lastVorgangsartId and, if the new
                // instance is not Equal to the old one, runs VorgangsartChanged, which may ask
                // about replacing the activities.
                Vorgangsart = Vorgangsarten.First(x => x.Id == id);
            }
            Logger.IndentLevel--;
            Logger.Log("CtrlVorgangViewModel.VorgangsartenManager_UpdateTransactionBeendet()-finisch");
        }
        #endregion Ereignishandler

        public void LoadData(int? vorgangId)
        {
            // A null id and 0 both create a new, unsaved Vorgang; any other id is loaded from the
            // database and must exist.
            Lib.Model.Vorgang vorgang = vorgangId.GetValueOrDefault() == 0 ? Lib.Model.Vorgang.GetNewVorgang() : new VorgängeManager(_database).Select(vorgangId.Value, false);

            if (vorgang == null)
                throw new ApplicationException($"Der Vorgang mit Id=={vorgangId} wurde nicht gefunden");
            VorgangViewModel2 vm = new VorgangViewModel2(vorgang);
            // Setting Vorgang runs VorgangChanged, which loads the activities, the address links
            // and the Konto for it.
            Vorgang = vm;
            // Cleared after the reload so that a freshly loaded Vorgang counts as unchanged.
            _aktivitätMoved = false;
        }

        /// <summary>
        /// The checks run in order: the Vorgang's own EditState, then added, edited or removed
        /// activities, then added, edited or removed address links, then pending moves; the first
        /// hit ends the checks. The method also changes state. It first copies the Konto ids and
        /// the normalised WohnungId into the model, and building the change lists marks removed
        /// originals as Deleted.
        /// </summary>
        public bool DataChanged()
        {
            bool changed = false;

            if (Vorgang != null)
            {
                VorgangZumSpeichernVorbereiten();
                changed = Vorgang.Original.EditState != EditState.Unchanged;
                if(!changed)
                    changed = GetChangedListAktivitäten().Count > 0;

                if(!changed)
                    changed = GetChangedListVorgangAdressen().Count > 0;
                
                if(!changed)
                    changed = _aktivitätMoved;
            }

            return changed;
        }

        /// <summary>
        /// The result includes the automatic Konto entry as well as the user-added addresses.
        /// </summary>
        public List<Adresse> GetVorhandeAdressen()
        {
            return Beteiligten.Select(x => x.Adresse).ToList();
        }

        /// <summary>
        /// Returns false when the id is not in the cached address list. The new link is kept only
        /// in memory until SaveData writes it.
        /// </summary>
        public bool AddAdresse(int adresseId)
        {
            bool ok = false;
            Adresse adresse = _adressenAll.Find(x => x.Id == adresseId);
            if (adresse != null)
            {
                Beteiligten.Add(new BeteiligteViewModel(adresse, new VorgangAdresse()));
                ok = true;
            }

            return ok;
        }

        /// <summary>
        /// Throws when nothing is selected and does nothing if the user declines. A removed link is
        /// later saved as deleted because it is still in _originalVorgangAdressen.
        /// </summary>
        public void RemoveAdresse()
        {
            if (Beteiligte != null)
            {
                if (AntwortIstPositiv($"Möchten sie den Kontakt '{Beteiligte.Adresse.Bezeichnung}' wirklich entfernen?", null))
                {
                    Beteiligten.Remove(Beteiligte);
                }
            }
            else
                throw new ApplicationException("Wählen Sie ein Kontakt zum entfernen!");
        }

        /// <summary>
        /// Does nothing unless something changed; DataOk throws with a message on invalid data
        /// instead of returning false. The Vorgang is written first, and its Id is read afterwards
        /// and copied into each activity and address link.
        /// </summary>
        public void SaveData()
        {
            if (DataChanged() && DataOk())
            {
                try
                {
                    Lib.Model.Vorgang vorgang = Vorgang.Original;
                    _database.BeginTransaction();
                    if (vorgang.EditState != EditState.Unchanged)
                    {
                        // The Vorgang row is written only when the Vorgang itself changed; its
                        // activities and links can still be saved on their own.
                        new VorgängeManager(_database).UpdateTrans(vorgang);
                    }

                    // Renumbering happens after a move or when new activities exist. It runs
                    // before the change list is built, so OrderNr follows the list position.
                    if (_aktivitätMoved || Aktivitäten?.Any(x => x.Original.EditState == EditState.New) == true)
                    {
                        SetNewAktivitätenOrder();
                    }


                    List<Aktivität> aktivitäten = GetChangedListAktivitäten();

                    if (aktivitäten.Count > 0)
                    {
                        foreach (var x in aktivitäten)
                        {
                            x.VorgangId = vorgang.Id;
                        }

                        new AktivitätenManager(_database).Update(aktivitäten);
                    }

                    List<VorgangAdresse> vorgangAdressen = GetChangedListVorgangAdressen();

                    if (vorgangAdressen.Count > 0)
                    {
                        foreach (var x in vorgangAdressen)
                        {
                            x.VorgangId = vorgang.Id;
                            // A RolleId of 0 is stored as null, meaning no role.
                            if(x.RolleId == 0)
                                x.RolleId = null;
                        }
                        new VorgangAdressenManager(_database).Update(vorgangAdressen);
                    }

                    _database.Commit();
                }
                catch
                {
                    // Any failure rolls back every write of this save and rethrows the exception
                    // to the caller.
                    _database.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// The new activity gets the first Aktivitätsart as its default if one exists. SaveData
        /// sets VorgangId again from the saved Vorgang, so the value set here does not have to be
        /// final.
        /// </summary>
        public AktivitätViewModel AddAktivität()
        {
            Aktivität x = new Aktivität(){ VorgangId = Vorgang.Original.Id };
            if (Aktivitätsarten.Count > 0)
            {
                x.AktivitätsartId = Aktivitätsarten[0].Id;
            }

            AktivitätViewModel vm = new AktivitätViewModel(x);
            Aktivitäten.Add(vm);
            return vm;
        }

        public void DeleteAktivität()
        {
            // This only removes the activity from the list. SaveData writes the deletion because
            // the activity's original is no longer found in Aktivitäten.
            if (Aktivität != null && AntwortIstPositiv($"Soll die Aktivität '{Aktivität.Beschreibung}' wirklich gelöscht werden?", "Aktivität löschen"))
            {
                Aktivitäten?.Remove(Aktivität);
            }
        }

        public void AktivitätUp()
        {
            MoveAktivität(false);
        }

        public void AktivitätDown()
        {
            MoveAktivität(true);
        }

        /// <summary>
        /// Example: with three activities and the selection at index 2, moving down is refused
        /// because 2 &lt; 2 is false, while moving up moves it to index 1. After a move the Up/Down
        /// flags are recomputed and the move flag makes SaveData renumber the activities.
        /// </summary>
        private void MoveAktivität(bool down)
        {
            if (Aktivität != null)
            {
                int iOld = Aktivitäten.IndexOf(Aktivität);
                bool canMove = down ?iOld < Aktivitäten.Count -1 :iOld > 0;

                if (canMove)
                {
                    int iNew = down ? iOld + 1 : iOld - 1;
                    Aktivitäten.Move(iOld, iNew);
                    SetMoveState();
                    _aktivitätMoved = true;
                }
            }
        }

        /// <summary>
        /// Up is enabled unless the selection is first, and Down unless it is last; both are off
        /// when nothing is selected. With a single activity the index is 0, so both are false.
        /// </summary>
        private void SetMoveState()
        {
            UpEnabled = Aktivität != null && Aktivitäten.IndexOf(Aktivität) >0;
            DownEnabled = Aktivität != null && Aktivitäten.IndexOf(Aktivität) < Aktivitäten.Count -1;
        }

        /// <summary>
        /// Never returns false: each check throws an ApplicationException for the first problem it
        /// finds.
        /// </summary>
        public bool DataOk()
        {
            CheckVorgang();
            CheckAktivitäten();        
            return true;
        }

        /// <summary>
        /// Throws for an unsaved Vorgang, which has nothing to delete. After confirmation the
        /// Vorgang is marked Deleted and written at once, and only then is true returned.
        /// </summary>
        public bool DeleteVorgang()
        {
            bool ok = false;
            if (Vorgang != null)
            {
                if (Vorgang.Original.EditState == EditState.New)
                {
                    throw new ApplicationException("Dieser Vorgang wurde noch nicht gespeichert und kann somit auch nicht gelöscht werden. " +
                                                   "Um den Vorgang zu löschen, wechseln Sie einfach zu einem anderen Vorgang bzw. schliessen Sie den Vorgangsmaske, ohne den Vorgang zu speichern!");
                }
                
                if(AntwortIstPositiv("Soll der aktuelle Vorgang wirklich gelöscht werden?", "Vorgang löschen"))
                {
                    Vorgang.Original.EditState = EditState.Deleted;
                    new VorgängeManager(_database).UpdateTrans(Vorgang.Original);
                    ok = true;
                }
            }

            return ok;
        }

        /// <summary>
        /// Looks up the activity by id and returns its VorgangId, or null when no activity has that
        /// id.
        /// </summary>
        public int? GetVorgangId(int aktivitätId)
        {
            int? result = null;
            Aktivität aktivität = new AktivitätenManager(_database).Select(aktivitätId, false);
            if (aktivität != null)
            {
                result = aktivität.VorgangId;
            }

            return result;
        }

        /// <summary>
        /// Refuses to run while there are unsaved changes. The activity copies are made before
        /// Vorgang is replaced, because the Vorgang setter reloads Aktivitäten for the new, unsaved
        /// Vorgang. Beteiligten are cleared afterwards, and this includes the automatic Konto
        /// entry.
        /// </summary>
        public void VorgangKopieren()
        {
            if (Vorgang != null)
            {
                if (DataChanged())
                    throw new ApplicationException("Bitte erst die Daten speichern!");

                try
                {
                    _kopieErstellung = true;
                    VorgangViewModel2 vm = GetKopie(Vorgang);
                    List<AktivitätViewModel> aktivitäts = GetAktivitätenKopie();
                    Vorgang = vm;
                    Aktivitäten = new ObservableCollection<AktivitätViewModel>(aktivitäts);
                    Beteiligten.Clear();
                }
                finally
                {
                    // Reset in finally, so that a failure during copying does not leave
                    // VorgangsartChanged suppressed.
                    _kopieErstellung = false;
                }
            }
        }

        /// <summary>
        /// Only the listed content fields are copied; Id and VorgangId are not taken over from the
        /// source activity.
        /// </summary>
        private List<AktivitätViewModel> GetAktivitätenKopie()
        {
            List<Aktivität> aktivitäts = new List<Aktivität>();
            foreach (var vm in Aktivitäten)
            {
                Aktivität x = vm.Original;

                Aktivität a = new Aktivität()
                {
                    AktivitätsartId = x.AktivitätsartId, 
                    OrderNr = x.OrderNr, 
                    Beschreibung = x.Beschreibung,
                    FälligAm = x.FälligAm,
                    ErledigtAm = x.ErledigtAm,
                    IstTermin = x.IstTermin
                };
                aktivitäts.Add(a);
            }

            return AktivitätViewModel.GetList(aktivitäts);
        }

        /// <summary>
        /// Only the listed fields are taken from the source; all other fields keep the new object's
        /// defaults. Bezeichnung is passed through SubstringMax(34) and then gets the six-character
        /// suffix "_kopie".
        /// </summary>
        private VorgangViewModel2 GetKopie(VorgangViewModel2 model)
        {
            Lib.Model.Vorgang x = model.Original;

            return new VorgangViewModel2(new Lib.Model.Vorgang()
            {
                Bezeichnung = x.Bezeichnung.SubstringMax(34) + "_kopie", VorgangsartId = x.VorgangsartId,
                Beschreibung = x.Beschreibung, Priorität = x.Priorität, 
                FälligAm = x.FälligAm, ErledigtAm = x.ErledigtAm, IstTermin = x.IstTermin
            });
        }

        /// <summary>
        /// Must be called when the view model is discarded, because the static manager events would
        /// otherwise keep this instance alive and keep refreshing it.
        /// </summary>
        public void Dispose()
        {
            RemoveEvents();
        }
        
        #region Kontakte 
        public VorgangTabs SelectedTab
        {
            get => _selectedTab;
            set
            {
                if (value == _selectedTab) 
                    return;
                _selectedTab = value;
                OnPropertyChanged();
            }
        }

        public bool RibbonVisible
        {
            get => _ribbonVisible;
            set
            {
                if (value == _ribbonVisible) 
                    return;
                _ribbonVisible = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<BeteiligteViewModel> Beteiligten
        {
            get => _beteiligten;
            set
            {
                if (Equals(value, _beteiligten)) 
                    return;
                _beteiligten = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also notifies AdresseLöschenEnabled, which depends on the current selection.
        /// </summary>
        public BeteiligteViewModel Beteiligte
        {
            get => _beteiligte;
            set
            {
                if (Equals(value, _beteiligte)) 
                    return;
                _beteiligte = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(AdresseLöschenEnabled));
            }
        }

        /// <summary>
        /// Returns only the entries the user can edit; the automatic Konto entry is left out.
        /// </summary>
        private List<VorgangAdresse> GetAktuelleVorgangAdressen()
        {
            return Beteiligten.Where(x => x.KeinAutoRecord).Select(x => x.Original).ToList();
        }

        /// <summary>
        /// True only for a selected entry that is not the automatic Konto entry.
        /// </summary>
        public bool AdresseLöschenEnabled => Beteiligte is {KeinAutoRecord: true};
        #endregion Kontakte 

        #region Aktivität 
        public ObservableCollection<Aktivitätsart> Aktivitätsarten
        {
            get => _aktivitätsarten;
            set
            {
                if (Equals(value, _aktivitätsarten)) 
                    return;
                _aktivitätsarten = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<AktivitätViewModel> Aktivitäten
        {
            get => _aktivitäten;
            set
            {
                if (Equals(value, _aktivitäten)) 
                    return;
                _aktivitäten = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Changing the selection refreshes the delete flag and the Up/Down flags.
        /// </summary>
        public AktivitätViewModel Aktivität
        {
            get => _aktivität;
            set
            {
                if (Equals(value, _aktivität)) 
                    return;
                _aktivität = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DeleteAktivitätEnabled));
                SetMoveState();
            }
        }

        public ObservableCollection<Rolle> Rollen
        {
            get => _rollen;
            set
            {
                if (Equals(value, _rollen)) 
                    return;
                _rollen = value;
                OnPropertyChanged();
            }
        }

        public bool DeleteAktivitätEnabled => Aktivität != null;

        public bool UpEnabled
        {
            get => _upEnabled;
            set
            {
                if (value == _upEnabled) 
                    return;
                _upEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool DownEnabled
        {
            get => _downEnabled;
            set
            {
                if (value == _downEnabled) 
                    return;
                _downEnabled = value;
                OnPropertyChanged();
            }
        }
        #endregion Aktivität

        /// <summary>
        /// Each new Vorgang triggers a full reload of its activities, address links and Konto
        /// through VorgangChanged.
        /// </summary>
        public VorgangViewModel2 Vorgang
        {
            get => _vorgang;
            set
            {
                if (Equals(value, _vorgang)) 
                    return;
                _vorgang = value;
                OnPropertyChanged();
                VorgangChanged();
            }
        }

        public ObservableCollection<Vorgangsart> Vorgangsarten
        {
            get => _vorgangsarten;
            set
            {
                if (Equals(value, _vorgangsarten)) 
                    return;
                _vorgangsarten = value;
                OnPropertyChanged();
            }
        }

        public Vorgangsart Vorgangsart
        {
            get => _vorgangsart;
            set
            {
                if (Equals(value, _vorgangsart)) 
                    return;

                // The previous id is stored before the value is replaced, so that
                // AktivitätenGeändert can compare against the old type's template.
                _lastVorgangsartId = _vorgangsart?.Id;
                _vorgangsart = value;
                OnPropertyChanged();
                VorgangsartChanged();
            }
        }
        
        #region Gebäude / Wohnung / Konto    
        public ObservableCollection<Gebäude> Gebäuden
        {
            get => _gebäuden;
            set
            {
                if (Equals(value, _gebäuden)) 
                    return;
                _gebäuden = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selecting a Gebäude reloads Wohnungen and selects their blank first entry, which in turn
        /// reloads Konten and the automatic Beteiligte entry.
        /// </summary>
        public Gebäude Gebäude
        {
            get => _gebäude;
            set
            {
                if (Equals(value, _gebäude)) 
                    return;
                _gebäude = value;
                OnPropertyChanged();
                GebäudeChanged();
            }
        }

        public ObservableCollection<Wohnung> Wohnungen
        {
            get => _wohnungen;
            set
            {
                if (Equals(value, _wohnungen)) 
                    return;
                _wohnungen = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Cascades to Konten and to the Konto selection through WohnungChanged.
        /// </summary>
        public Wohnung Wohnung
        {
            get => _wohnung;
            set
            {
                if (Equals(value, _wohnung)) 
                    return;
                _wohnung = value;
                OnPropertyChanged();
                WohnungChanged();
            }
        }

        public ObservableCollection<Konto> Konten
        {
            get => _konten;
            set
            {
                if (Equals(value, _konten)) 
                    return;
                _konten = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Cascades to the automatic Beteiligte entry through KontoChanged.
        /// </summary>
        public Konto Konto
        {
            get => _konto;
            set
            {
                if (Equals(value, _konto)) 
                    return;
                _konto = value;
                OnPropertyChanged();
                KontoChanged();
            }
        }
        #endregion Gebäude / Wohnung / Konto

        /// <summary>
        /// Filled once in the constructor from VorgangPrio.
        /// </summary>
        public List<ComboValue> Prioritäten { get; set; }

        /// <summary>
        /// Errors are handed to OnException instead of escaping the property setter that calls this
        /// method.
        /// </summary>
        private void KontoChanged()
        {
            try
            {
                KontoChanged_();

            }
            catch (Exception e)
            {
                OnException(e);
            }
        }

        /// <summary>
        /// The first existing automatic entry is removed, and a new one is added for the current
        /// Konto if it has a Mieter or Eigentümer. While Beteiligten is still null, before any
        /// Vorgang is loaded, nothing happens.
        /// </summary>
        private void KontoChanged_()
        {
            if (Beteiligten != null)
            {
                BeteiligteViewModel vm = Beteiligten.FirstOrDefault(x => x.IstAutoRecord);
                if (vm != null)
                {
                    Beteiligten.Remove(vm);
                }

                BeteiligteViewModel v = GetAutoBeteiligte();
                if (v != null)
                {
                    Beteiligten.Add(v);
                }
            }
        }

        /// <summary>
        /// Returns null when there is no Konto or when the Konto has neither MieterId nor
        /// EigentümerId, as with the blank Konto built without ids. The role text follows
        /// IstMieter.
        /// </summary>
        private BeteiligteViewModel GetAutoBeteiligte()
        {
            BeteiligteViewModel result = null;
            if (Konto != null)
            {
                if (Konto.MieterId != null || Konto.EigentümerId != null)
                {
                    result = new BeteiligteViewModel(Konto.Adresse, new VorgangAdresse()){IstAutoRecord = true, Rolle = Konto.IstMieter ? "Mieter" : "Eigentümer"};
                }
            }

            return result;
        }

        /// <summary>
        /// A blank Rolle is put first so that the role can be left empty.
        /// </summary>
        private void FillRollen()
        {
            List<Rolle> rollen = new List<Rolle>(){new Rolle()};
            
            rollen.AddRange(new RollenManager(_database).SelectSortiert());
            Rollen = new ObservableCollection<Rolle>(rollen);
        }

        /// <summary>
        /// Skipped while a copy is being made. Otherwise the activities are replaced by the new
        /// type's template, and the user is asked first if they differ from the previous type's
        /// template; declining keeps the current activities.
        /// </summary>
        private void VorgangsartChanged()
        {
            try
            {
                if (!_kopieErstellung)
                {
                    bool create = true;
                    if (AktivitätenGeändert())
                    {
                        string msg = "Die Aktivitäten wurden verarbeitet. Möchten Sie diese Aktivitäten durch Standard-Aktivitäten ersetzen?";
                        if (!AntwortIstPositiv(msg, "Aktivitäten ersetzen"))
                        {
                            create = false;
                        }
                    }

                    if (create)
                    {
                        AktivitätenDurchStandardErsetzen();
                    }
                }
            }
            catch (Exception e)
            {
                OnException(e);
            }
        }

        /// <summary>
        /// Replaced activities are not deleted here; SaveData writes originals missing from the new
        /// list as deleted.
        /// </summary>
        private void AktivitätenDurchStandardErsetzen()
        {
            List<AktivitätViewModel> aktivitäten = AktivitätViewModel.GetList(GetStandardAktivitäten());
            Aktivitäten = new ObservableCollection<AktivitätViewModel>(aktivitäten);
        }

        /// <summary>
        /// No Vorgangsart, or an Id of 0 or less, gives an empty list. Template entries provide
        /// only the type and Beschreibung; OrderNr is assigned at save.
        /// </summary>
        private List<Aktivität> GetStandardAktivitäten()
        {
            List<Aktivität> aktivitäten = new List<Aktivität>();
            List<VorgangAktivität> vorgangAktivitäts = Vorgangsart?.Id > 0 ? new VorgangAktivitätenManager(_database).SelectByVorgangsart(Vorgangsart.Id) : new List<VorgangAktivität>();

            foreach (var x in vorgangAktivitäts)
            {
                Aktivität a = new Aktivität(){ AktivitätsartId = x.AktivitätsartId, Beschreibung = x.Beschreibung};
                aktivitäten.Add(a);
            }

            return aktivitäten;
        }

        /// <summary>
        /// Returns false when Aktivitäten is null. Otherwise the activities count as edited on any
        /// of these: a different count, any activity with IstErledigt, IstTermin or a FälligAm, or
        /// an OrderNr or Beschreibung mismatch at the same index. Example: a template of two
        /// entries and two untouched activities with equal numbers and texts gives false, so the
        /// list is replaced without asking. With no previous type the template is empty, so any
        /// existing activity counts as a change.
        /// </summary>
        private bool AktivitätenGeändert()
        {
            if (Aktivitäten != null)
            {
                List<VorgangAktivität> vorgangAktivitäts = _lastVorgangsartId == null
                    ? new List<VorgangAktivität>()
                    : new VorgangAktivitätenManager(_database).SelectByVorgangsart(_lastVorgangsartId.Value);

                List<AktivitätViewModel> aktivitäts = Aktivitäten.ToList();

                if(aktivitäts.Count != vorgangAktivitäts.Count)
                    return true;

                if(aktivitäts.Exists(x => x.IstErledigt || x.IstTermin || x.FälligAm != null))
                    return true;

                // The counts are equal at this point, so indexing both lists stays in range.
                for (int i = 0; i < aktivitäts.Count; i++)
                {
                    if (aktivitäts[i].OrderNr != vorgangAktivitäts[i].OrderNr)
                        return true;

                    if(aktivitäts[i].Beschreibung != vorgangAktivitäts[i].Beschreibung)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Numbers follow list position starting at 0; three activities get 0, 1 and 2.
        /// </summary>
        private void SetNewAktivitätenOrder()
        {
            int nr = 0;
            foreach (var vm in Aktivitäten)
            {
                vm.Original.OrderNr = nr++;
            }
        }

        /// <summary>
        /// Removed activities come first, marked Deleted, followed by the current activities whose
        /// EditState is not Unchanged.
        /// </summary>
        private List<Aktivität> GetChangedListAktivitäten()
        {
            List<Aktivität> aktivitäts = new List<Aktivität>();
            if (Aktivitäten != null)
            {
                aktivitäts.AddRange(CreateRemovedList());
                IEnumerable<Aktivität> akts = Aktivitäten.ToList().FindAll(x => x.Original.EditState != EditState.Unchanged).Select(x => x.Original);
                aktivitäts.AddRange(akts);
            }

            return aktivitäts;
        }

        /// <summary>
        /// An original counts as removed when no current activity has its Id. Deleted is set on the
        /// shared original object, so repeated calls return the same entries.
        /// </summary>
        private List<Aktivität> CreateRemovedList()
        {
            List<Aktivität> result = new List<Aktivität>();
            if (Aktivitäten != null && _originalAktivitäten != null)
            {
                List<AktivitätViewModel> aktivitäts = Aktivitäten.ToList();
                foreach (var aktivität in _originalAktivitäten)
                {
                    if (aktivitäts.Exists(x => x.Original.Id == aktivität.Id) == false)
                    {
                        aktivität.EditState = EditState.Deleted;
                        result.Add(aktivität);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Follows the same scheme as the activities, applied to address links and leaving out the
        /// automatic Konto entry. A Vorgang must already be loaded, because Beteiligten and
        /// _originalVorgangAdressen are used without null checks.
        /// </summary>
        private List<VorgangAdresse> GetChangedListVorgangAdressen()
        {
            List<VorgangAdresse> adressens = new List<VorgangAdresse>();

            List<VorgangAdresse> vorgangAdressen = Beteiligten.Where(x => x.KeinAutoRecord).Select(x => x.Original).ToList();

            foreach (var x in _originalVorgangAdressen.FindAll(x => vorgangAdressen.Exists(y => y.Id == x.Id) == false))
            {
                x.EditState = EditState.Deleted;
                adressens.Add(x);
            }

            List<VorgangAdresse> changed = vorgangAdressen.FindAll(x => x.EditState != EditState.Unchanged);
            adressens.AddRange(changed);

            return adressens;
        }

        /// <summary>
        /// SetKonto runs first so that GetBeteiligten adds the automatic entry for this Vorgang's
        /// Konto. The Konto is searched only among the Konten currently loaded for the selected
        /// Wohnung; if none matches, Konto becomes null.
        /// </summary>
        private void VorgangChanged()
        {
            try
            {
                SetKonto(Vorgang?.Original);
                _originalAktivitäten = GetAktivitäten(Vorgang?.Original);
                List<AktivitätViewModel> aktivitäts = AktivitätViewModel.GetList(_originalAktivitäten);
                Aktivitäten = new ObservableCollection<AktivitätViewModel>(aktivitäts);

                // When Vorgang is null the id is null and the list is empty.
                _originalVorgangAdressen = GetVorgangAdressen(Vorgang?.Original.Id);
                Beteiligten = GetBeteiligten(_originalVorgangAdressen);
            }
            catch (Exception e)
            {
                OnException(e);
            }
        }

        private List<VorgangAdresse> GetVorgangAdressen(int? vorgangId)
        {
            if (vorgangId == null)
                return new List<VorgangAdresse>();
            
            return new VorgangAdressenManager(_database).SelectByVorgang(vorgangId.Value);
        }

        /// <summary>
        /// BeteiligteViewModel.GetList combines the links with the cached addresses; the automatic
        /// entry, if there is one, is appended last.
        /// </summary>
        private ObservableCollection<BeteiligteViewModel> GetBeteiligten(List<VorgangAdresse> vorgangAdressen)
        {
            List<BeteiligteViewModel> beteiligten = BeteiligteViewModel.GetList(_adressenAll, vorgangAdressen);
            BeteiligteViewModel v = GetAutoBeteiligte();
            
            if (v != null)
            {
                beteiligten.Add(v);
            }
            
            return new ObservableCollection<BeteiligteViewModel>(beteiligten);
        }

        private ObservableCollection<Aktivitätsart> GetAktivitätsarten()
        {
            List<Aktivitätsart> x = new AktivitätsartenManager(_database).SelectSortiert();
            return new ObservableCollection<Aktivitätsart>(x);
        }

        /// <summary>
        /// A null Vorgang or an Id of 0 or less, meaning not saved yet, gives an empty list.
        /// </summary>
        private List<Aktivität> GetAktivitäten(Lib.Model.Vorgang vorgang)
        {
            List<Aktivität> aktivitäts;
            if (vorgang != null && vorgang.Id > 0)
            {
                aktivitäts = new AktivitätenManager(_database).SelectSortiert(vorgang.Id);
            }
            else
            {
                aktivitäts = new List<Aktivität>();
            }

            return aktivitäts;
        }

        /// <summary>
        /// A WohnungId of 0 comes from the blank first Wohnung and is stored as null.
        /// </summary>
        private void VorgangZumSpeichernVorbereiten()
        {
            if (Vorgang != null)
            {
                KontoÜbernehmen(Vorgang.Original);
                if (Vorgang.WohnungId == 0)
                    Vorgang.WohnungId = null;
            }
        }

        /// <summary>
        /// With no Konto, or with the blank one, both ids become null.
        /// </summary>
        private void KontoÜbernehmen(Lib.Model.Vorgang vorgang)
        {
            vorgang.MieterId = Konto?.MieterId;
            vorgang.EigentümerId = Konto?.EigentümerId;
        }

        private void SetKonto(Lib.Model.Vorgang vorgang)
        {
            Konto = GetKonto(vorgang?.MieterId, vorgang?.EigentümerId);
        }

        private Konto GetKonto(int? mieterId, int? eigentümerId)
        {
            if (Konten != null)
            {
                // The tenant id takes priority over the owner id. If no account in Konten has the
                // id, no account is returned.
                if (mieterId.HasValue)
                {
                    return Konten.FirstOrDefault(x => x.MieterId == mieterId);
                }
                    
                if (eigentümerId.HasValue)
                {
                    return Konten.FirstOrDefault(x => x.EigentümerId == eigentümerId);
                }
            }
            return null;
        }

        /// <summary>
        /// Each value is the enum's integer value and each text is its member name.
        /// </summary>
        private List<ComboValue> GetPrioritäten()
        {
            return new List<ComboValue>()
            {
                new ComboValue((int)VorgangPrio.Niedrig, VorgangPrio.Niedrig.ToString()), 
                new ComboValue((int)VorgangPrio.Normal, VorgangPrio.Normal.ToString()), 
                new ComboValue((int)VorgangPrio.Hoch, VorgangPrio.Hoch.ToString())
            };
        }

        private void WohnungChanged()
        {
            try
            {
                // The list always starts with a blank Konto, so index 0 exists; selecting it
                // removes the automatic Beteiligte entry.
                List<Konto> ks = GetWohnungsKontos();
                Konten = new ObservableCollection<Konto>(ks);
                Konto = Konten[0];
            }
            catch (Exception e)
            {
                OnException(e);
            }
        }

        private void GebäudeChanged()
        {
            try
            {
                // A null Gebäude gives only the blank Wohnung, so index 0 always exists.
                Wohnungen = new ObservableCollection<Wohnung>(GetWohnungen(Gebäude?.Id));
                Wohnung = Wohnungen[0];
            }
            catch (Exception e)
            {
                OnException(e);
            }
        }

        private List<Wohnung> GetWohnungen(int? gebäudeId)
        {
            // The blank entry with Id 0 comes first so that no Wohnung can be chosen.
            List<Wohnung> whgs = new List<Wohnung>(){new Wohnung(){Id = 0, Bezeichnung = ""}};
            if (gebäudeId != null)
            {
                List<Wohnung> selected = new WohnungenManager(_database).SelectByGebäude(gebäudeId.Value, false);
                selected.Sort();
                foreach (var w in selected)
                {
                    // Mieters and Eigentümers come from the constructor's cache, not from a new
                    // database query.
                    w.Mieters = _mieters.FindAll(x => x.WohnungId == w.Id);
                    w.Eigentümers = _eigentümers.FindAll(x => x.WohnungId == w.Id);
                }

                whgs.AddRange(selected);
            }

            return whgs;
        }

        private List<Konto> GetWohnungsKontos()
        {
            List<Konto> kts = new List<Konto>(){new Konto(){Bezeichnung = ""}};
            // Only a real Wohnung with an Id above 0 adds accounts; the blank one leaves just the
            // blank Konto.
            if (Wohnung?.Id > 0)
            {
                List<Konto> konten = Konto.GetList(Wohnung);
                kts.AddRange(konten);

            }

            return kts;
        }

        private ObservableCollection<Vorgangsart> GetVorgangsarten()
        {
            List<Vorgangsart> vorgangsarts = new VorgangsartenManager(_database).Select();
            // Sorted by Vorgangsart's own comparison.
            vorgangsarts.Sort();
            return new ObservableCollection<Vorgangsart>(vorgangsarts);
        }

        private ObservableCollection<Gebäude> GetGebäuden()
        {
            List<Gebäude> gebs = new GebäudenManager(_database).SelectSortiertAktive();
            return new ObservableCollection<Gebäude>(gebs);
        }

        private void CheckVorgang()
        {
            if (Vorgang != null)
            {
                // A Vorgang whose EditState is Unchanged is not validated.
                if(Vorgang.Original.EditState == EditState.Unchanged)
                    return;

                // The checks run in order and the first one that fails throws; an id of 0 means
                // nothing was selected.
                if (Vorgang.GebäudeId == 0)
                    throw new ApplicationException("Bitte ein Gebäude auswählen!");

                if (Vorgang.VorgangsartId == 0)
                    throw new ApplicationException("Bitte eine Vorgangsart auswählen!");

                if (string.IsNullOrEmpty(Vorgang.Bezeichnung))
                    throw new ApplicationException("Kurzbeschreibung darf nicht leer sein!");

                // A Vorgang marked as Termin must have a FälligAm date.
                if (Vorgang.Termin)
                {
                    if(Vorgang.FälligAm == null)
                        throw new ApplicationException("Wenn Termin erzeugt werden soll, dann bitte auch das Datum 'geplante Erledigung' ausfüllen!");
                }
            }
        }

        private void CheckAktivitäten()
        {
            // Only added or edited activities are checked, not deleted ones. Each rule throws as
            // soon as any activity breaks it.
            List<Aktivität> changed = GetChangedListAktivitäten().FindAll(x => x.EditState != EditState.Deleted);

            if (changed.FindAll(x => x.AktivitätsartId == 0).Count > 0)
                throw new ApplicationException("In Aktivitäten die Aktivität muss immer ausgewählt sein!");

            if (changed.FindAll(x => string.IsNullOrEmpty(x.Beschreibung)).Count > 0)
                throw new ApplicationException("In Aktivitäten die Beschrebung muss immer ausgfüllt sein!");

            if (changed.FindAll(x => x.IstTermin && x.FälligAm == null).Count > 0)
                throw new ApplicationException("Bei Aktivitäten: Wenn Termin erzeugt werden soll, dann bitte auch das Datum 'geplante Erledigung' ausfüllen!");
        }
    }
}
