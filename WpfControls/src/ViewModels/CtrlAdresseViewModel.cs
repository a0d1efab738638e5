/*
 * Loads one address together with its bank accounts, roles and contracts, and tracks edits through
 * EditState flags. It validates and saves those edits, and deletes accounts or the address only
 * after dependency checks. It also computes first/previous/next/last navigation over a cached,
 * sorted address list. LoadData is the entry point after construction: it wraps the record in an
 * AdresseViewModel, recomputes the navigation flags and reloads the dependent lists. The
 * constructor subscribes to static manager events so the lists refresh when other code changes
 * records, and Dispose must be called to unsubscribe them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib;
using Lib.Annotations;
using Lib.BingMaps;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Extensions;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using Lib.ViewModels.frmAdresse;
using AdresseViewModel = Lib.ViewModels.frmAdresse.AdresseViewModel;
using WpfElements;
using WpfElements.Enums;

namespace WpfControls.ViewModels
{
    public class CtrlAdresseViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised after the address currently shown was deleted elsewhere, once Adresse has already
        /// been cleared to null.
        /// </summary>
        public event EventHandler<System.EventArgs> AktivAdresseDeleted;
        /// <summary>
        /// This is a public delegate field rather than an event. SelectedTabChanged invokes it with
        /// the help topic of the newly selected tab, and nothing is raised while it is null.
        /// </summary>
        public EventHandler<HilfeIdEventArgs> SetHilfeId;

        /// <summary>
        /// Taken from Global.Database in the constructor and used for all loads and deletions.
        /// SaveData instead writes through the database passed to it.
        /// </summary>
        private readonly Database _database;
        private AdresseViewModel _adresse;
        private ObservableCollection<Anrede> _anreden;
        /// <summary>
        /// Lazily loaded, sorted address list used for navigation; null means not loaded yet (see
        /// Adressen and MoveInit).
        /// </summary>
        private List<Adresse> _adressen;
        private bool _firstEnabled;
        private bool _previousEnabled;
        private bool _nextEnabled;
        private bool _lastEnabled;
        private AdresseTabs _selectedTab;
        private ObservableCollection<Bankkonto> _bankkonten;
        private Bankkonto _bankkonto;
        private bool _moveVisible = false;
        private ObservableCollection<AdressVertrag> _verträge;
        private AdressVertrag _vertrag;
        private bool _ribbonVisible;
        private ObservableCollection<RollenControl> _rollen;

        /// <summary>
        /// The order matters: _database must be set before FillAnreden queries it, and Anreden must
        /// exist before LoadData builds an AdresseViewModel with it. Subscribing in AddEvents ties
        /// this instance to static events until Dispose runs.
        /// </summary>
        public CtrlAdresseViewModel()
        {
            Logger.Log("CtrlAdresseViewModel()");
            Logger.IndentLevel++;
            _database = Global.Database;
            MoveVisible = true;
            FillAnreden();
            AddEvents();
            Logger.IndentLevel--;
            Logger.Log("CtrlAdresseViewModel()-finisch");
        }

        #region Commands

        public void SetMoveVisible(bool moveVisible)
        {
            MoveVisible = moveVisible;
        }

        /// <summary>
        /// Copies street, postcode and town of the given flat into the first address block. Nothing
        /// changes if the flat is not found or no address is loaded.
        /// </summary>
        public void FillWohnungAdresse(int wohnungId)
        {
            var wManager = new WohnungenManager(_database);
            var wohnung = wManager.Select(wohnungId);
            if (wohnung != null && Adresse != null)
            {
                Adresse.Strasse1 = wohnung.Strasse;
                Adresse.Plz1 = wohnung.Plz;
                Adresse.Ort1 = wohnung.Ort;
            }
        }

        /// <summary>
        /// Sets the main-account flag on the account whose Id equals id and clears it on all
        /// others, so at most one stays set. For example, accounts 3, 7, 9 with id 7 give false,
        /// true, false, and an id matching none clears all of them.
        /// </summary>
        public void SetHauptkonto(int id)
        {
            if (Bankkonten != null)
            {
                foreach (var konto in Bankkonten)
                {
                    var istHauptkonto = konto.Id == id;
                    konto.IstHauptkonto = istHauptkonto;
                }
            }
        }

        /// <summary>
        /// Selects which of the two address blocks GetAdresse reads: 0 means the Strasse1/Plz1/Ort1
        /// set, any other value the Strasse2/Plz2/Ort2 set.
        /// </summary>
        public int AdresseIndex { get; set; }

        public void ShowMap()
        {
            BingAddress bingAddress = GetAdresse();
            if (bingAddress != null)
            {
                Bing.DisplayLocationInBrowser(bingAddress);
            }
        }

        /// <summary>
        /// Opens a route from the shown address to the address returned by GetManagerAddress;
        /// nothing happens when no address is loaded.
        /// </summary>
        public void ShowRouteplan()
        {
            BingAddress bingAddress = GetAdresse();
            if (bingAddress != null)
            {
                BingAddress verwalterAdress = GetManagerAddress();
                Bing.DisplayRouteInBrowser(bingAddress, verwalterAdress);
            }
        }

        private BingAddress GetAdresse()
        {
            BingAddress bingAddress = null;
            if (Adresse != null)
            {
                var ort = AdresseIndex == 0 ? Adresse.Ort1 : Adresse.Ort2;
                var plz = AdresseIndex == 0 ? Adresse.Plz1 : Adresse.Plz2;
                var strasse = AdresseIndex == 0 ? Adresse.Strasse1 : Adresse.Strasse2;
                bingAddress = new BingAddress(ort, strasse, plz, "Adresse");
            }
            return bingAddress;
        }

        private BingAddress GetManagerAddress()
        {
            var verwalter = (new VerwalterManager(_database)).SelectById();
            return new BingAddress(verwalter.Ort, verwalter.Strasse, verwalter.Plz, "Verwalter Adresse");
        }

        /// <summary>
        /// A null or 0 id creates a fresh unsaved Adresse without querying, and any other id must
        /// exist or an ApplicationException is thrown. Only a null id switches to the Adresse tab,
        /// so an id of 0 keeps the current tab. The navigation flags are recomputed before the
        /// dependent lists are reloaded.
        /// </summary>
        public void LoadData(int? adresseId)
        {
            var manager = new AdressenManager(_database);
            Adresse adresse = (adresseId == null || adresseId == 0) ? new Adresse() : manager.Select(adresseId.Value);
            if (adresse == null)
            {
                throw new ApplicationException(string.Format("Die Adresse mit id=={0} wurde nicht gefunden", adresseId.Value));
            }

            Adresse = new AdresseViewModel(adresse, Anreden);
            SetMoveState();
            FillBankkonten();
            if (!adresseId.HasValue) SelectedTab = AdresseTabs.Adresse;

            LoadRollenUndVerträge(adresseId);
        }

        /// <summary>
        /// Roles are taken from the contracts and reduced with Distinct, so two contracts with the
        /// same role yield one RollenControl, while Verträge keeps every contract.
        /// </summary>
        private void LoadRollenUndVerträge(int? adresseId)
        {
            var verträge = AdresseHelper.GetVerträge(adresseId);
            var rollen = verträge.Select(x => x.Rolle).Distinct().ToList();
            var rollenControls = GetRollenControls(rollen);
            Rollen = new ObservableCollection<RollenControl>(rollenControls);
            Verträge = new ObservableCollection<AdressVertrag>(verträge);
        }

        private List<RollenControl> GetRollenControls(List<Rolle> rollen)
        {
            var rollenControls = new List<RollenControl>();
            foreach (var rolle in rollen)
            {
                // Ids are compared instead of objects: the owner role maps to Eigentümer, the
                // tenant role to Mieter, and every other role falls back to Lieferant.
                var rType = rolle.Id == Rolle.GetEigentümerRolle().Id
                    ? RollenType.Eigentümer
                    : rolle.Id == Rolle.GetMieterRolle().Id
                            ? RollenType.Mieter
                            : RollenType.Lieferant;
                rollenControls.Add(new RollenControl(rType, rolle.Bezeichnung));
            }
            return rollenControls;
        }

        /// <summary>
        /// Writes nothing unless something changed, the address checks pass and an original record
        /// is loaded. DataOk throws ApplicationException when the salutation text breaks its
        /// limits, and that exception reaches the caller.
        /// </summary>
        public void SaveData(Database database)
        {
            if (DataChanged() && DataOk())
            {
                if (Adresse?.Original != null)
                {
                    SaveData_(database);
                }
            }
        }

        /// <summary>
        /// The address and the bank accounts are written in two separate manager calls, and the
        /// address only when its EditState is not Unchanged.
        /// </summary>
        private void SaveData_(Database database)
        {
            if (AdresseChanged())
            {
                var manager = new AdressenManager(database);
                manager.Update(Adresse.Original);
            }

            var changes = GetBankkontenChanges();
            if (changes.Count > 0)
            {
                BaseManager<Bankkonto> manager = new BankkontenManager(database);
                manager.Update(changes);
            }
        }

        private bool AdresseChanged()
        {
            // A missing record counts as unchanged, which also keeps the next line from reading a
            // null _adresse.
            if (_adresse?.Original == null) return false;

            var adresseChanged = _adresse != null && _adresse.Original.EditState != EditState.Unchanged;
            return adresseChanged;
        }

        private bool BankkontenChanged()
        {
            var bankChanges = GetBankkontenChanges();
            return bankChanges.Count > 0;
        }

        [NotNull]
        private List<Bankkonto> GetBankkontenChanges()
        {
            // Collects every non-null account whose EditState is anything but Unchanged, so added,
            // modified and deleted accounts go to Update together. A missing collection yields an
            // empty list, never null.
            var changes = Bankkonten != null
                              ? Bankkonten.ToList().FindAll(x => x != null && x.EditState != EditState.Unchanged)
                              : new List<Bankkonto>();
            return changes;
        }

        /// <summary>
        /// Returns true unless CheckAdresse throws, so failures are reported only through the
        /// exception.
        /// </summary>
        public bool DataOk()
        {
            CheckAdresse();
            return true;
        }

        /// <summary>
        /// Runs only when the address has pending edits. The free salutation may have at most 3
        /// lines and at most 60 characters in its longest line; a 4-line text fails on the first
        /// rule before its line lengths are looked at.
        /// </summary>
        private void CheckAdresse()
        {
            if (Adresse?.Original != null && Adresse.Original.EditState != EditState.Unchanged)
            {
                if (Adresse.AnredeFrei != null)
                {
                    if (Adresse.AnredeFrei.ZeilenCount() > 3)
                    {
                        throw new System.ApplicationException($"Die Anrede darf nicht mehr als 3 Zeilen sein. In Moment ist es {Adresse.AnredeFrei.ZeilenCount()}");
                    }
                    if (Adresse.AnredeFrei.MaxZeichenProZeile() > 60)
                    {
                        throw new System.ApplicationException($"Die Anrede darf pro Zeile nicht mehr als 60 Zeichen haben. In Moment ist es {Adresse.AnredeFrei.MaxZeichenProZeile()}");
                    }
                }
            }
        }

        /// <summary>
        /// The account is marked Deleted and written in one UpdateTrans call right away, not on the
        /// next SaveData. BankkontoLöschbar throws if the account is still referenced, so nothing
        /// changes in that case.
        /// </summary>
        public void BankkontoLöschen()
        {
            if (Bankkonto != null)
            {
                if (BankkontoLöschbar())
                {
                    Bankkonto.EditState = EditState.Deleted;
                    var manger = new BankkontenManager(_database);
                    manger.UpdateTrans(Bankkonto);
                }
            }
        }

        /// <summary>
        /// Looks for owners first and queries tenants only when no owner uses the account. Either
        /// match leads to an ApplicationException, so the method never returns false.
        /// </summary>
        private bool BankkontoLöschbar()
        {
            var eigentümer = (new EigentümerManager(_database)).Select()
                                                               .FindAll(x => x.BankkontoId == Bankkonto.Id);
            var ok = eigentümer.Count == 0;
            if (ok)
            {
                var mieter = (new MieterManager(_database)).Select()
                                                           .FindAll(x => x.BankkontoId == Bankkonto.Id);
                ok = mieter.Count == 0;
            }
            if (!ok)
            {
                throw new ApplicationException("Die Bankverbindung kann nicht gelöscht werden. " + Environment.NewLine +
                                               "Löschen ist erst möglich, wenn die Bankverbindung nicht mehr bei einem Mieter oder Eigentümer genutzt wird.");
            }
            return true;
        }

        /// <summary>
        /// Both checks run every time; the result is true when the address or any bank account has
        /// pending changes.
        /// </summary>
        public bool DataChanged()
        {
            var adresseChanged = AdresseChanged();
            var bankChanged = BankkontenChanged();
            return adresseChanged || bankChanged;
        }

        /// <summary>
        /// Replaces the whole collection instead of editing it, and is skipped while no address is
        /// loaded.
        /// </summary>
        private void FillBankkonten()
        {
            if (Adresse != null)
            {
                var manager = new BankkontenManager(_database);
                List<Bankkonto> konten = manager.SelectByAdresse(Adresse.Id);
                Bankkonten = new ObservableCollection<Bankkonto>(konten);
            }
        }

        public bool RibbonVisible
        {
            get => _ribbonVisible;
            set
            {
                if (value == _ribbonVisible) return;
                _ribbonVisible = value;
                OnPropertyChanged(nameof(RibbonVisible));
            }
        }

        public ObservableCollection<Bankkonto> Bankkonten
        {
            get => _bankkonten;
            set
            {
                if (Equals(value, _bankkonten)) return;
                _bankkonten = value;
                OnPropertyChanged(nameof(Bankkonten));
            }
        }

        public Bankkonto Bankkonto
        {
            get => _bankkonto;
            set
            {
                if (Equals(value, _bankkonto)) return;
                _bankkonto = value;
                OnPropertyChanged(nameof(Bankkonto));
            }
        }

        /// <summary>
        /// Setting a new tab raises the help topic delegate. Exceptions from that are handed to
        /// OnException so they do not escape the property setter.
        /// </summary>
        public AdresseTabs SelectedTab
        {
            get => _selectedTab;
            set
            {
                if (value == _selectedTab) return;
                _selectedTab = value;
                OnPropertyChanged(nameof(SelectedTab));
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

        private void SelectedTabChanged()
        {
            if (SetHilfeId != null)
            {
                var e = new HilfeIdEventArgs(GetHilfeId());
                SetHilfeId?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Unknown tab values fall back to the address help topic, the same as the Adresse tab.
        /// </summary>
        public HilfeId GetHilfeId()
        {
            switch (SelectedTab)
            {
                case AdresseTabs.Adresse: return HilfeId.AdresseAdresse;
                case AdresseTabs.Dokumente: return HilfeId.AdresseDokumente;
                case AdresseTabs.Datenschutz: return HilfeId.AdresseDatenschutz;
                case AdresseTabs.Bankverbindungen: return HilfeId.AdresseBankverbindungen;
                case AdresseTabs.Objekte: return HilfeId.AdresseObjekte;
                case AdresseTabs.Infos: return HilfeId.AdresseInfos;
                default: return HilfeId.AdresseAdresse;
            }
        }

        /// <summary>
        /// Checks run in order: a missing record throws NullReferenceException, an unsaved (New)
        /// record cannot be deleted, and an address still used by tenants or owners is refused.
        /// Only then is the user asked, and the method returns true only when the deletion was
        /// written.
        /// </summary>
        public bool LöscheAdresse()
        {
            var löschen = false;
            if (Adresse?.Original == null) throw new NullReferenceException("Adresse");
            if (Adresse.Original.EditState == EditState.New)
            {
                throw new ApplicationException("Diese Adresse wurde noch nicht gespeichert und kann somit auch nicht gelöscht werden. Um die Adresse zu löschen, wechseln Sie einfach zu einer anderen Adresse bzw. schliessen Sie den Adressdialog, ohne die Adresse zu speichern!");
            }

            if (VerträgeExistieren())
            {
                throw new ApplicationException("Diese Adresse wird noch in einem Mieter- oder Eigentümerdatensatz verwendet und kann daher nicht gelöscht werden. Um die Adresse zu löschen, müssen Sie sie zunächst aus allen Mieter-/Eigentümerdatensätzen entfernen!");
            }
             
            if (AntwortIstPositiv("Soll die aktuelle Adresse wirklich gelöscht werden?", "Adresse löschen"))
            {
                // Checked again after the confirmation dialog, since AdressenManager_Deleted can
                // set Adresse to null.
                if (Adresse?.Original == null) throw new NullReferenceException("Adresse");
                Adresse.Original.EditState = EditState.Deleted;
                var manager = new AdressenManager(_database);
                manager.UpdateTrans(Adresse.Original);
                löschen = true;
            }
            return löschen;
        }

        /// <summary>
        /// Must be called when the control goes away. The subscriptions are on static events, which
        /// otherwise keep this instance referenced and reacting to changes.
        /// </summary>
        public void Dispose()
        {
            Logger.Log("CtrlAdresseViewModel.Dispose()");
            Logger.IndentLevel++;
            RemoveEvents();
            Logger.IndentLevel--;
            Logger.Log("CtrlAdresseViewModel.Dispose()-finisch");
        }

        #endregion

        /// <summary>
        /// Rebuilds both the free salutation and the free letter salutation from the original
        /// record and the current salutation list, overwriting any text typed into them.
        /// </summary>
        public void BaueFreieAnreden()
        {
            if (Adresse?.Original != null && Anreden != null)
            {
                var anreden = Anreden.ToList();
                Adresse.AnredeFrei = Adresse.Original.BaueFreieAnrede(anreden);
                Adresse.BriefanredeFrei = Adresse.Original.BaueFreieBriefanrede(anreden);
            }
        }

        #region Properties

        public bool MoveVisible
        {
            get => _moveVisible;
            set
            {
                if (value == _moveVisible) return;
                _moveVisible = value;
                OnPropertyChanged(nameof(MoveVisible));
            }
        }

        /// <summary>
        /// Loaded on first access and then kept; MoveInit clears it so the next access reloads from
        /// the database.
        /// </summary>
        private List<Adresse> Adressen => _adressen ?? (_adressen = new AdressenManager(_database).SelectSortiert());

        #endregion

        /// <summary>
        /// First and Last ignore the current address. Previous and Next find the current record by
        /// Id, step one place, and return null past either end: with 5 addresses and the current
        /// one at index 4, Next gives index 5 and returns null. If the current record is not in the
        /// list, FindIndex yields -1, so Next returns the first address and Previous returns null.
        /// An empty list returns null for every move type.
        /// </summary>
        public Adresse GetAdresseToMove(MoveType moveType)
        {
            var adressen = Adressen;
            if (adressen?.Count > 0)
            {
                switch (moveType)
                {
                    case MoveType.First:
                        return adressen[0];

                    case MoveType.Last:
                        return adressen[adressen.Count - 1];

                    default:
                        // With no address loaded, Previous and Next both return the first entry.
                        if (Adresse == null) return adressen[0];

                        var index = adressen.FindIndex(x =>
                                                          x != null &&
                                                          x.Id == Adresse?.Original?.Id);
                        index = moveType == MoveType.Previous ? index - 1 : index + 1;
                        if (index >= 0 && index < adressen.Count)
                        {
                            return adressen[index];
                        }
                        return null;
                }
            }
            return null;
        }

        private void MoveInit()
        {
            _adressen = null;
        }

        /// <summary>
        /// Derives the four button flags from the position of the shown address; with 5 addresses
        /// and the current one at index 0, First/Previous are disabled and Next/Last enabled. An
        /// unsaved address is not in the list (index -1), so First/Previous are off and Next/Last
        /// are on whenever the list is not empty.
        /// </summary>
        private void SetMoveState()
        {
            if (Adresse?.Original != null && Adressen != null)
            {
                var index = Adressen.FindIndex(x => x != null && x.Id == Adresse.Original.Id);
                var maxIndex = Adressen.Count - 1;
                FirstEnabled = (index > 0);
                PreviousEnabled = (index > 0);
                NextEnabled = (index < maxIndex);
                LastEnabled = (index < maxIndex);
            }
        }

        public bool FirstEnabled
        {
            get => _firstEnabled;
            set
            {
                if (value == _firstEnabled) return;
                _firstEnabled = value;
                OnPropertyChanged(nameof(FirstEnabled));
            }
        }

        public bool PreviousEnabled
        {
            get => _previousEnabled;
            set
            {
                if (value == _previousEnabled) return;
                _previousEnabled = value;
                OnPropertyChanged(nameof(PreviousEnabled));
            }
        }

        public bool NextEnabled
        {
            get => _nextEnabled;
            set
            {
                if (value == _nextEnabled) return;
                _nextEnabled = value;
                OnPropertyChanged(nameof(NextEnabled));
            }
        }

        public bool LastEnabled
        {
            get => _lastEnabled;
            set
            {
                if (value == _lastEnabled) return;
                _lastEnabled = value;
                OnPropertyChanged(nameof(LastEnabled));
            }
        }

        /// <summary>
        /// Null before LoadData and after the shown address was deleted elsewhere, which is why it
        /// is read with null checks throughout.
        /// </summary>
        [CanBeNull]
        public AdresseViewModel Adresse
        {
            get => _adresse;
            set
            {
                if (Equals(value, _adresse)) return;
                _adresse = value;
                OnPropertyChanged(nameof(Adresse));
            }
        }

        public ObservableCollection<Anrede> Anreden
        {
            get => _anreden;
            set
            {
                if (Equals(value, _anreden)) return;
                _anreden = value;
                OnPropertyChanged(nameof(Anreden));
            }
        }

        public ObservableCollection<RollenControl> Rollen
        {
            get => _rollen;
            set
            {
                if (Equals(value, _rollen)) return;
                _rollen = value;
                OnPropertyChanged(nameof(Rollen));
            }
        }

        public ObservableCollection<AdressVertrag> Verträge
        {
            get => _verträge;
            set
            {
                if (Equals(value, _verträge)) return;
                _verträge = value;
                OnPropertyChanged(nameof(Verträge));
            }
        }

        public AdressVertrag Vertrag
        {
            get => _vertrag;
            set
            {
                if (Equals(value, _vertrag)) return;
                _vertrag = value;
                OnPropertyChanged(nameof(Vertrag));
            }
        }

        #region EventHandler

        /// <summary>
        /// The manager events are static, so these handlers fire for changes made by any code using
        /// those managers. RemoveEvents must mirror this list exactly for Dispose to detach
        /// everything.
        /// </summary>
        private void AddEvents()
        {
            Logger.Log("CtrlAdresseViewModel.AddEvents()");
            AdressenManager.Deleted += AdressenManager_Deleted;
            AnredenManager.Updated += AnredenManager_Updated;
            AnredenManager.Deleted += AnredenManager_Deleted;
            AnredenManager.Inserted += AnredenManager_Inserted;
            BankkontenManager.Inserted += BankkontenManager_Inserted;
            BankkontenManager.Updated += BankkontenManager_Updated;
            BankkontenManager.Deleted += BankkontenManager_Deleted;
            RollenManager.UpdateTransactionBeendet += RollenManager_UpdateTransactionBeendet;
            GebäudeAdressenManager.UpdateTransactionBeendet += GebäudeAdressenManager_UpdateTransactionBeendet;
            VorgangAdressenManager.UpdateTransactionBeendet += VorgangAdressenManager_UpdateTransactionBeendet;
        }

        private void RemoveEvents()
        {
            Logger.Log("CtrlAdresseViewModel.RemoveEvents()");
            AdressenManager.Deleted -= AdressenManager_Deleted;
            AnredenManager.Updated -= AnredenManager_Updated;
            AnredenManager.Deleted -= AnredenManager_Deleted;
            AnredenManager.Inserted -= AnredenManager_Inserted;
            BankkontenManager.Inserted -= BankkontenManager_Inserted;
            BankkontenManager.Updated -= BankkontenManager_Updated;
            BankkontenManager.Deleted -= BankkontenManager_Deleted;
            RollenManager.UpdateTransactionBeendet -= RollenManager_UpdateTransactionBeendet;
            GebäudeAdressenManager.UpdateTransactionBeendet -= GebäudeAdressenManager_UpdateTransactionBeendet;
            VorgangAdressenManager.UpdateTransactionBeendet -= VorgangAdressenManager_UpdateTransactionBeendet;
        }
        #endregion

        /// <summary>
        /// Changes to role, building and process address assignments reload roles and contracts for
        /// the shown address id, or for null when none is loaded.
        /// </summary>
        private void VorgangAdressenManager_UpdateTransactionBeendet(object sender, System.EventArgs e)
        {
            LoadRollenUndVerträge(Adresse?.Id);
        }

        private void GebäudeAdressenManager_UpdateTransactionBeendet(object sender, System.EventArgs e)
        {
            LoadRollenUndVerträge(Adresse?.Id);
        }

        private void RollenManager_UpdateTransactionBeendet(object sender, System.EventArgs e)
        {
            LoadRollenUndVerträge(Adresse?.Id);
        }

        /// <summary>
        /// Any insert, update or delete of a bank account reloads the whole list for the shown
        /// address instead of patching it.
        /// </summary>
        private void BankkontenManager_Deleted(object sender, EventArgs e)
        {
            FillBankkonten();
        }

        private void BankkontenManager_Updated(object sender, EventArgs e)
        {
            FillBankkonten();
        }

        private void BankkontenManager_Inserted(object sender, EventArgs e)
        {
            FillBankkonten();
        }

        /// <summary>
        /// The changed salutation arrives as the sender; other sender types are ignored.
        /// </summary>
        private void AnredenManager_Inserted(object sender, EventArgs e)
        {
            if (sender is Anrede anr)
            {
                Anreden?.Add(anr);
            }
        }

        private void AnredenManager_Deleted(object sender, EventArgs e)
        {
            if (sender is Anrede anr)
            {
                // Matched by Id rather than by reference, so only an entry with the same Id is
                // removed.
                var anredeToDelete = Anreden?.FirstOrDefault(x => x != null && x.Id == anr.Id);
                if (anredeToDelete != null)
                {
                    Anreden.Remove(anredeToDelete);
                }
            }
        }

        /// <summary>
        /// Only the Bezeichnung of the matching existing object is copied over, so bindings to that
        /// object stay attached; the ToList copy serves only the lookup.
        /// </summary>
        private void AnredenManager_Updated(object sender, EventArgs e)
        {
            if (sender is Anrede anr)
            {
                if (Anreden != null)
                {
                    var anreden = Anreden.ToList();
                    var anrede = anreden.Find(x => x != null && x.Id == anr.Id);
                    if (anrede != null)
                    {
                        anrede.Bezeichnung = anr.Bezeichnung;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the navigation cache on every address deletion, since indexes shift. If the
        /// deleted record is the one shown, Adresse is cleared before AktivAdresseDeleted is
        /// raised, so listeners see the empty state.
        /// </summary>
        private void AdressenManager_Deleted(object sender, EventArgs e)
        {
            Logger.Log("FrmAdresseViewModel.AdressenManager_Deleted()");
            Logger.IndentLevel++;

            MoveInit();
            if (sender is Adresse adr)
            {
                if (Adresse != null && Adresse.Id == adr.Id)
                {
                    Adresse = null;
                    AktivAdresseDeleted?.Invoke(this, System.EventArgs.Empty);
                }
            }
            Logger.IndentLevel--;
            Logger.Log("FrmAdresseViewModel.AdressenManager_Deleted()-Finisch");
        }

        private void FillAnreden()
        {
            Anreden = new ObservableCollection<Anrede>(new AnredenManager(_database).SelectSortiert());
        }

        /// <summary>
        /// Tenant addresses are queried first, and the owner query is skipped if any exist. Without
        /// a loaded address, this reports no contracts.
        /// </summary>
        private bool VerträgeExistieren()
        {
            if (Adresse != null)
            {
                int anz = new MieteradressenManager(_database).SelectByAdresse(Adresse.Id).Count;
                if (anz > 0) return true;

                anz = new EigentümeradressenManager(_database).SelectByAdresse(Adresse.Id).Count;
                return anz > 0;
            }
            else return false;
        }
    }
}
