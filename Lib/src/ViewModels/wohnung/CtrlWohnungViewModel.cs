/*
 * Backs an apartment editing view. It loads one Wohnung by id or creates a new one, and exposes
 * its dated figures, cost total and navigation flags as change-notifying properties. It validates,
 * saves or deletes the apartment through WohnungenManager. The constructor fills the building,
 * object type and floor lists, then subscribes to static manager events; those handlers replace or
 * reload the lists, clear the cached sorted apartment list used for first/previous/next/last
 * navigation, or raise WohnungGelöscht when the shown apartment is deleted. Assigning Wohnung runs
 * WohnungChanged_, and LoadData then fills figures and navigation state. Dispose detaches the
 * static handlers, which otherwise keep the instance referenced.
 */
using Lib.DB;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lib.ViewModels.wohnung
{
    // ReSharper disable once InconsistentNaming
    public class CtrlWohnungViewModel: BaseViewModel
    {
        /// <summary>
        /// Raised from WohnungChanged_ whenever a non-null Wohnung that differs from the previous
        /// one is assigned, before GebäudeIstEnabled, the default building and
        /// VerbrauchsinformationErlaubt are updated, so handlers still see the old values of those.
        /// </summary>
        public event EventHandler<EventArgs> WohnungChanged;

        /// <summary>
        /// Raised only by WohnungenManager_Deleted when the deleted apartment has the same Id as
        /// the one shown; the manager's sender and arguments are passed on unchanged.
        /// </summary>
        public event EventHandler<EventArgs> WohnungGelöscht;

        /// <summary>
        /// Takes the shared Global.Database for all manager calls, then runs Ini; the IndentLevel
        /// increment and decrement around it nest the log lines of everything called in between, a
        /// pattern repeated throughout this class.
        /// </summary>
        public CtrlWohnungViewModel()
        {
            Logger.Log("CtrlWohnungViewModel.Constructor");
            Logger.IndentLevel ++;
            _database = Global.Database;
            Ini();
            Logger.IndentLevel--;
            Logger.Log("CtrlWohnungViewModel.Constructor-finisch");
        }

        /// <summary>
        /// The three lookup lists are loaded before AddEvents subscribes, so the handlers find them
        /// set; Wohnung stays null until LoadData runs.
        /// </summary>
        private void Ini()
        {
            Logger.Log("CtrlWohnungViewModel.Ini");
            Logger.IndentLevel ++;
            GebäudenLaden();
            ObjekttypenLaden();
            EtagenLaden();
            AddEvents();
            Logger.IndentLevel--;
            Logger.Log("CtrlWohnungViewModel.Ini-finisch");
        }

        /// <summary>
        /// Subscribes to static manager events; every handler added here needs a matching removal
        /// in RemoveEvents, because the static events hold a reference to this instance and keep
        /// invoking it. Floor and object type events each share one handler for insert, delete and
        /// update, since all three just reload the list.
        /// </summary>
        private void AddEvents()
        {
            GebäudenManager.Deleted += GebäudenManager_Deleted;
            GebäudenManager.Inserted += GebäudenManager_Inserted;
            GebäudenManager.Updated += GebäudenManager_Updated;
            WohnungenManager.Deleted += WohnungenManager_Deleted;
            WohnungenManager.Inserted += WohnungenManager_Inserted;
            WohnungenManager.Updated += WohnungenManager_Updated;
            EtagenManager.Inserted += EtagenManager_;
            EtagenManager.Deleted += EtagenManager_;
            EtagenManager.Updated += EtagenManager_;
            ObjekttypManager.Inserted += ObjekttypManager_;
            ObjekttypManager.Deleted += ObjekttypManager_;
            ObjekttypManager.Updated += ObjekttypManager_;
            WohnungszahlenManager.UpdateTransactionBeendet += WohnungszahlenManager_UpdateTransactionBeendet;
        }

        /// <summary>
        /// Exact mirror of AddEvents; called only from Dispose.
        /// </summary>
        private void RemoveEvents()
        {
            GebäudenManager.Deleted -= GebäudenManager_Deleted;
            GebäudenManager.Inserted -= GebäudenManager_Inserted;
            GebäudenManager.Updated -= GebäudenManager_Updated;
            WohnungenManager.Deleted -= WohnungenManager_Deleted;
            WohnungenManager.Inserted -= WohnungenManager_Inserted;
            WohnungenManager.Updated -= WohnungenManager_Updated;
            EtagenManager.Inserted -= EtagenManager_;
            EtagenManager.Deleted -= EtagenManager_;
            EtagenManager.Updated -= EtagenManager_;
            ObjekttypManager.Inserted -= ObjekttypManager_;
            ObjekttypManager.Deleted -= ObjekttypManager_;
            ObjekttypManager.Updated -= ObjekttypManager_;
            WohnungszahlenManager.UpdateTransactionBeendet -= WohnungszahlenManager_UpdateTransactionBeendet;
        }
        
        /// <summary>
        /// Re-reads the dated figures once a figures transaction has ended; FillWohnungszahlen
        /// throws NullReferenceException here if no Wohnung has been loaded yet.
        /// </summary>
        private void WohnungszahlenManager_UpdateTransactionBeendet(object sender, EventArgs e)
        {
            FillWohnungszahlen();
        }

        private void GebäudenManager_Updated(object sender, EventArgs e)
        {
            Logger.Log("CtrlWohnungViewModel.GebäudenManager_Updated");
            Logger.IndentLevel ++;
            // The manager passes the changed building as sender; any other sender is ignored.
            if (sender is Gebäude gebäude)
            {
                if (Gebäuden != null)
                {
                    var i = Gebäuden.FirstOrDefault(x => x != null && x.Id == gebäude.Id);
                    // Selection is compared by Id, so it is detected even though Gebäude
                    // references the old view model object.
                    var selected = Gebäude?.Id == gebäude.Id;
                    if (i != null)
                    {
                        var index = Gebäuden.IndexOf(i);
                        // Replacing the element in place keeps its position in the list. Example:
                        // with buildings Id 2, 5, 7 and building 5 updated, index 1 receives a
                        // fresh GebäudeViewModel over the new data.
                        Gebäuden[index] = new GebäudeViewModel(gebäude);
                        if (selected)
                        {
                            // Reselecting keeps Gebäude pointing at the object now in the
                            // collection; the setter then runs GebäudeChanged, which copies the
                            // updated address into a new apartment.
                            Gebäude = Gebäuden[index];
                        }
                    }
                }
            }
            Logger.IndentLevel--;
        }

        private void GebäudenManager_Inserted(object sender, EventArgs e)
        {
            Logger.Log("CtrlWohnungViewModel.GebäudenManager_Inserted");
            Logger.IndentLevel ++;
            // Building choice is enabled only while a new apartment is shown (see
            // WohnungChanged_), so only then is the list reloaded; GebäudenLaden builds a fresh
            // collection and does not reassign Gebäude.
            if (GebäudeIstEnabled)
            {
                GebäudenLaden();
            }
            Logger.IndentLevel--;
        }

        /// <summary>
        /// Any insert, delete or update of an object type reloads the whole list; Objekttyp is not
        /// reassigned.
        /// </summary>
        private void ObjekttypManager_(object sender, EventArgs e)
        {
            ObjekttypenLaden();
        }

        /// <summary>
        /// Any floor change reloads Etagen in full; Etage is not reassigned.
        /// </summary>
        private void EtagenManager_(object sender, EventArgs e)
        {
            Logger.Log("CtrlWohnungViewModel.EtagenManager_");
            Logger.IndentLevel++;
            EtagenLaden();

            Logger.IndentLevel--;
        }

        /// <summary>
        /// A new apartment changes the sorted navigation order, so the cached list is dropped; the
        /// navigation flags are not recomputed here but on the next LoadData.
        /// </summary>
        private void WohnungenManager_Inserted(object sender, EventArgs e)
        {
            Logger.Log("CtrlWohnungViewModel.WohnungenManager_Inserted");
            Logger.IndentLevel ++;
            MoveInit();

            Logger.IndentLevel--;
        }

        /// <summary>
        /// An update can move an apartment within the sort order, so the cache is dropped as for
        /// inserts.
        /// </summary>
        private void WohnungenManager_Updated(object sender, EventArgs e)
        {
            Logger.Log("CtrlWohnungViewModel.WohnungenManager_Updated");
            Logger.IndentLevel ++;
            MoveInit();

            Logger.IndentLevel--;
        }

        private void WohnungenManager_Deleted(object sender, EventArgs e)
        {
            Logger.Log("CtrlWohnungViewModel.WohnungenManager_Deleted");
            Logger.IndentLevel ++;
            // Deletion of the shown apartment is handed to WohnungGelöscht listeners without
            // clearing the cache; deletion of any other apartment only drops the cached navigation
            // list. Senders that are not Wohnung objects are ignored.
            if (sender is Wohnung wohnung)
            {
                if (Wohnung != null && Wohnung.Id == wohnung.Id)
                {
                    WohnungGelöscht?.Invoke(sender, e);
                }
                else
                {
                    MoveInit();
                }
            }

            Logger.IndentLevel--;
        }

        private void GebäudenManager_Deleted(object sender, EventArgs e)
        {
            Logger.Log("CtrlWohnungViewModel.GebäudenManager_Deleted");
            Logger.IndentLevel ++;
            if (sender is Gebäude gebäude)
            {
                // With Gebäuden null nothing happens; the selected Gebäude is left as it is even
                // when it is the removed building.
                var gebäudeViewModel = Gebäuden?.FirstOrDefault(x => x != null && x.Id == gebäude.Id);
                if (gebäudeViewModel != null)
                {
                    Gebäuden.Remove(gebäudeViewModel);
                }
            }
            Logger.IndentLevel--;
        }

        /// <summary>
        /// Goes through the SelectedTab setter, so PropertyChanged fires only when the tab actually
        /// differs.
        /// </summary>
        public void AktiviereTab(WohnungTabs tab)
        {
            SelectedTab = tab;
        }

        /// <summary>
        /// Deletes the shown apartment in four steps: require a loaded apartment, refuse one still
        /// in EditState New (not yet saved), ask WohnungenHelper whether deletion is allowed, then
        /// ask for confirmation via AntwortIstPositiv. When either check answers no, the method
        /// ends without change.
        /// </summary>
        public void WohnungLöschen()
        {
            Logger.Log("CtrlWohnungViewModel.WohnungLöschen");
            Logger.IndentLevel ++;
            if (_wohnung == null)
            {
                throw new NullReferenceException(nameof(Wohnung));
            }
            if (_wohnung.EditState == EditState.New)
            {
                throw new ApplicationException("Diese Wohnung wurde noch nicht gespeichert und kann somit auch nicht gelöscht werden. Um diese Wohnung zu löschen, wechseln Sie einfach zu einer anderen Wohnung bzw. schliessen Sie den Wohnungsdialog, ohne die Wohnung zu speichern!");
            }

            if (WohnungenHelper.WohnungLöschenErlaubt(_database, _wohnung.Id))
            {
                const string frage = "Beim Löschen einer Wohnung gehen alle zugehörigen Daten wie z. B. Eigentümer, Mieter, Verbrauchsdaten, usw. verloren.";
                if (AntwortIstPositiv(frage, "Wohnung löschen"))
                {
                    // UpdateTrans receives the apartment with EditState Deleted; if the manager
                    // then raises its Deleted event with this apartment as sender,
                    // WohnungenManager_Deleted raises WohnungGelöscht.
                    _wohnung.EditState = EditState.Deleted;
                    new WohnungenManager(_database).UpdateTrans(_wohnung);
                }
            }

            Logger.IndentLevel--;
        }

        /// <summary>
        /// An id of null or 0 creates a new apartment; any other id loads it. Example: LoadData(0)
        /// shows a new apartment and switches to the Wohnung tab, LoadData(12) loads apartment 12
        /// and keeps the current tab.
        /// </summary>
        public void LoadData(int? wohnungId)
        {
            Logger.Log($"CtrlWohnungViewModel.LoadData({wohnungId})");
            Logger.IndentLevel ++;
            // Assigning through the property runs WohnungChanged_, so building defaults and
            // VerbrauchsinformationErlaubt are set before the figures are filled below.
            Wohnung = wohnungId == null || wohnungId == 0
                ? Wohnung.GetNewWohnung()
                : new WohnungenManager(_database).Select(wohnungId.Value, false);

            // If Select returns null while another apartment was shown, the setter stores null and
            // the exception from WohnungChanged_ goes to OnException; this throw then reports the
            // missing id to the caller.
            if (Wohnung == null)
            {
                throw new NullReferenceException($"Wohnung mit Id={wohnungId} wurde in der Datenbank nicht gefunden!");
            }

            // This class sets the flag only here, so later EditState changes on the same object do
            // not update it.
            WohnungIstNichtNeu = Wohnung.EditState != EditState.New;
            // Both calls need a non-null Wohnung, hence they follow the null check.
            FillWohnungszahlen();
            SetMoveState();

            if (wohnungId == null || wohnungId == 0)
            {
                SelectedTab = WohnungTabs.Wohnung;
            }

            Logger.IndentLevel--;
        }

        /// <summary>
        /// Saves only a changed apartment and only after validation; a validation failure leaves as
        /// an ApplicationException from CheckWohnung and propagates to the caller.
        /// </summary>
        public void SaveData()
        {
            Logger.Log("CtrlWohnungViewModel.SaveData");
            Logger.IndentLevel ++;
            if (DataChanged())
            {
                if (DataOk())
                {
                    if (IstWohnungChanged())
                    {
                        if (_wohnung == null)
                        {
                            throw new NullReferenceException(nameof(Wohnung));
                        }

                        new WohnungenManager(_database).Update(_wohnung);
                    }
                }
            }

            Logger.IndentLevel--;
        }

        /// <summary>
        /// Returns true whenever CheckWohnung does not throw; invalid input is reported only
        /// through the exception.
        /// </summary>
        public bool DataOk()
        {
            Logger.Log("CtrlWohnungViewModel.DataOk");
            Logger.IndentLevel ++;
            CheckWohnung();
            Logger.IndentLevel--;
            return true;
        }

        /// <summary>
        /// True for any EditState other than Unchanged, so an apartment in state New counts as
        /// changed before anything is typed.
        /// </summary>
        public bool DataChanged()
        {
            Logger.Log("CtrlWohnungViewModel.DataChanged");
            Logger.IndentLevel ++;
            var res = IstWohnungChanged();
            Logger.IndentLevel--;
            Logger.Log($"CtrlWohnungViewModel.DataChanged={res}");
            return res;
        }

        /// <summary>
        /// Maps the active tab to its help topic; unlisted tab values fall back to the same topic
        /// as the Wohnung tab.
        /// </summary>
        public HilfeId GetHilfeId()
        {
            Logger.Log("CtrlWohnungViewModel.GetHilfeId");
            switch (SelectedTab)
            {
                case WohnungTabs.Wohnung:
                    return HilfeId.OptionenWohnungen;
                
                case WohnungTabs.Eigentümer:
                    return HilfeId.Eigentümer;
                    
                case WohnungTabs.Mieter:
                    return HilfeId.Mieter;
                    
                case WohnungTabs.Kosten:
                    return HilfeId.WohnungKosten;
                
                case WohnungTabs.Infos:
                    return HilfeId.WohnungInfos;
                
                case WohnungTabs.SpezSchlüssel:
                    return HilfeId.WohnungSchlüssel;

                case WohnungTabs.Dokumente:
                    return HilfeId.WohnungDokumente;
                
                default:
                    return HilfeId.OptionenWohnungen;
            }
        }

        /// <summary>
        /// Sums the six cost components into GesamtKosten; the component setters do not trigger it,
        /// so callers run it after changing any of them. Example: Miete 800, Garage 50, Hausgeld 0,
        /// Rücklage 0, Nebenkosten 150, Heizkosten 100 gives 1100.
        /// </summary>
        public void SetGesamtKosten()
        {
            Logger.Log("CtrlWohnungViewModel.SetGesamtKosten");
            GesamtKosten = MieteKosten + GarageKosten + HausgeldKosten + RücklageKosten + Nebenkosten + Heizkosten;
        }

        /// <summary>
        /// Detaches all static manager handlers; without this call the managers keep invoking this
        /// view model and keep it reachable.
        /// </summary>
        public void Dispose()
        {
            Logger.Log("CtrlWohnungViewModel.Dispose");
            RemoveEvents();
        }

        #region Properties

        /// <summary>
        /// The setters below share one pattern: return early when the value is unchanged, otherwise
        /// store it and raise PropertyChanged, so bindings are not refreshed needlessly.
        /// </summary>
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
                OnPropertyChanged();
            }
        }

        public bool VerbrauchsinformationErlaubt
        {
            get => _verbrauchsinformationErlaubt;
            set
            {
                if (value == _verbrauchsinformationErlaubt)
                {
                    return;
                }

                _verbrauchsinformationErlaubt = value;
                OnPropertyChanged();
            }
        }
        
        public bool WohnungIstNichtNeu
        {
            get => _wohnungIstNichtNeu;
            set
            {
                if (value == _wohnungIstNichtNeu)
                {
                    return;

                }
                _wohnungIstNichtNeu = value;
                OnPropertyChanged();
            }
        }

        public string EigentümerAktuell
        {
            get => _eigentümerAktuell;
            set
            {
                if (value == _eigentümerAktuell)
                {
                    return;
                }

                _eigentümerAktuell = value;
                OnPropertyChanged();
            }
        }

        public string MieterAktuell
        {
            get => _mieterAktuell;
            set
            {
                if (value == _mieterAktuell)
                {
                    return;
                }

                _mieterAktuell = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Doubles are compared with Equals rather than ==, so NaN assigned over NaN counts as
        /// unchanged and raises no notification.
        /// </summary>
        public double Nebenkosten
        {
            get => _nebenkosten;
            set
            {
                if (value.Equals(_nebenkosten))
                {
                    return;

                }
                _nebenkosten = value;
                OnPropertyChanged();
            }
        }

        public double Heizkosten
        {
            get => _heizkosten;
            set
            {
                if (value.Equals(_heizkosten))
                {
                    return;

                }
                _heizkosten = value;
                OnPropertyChanged();
            }
        }

        public double MieteKosten
        {
            get => _mieteKosten;
            set
            {
                if (value.Equals(_mieteKosten))
                {
                    return;

                }
                _mieteKosten = value;
                OnPropertyChanged();
            }
        }

        public double GarageKosten
        {
            get => _garageKosten;
            set
            {
                if (value.Equals(_garageKosten))
                {
                    return;

                }
                _garageKosten = value;
                OnPropertyChanged();
            }
        }

        public double HausgeldKosten
        {
            get => _hausgeldKosten;
            set
            {
                if (value.Equals(_hausgeldKosten))
                {
                    return;

                }
                _hausgeldKosten = value;
                OnPropertyChanged();
            }
        }

        public double RücklageKosten
        {
            get => _rücklageKosten;
            set
            {
                if (value.Equals(_rücklageKosten))
                {
                    return;

                }
                _rücklageKosten = value;
                OnPropertyChanged();
            }
        }

        public double GesamtKosten
        {
            get => _gesamtKosten;
            set
            {
                if (value.Equals(_gesamtKosten))
                {
                    return;

                }
                _gesamtKosten = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// After notifying, SelectedTabChanged runs inside try; any exception goes to OnException
        /// instead of leaving the setter.
        /// </summary>
        public WohnungTabs SelectedTab
        {
            get => _selectedTab;
            set
            {
                if (value == _selectedTab)
                {
                    return;

                }
                _selectedTab = value;
                OnPropertyChanged();
                try
                {
                    SelectedTabChanged();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }

        /// <summary>
        /// Reassigning the same object is ignored, so WohnungChanged_ and the WohnungChanged event
        /// run only for a different apartment; their exceptions are passed to OnException, so
        /// callers such as LoadData do not see them.
        /// </summary>
        public Wohnung Wohnung
        {
            get => _wohnung;
            set
            {
                if (Equals(value, _wohnung))
                {
                    return;
                }
                Logger.Log("CtrlWohnungViewModel.Wohnung.Set");
                Logger.IndentLevel ++;
                _wohnung = value;
                OnPropertyChanged();
                try
                {
                    WohnungChanged_();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }

                Logger.IndentLevel--;
                Logger.Log("CtrlWohnungViewModel.Wohnung.Set-Finisch");
            }
        }

        public ObservableCollection<GebäudeViewModel> Gebäuden
        {
            get => _gebäuden;
            set
            {
                if (Equals(value, _gebäuden))
                {
                    return;
                }
                _gebäuden = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting a building runs GebäudeChanged, which fills the address of a new apartment; its
        /// exceptions go to OnException.
        /// </summary>
        public GebäudeViewModel Gebäude
        {
            get => _gebäude;
            set
            {
                if (Equals(value, _gebäude))
                {
                    return;
                }
                Logger.Log("CtrlWohnungViewModel.Gebäude.Set");
                Logger.IndentLevel ++;
                _gebäude = value;
                OnPropertyChanged();
                try
                {
                    GebäudeChanged();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }

                Logger.IndentLevel--;
                Logger.Log("CtrlWohnungViewModel.Gebäude.Set-Finisch");
            }
        }

        /// <summary>
        /// Set in WohnungChanged_ to true only for new apartments; it also decides whether
        /// GebäudenManager_Inserted reloads the list.
        /// </summary>
        public bool GebäudeIstEnabled
        {
            get => _gebäudeIstEnabled;
            set
            {
                if (value == _gebäudeIstEnabled)
                {
                    return;
                }
                _gebäudeIstEnabled = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<Objekttyp> Objekttypen
        {
            get => _objekttypen;
            set
            {
                if (Equals(value, _objekttypen))
                {
                    return;
                }
                _objekttypen = value;
                OnPropertyChanged();
            }
        }

        public Objekttyp Objekttyp
        {
            get => _objekttyp;
            set
            {
                if (Equals(value, _objekttyp))
                {
                    return;
                }
                _objekttyp = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<Etage> Etagen
        {
            get => _etagen;
            set
            {
                if (Equals(value, _etagen))
                {
                    return;
                }
                _etagen = value;
                OnPropertyChanged();
            }
        }

        public Etage Etage
        {
            get => _etage;
            set
            {
                if (Equals(value, _etage))
                {
                    return;
                }
                _etage = value;
                OnPropertyChanged();
            }
        }

        public bool FirstEnabled
        {
            get => _firstEnabled;
            set
            {
                if (value == _firstEnabled)
                {
                    return;
                }

                _firstEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool PreviousEnabled
        {
            get => _previousEnabled;
            set
            {
                if (value == _previousEnabled)
                {
                    return;
                }
                
                _previousEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool NextEnabled
        {
            get => _nextEnabled;
            set
            {
                if (value == _nextEnabled)
                {
                    return;
                }

                _nextEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool LastEnabled
        {
            get => _lastEnabled;
            set
            {
                if (value == _lastEnabled)
                {
                    return;
                }

                _lastEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled lazily from WohnungTask.GetSortedList and cached until MoveInit clears it after
        /// an apartment insert, update or delete; GetWohnungToMove and SetMoveState both index into
        /// this same order.
        /// </summary>
        private List<Wohnung> Wohnungen
        {
            get
            {
                _wohnungen ??= WohnungTask.GetSortedList(_database);

                return _wohnungen;
            }
        }

        public string Aufzug
        {
            get => _aufzug;
            set {
                if (Equals(value, _aufzug))
                {
                    return;
                }

                _aufzug = value;
                OnPropertyChanged();
            }
        }

        public double Zimmer
        {
            get => _zimmer;
            set
            {
                if (value.Equals(_zimmer))
                {
                    return;
                }

                _zimmer = value;
                OnPropertyChanged();
            }
        }

        public double UmbauterRaum
        {
            get => _umbauterRaum;
            set
            {
                if (value.Equals(_umbauterRaum))
                {
                    return;
                }
                _umbauterRaum = value;
                OnPropertyChanged();
            }
        }

        public double Wohnfläche
        {
            get => _wohnfläche;
            set
            {
                if (value.Equals(_wohnfläche))
                {
                    return;
                }
                _wohnfläche = value;
                OnPropertyChanged();
            }
        }

        public double BeheizteFläche
        {
            get => _beheizteFläche;
            set
            {
                if (value.Equals(_beheizteFläche))
                {
                    return;
                }
                _beheizteFläche = value;
                OnPropertyChanged();
            }
        }

        public double Miteigentumsanteil
        {
            get => _miteigentumsanteil;
            set
            {
                if (value.Equals(_miteigentumsanteil))
                {
                    return;
                }
                _miteigentumsanteil = value;
                OnPropertyChanged();
            }
        }

        public double Personenzahl
        {
            get => _personenzahl;
            set
            {
                if (value.Equals(_personenzahl))
                {
                    return;
                }
                _personenzahl = value;
                OnPropertyChanged();
            }
        }

        public double HkvZähler
        {
            get => _hkvZähler;
            set
            {
                if (value.Equals(_hkvZähler))
                {
                    return;

                }
                _hkvZähler = value;
                OnPropertyChanged();
            }
        }

        public double Wasserzähler
        {
            get => _wasserzähler;
            set
            {
                if (value.Equals(_wasserzähler))
                {
                    return;
                }
                _wasserzähler = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region private

        /// <summary>
        /// Finds the apartment to navigate to in the cached sorted list, or null when the list is
        /// empty or the move runs past either end. First and Last ignore the current apartment;
        /// with no Wohnung the first entry is returned.
        /// </summary>
        public Wohnung GetWohnungToMove(MoveType moveType)
        {
            Logger.Log("CtrlWohnungViewModel.GetWohnungToMove");
            var wohnungen = Wohnungen;
            if (wohnungen != null && wohnungen.Count > 0)
            {
                switch (moveType)
                {
                    case MoveType.First :
                        return wohnungen[0];

                    case MoveType.Last :
                        return wohnungen[wohnungen.Count - 1];
                }

                if (Wohnung == null)
                {
                    return wohnungen[0];
                }
                // Matching is by Id, and any move type other than Previous steps forward. Example:
                // ids 3, 5, 9 with current 5 give 3 for Previous and 9 for Next; with current 9,
                // Next reaches index 3 and returns null. An apartment missing from the list gives
                // index -1, so Next returns the first entry and Previous null.
                var i = wohnungen.FindIndex(x => x?.Id == Wohnung.Id);
                i = moveType == MoveType.Previous ? i - 1 : i + 1;
                if (0 <= i && i < wohnungen.Count)
                {
                    return wohnungen[i];
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Only drops the cache; the list is fetched again on the next read of Wohnungen.
        /// </summary>
        private void MoveInit()
        {
            Logger.Log("CtrlWohnungViewModel.MoveInit");
            _wohnungen = null;
        }

        /// <summary>
        /// Enables the navigation buttons from the current apartment's index. Example: with three
        /// apartments, index 0 disables First and Previous and enables Next and Last; index 2 does
        /// the reverse. A new apartment not in the list gets index -1, so First and Previous are
        /// off and Next and Last are on whenever the list holds at least one entry.
        /// </summary>
        private void SetMoveState()
        {
            Logger.Log("CtrlWohnungViewModel.SetMoveState");
            if (Wohnung != null)
            {
                // Wohnungen yields null only if GetSortedList returned null.
                if (Wohnungen == null)
                {
                    throw new NullReferenceException(nameof(Wohnungen));
                }
                var i = Wohnungen.FindIndex(x => x?.Id == Wohnung.Id);
                var lastIndex = Wohnungen.Count - 1;
                FirstEnabled = i > 0;
                PreviousEnabled = i > 0;
                NextEnabled = i < lastIndex;
                LastEnabled =  i < lastIndex;
            }
        }

        /// <summary>
        /// Shows the figures in effect today: loads all figures of the apartment, drops those whose
        /// Ab date lies after today, sorts the rest newest first and takes the newest entry per
        /// type. A type without any remaining entry shows the value of a new Wohnungszahl.
        /// </summary>
        private void FillWohnungszahlen()
        {
            if (Wohnung == null)
            {
                throw new NullReferenceException(nameof(Wohnung));
            }
            // Entries with Ab equal to today already count as in effect; one starting tomorrow is
            // ignored until then.
            var zahlen = new WohnungszahlenManager(_database)
                .SelectByWohnung(Wohnung.Id)
                .FindAll(x => x.Ab <= DateTime.Today)
                .OrderByDescending(x => x.Ab)
                .ToList();
            
            var liste = zahlen.FindAll(x => x.Typ == WohnungszahlTyp.Aufzug);
            
            // The list is sorted newest first, so the first entry is the elevator record
            // currently in effect, as in GetZahl, which also takes the first (newest) entry. With
            // entries from 2019 and 2022, this picks 2022.
            var zahl = liste.Count > 0 ? liste[0] : new Wohnungszahl();
            Aufzug = zahl.AufzugVorhanden;

            Zimmer = GetZahl(zahlen, WohnungszahlTyp.Zimmer);
            UmbauterRaum = GetZahl(zahlen, WohnungszahlTyp.UmbauterRaum);
            Wohnfläche = GetZahl(zahlen, WohnungszahlTyp.Wohnfläche);
            BeheizteFläche = GetZahl(zahlen, WohnungszahlTyp.BeheizteFläche);
            Miteigentumsanteil = GetZahl(zahlen, WohnungszahlTyp.Miteigentumsanteil);
            Personenzahl = GetZahl(zahlen, WohnungszahlTyp.Personentage);
            HkvZähler = GetZahl(zahlen, WohnungszahlTyp.AnzahlHkvZähler);
            Wasserzähler = GetZahl(zahlen, WohnungszahlTyp.AnzahlWasserzähler);
        }

        /// <summary>
        /// Relies on the caller's newest-first order and returns Anzahl of the first entry of the
        /// given type; with none, a new Wohnungszahl's Anzahl is returned.
        /// </summary>
        private double GetZahl(List<Wohnungszahl> list, WohnungszahlTyp typ)
        {
            var liste = list.FindAll(x => x.Typ == typ);
            
            var zahl = liste.Count > 0 ? liste[0] : new Wohnungszahl();
            return zahl.Anzahl;
        }


        /// <summary>
        /// Counts every EditState other than Unchanged as a change, including New and Deleted; a
        /// null apartment counts as unchanged.
        /// </summary>
        private bool IstWohnungChanged()
        {
            var ret = _wohnung != null && _wohnung.EditState != EditState.Unchanged;
            Logger.Log($"CtrlWohnungViewModel.IstWohnungChanged=={ret}");
            return ret;
        }

        /// <summary>
        /// Runs from the Wohnung setter. The event fires first; then building choice is enabled
        /// only for a new apartment, and a new apartment without a building gets a default.
        /// </summary>
        private void WohnungChanged_()
        {
            Logger.Log("CtrlWohnungViewModel.WohnungChanged_");
            Logger.IndentLevel ++;
            if (_wohnung == null)
            {
                throw new NullReferenceException(nameof(Wohnung));
            }

            WohnungChanged?.Invoke(this, EventArgs.Empty);
            GebäudeIstEnabled = _wohnung.EditState == EditState.New;
            if (_wohnung.EditState == EditState.New && _wohnung.GebäudeId == 0)
            {
                if (Gebäuden != null && Gebäuden.Count > 0 && Gebäuden[0] != null )
                {
                    // Global.GebäudeId wins when set, otherwise the first listed building is used;
                    // Global.GebäudeId is not checked against the list. Example: with
                    // Global.GebäudeId null and a first building of Id 4, the new apartment gets
                    // GebäudeId 4. The Gebäude property is not set here.
                    var id = Global.GebäudeId == null ? Gebäuden[0].Id : Global.GebäudeId.Value;
                    _wohnung.GebäudeId = id;
                }
            }

            // Computed after the default building is assigned, so a new apartment already gets the
            // answer for that building.
            VerbrauchsinformationErlaubt = VerbrauchsinformationIstErlaubt();
            Logger.IndentLevel--;
        }

        /// <summary>
        /// True only when the apartment has a positive GebäudeId, that building is in Gebäuden, and
        /// its Original has HeizkostenabrechnungSelber set; a building absent from the list, for
        /// instance after GebäudenManager_Deleted removed it, yields false. This class recomputes
        /// it only when Wohnung is assigned.
        /// </summary>
        private bool VerbrauchsinformationIstErlaubt()
        {
            var res = false;
            if (Wohnung?.GebäudeId > 0)
            {
                if (Gebäuden != null)
                {
                    var gebäude = Gebäuden.FirstOrDefault(x => x.Id == Wohnung.GebäudeId);
                    if (gebäude != null)
                    {
                        res = gebäude.Original.HeizkostenabrechnungSelber;
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Only logs; a tab switch has no further effect in this class.
        /// </summary>
        private void SelectedTabChanged()
        {
            Logger.Log("CtrlWohnungViewModel.SelectedTabChanged");
            Logger.IndentLevel ++;
            Logger.IndentLevel--;
        }

        /// <summary>
        /// Only a new apartment takes over street, postcode and city of the chosen building; an
        /// existing apartment keeps its own address when the selection changes.
        /// </summary>
        private void GebäudeChanged()
        {
            Logger.Log($"CtrlWohnungViewModel.GebäudeChanged, GebäudeId=={Gebäude?.Id}");
            Logger.IndentLevel ++;
            if (Gebäude != null)
            {
                if (Wohnung?.EditState == EditState.New)
                {
                    var gebäude = Gebäude.Original;
                    Wohnung.Strasse = gebäude.Strasse;
                    Wohnung.Plz = gebäude.Plz;
                    Wohnung.Ort = gebäude.Ort;
                }
            }
            Logger.IndentLevel--;
            Logger.Log("CtrlWohnungViewModel.GebäudeChanged-finisch");
        }

        /// <summary>
        /// Validates only a changed apartment, in a fixed order: a building must be selected, the
        /// designation must not be empty, and Von must not lie after Bis. The first failure throws
        /// an ApplicationException with a user message; Von equal to Bis, or either date missing,
        /// passes.
        /// </summary>
        private void CheckWohnung()
        {
            if (Wohnung != null && Wohnung.EditState != EditState.Unchanged)
            {
                if (Gebäude == null)
                {
                    throw new ApplicationException("Bitte wählen Sie ein Gebäude aus, bevor Sie die Wohnung speichern!");
                }

                if (string.IsNullOrEmpty(Wohnung.Bezeichnung))
                {
                    throw new ApplicationException("Bitte wählen Sie eine Wohnungsbezeichnung ein, bevor Sie die Wohnung speichern!");
                }

                if (Wohnung.Von != null && Wohnung.Bis != null)
                {
                    if (Wohnung.Von > Wohnung.Bis)
                    {
                        throw new ApplicationException("Das 'Aktiv ab'-Datum darf nicht nacht dem 'Aktiv bis'-Datum liegen");
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the whole collection, raising one PropertyChanged for Gebäuden; the current
        /// Gebäude object is neither looked up in nor reassigned from the new list.
        /// </summary>
        private void GebäudenLaden()
        {
            Logger.Log("CtrlWohnungViewModel.GebäudenLaden()");
            Logger.IndentLevel ++;
            var list = GebäudeViewModel.GetList(new GebäudenManager(_database).SelectSortiertAktive());
            Gebäuden = new ObservableCollection<GebäudeViewModel>(list);
            Logger.IndentLevel--;
            Logger.Log("CtrlWohnungViewModel.GebäudenLaden()-finisch");
        }

        /// <summary>
        /// As with buildings, the collection is replaced rather than cleared and refilled.
        /// </summary>
        private void ObjekttypenLaden()
        {
            Logger.Log("CtrlWohnungViewModel.ObjekttypenLaden()");
            var list = new ObjekttypManager(_database).SelectSortiert();
            Objekttypen = new ObservableCollection<Objekttyp>(list);
        }

        private void EtagenLaden()
        {
            Logger.Log("CtrlWohnungViewModel.EtagenLaden()");
            var liste = new EtagenManager(_database).SelectSortiert();
            Etagen = new ObservableCollection<Etage>(liste);
        }

        #endregion

        #region fields

        /// <summary>
        /// Taken from Global.Database at construction and passed to every manager created in this
        /// class.
        /// </summary>
        private readonly Database _database;

        private ObservableCollection<GebäudeViewModel> _gebäuden;

        private GebäudeViewModel _gebäude;

        private WohnungTabs _selectedTab;

        private Wohnung _wohnung;

        /// <summary>
        /// Null means the sorted navigation list must be fetched again; see Wohnungen and MoveInit.
        /// </summary>
        private List<Wohnung> _wohnungen;

        /// <summary>
        /// The four navigation flags are set together by SetMoveState.
        /// </summary>
        private bool _lastEnabled;

        private bool _nextEnabled;

        private bool _previousEnabled;

        private bool _firstEnabled;

        private Objekttyp _objekttyp;

        private ObservableCollection<Objekttyp> _objekttypen;

        private ObservableCollection<Etage> _etagen;

        private Etage _etage;

        private string _eigentümerAktuell;

        private string _mieterAktuell;

        private bool _gebäudeIstEnabled;

        private double _rücklageKosten;

        private double _hausgeldKosten;

        private double _garageKosten;

        private double _mieteKosten;

        private double _heizkosten;

        private double _nebenkosten;

        /// <summary>
        /// Changed only by SetGesamtKosten or a direct set, never by the component setters.
        /// </summary>
        private double _gesamtKosten;

        /// <summary>
        /// Set only in LoadData, from the loaded apartment's EditState.
        /// </summary>
        private bool _wohnungIstNichtNeu;

        private bool _ribbonVisible;

        private bool _verbrauchsinformationErlaubt;

        /// <summary>
        /// Figures filled by FillWohnungszahlen; SaveData writes only the Wohnung object, so edits
        /// to these fields are not saved by it.
        /// </summary>
        private string _aufzug;
        private double _zimmer;
        private double _umbauterRaum;
        private double _wohnfläche;
        private double _beheizteFläche;
        private double _miteigentumsanteil;
        private double _personenzahl;
        private double _hkvZähler;
        private double _wasserzähler;
        #endregion
    }
}
