/*
 * Drives a booking screen by loading buildings, apartments, person accounts, cost accounts and
 * bank accounts through manager classes and exposing them as change-notifying properties and
 * observable collections. It posts expense, income, payment, dunning fee, special payment, bank
 * and open-item bookings through Buchungshelper or OffenepostenHelper, and it cancels selected
 * bookings. The selected tab steers the work: FillGrids, Buchen, DoStorno, GetSelectedBuchung and
 * GetHilfeId each switch on SelectedTab. Selection changes cascade: a new building refills
 * apartments, cost accounts and bank accounts, a new apartment refills its accounts, and a new
 * account restores its income type and reloads the grids. Static manager events keep single rows
 * current after database updates, so Dispose has to run to unsubscribe and to write the filter
 * options back to the configuration.
 */
#region using...

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.Config;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Extensions;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Lib.Tasks;
using Lib.ViewModels.frmBooking;

#endregion

namespace Lib.ViewModels.frmBuchungen
{
    /// <summary>
    /// Property setters follow one pattern: return early on an equal value, raise
    /// OnPropertyChanged, then run a follow-up such as a grid refill. Follow-ups that can fail are
    /// wrapped so their exception goes to OnException instead of back into the caller that set the
    /// property.
    /// </summary>
    public class BuchungenViewModel : BaseViewModel
    {
        /// <summary>
        /// Captured once in the constructor and handed to every manager and helper created here, so
        /// all loads and bookings of this instance use the same database object.
        /// </summary>
        [NotNull] private readonly Database _database;
        /// <summary>
        /// Relays the event raised by AutomatikBuchungen during DoAutomatik, with this view model
        /// as sender instead of the automatic run.
        /// </summary>
        public event EventHandler<ForderungVorhandenEventArgs> ForderungVorhanden;
        /// <summary>
        /// Raised from OnHilfeChange after every tab change, carrying the help id that GetHilfeId
        /// maps to the new tab.
        /// </summary>
        public EventHandler<HilfeIdEventArgs> SetHilfeId;
        /// <summary>
        /// Raised by BucheMahngebühren only when Betrag is zero or negative. A handler may put a
        /// suggested fee into the args' Value; if it leaves Value null, Betrag stays as it is.
        /// </summary>
        public EventHandler<DoubleEventArgs> GetMahngebühr;

        /// <summary>
        /// Read once from the system data in the constructor. Because the field is readonly, this
        /// instance does not see a later change to that setting. When true,
        /// SetDefaultBuchungstextUndBetrag prefills Betrag on the income tab.
        /// </summary>
        private readonly bool _betragsvorgabe;
        /// <summary>
        /// Remember the last income type separately for tenant and owner accounts. KontoChanging
        /// stores the outgoing account's type, and SelectedKontoChanged restores the type that
        /// belongs to the new account's kind.
        /// </summary>
        private EinnahmeArt _lastMieterEinnahmeArt;
        private EinnahmeArt _lastEigentümerEinnahmeArt;


        #region Constructor

        /// <summary>
        /// The order of steps matters: the building list must exist before GetGebäude searches it,
        /// and Buchungsziele must be filled before any open-items grid is built from them. The
        /// building fields are assigned directly, so the Gebäude setter and its GebäudeChanged
        /// cascade do not fire while the rest of the state is still unset.
        /// </summary>
        public BuchungenViewModel()
        {
            _database = Global.Database ?? throw new NullReferenceException("Global.Database");

            // Assigned to the field rather than the property, which skips OnPropertyChanged and
            // the Gebäude setter's GebäudeChanged call. GebäudeChanged is called explicitly
            // further down, once dates, tab and options are set.
            _gebäuden = GetGebäuden();
            _gebäude = GetGebäude();

            // Must run before FillGrids, because FillGridOffenePosten calls Buchungsziele.ToList()
            // on this collection.
            FillBuchungsziele();

            _lastMieterEinnahmeArt = EinnahmeArt.Miete;
            _lastEigentümerEinnahmeArt = EinnahmeArt.Hausgeld;

            // The owner-specific sub-type for special assessments starts as Hausgeld.
            // BucheSonderzahlungen rejects Sonstiges, so the initial value is one that can be
            // booked.
            EinnahmeartSonderumlage = EinnahmeArt.Hausgeld;           

            _betragsvorgabe = GetBetragsvorgabe();
            // Subscribes to static manager events. The managers then keep a reference to this
            // instance until RemoveEvents runs from Dispose.
            AddEvents();
            // Each restored option goes through its setter. The setter refreshes the grids through
            // FillGridsMitException, so a failing load at this point is reported instead of
            // aborting the constructor.
            LoadOptionen();

            FillZahlungsarten();

            // Both selections start empty. PrüfeAutomatikData refuses an automatic run until at
            // least one claim or payment type is chosen here.
            Forderungen = new Einnahmetypen();
            Zahlungen = new Einnahmetypen();

            BuchungsartZahlung = BuchungsartZahlungen.Eröffnung;

            // The BuchenFür setter runs SetDefaultBuchungstextUndBetrag, which only acts when the
            // income tab is selected.
            BuchenFür = DateTime.Today;
            Zahlungsdatum = DateTime.Today;

            // When the value differs from the current tab, the setter clears the amount and text
            // and fills the grids. The explicit FillGrids at the end of the constructor covers the
            // case where the setter returned early.
            SelectedTab = BuchungenTabs.Ausgaben;
            IstForderung = true;
            AutomatikKalenderJahr = DateTime.Today.Year;
            // The setter refills the period list only when the value changes. The explicit
            // FillZeitraum on the next line fills the list in either case.
            ZeitraumTyp = ZeitraumTyp.Monat;
            FillZeitraum();
            // Starts as an empty booking and is not reassigned anywhere in this class.
            AktuelleBuchung = new Buchung();
            // Needed because _gebäude was set without its setter. It loads the period filter,
            // apartments and accounts, cost accounts and bank accounts of the initial building.
            GebäudeChanged();
            // Runs last, after every list the grids depend on (building, accounts, Buchungsziele,
            // options) has been loaded.
            FillGrids();
        }


        /// <summary>
        /// Uses the globally preselected building id when there is one and throws if that id is not
        /// among the active buildings. Without a preselection it falls back to the first entry, and
        /// it throws when the list is empty or starts with null.
        /// </summary>
        [NotNull]
        private GebäudeViewModel GetGebäude()
        {
            int? id = Global.GebäudeId;
            if (id != null)
            {
                // Searches the Gebäuden property, which at this point returns the _gebäuden
                // collection assigned just before this call in the constructor.
                var g = Gebäuden.FirstOrDefault(x => x?.Id == Global.GebäudeId);
                if (g == null)
                    throw new NullReferenceException($"Gebäude mit Id={id} wurde nicht gefunden!");
                return g;
            }
            if (_gebäuden.Count == 0 || _gebäuden[0] == null)
                throw new NullReferenceException("Es gibt keine Gebäuden zur Auswahl!");
            return _gebäuden[0];
        }

        /// <summary>
        /// Loads the single system data record and returns its Betragsvorgabe flag. The result
        /// feeds _betragsvorgabe.
        /// </summary>
        private bool GetBetragsvorgabe()
        {
            var m = new SystemdataManager(_database);
            var s = m.SelectById();
            return s.Betragsvorgabe;
        }

        /// <summary>
        /// An unknown id is ignored and the current building stays selected. A known id goes
        /// through the Gebäude setter, so the full GebäudeChanged reload runs only when the
        /// building actually changes.
        /// </summary>
        public void AktiviereGebäude(int gebäudeId)
        {
            var g = Gebäuden.FirstOrDefault(x => x?.Id == gebäudeId);
            if (g != null)
                Gebäude = g;
        }

        /// <summary>
        /// Unsubscribes first so that no manager event reaches this instance afterwards, then
        /// copies the three filter options back into Global.Konfig.
        /// </summary>
        public void Dispose()
        {
            RemoveEvents();
            SaveOptionen();
        }

        /// <summary>
        /// The handlers keep single rows current after updates (bank accounts, bookings, open
        /// items) or reload everything after a transaction (bookings, Buchungsziele). RemoveEvents
        /// must mirror every line here.
        /// </summary>
        private void AddEvents()
        {
            BankkontenManager.Updated += BankkontenManager_Updated;

            BuchungenManager.Updated += BuchungenManager_Updated;
            BuchungenManager.UpdateTransactionBeendet += BuchungenManager_UpdateTransactionBeendet;

            OffenepostenManager.Updated += OffenepostenManager_Updated;

            BuchungszieleManager.UpdateTransactionBeendet += BuchungszieleManager_UpdateTransactionBeendet;

        }

        private void RemoveEvents()
        {
            BankkontenManager.Updated -= BankkontenManager_Updated;

            BuchungenManager.Updated -= BuchungenManager_Updated;
            BuchungenManager.UpdateTransactionBeendet -= BuchungenManager_UpdateTransactionBeendet;

            OffenepostenManager.Updated -= OffenepostenManager_Updated;

            BuchungszieleManager.UpdateTransactionBeendet -= BuchungszieleManager_UpdateTransactionBeendet;
        }

        /// <summary>
        /// After a transaction on the Buchungsziele ends, the list is rebuilt. FillBuchungsziele
        /// tries to keep the current selection.
        /// </summary>
        private void BuchungszieleManager_UpdateTransactionBeendet(object sender, EventArgs e)
        {
            FillBuchungsziele();
        }

        /// <summary>
        /// Keeps the selection across a reload by matching ids. For example, if the entry with Id 5
        /// was selected and the reloaded list contains an entry with Id 5, that new instance
        /// becomes selected. If Id 5 is gone, Buchungsziel is left untouched. With nothing selected
        /// before, the first entry is taken.
        /// </summary>
        private void FillBuchungsziele()
        {
            var mgr = new BuchungszieleManager(_database);
            var liste = mgr.SelectSortiert();

            // Captured before the collection is replaced, so the old id is available to find the
            // matching entry in the new list.
            int? altId = Buchungsziel?.Id;
            Buchungsziele = new ObservableCollection<Buchungsziel>(liste);

            if (altId != null)
            {
                // The search runs in the plain list instead of the new collection; both hold the
                // same instances.
                var bz = liste.Find(x => x.Id == altId);
                if (bz != null)
                {
                    Buchungsziel = bz;
                }
            }
            else
            {
                if (Buchungsziele.Count > 0)
                {
                    Buchungsziel = Buchungsziele[0];
                }
            }
        }

        /// <summary>
        /// The sender is expected to be the changed Bankkonto. Only the display text of the
        /// matching combo entry is refreshed; the entry object itself stays the same.
        /// </summary>
        private void BankkontenManager_Updated(object sender, EventArgs e)
        {
            Logger.Log("BuchungenViewModel.BankkontenManager_Updated()");
            if (Bankkonten != null)
            {
                var bk = sender as Bankkonto;
                if (bk != null)
                {
                    var vm = Bankkonten.FirstOrDefault(x => x?.Id == bk.Id);
                    if (vm != null)
                    {
                        // Remember the selected id before the slot is reassigned, in case
                        // reassigning clears the bound selection.
                        int? aktuelleId = Bankkonto?.Id;
                        int index = Bankkonten.IndexOf(vm);
                        vm.Bezeichnung = bk.DisplayText;
                        // Writing the same object back into its slot makes the
                        // ObservableCollection raise a Replace notification, so bound lists redraw
                        // the new Bezeichnung.
                        Bankkonten[index] = vm;

                        // Only if the selection was lost while the previous one existed is it
                        // restored, by looking the id up in the updated list.
                        if (Bankkonto == null && aktuelleId != null)
                        {
                            Bankkonto = Bankkonten.FirstOrDefault(x => x?.Id == aktuelleId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only detail rows are refreshed in place. In SummeProKonto mode each row is an aggregate
        /// per account, so a single changed open item cannot be mapped onto one row.
        /// </summary>
        private void OffenepostenManager_Updated(object sender, EventArgs e)
        {
            if (!SummeProKonto)
            {
                var op = sender as OffenePosten;
                if (op != null && OffenePosten != null)
                {
                    var o = OffenePosten.FirstOrDefault(x => x?.Original?.Id == op.Id) as OffenepostenViewModel;
                    if (o != null)
                    {
                        // The replacement wraps the updated open item but reuses Konto, Wohnung
                        // and Verwendungszweck from the old row, so no lookup against apartments
                        // or Buchungsziele is needed.
                        var n = new OffenepostenViewModel(op, o.Konto, o.Wohnung, o.Verwendungszweck);
                        int index = OffenePosten.IndexOf(o);
                        OffenePosten[index] = n;
                    }
                }
            }
        }


        /// <summary>
        /// Only the collection of the visible tab is patched, matched by booking Id. Other tabs are
        /// rebuilt by FillGrids when they are selected, so they pick up the change then.
        /// </summary>
        private void BuchungenManager_Updated(object sender, EventArgs e)
        {
            var buchung = sender as Buchung;
            if (buchung != null)
            {
                switch (SelectedTab)
                {
                    case BuchungenTabs.Ausgaben:
                        var a = Ausgabebuchungen?.FirstOrDefault(x => x?.Original != null && x.Original.Id == buchung.Id);
                        if (a != null)
                        {
                            int index = Ausgabebuchungen.IndexOf(a);
                            // The new row wraps the updated booking but keeps the Konto and
                            // Bankkonto already resolved for the old row.
                            Ausgabebuchungen[index] = new Ausgaben(buchung, a.Konto, a.Bankkonto);
                        }
                        break;

                    case BuchungenTabs.Einnahmen:
                        var e1 = Einnahmebuchungen?.FirstOrDefault(x => x?.Original != null && x.Original.Id == buchung.Id);
                        if (e1 != null)
                        {
                            int index = Einnahmebuchungen.IndexOf(e1);
                            // The new row keeps the bank account and reserve account of the old
                            // row.
                            Einnahmebuchungen[index] = new Einnahmen(buchung, e1.Bankkonto, e1.Rücklagenkonto);
                        }
                        break;

                    case BuchungenTabs.Zahlungen:
                        if (ZahlungBuchungen != null)
                        {
                            UpdateSonderbuchung(ZahlungBuchungen, buchung);
                        }
                        break;

                    case BuchungenTabs.Mahngebühren:
                        if (Mahngebühren != null)
                        {
                            UpdateSonderbuchung(Mahngebühren, buchung);
                        }
                        break;

                    case BuchungenTabs.Sonderzahlungen:
                        if (Sonderzahlungen != null)
                        {
                            UpdateSonderbuchung(Sonderzahlungen, buchung);
                        }
                        break;

                    case BuchungenTabs.Bank:
                        if (Bankbuchungen != null)
                        {
                            UpdateSonderbuchung(Bankbuchungen, buchung);
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// Shared by the payment, dunning fee, special payment and bank tabs. The matching row is
        /// replaced by a new Sonderbuchung built from the updated booking and the old row's
        /// Bankkonto, with null as the third argument.
        /// </summary>
        private void UpdateSonderbuchung([NotNull] ObservableCollection<Sonderbuchung> coll, [NotNull] Buchung buchung)
        {
            var zb = coll.FirstOrDefault(x => x?.Original != null && x.Original.Id == buchung.Id);
            if (zb != null)
            {
                int index = coll.IndexOf(zb);
                coll[index] = new Sonderbuchung(buchung, zb.Bankkonto, null);
            }
        }

        /// <summary>
        /// A finished booking transaction can add or remove rows, so the visible grid is rebuilt
        /// completely instead of being patched.
        /// </summary>
        private void BuchungenManager_UpdateTransactionBeendet(object sender, EventArgs e)
        {
            FillGrids();
        }


        /// <summary>
        /// Used by filter setters so that a failed load, such as an invalid Von/Bis range, is
        /// reported through OnException instead of propagating out of the setter.
        /// </summary>
        private void FillGridsMitException()
        {
            try
            {
                FillGrids();
            }
            catch (Exception ex)
            {
                OnException(ex);
            }
        }

        #endregion


        #region FilterZeitraumEnabled

        /// <summary>
        /// Set only by PeriodeTypeChanged, and true only for the NachZeitraum period type.
        /// </summary>
        private bool _filterZeitraumEnabled;
        public bool FilterZeitraumEnabled
        {
            get => _filterZeitraumEnabled;
            set
            {
                if (value == _filterZeitraumEnabled)
                    return;
                _filterZeitraumEnabled = value;
                OnPropertyChanged(nameof(FilterZeitraumEnabled));
            }
        }

        #endregion

        #region AllesKontenAnzeigen

        /// <summary>
        /// Read by FillGridAusgaben: true lists expenses of the whole building, false only those of
        /// the selected Umlagekonto. The value is restored by LoadOptionen and saved by
        /// SaveOptionen.
        /// </summary>
        private bool _alleKontenAnzeigen;
        public bool AlleKontenAnzeigen
        {
            get => _alleKontenAnzeigen;
            set
            {
                if (value == _alleKontenAnzeigen)
                    return;
                _alleKontenAnzeigen = value;
                OnPropertyChanged(nameof(AlleKontenAnzeigen));
                FillGridsMitException();
            }
        }

        #endregion

        #region StornoAusblenden

        /// <summary>
        /// Passed to every booking query made here. It is also persisted through the configuration.
        /// </summary>
        private bool _stornoAusblenden;
        public bool StornoAusblenden
        {
            get => _stornoAusblenden;
            set
            {
                if (value == _stornoAusblenden)
                    return;
                _stornoAusblenden = value;
                OnPropertyChanged(nameof(StornoAusblenden));
                FillGridsMitException();
            }
        }
        #endregion

        #region PeriodeType

        /// <summary>
        /// Selects which period GetFilterPeriode returns for every grid: the building's current
        /// accounting year, the Von/Bis range, or no filter at all.
        /// </summary>
        private PeriodeTypen _periodeType;

        public PeriodeTypen PeriodeType
        {
            get => _periodeType;
            set
            {
                if (value == _periodeType)
                    return;
                _periodeType = value;
                OnPropertyChanged(nameof(PeriodeType));
                PeriodeTypeChanged();
            }
        }

        private void PeriodeTypeChanged()
        {
            // Enables the Von/Bis inputs only for the free range. The grids are reloaded because
            // the filter period changed.
            FilterZeitraumEnabled = (PeriodeType == PeriodeTypen.NachZeitraum);
            FillGridsMitException();
        }

        #endregion

        #region ZeitraumVon

        /// <summary>
        /// Both date setters reload the grids immediately. Setting Von past Bis makes
        /// GetFilterPeriode throw, and FillGridsMitException reports that as a message until the
        /// range is valid again.
        /// </summary>
        private DateTime _zeitraumVon;

        public DateTime ZeitraumVon
        {
            get => _zeitraumVon;
            set
            {
                if (value.Equals(_zeitraumVon))
                    return;
                _zeitraumVon = value;
                OnPropertyChanged(nameof(ZeitraumVon));
                FillGridsMitException();
            }
        }
        #endregion

        #region ZeitraumBis

        private DateTime _zeitraumBis;

        public DateTime ZeitraumBis
        {
            get => _zeitraumBis;
            set
            {
                if (value.Equals(_zeitraumBis))
                    return;
                _zeitraumBis = value;
                OnPropertyChanged(nameof(ZeitraumBis));
                FillGridsMitException();
            }
        }
        #endregion


        #region RibbonVisible

        private bool _ribbonVisible;

        public bool RibbonVisible
        {
            get => _ribbonVisible;
            set
            {
                if (value == _ribbonVisible)
                    return;
                _ribbonVisible = value;
                OnPropertyChanged(nameof(RibbonVisible));

            }
        }
        #endregion

        #region AusgabenBuchungen

        /// <summary>
        /// Replaced as a whole by FillGridAusgaben; single rows are swapped in place by
        /// BuchungenManager_Updated.
        /// </summary>
        private ObservableCollection<Ausgaben> _ausgabebuchungen;

        public ObservableCollection<Ausgaben> Ausgabebuchungen
        {
            get => _ausgabebuchungen;
            set
            {
                if (Equals(value, _ausgabebuchungen))
                    return;
                _ausgabebuchungen = value;
                OnPropertyChanged(nameof(Ausgabebuchungen));
            }
        }
        #endregion

        #region AusgabenSelected

        /// <summary>
        /// Multi-selection handed over by the view as untyped objects. DoStornoAusgaben keeps only
        /// the elements that are Ausgaben.
        /// </summary>
        private object[] _ausgabenSelected;

        public object[] AusgabenSelected
        {
            get => _ausgabenSelected;
            set
            {
                if (Equals(value, _ausgabenSelected))
                    return;
                _ausgabenSelected = value;
                OnPropertyChanged(nameof(AusgabenSelected));
            }
        }

        #endregion

        #region AusgabeSelected

        /// <summary>
        /// Single selection read by GetSelectedBuchung on the expense tab.
        /// </summary>
        private Ausgaben _ausgabeSelected;

        public Ausgaben AusgabeSelected
        {
            get => _ausgabeSelected;
            set
            {
                if (Equals(value, _ausgabeSelected))
                    return;
                _ausgabeSelected = value;
                OnPropertyChanged(nameof(AusgabeSelected));
            }
        }

        #endregion

        #region AusgabenSumme

        private string _ausgabenSumme;

        public string AusgabenSumme
        {
            get => _ausgabenSumme;
            set
            {
                if (value == _ausgabenSumme)
                    return;
                _ausgabenSumme = value;
                OnPropertyChanged(nameof(AusgabenSumme));
            }
        }
        #endregion

        #region EinnahmenBuchungen

        /// <summary>
        /// Rebuilt by FillGridEinnahmen from the selected person account; it is empty when no
        /// account is selected.
        /// </summary>
        private ObservableCollection<Einnahmen> _einnahmebuchungen;

        public ObservableCollection<Einnahmen> Einnahmebuchungen
        {
            get => _einnahmebuchungen;
            set
            {
                if (Equals(value, _einnahmebuchungen))
                    return;
                _einnahmebuchungen = value;
                OnPropertyChanged(nameof(Einnahmebuchungen));
            }
        }
        #endregion

        #region EinnahmenSelected

        private object[] _einnahmenSelected;

        public object[] EinnahmenSelected
        {
            get => _einnahmenSelected;
            set
            {
                if (Equals(value, _einnahmenSelected))
                    return;
                _einnahmenSelected = value;
                OnPropertyChanged(nameof(EinnahmenSelected));
            }
        }

        #endregion

        #region EinnahmeSelected

        private Einnahmen _einnahmeSelected;

        public Einnahmen EinnahmeSelected
        {
            get => _einnahmeSelected;
            set
            {
                if (Equals(value, _einnahmeSelected))
                    return;
                _einnahmeSelected = value;
                OnPropertyChanged(nameof(EinnahmeSelected));
            }
        }

        #endregion

        #region EinnahmenSumme

        /// <summary>
        /// Currency text produced with the "c" format of the current culture from
        /// CalculateBuchungssumme.
        /// </summary>
        private string _einnahmenSumme;

        public string EinnahmenSumme
        {
            get => _einnahmenSumme;
            set
            {
                if (value == _einnahmenSumme)
                    return;
                _einnahmenSumme = value;
                OnPropertyChanged(nameof(EinnahmenSumme));
            }
        }
        #endregion


        #region ZahlungBuchungen

        /// <summary>
        /// Rows for the payment tab, filtered by EinnahmeArt.Zahlung of the selected account.
        /// </summary>
        private ObservableCollection<Sonderbuchung> _zahlungBuchungen;

        public ObservableCollection<Sonderbuchung> ZahlungBuchungen
        {
            get => _zahlungBuchungen;
            set
            {
                if (Equals(value, _zahlungBuchungen))
                    return;
                _zahlungBuchungen = value;
                OnPropertyChanged(nameof(ZahlungBuchungen));
            }
        }

        #endregion

        #region ZahlungenSelected

        private object[] _zahlungenSelected;

        public object[] ZahlungenSelected
        {
            get => _zahlungenSelected;
            set
            {
                if (Equals(value, _zahlungenSelected))
                    return;
                _zahlungenSelected = value;
                OnPropertyChanged(nameof(ZahlungenSelected));
            }
        }
        #endregion

        #region ZahlungSelected

        private Sonderbuchung _zahlungSelected;

        public Sonderbuchung ZahlungSelected
        {
            get => _zahlungSelected;
            set
            {
                if (Equals(value, _zahlungSelected))
                    return;
                _zahlungSelected = value;
                OnPropertyChanged(nameof(ZahlungSelected));
            }
        }
        #endregion

        #region ZahlungenSumme

        private string _zahlungenSumme;

        public string ZahlungenSumme
        {
            get => _zahlungenSumme;
            set
            {
                if (value == _zahlungenSumme)
                    return;
                _zahlungenSumme = value;
                OnPropertyChanged(nameof(ZahlungenSumme));
            }
        }
        #endregion

        #region BuchungsartZahlung

        /// <summary>
        /// Controls BucheZahlungen. Eröffnung books a claim without a bank account, Rückzahlung
        /// negates the amount, and any other value books a payment on the selected bank account.
        /// </summary>
        private BuchungsartZahlungen _buchungsartZahlung;

        public BuchungsartZahlungen BuchungsartZahlung
        {
            get => _buchungsartZahlung;
            set
            {
                if (value == _buchungsartZahlung)
                    return;
                _buchungsartZahlung = value;
                OnPropertyChanged(nameof(BuchungsartZahlung));
            }
        }

        #endregion


        #region Mahngebühren

        /// <summary>
        /// Rows for the dunning fee tab, built from GetList with EinnahmeArt.Mahngebühr.
        /// </summary>
        private ObservableCollection<Sonderbuchung> _mahngebühren;

        public ObservableCollection<Sonderbuchung> Mahngebühren
        {
            get => _mahngebühren;
            set
            {
                if (Equals(value, _mahngebühren))
                    return;
                _mahngebühren = value;
                OnPropertyChanged(nameof(Mahngebühren));
            }
        }

        #endregion

        #region MahngebührenSelected

        private object[] _mahngebührenSelected;

        public object[] MahngebührenSelected
        {
            get => _mahngebührenSelected;
            set
            {
                if (Equals(value, _mahngebührenSelected))
                    return;
                _mahngebührenSelected = value;
                OnPropertyChanged(nameof(MahngebührenSelected));
            }
        }
        #endregion

        #region MahngebührSelected

        private Sonderbuchung _mahngebührSelected;

        public Sonderbuchung MahngebührSelected
        {
            get => _mahngebührSelected;
            set
            {
                if (Equals(value, _mahngebührSelected))
                    return;
                _mahngebührSelected = value;
                OnPropertyChanged(nameof(MahngebührSelected));
            }
        }
        #endregion

        #region MahnungenSumme

        private string _mahnungenSumme;

        public string MahnungenSumme
        {
            get => _mahnungenSumme;
            set
            {
                if (value == _mahnungenSumme)
                    return;
                _mahnungenSumme = value;
                OnPropertyChanged(nameof(MahnungenSumme));
            }
        }
        #endregion

        #region Sonderzahlungen

        /// <summary>
        /// Rows for the special payment tab. Tenant special payments and owner special assessments
        /// are shown together.
        /// </summary>
        private ObservableCollection<Sonderbuchung> _sonderzahlungen;

        public ObservableCollection<Sonderbuchung> Sonderzahlungen
        {
            get => _sonderzahlungen;
            set
            {
                if (Equals(value, _sonderzahlungen))
                    return;
                _sonderzahlungen = value;
                OnPropertyChanged(nameof(Sonderzahlungen));
            }
        }
        #endregion

        #region SonderzahlungenSelected

        private object[] _sonderzahlungenSelected;

        public object[] SonderzahlungenSelected
        {
            get => _sonderzahlungenSelected;
            set
            {
                if (Equals(value, _sonderzahlungenSelected))
                    return;
                _sonderzahlungenSelected = value;
                OnPropertyChanged(nameof(SonderzahlungenSelected));
            }
        }
        #endregion

        #region SonderzahlungSelected

        private Sonderbuchung _sonderzahlungSelected;

        public Sonderbuchung SonderzahlungSelected
        {
            get => _sonderzahlungSelected;
            set
            {
                if (Equals(value, _sonderzahlungSelected))
                    return;
                _sonderzahlungSelected = value;
                OnPropertyChanged(nameof(SonderzahlungSelected));
            }
        }
        #endregion

        #region SonderzahlungenSumme

        private string _sonderzahlungenSumme;

        public string SonderzahlungenSumme
        {
            get => _sonderzahlungenSumme;
            set
            {
                if (value == _sonderzahlungenSumme)
                    return;
                _sonderzahlungenSumme = value;
                OnPropertyChanged(nameof(SonderzahlungenSumme));
            }
        }
        #endregion

        #region Bankbuchungen

        /// <summary>
        /// Rows for the bank tab. They are filtered by building, selected bank account and
        /// EinnahmeArt.Bank.
        /// </summary>
        private ObservableCollection<Sonderbuchung> _bankbuchungen;

        public ObservableCollection<Sonderbuchung> Bankbuchungen
        {
            get => _bankbuchungen;
            set
            {
                if (Equals(value, _bankbuchungen))
                    return;
                _bankbuchungen = value;
                OnPropertyChanged(nameof(Bankbuchungen));
            }
        }
        #endregion

        #region BankbuchungenSelected

        private object[] _bankbuchungenSelected;

        public object[] BankbuchungenSelected
        {
            get => _bankbuchungenSelected;
            set
            {
                if (Equals(value, _bankbuchungenSelected))
                    return;
                _bankbuchungenSelected = value;
                OnPropertyChanged(nameof(BankbuchungenSelected));
            }
        }
        #endregion

        #region BankbuchungSelected

        private Sonderbuchung _bankbuchungSelected;

        public Sonderbuchung BankbuchungSelected
        {
            get => _bankbuchungSelected;
            set
            {
                if (Equals(value, _bankbuchungSelected))
                    return;
                _bankbuchungSelected = value;
                OnPropertyChanged(nameof(BankbuchungSelected));
            }
        }
        #endregion

        #region BankbuchungenSumme

        private string _bankbuchungenSumme;

        public string BankbuchungenSumme
        {
            get => _bankbuchungenSumme;
            set
            {
                if (value == _bankbuchungenSumme)
                    return;
                _bankbuchungenSumme = value;
                OnPropertyChanged(nameof(BankbuchungenSumme));
            }
        }
        #endregion

        #region OffenePosten

        /// <summary>
        /// Holds detail view models or per-account sum view models, depending on SummeProKonto.
        /// Both are handled through IOffenePosten.
        /// </summary>
        private ObservableCollection<IOffenePosten> _offenePosten;

        public ObservableCollection<IOffenePosten> OffenePosten
        {
            get => _offenePosten;
            set
            {
                if (Equals(value, _offenePosten))
                    return;
                _offenePosten = value;
                OnPropertyChanged(nameof(OffenePosten));
            }
        }
        #endregion

        #region OffenePost

        /// <summary>
        /// Single selection, used by OpSummenBuchen to find the person whose total is settled.
        /// </summary>
        private IOffenePosten _offenePost;
        public IOffenePosten OffenePost
        {
            get => _offenePost;
            set
            {
                if (Equals(value, _offenePost))
                    return;
                _offenePost = value;
                OnPropertyChanged(nameof(OffenePost));
            }
        }
        #endregion

        #region OffenePostenSelected

        /// <summary>
        /// Every change recomputes the permission flags and the suggested amount. Exceptions from
        /// that step are reported rather than thrown back to the view.
        /// </summary>
        private object[] _offenePostenSelected;

        public object[] OffenePostenSelected
        {
            get => _offenePostenSelected;
            set
            {
                if (Equals(value, _offenePostenSelected))
                    return;
                _offenePostenSelected = value;
                OnPropertyChanged(nameof(OffenePostenSelected));

                try
                {
                    OffenePostenSelectedChanged();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }

        #endregion

        #region OffenePostenBuchungenErlaubt

        /// <summary>
        /// True as soon as at least one open item is selected.
        /// </summary>
        private bool _offenePostenBuchungenErlaubt;

        public bool OffenePostenBuchungenErlaubt
        {
            get => _offenePostenBuchungenErlaubt;
            set
            {
                if (value == _offenePostenBuchungenErlaubt)
                    return;
                _offenePostenBuchungenErlaubt = value;
                OnPropertyChanged(nameof(OffenePostenBuchungenErlaubt));
            }
        }
        #endregion

        #region BetragEnabled

        /// <summary>
        /// True only for exactly one selected item, because only then does OpEinzelBuchen use the
        /// edited BetragOp. With several items each one is settled with its own amount.
        /// </summary>
        private bool _betragEnabled;

        public bool BetragEnabled
        {
            get => _betragEnabled;
            set
            {
                if (value == _betragEnabled)
                    return;
                _betragEnabled = value;
                OnPropertyChanged(nameof(BetragEnabled));
            }
        }
        #endregion


        /// <summary>
        /// For example, selecting two items of 100.00 and 50.25 gives OffenePostenBuchungenErlaubt
        /// true, BetragEnabled false and BetragOp 150.25.
        /// </summary>
        private void OffenePostenSelectedChanged()
        {
            OffenePostenBuchungenErlaubt = OffenePostenSelected != null && OffenePostenSelected.Length > 0;
            BetragEnabled = OffenePostenSelected != null && OffenePostenSelected.Length == 1;
            BetragOp = GetBetrag();
        }

        /// <summary>
        /// Sums Betrag over the selected elements that implement IOffenePosten and skips all
        /// others. A null or empty selection yields 0.
        /// </summary>
        private double GetBetrag()
        {
            double d = 0;
            if (OffenePostenSelected != null && OffenePostenSelected.Length > 0)
            {
                foreach (object x in OffenePostenSelected)
                {
                    var op = x as IOffenePosten;
                    if (op != null)
                        d += op.Betrag;
                }
            }
            return d;
        }


        #region NurFälligeAnzeigen

        /// <summary>
        /// Limits the open items to those due today or earlier. The grid is reloaded only while the
        /// open items tab is shown.
        /// </summary>
        private bool _nurFälligeAnzeigen;
        public bool NurFälligeAnzeigen
        {
            get => _nurFälligeAnzeigen;
            set
            {
                if (value == _nurFälligeAnzeigen)
                    return;
                _nurFälligeAnzeigen = value;
                OnPropertyChanged(nameof(NurFälligeAnzeigen));
                try
                {
                    OpChange();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }

        #endregion

        #region SummeProKonto

        /// <summary>
        /// Switches the open items grid between one row per account total and one row per item. The
        /// value also picks the booking path in BucheOffeneposten and disables in-place row updates
        /// in OffenepostenManager_Updated.
        /// </summary>
        private bool _summeProKonto;
        public bool SummeProKonto
        {
            get => _summeProKonto;
            set
            {
                if (value == _summeProKonto)
                    return;
                _summeProKonto = value;
                OnPropertyChanged(nameof(SummeProKonto));
                try
                {
                    OpChange();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }
        #endregion

        #region BetragOP

        /// <summary>
        /// Amount to settle. It is computed from the selection and can be edited when only one item
        /// is selected.
        /// </summary>
        private double _betragOp;

        public double BetragOp
        {
            get => _betragOp;
            set
            {
                if (value.Equals(_betragOp))
                    return;
                _betragOp = value;
                OnPropertyChanged(nameof(BetragOp));
            }
        }
        #endregion

        /// <summary>
        /// Other tabs do not show open items. FillGrids loads them when the tab is selected, so
        /// they are not loaded here.
        /// </summary>
        private void OpChange()
        {
            if (SelectedTab == BuchungenTabs.OffenePosten)
            {
                FillGridOffenePosten();
            }
        }

        #region Buchungsziele

        private ObservableCollection<Buchungsziel> _buchungsziele;

        public ObservableCollection<Buchungsziel> Buchungsziele
        {
            get => _buchungsziele;
            set
            {
                if (Equals(value, _buchungsziele))
                    return;
                _buchungsziele = value;
                OnPropertyChanged(nameof(Buchungsziele));
            }
        }
        #endregion

        #region Buchungsziel

        private Buchungsziel _buchungsziel;

        public Buchungsziel Buchungsziel
        {
            get => _buchungsziel;
            set
            {
                if (Equals(value, _buchungsziel))
                    return;
                _buchungsziel = value;
                OnPropertyChanged(nameof(Buchungsziel));
            }
        }
        #endregion

        #region Forderungen

        /// <summary>
        /// Claim types chosen for the automatic run. They are passed unchanged into
        /// AutomatikbuchungenParameter.
        /// </summary>
        [NotNull]
        public Einnahmetypen Forderungen { get; set; }
        #endregion

        #region Zahlungen

        /// <summary>
        /// Payment types for the automatic run. Choosing any of them requires a bank account in
        /// PrüfeAutomatikData.
        /// </summary>
        [NotNull]
        public Einnahmetypen Zahlungen { get; set; }
        #endregion

        #region AutomatikKalenderJahr

        /// <summary>
        /// Passed as Jahr to the automatic bookings, and set to the current year in the
        /// constructor.
        /// </summary>
        private int _automatikKalenderJahr;
        public int AutomatikKalenderJahr
        {
            get => _automatikKalenderJahr;
            set
            {
                if (value == _automatikKalenderJahr)
                    return;
                _automatikKalenderJahr = value;
                OnPropertyChanged(nameof(AutomatikKalenderJahr));
            }
        }

        #endregion

        #region ZeitraumTyp

        /// <summary>
        /// Changing the period kind rebuilds the list of periods and selects its first entry.
        /// </summary>
        private ZeitraumTyp _zeitraumTyp;
        public ZeitraumTyp ZeitraumTyp
        {
            get => _zeitraumTyp;
            set
            {
                if (value == _zeitraumTyp)
                    return;
                _zeitraumTyp = value;
                OnPropertyChanged(nameof(ZeitraumTyp));

                try
                {
                    FillZeitraum();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }
        #endregion

        #region Zeiträume

        private ObservableCollection<Zeitraum> _zeiträume;

        public ObservableCollection<Zeitraum> Zeiträume
        {
            get => _zeiträume;
            set
            {
                if (Equals(value, _zeiträume))
                    return;
                _zeiträume = value;
                OnPropertyChanged(nameof(Zeiträume));
            }
        }
        #endregion

        #region Zeitraum

        /// <summary>
        /// The backing field's name differs from the property's. Its Id is passed as ZeitraumNr to
        /// the automatic run.
        /// </summary>
        private Zeitraum _automatikZeitraum;

        public Zeitraum Zeitraum
        {
            get => _automatikZeitraum;
            set
            {
                if (Equals(value, _automatikZeitraum))
                    return;
                _automatikZeitraum = value;
                OnPropertyChanged(nameof(Zeitraum));
            }
        }
        #endregion

        #region AutomatikBeschränkung

        /// <summary>
        /// When true, GetAutobuchungenParameter narrows the automatic run to the chosen account,
        /// apartment and payment type.
        /// </summary>
        private bool _automatikBeschränkung;

        public bool AutomatikBeschränkung
        {
            get => _automatikBeschränkung;
            set
            {
                if (value == _automatikBeschränkung)
                    return;
                _automatikBeschränkung = value;
                OnPropertyChanged(nameof(AutomatikBeschränkung));
            }
        }

        #endregion

        /// <summary>
        /// Expects Zeitraum.GetZeiträume to return at least one entry, because the first entry is
        /// selected by index.
        /// </summary>
        private void FillZeitraum()
        {
            Zeiträume = new ObservableCollection<Zeitraum>(Zeitraum.GetZeiträume(ZeitraumTyp));
            Zeitraum = Zeiträume[0];
        }
        #region Gebäuden

        /// <summary>
        /// Active buildings only, sorted by the manager. The list is loaded once in the
        /// constructor.
        /// </summary>
        [NotNull]
        private ObservableCollection<GebäudeViewModel> _gebäuden;
        [NotNull]
        public ObservableCollection<GebäudeViewModel> Gebäuden
        {
            get => _gebäuden;
            set
            {
                if (Equals(value, _gebäuden))
                    return;
                _gebäuden = value;
                OnPropertyChanged(nameof(Gebäuden));
            }
        }
        #endregion

        #region Gebäude

        /// <summary>
        /// Changing the building reloads the period filter, apartments, cost accounts and bank
        /// accounts through GebäudeChanged.
        /// </summary>
        [NotNull] private GebäudeViewModel _gebäude;
        [NotNull]
        public GebäudeViewModel Gebäude
        {
            get => _gebäude;
            set
            {
                if (Equals(value, _gebäude))
                    return;
                _gebäude = value;
                OnPropertyChanged(nameof(Gebäude));
                try
                {
                    GebäudeChanged();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
                
            }
        }
        #endregion


        #region Umlagekonten

        /// <summary>
        /// Cost accounts of the building without the IstWegEinnahme entries, sorted by
        /// FillUmlagekonten.
        /// </summary>
        private ObservableCollection<Umlagekonto> _umlagekonten;

        public ObservableCollection<Umlagekonto> Umlagekonten
        {
            get => _umlagekonten;
            set
            {
                if (Equals(value, _umlagekonten))
                    return;
                _umlagekonten = value;
                OnPropertyChanged(nameof(Umlagekonten));
            }
        }

        #endregion

        #region Umlagekonto

        private Umlagekonto _umlagekonto;
        /// <summary>
        /// Changing the cost account updates the quantity field, the default text and the grids.
        /// </summary>
        public Umlagekonto Umlagekonto
        {
            get => _umlagekonto;
            set
            {
                if (Equals(value, _umlagekonto))
                    return;
                _umlagekonto = value;
                OnPropertyChanged(nameof(Umlagekonto));
                try
                {
                    UmlagekontoChanged();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }
        #endregion

        #region Bankkonten

        /// <summary>
        /// Combo entries built from the building's accounts. Their display text is patched in place
        /// by BankkontenManager_Updated.
        /// </summary>
        private ObservableCollection<BankkontoViewModelCmb> _bankkonten;

        public ObservableCollection<BankkontoViewModelCmb> Bankkonten
        {
            get => _bankkonten;
            set
            {
                if (Equals(value, _bankkonten))
                    return;
                _bankkonten = value;
                OnPropertyChanged(nameof(Bankkonten));
            }
        }
        #endregion

        #region Bankkonto

        private BankkontoViewModelCmb _bankkonto;

        /// <summary>
        /// On the bank tab a new bank account reloads the bank grid; other tabs are not reloaded.
        /// </summary>
        public BankkontoViewModelCmb Bankkonto
        {
            get => _bankkonto;
            set
            {
                if (Equals(value, _bankkonto))
                    return;
                _bankkonto = value;
                OnPropertyChanged(nameof(Bankkonto));
                try
                {
                    BankkontoChanged();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }
        #endregion

        #region BuchenFür

        private DateTime _buchenFür;
        /// <summary>
        /// The booking date. Changing it recomputes the default income text and amount, because
        /// both depend on the month.
        /// </summary>
        public DateTime BuchenFür
        {
            get => _buchenFür;
            set
            {
                if (value.Equals(_buchenFür))
                    return;
                _buchenFür = value;
                OnPropertyChanged(nameof(BuchenFür));
                SetDefaultBuchungstextUndBetrag();
            }
        }
        #endregion

        #region Zahlungsdatum
        private DateTime _zahlungsdatum;
        /// <summary>
        /// Stored as Erfassungsdatum on manual bookings and passed as the payment date to open-item
        /// settlements and automatic runs.
        /// </summary>
        public DateTime Zahlungsdatum
        {
            get => _zahlungsdatum;
            set
            {
                if (value.Equals(_zahlungsdatum))
                    return;
                _zahlungsdatum = value;
                OnPropertyChanged(nameof(Zahlungsdatum));
            }
        }
        #endregion


        #region Menge

        private double _menge;
        /// <summary>
        /// Only copied into an expense booking when MengeIstVisible is true, meaning the cost
        /// account is lagerfähig.
        /// </summary>
        public double Menge
        {
            get => _menge;
            set
            {
                if (value.Equals(_menge))
                    return;
                _menge = value;
                OnPropertyChanged(nameof(Menge));
            }
        }

        #endregion

        #region MengeIstVisible

        private bool _mengeIstVisible;
        public bool MengeIstVisible
        {
            get => _mengeIstVisible;
            set
            {
                if (value == _mengeIstVisible)
                    return;
                _mengeIstVisible = value;
                OnPropertyChanged(nameof(MengeIstVisible));
            }
        }
        #endregion

        #region MengeEinheit

        private string _mengeEinheit;

        public string MengeEinheit
        {
            get => _mengeEinheit;
            set
            {
                if (value == _mengeEinheit)
                    return;
                _mengeEinheit = value;
                OnPropertyChanged(nameof(MengeEinheit));
            }
        }
        #endregion

        #region Buchungstext
        private string _buchungstext;
        /// <summary>
        /// The getter never returns null, so callers can pass the text on without a null check.
        /// </summary>
        [NotNull]
        public string Buchungstext
        {
            get => _buchungstext ?? "";
            set
            {
                if (value == _buchungstext)
                    return;
                _buchungstext = value;
                OnPropertyChanged(nameof(Buchungstext));
            }
        }
        #endregion

        #region Betrag

        private double _betrag;
        public double Betrag
        {
            get => _betrag;
            set
            {
                if (value.Equals(_betrag))
                    return;
                _betrag = value;
                OnPropertyChanged(nameof(Betrag));
            }
        }
        #endregion

        #region Belegnummer

        private string _belegnummer;
        public string Belegnummer
        {
            get => _belegnummer;
            set
            {
                if (value == _belegnummer)
                    return;
                _belegnummer = value;
                OnPropertyChanged(nameof(Belegnummer));
            }
        }
        #endregion

        #region SelectedTab

        private BuchungenTabs _selectedTab;

        /// <summary>
        /// Changing the tab clears the inputs (unless a bank statement line is being booked),
        /// reloads the grids and raises SetHilfeId.
        /// </summary>
        public BuchungenTabs SelectedTab
        {
            get => _selectedTab;
            set
            {
                if (value == _selectedTab)
                    return;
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
        #endregion

        #region SelectedKontoauszug

        /// <summary>
        /// True while a bank statement line is being booked. It keeps tab changes, grid fills and
        /// date changes from overwriting the text and amount taken from the statement.
        /// BucheAusgaben and BucheEinnahmen clear it in their finally blocks.
        /// </summary>
        private bool _setKontoauszugBuchung;

        /// <summary>
        /// The flag is set first, so the SelectedTab and BuchenFür setters leave text and amount
        /// alone; text and amount are assigned last. For example, an Ausgabe line with Betrag
        /// 120.00 selects the expense tab and sets Betrag to -120.00. Other booking types leave the
        /// tab unchanged.
        /// </summary>
        public void SetKontoauszugPosition(int? gebäudeId, [NotNull] KontoauszugPosition p)
        {
            _setKontoauszugBuchung = true;

            if (gebäudeId != null)
                AktiviereGebäude(gebäudeId.Value);

            string verwendungszweck = p.Verwendungszweck ?? "";

            if (p.Buchungstyp == Buchungstyp.Ausgabe)
                // Verbuchung auf Ausgabenkonto
                SelectedTab = BuchungenTabs.Ausgaben;
            else if (p.Buchungstyp == Buchungstyp.Einnahme)
            {
                SelectedTab = BuchungenTabs.Einnahmen;
                // Statement lines are money that actually arrived, so the income tab is switched
                // from claim to payment.
                IstForderung = false;
            }
            BuchenFür = p.Buchungsdatum;
            Zahlungsdatum = p.Zahlungsdatum;
            // The purpose text is shortened with SubstringMaxOhneLineBreak and a limit of 60. A
            // null result becomes an empty string.
            Buchungstext = verwendungszweck.SubstringMaxOhneLineBreak(60) ?? "";
            Betrag = p.Buchungstyp == Buchungstyp.Ausgabe ? -p.Betrag : p.Betrag;
        }
        #endregion

        #region Hilfe

        /// <summary>
        /// Maps each tab to its help page. A tab without a case here leads to the
        /// ApplicationException.
        /// </summary>
        public HilfeId GetHilfeId()
        {
            switch (SelectedTab)
            {
                case BuchungenTabs.Ausgaben:
                    return HilfeId.BuchenAusgaben;

                case BuchungenTabs.Einnahmen:
                    return HilfeId.BuchenEinnahmen;

                case BuchungenTabs.Automatik:
                    return HilfeId.BuchenAutomatik;

                case BuchungenTabs.Zahlungen:
                    return HilfeId.BuchenRückzahlungen;

                case BuchungenTabs.Mahngebühren:
                    return HilfeId.BuchenMahngebühren;

                case BuchungenTabs.Sonderzahlungen:
                    return HilfeId.BuchenSonderumlagen;

                case BuchungenTabs.Bank:
                    return HilfeId.BuchenBank;

                case BuchungenTabs.OffenePosten:
                    return HilfeId.BuchenOffeneposten;
            }
            throw (new ApplicationException("Für die Seite existiert keine Hilfe!"));
        }
        #endregion

        #region Stornieren

        public Buchung AktuelleBuchung { get; private set; }

        #endregion


        #region Zahlungsarten

        private ObservableCollection<Zahlungsart> _zahlungsarten;

        public ObservableCollection<Zahlungsart> Zahlungsarten
        {
            get => _zahlungsarten;
            set
            {
                if (Equals(value, _zahlungsarten))
                    return;
                _zahlungsarten = value;
                OnPropertyChanged(nameof(Zahlungsarten));
            }
        }
        #endregion

        #region Zahlungsart

        private Zahlungsart _zahlungsart;

        public Zahlungsart Zahlungsart
        {
            get => _zahlungsart;
            set
            {
                if (value == _zahlungsart)
                    return;
                _zahlungsart = value;
                OnPropertyChanged(nameof(Zahlungsart));
            }
        }
        #endregion


        #region Storno

        /// <summary>
        /// These three values travel through the edit round trip: GetBuchungFürEdit hands them out
        /// and SetBuchungFürEdit takes them back. BucheAusgaben stores them on the booking, and
        /// BuchungReset clears them after every booking.
        /// </summary>
        private int HndType { get; set; }

        private double? HndValue { get; set; }

        private double? GesamtBetrag { get; set; }

        /// <summary>
        /// Packs the hidden values together with the current text and amount into a new Buchung for
        /// an edit dialog. Nothing is written to the database.
        /// </summary>
        [NotNull]
        public Buchung GetBuchungFürEdit()
        {
            return new Buchung
            {
                HndType = HndType,
                HndValue = HndValue,
                Gesamtbetrag = GesamtBetrag,
                Buchungstext = Buchungstext,
                Betrag = Betrag
            };
        }

        /// <summary>
        /// Takes back the three hidden values and the text from the edited booking. Betrag is not
        /// copied.
        /// </summary>
        public void SetBuchungFürEdit([NotNull] Buchung buchung)
        {
            HndType = buchung.HndType;
            HndValue = buchung.HndValue;
            GesamtBetrag = buchung.Gesamtbetrag;
            Buchungstext = buchung.Buchungstext ?? "";
        }

        /// <summary>
        /// Only the six tabs that list bookings can cancel; on Automatik and OffenePosten this does
        /// nothing.
        /// </summary>
        public void DoStorno()
        {
            switch (SelectedTab)
            {
                case BuchungenTabs.Ausgaben:
                    DoStornoAusgaben();
                    break;

                case BuchungenTabs.Einnahmen:
                    DoStornoEinnahmen();
                    break;

                case BuchungenTabs.Zahlungen:
                    DoStornoZahlungen();
                    break;

                case BuchungenTabs.Mahngebühren:
                    DoStornoMahngebühren();
                    break;

                case BuchungenTabs.Sonderzahlungen:
                    DoStornoSonderzahlungen();
                    break;

                case BuchungenTabs.Bank:
                    DoStornoBank();
                    break;
            }
        }

        /// <summary>
        /// Collects the underlying bookings of the selected rows and skips elements that are not
        /// Ausgaben. An empty selection does nothing, without a message.
        /// </summary>
        private void DoStornoAusgaben()
        {
            object[] objs = AusgabenSelected;
            if (objs != null && objs.Length > 0)
            {
                var l = new List<Buchung>();
                foreach (object x in objs)
                {
                    var aus = x as Ausgaben;
                    if (aus != null)
                        l.Add(aus.Original);
                }
                DoStorno(l);
            }
        }

        private void DoStornoEinnahmen()
        {
            object[] objs = EinnahmenSelected;
            if (objs != null && objs.Length > 0)
            {
                var l = new List<Buchung>();
                foreach (object x in objs)
                {
                    var aus = x as Einnahmen;
                    if (aus != null)
                        l.Add(aus.Original);
                }
                DoStorno(l);
            }
        }

        private void DoStornoZahlungen()
        {
            DoStornoSonderbuchungen(ZahlungenSelected);
        }

        private void DoStornoMahngebühren()
        {
            DoStornoSonderbuchungen(MahngebührenSelected);
        }

        private void DoStornoSonderzahlungen()
        {
            DoStornoSonderbuchungen(SonderzahlungenSelected);
        }

        private void DoStornoBank()
        {
            DoStornoSonderbuchungen(BankbuchungenSelected);
        }

        /// <summary>
        /// Shared by the payment, dunning fee, special payment and bank tabs, whose rows are all
        /// Sonderbuchung instances.
        /// </summary>
        private void DoStornoSonderbuchungen(object[] objs)
        {
            if (objs != null && objs.Length > 0)
            {
                var l = new List<Buchung>();
                foreach (object x in objs)
                {
                    var aus = x as Sonderbuchung;
                    if (aus != null)
                        l.Add(aus.Original);
                }
                DoStorno(l);
            }
        }
        #endregion


        #region Buchen


        /// <summary>
        /// Posts according to the visible tab. Validation errors arrive as ApplicationException
        /// messages, and a declined confirmation returns without booking.
        /// </summary>
        public void Buchen()
        {
            switch (SelectedTab)
            {
                case BuchungenTabs.Ausgaben:
                    BucheAusgaben();
                    break;

                case BuchungenTabs.Einnahmen:
                    BucheEinnahmen();
                    break;

                case BuchungenTabs.Automatik:
                    DoAutomatik();
                    break;

                case BuchungenTabs.Zahlungen:
                    BucheZahlungen();
                    break;

                case BuchungenTabs.Mahngebühren:
                    BucheMahngebühren();
                    break;

                case BuchungenTabs.Sonderzahlungen:
                    BucheSonderzahlungen();
                    break;

                case BuchungenTabs.Bank:
                    BucheBank();
                    break;

                case BuchungenTabs.OffenePosten:
                    BucheOffeneposten();
                    break;
            }
        }

        /// <summary>
        /// OffenepostenFürBuchenOk throws for invalid input and returns false only when the user
        /// declines to settle items of different accounts together. In sum mode the booking is
        /// driven by OffenePost instead of the multi-selection.
        /// </summary>
        private void BucheOffeneposten()
        {
            List<OffenePosten> list = GetSelectedOffenePosten();
            if (OffenepostenFürBuchenOk(list))
            {
                if (SummeProKonto)
                {
                    OpSummenBuchen();
                }
                else
                {
                    if (list == null)
                        throw new NullReferenceException("list");
                    OpEinzelBuchen(list);
                }
            }
        }

        /// <summary>
        /// One helper is loaded for the whole building, every selected item is booked into it, and
        /// SaveChanges runs once after the loop. With several items each item's full Betrag is
        /// used; with one item BetragOp rounded to two places, so 99.999 becomes 100.00.
        /// </summary>
        private void OpEinzelBuchen([NotNull] List<OffenePosten> list)
        {
            if (Gebäude == null)
                throw new ApplicationException("Es ist kein Gebäude ausgewählt!");

            var h = GetHelper(Gebäude.Id);
            bool mehrFachSelektion = list.Count > 1;

            foreach (var o in list.Where(x => x != null))
            {
                // Checked inside the loop, so an empty list never reaches this check.
                if (Bankkonto == null)
                    throw new NullReferenceException("Bankkonto");
                double betrag = mehrFachSelektion ? o.Betrag : Math.Round(BetragOp, 2);
                h.DoBuchung(o, Zahlungsdatum, Buchungstext, Belegnummer, betrag, Bankkonto.Id);
            }
            h.SaveChanges();
        }

        /// <summary>
        /// The helper is scoped to the selected row's tenant or owner and to the chosen bank
        /// account. Questions raised during SummenBuchen go to the user through
        /// Helper_FrageMessage, and the changes are saved only when SummenBuchen returns true.
        /// </summary>
        private void OpSummenBuchen()
        {
            if (OffenePost == null)
                throw new ApplicationException("Wählen Sie bitte ein Posten!");
            if (OffenePost.Original == null)
                throw new NullReferenceException("OffenePost.Original");

            var o = OffenePost.Original;

            if (Gebäude == null)
                throw new NullReferenceException("Es ist kein Gebäude ausgewählt!");

            if (Bankkonto == null)
                throw new NullReferenceException("Bankkonto");

            var h = new OffenepostenHelper(_database, Gebäude.Id, o.MieterId, o.EigentümerId, Bankkonto.Id);

            h.FrageMessage += Helper_FrageMessage;

            if (h.SummenBuchen(BetragOp, Buchungstext, Belegnummer, Zahlungsdatum))
                h.SaveChanges();
        }

        /// <summary>
        /// Passes the helper's question to OnFrage and writes the answer back into the args.
        /// </summary>
        private void Helper_FrageMessage(object sender, [NotNull] FrageEventArgs e)
        {
            e.Result = OnFrage(e.Message, true);
        }


        /// <summary>
        /// Throws for no selection, for an amount under 0.01 in magnitude (0.004 fails, 0.01
        /// passes) and for a missing bank account. Returns false only when the user declines to
        /// settle items from different person accounts together.
        /// </summary>
        private bool OffenepostenFürBuchenOk(List<OffenePosten> list)
        {
            if (list == null || list.Count == 0)
                throw new ApplicationException("Bitte wählen Sie zunächst einen OP aus der Liste aus!");

            if (Math.Abs(BetragOp) < 0.01)
                throw new ApplicationException("Der Betrag von 0,00 Euro ist nicht zulässig!");

            if (Bankkonto == null)
                throw (new ApplicationException("Wählen Sie bitte ein Bankkonto aus!"));

            if (MehrereKontenOpSelektiert(list))
            {
                string text = "Die ausgewählten offenen Posten gehören zu unterschiedlichen Personenkonten. \r\n\r\nWollen Sie trotzdem diese offenen Posten gemeinsam ausgleichen?";
                if (!AntwortIstPositiv(text))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Compares each item with the first. For example, with items on accounts k1, k1, k2 the
        /// loop returns true at index 2. A null in any later slot throws; a null first item skips
        /// all comparisons and yields false.
        /// </summary>
        private bool MehrereKontenOpSelektiert([NotNull] List<OffenePosten> list)
        {
            if (list.Count == 1)
                return false;

            for (int i = 1; i < list.Count; i++)
            {
                if (list[i] == null)
                    throw new NullReferenceException($"list[{i}]");
                if (list[0] != null && !list[0].HatGleichesKonto(list[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null instead of an empty list when nothing is selected, which
        /// OffenepostenFürBuchenOk turns into the "select an open item" message.
        /// </summary>
        private List<OffenePosten> GetSelectedOffenePosten()
        {
            object[] objs = OffenePostenSelected;
            if (objs != null && objs.Length > 0)
            {
                var l = new List<OffenePosten>();
                foreach (object x in objs)
                {
                    var aus = x as IOffenePosten;
                    if (aus != null)
                        l.Add(aus.Original);
                }
                return l;
            }
            return null;
        }


        /// <summary>
        /// Gesamtbetrag falls back to Betrag when no edit dialog supplied one, so GesamtBetrag null
        /// with Betrag -120.00 stores -120.00. The finally block clears the statement flag even
        /// when validation throws or the user declines a duplicate receipt number.
        /// </summary>
        private void BucheAusgaben()
        {
            try
            {
                if (AusgabebuchungIstOk())
                {
                    if (Umlagekonto == null)
                        throw new NullReferenceException("Umlagekonto");
                    if (Bankkonto == null)
                        throw new NullReferenceException("Bankkonto");

                    var b = new Buchung
                    {
                        Buchungstyp = Buchungstyp.Ausgabe,
                        Beleg = Belegnummer,
                        Betrag = Betrag,
                        Buchungsdatum = BuchenFür,
                        Erfassungsdatum = Zahlungsdatum,
                        GebäudeId = Gebäude.Id,
                        UmlagekontoId = Umlagekonto.Id,
                        BankkontoId = Bankkonto.Id,
                        Buchungstext = Buchungstext,
                        Gesamtbetrag = GesamtBetrag ?? Betrag,
                        HndType = HndType,
                        HndValue = HndValue
                    };

                    // Quantity is stored only for lagerfähig cost accounts, which
                    // AusgabebuchungIstOk has already checked to be positive.
                    if (MengeIstVisible)
                        b.Menge = Menge;

                    var h = new Buchungshelper(_database);
                    h.LoadData(b.GebäudeId);
                    h.DoBuchung(b);
                    h.SaveChanges();

                    // Clears amount, quantity, receipt number and hidden edit values but keeps the
                    // text for the next booking.
                    BuchungReset();
                }
            }
            finally
            {
                _setKontoauszugBuchung = false;
            }
        }

        /// <summary>
        /// Builds an income claim or payment for the selected tenant or owner account. Payments
        /// need a bank account, and reserve income needs a reserve account. Afterwards the grid is
        /// reloaded and the text is cleared as well; the flag is reset in finally.
        /// </summary>
        private void BucheEinnahmen()
        {
            try
            {
                if (BuchungIstOk())
                {
                    if (Konto == null)
                        throw new NullReferenceException("Konto");

                    var b = new Buchung
                    {
                        GebäudeId = Gebäude.Id,
                        MieterId = Konto.MieterId,
                        EigentümerId = Konto.EigentümerId,
                        IstForderung = IstForderung,
                        Buchungstyp = Buchungstyp.Einnahme,
                        Buchungstext = Buchungstext,
                        Beleg = Belegnummer,
                        Betrag = Betrag,
                        Buchungsdatum = BuchenFür,
                        Erfassungsdatum = Zahlungsdatum,
                        Einnahmeart = Einnahmeart
                    };
                    // A bank account is attached only when the booking reports IstZahlung; claims
                    // are stored without one.
                    if (b.IstZahlung)
                    {
                        if (Bankkonto == null)
                            throw new NullReferenceException("Bankkonto");
                        b.BankkontoId = Bankkonto.Id;
                    }
                    if (b.Einnahmeart == EinnahmeArt.Rücklage)
                    {
                        if (Rücklage == null)
                            throw new ApplicationException("Sie haben kein Rücklagenkonto im Gebäude hinterlegt. Eine Buchung der Rücklagen ist nicht möglich.");
                        b.GebäudekontoId = Rücklage.Id;
                    }

                    // Uses the helper preloaded with the selected apartment's people, the
                    // account's bookings and the person's open items.
                    var h = GetHelper();
                    h.DoBuchung(b);
                    h.SaveChanges();

                    FillGridEinnahmen();
                    BuchungReset();
                    Buchungstext = "";
                }
            }
            finally
            {
                _setKontoauszugBuchung = false;
            }
        }

        /// <summary>
        /// Eröffnung books a claim without a bank account, and any other kind books a payment on
        /// the selected bank account. For Rückzahlung the amount is negated, so 200.00 is stored as
        /// -200.00. The amount is copied only when its magnitude exceeds 0.005.
        /// </summary>
        private void BucheZahlungen()
        {
            if (BuchungIstOk())
            {
                if (Konto == null)
                    throw new NullReferenceException("Konto");

                var b = new Buchung
                {
                    GebäudeId = Gebäude.Id,
                    MieterId = Konto.MieterId,
                    EigentümerId = Konto.EigentümerId
                };
                if (BuchungsartZahlung == BuchungsartZahlungen.Eröffnung)
                {
                    b.IstForderung = true;
                    b.BankkontoId = null;
                }
                else
                {
                    if (Bankkonto == null)
                        throw new NullReferenceException("Bankkonto");
                    b.IstForderung = false;
                    b.BankkontoId = Bankkonto.Id;
                }
                b.Einnahmeart = EinnahmeArt.Zahlung;
                b.Buchungstyp = Buchungstyp.Sonderbuchung;
                b.Buchungstext = Buchungstext;
                b.Beleg = Belegnummer;
                if (Math.Abs(Betrag) > 0.005) 
                    b.Betrag = BuchungsartZahlung == BuchungsartZahlungen.Rückzahlung ? -Betrag : Betrag;
                b.Buchungsdatum = BuchenFür;
                b.Erfassungsdatum = Zahlungsdatum;

                var h = GetHelper();
                h.DoBuchung(b);
                h.SaveChanges();

                FillGridZahlungen();
                BuchungReset();
            }
        }

        /// <summary>
        /// A zero or negative amount first asks the view for a fee through GetMahngebühr. If no
        /// value comes back, BuchungIstOk rejects the still-zero amount. A claim is stored without
        /// a bank account, a payment with the selected one.
        /// </summary>
        private void BucheMahngebühren()
        {
            if (Betrag <= 0)
            {
                DoubleEventArgs e = new DoubleEventArgs(null);
                GetMahngebühr?.Invoke(this, e);
                if (e.Value != null)
                    Betrag = e.Value.Value;
            }

            if (BuchungIstOk())
            {
                if (Konto == null)
                    throw new NullReferenceException("Konto");
                if (Bankkonto == null)
                    throw new NullReferenceException("Bankkonto");

                var b = new Buchung
                {
                    GebäudeId = Gebäude.Id,
                    MieterId = Konto.MieterId,
                    EigentümerId = Konto.EigentümerId,
                    BankkontoId = IstForderung ? (int?)null : Bankkonto.Id,
                    IstForderung = IstForderung,
                    Buchungstyp = Buchungstyp.Sonderbuchung,
                    Buchungstext = Buchungstext,
                    Beleg = Belegnummer,
                    Betrag = Betrag,
                    Buchungsdatum = BuchenFür,
                    Erfassungsdatum = Zahlungsdatum,
                    Einnahmeart = EinnahmeArt.Mahngebühr
                };

                var h = GetHelper();
                h.DoBuchung(b);
                h.SaveChanges();

                FillGridMahngebühren();
                BuchungReset();
            }
        }

        /// <summary>
        /// A tenant account produces a Sonderzahlung, an owner account a Sonderumlage. Only special
        /// assessments carry a sub-type, which must not be Sonstiges. A reserve sub-type needs a
        /// reserve account, and owners must choose a Buchungsziel.
        /// </summary>
        private void BucheSonderzahlungen()
        {
            if (BuchungIstOk())
            {
                if (Konto == null)
                    throw new NullReferenceException("Konto");
                if (Bankkonto == null)
                    throw new NullReferenceException("Bankkonto");

                var b = new Buchung
                {
                    GebäudeId = Gebäude.Id,
                    MieterId = Konto.MieterId,
                    EigentümerId = Konto.EigentümerId,
                    BankkontoId = IstForderung ? (int?)null : Bankkonto.Id,
                    IstForderung = IstForderung,
                    Buchungstyp = Buchungstyp.Sonderbuchung,
                    Buchungstext = Buchungstext,
                    Beleg = Belegnummer,
                    Betrag = Betrag,
                    Buchungsdatum = BuchenFür,
                    Erfassungsdatum = Zahlungsdatum,
                    Einnahmeart = Konto.IstMieter ? EinnahmeArt.Sonderzahlung : EinnahmeArt.Sonderumlage
                };

                if (b.Einnahmeart == EinnahmeArt.Sonderumlage)
                {
                    if (EinnahmeartSonderumlage == EinnahmeArt.Sonstiges)
                        throw new ApplicationException("Wählen Sie bitte eine Einnahmeart für die Sonderumlage!");

                    b.EinnahmeartSonderumlage = EinnahmeartSonderumlage;

                    if (EinnahmeartSonderumlage == EinnahmeArt.Rücklage)
                    {
                        if (Rücklage == null)
                            throw new ApplicationException("Sie haben kein Rücklagenkonto im Gebäude hinterlegt. Eine Buchung der Rücklagen ist nicht möglich.");
                        b.GebäudekontoId = Rücklage.Id;
                    }

                    // IstEigentümer was set from the selected account in SelectedKontoChanged, so
                    // it matches the account used above.
                    if (IstEigentümer)
                    {
                        if (Buchungsziel == null)
                            throw new ApplicationException("Bitte Verwendungszweck auswählen!");
                        b.BuchungszielId = Buchungsziel.Id;
                    }
                }

                var h = GetHelper();
                h.DoBuchung(b);
                h.SaveChanges();

                FillGridSonderzahlungen();
                BuchungReset();
            }
        }

        /// <summary>
        /// Bank bookings belong to no person. They are always payments on the selected bank
        /// account, and the helper is loaded from that account's bookings instead of a person's.
        /// </summary>
        private void BucheBank()
        {
            if (BuchungIstOk())
            {
                if (Bankkonto == null)
                    throw new NullReferenceException("Bankkonto");

                var b = new Buchung
                {
                    GebäudeId = Gebäude.Id,
                    BankkontoId = Bankkonto.Id,
                    IstForderung = false,
                    Buchungstyp = Buchungstyp.Sonderbuchung,
                    Buchungstext = Buchungstext,
                    Beleg = Belegnummer,
                    Betrag = Betrag,
                    Buchungsdatum = BuchenFür,
                    Erfassungsdatum = Zahlungsdatum,
                    Einnahmeart = EinnahmeArt.Bank
                };

                var h = GetHelperByBank(Bankkonto.Id);
                h.DoBuchung(b);
                h.SaveChanges();

                FillGridBankbuchungen();
                BuchungReset();
            }
        }


        /// <summary>
        /// Returns the booking behind the single selection of the visible tab. On Automatik,
        /// OffenePosten or with no selection it returns null.
        /// </summary>
        public Buchung GetSelectedBuchung()
        {
            switch (SelectedTab)
            {
                case BuchungenTabs.Ausgaben:
                    return AusgabeSelected?.Original;

                case BuchungenTabs.Einnahmen:
                    return EinnahmeSelected?.Original;

                case BuchungenTabs.Zahlungen:
                    return ZahlungSelected?.Original;

                case BuchungenTabs.Mahngebühren:
                    return MahngebührSelected?.Original;

                case BuchungenTabs.Sonderzahlungen:
                    return SonderzahlungSelected?.Original;

                case BuchungenTabs.Bank:
                    return BankbuchungSelected?.Original;
            }
            return null;
        }

        /// <summary>
        /// Clears everything entered for one booking except the text. Callers that need the text
        /// cleared do it themselves.
        /// </summary>
        private void BuchungReset()
        {
            Menge = 0;
            Betrag = 0;
            Belegnummer = "";
            GesamtBetrag = null;
            HndType = 0;
            HndValue = null;
        }

        /// <summary>
        /// Loads the helper with all data of one building. Used for open-item settlements and
        /// expense bookings.
        /// </summary>
        [NotNull]
        private Buchungshelper GetHelper(int gebäudeId)
        {
            var h = new Buchungshelper(_database);
            h.LoadData(gebäudeId);
            return h;
        }

        /// <summary>
        /// With a selected apartment the helper is preloaded with the account's bookings (second
        /// argument true), the apartment's tenants and owners, the person's open items, global bank
        /// accounts and dunning fees. Without an apartment it is returned empty.
        /// </summary>
        [NotNull]
        private Buchungshelper GetHelper()
        {
            var h = new Buchungshelper(_database);

            if (Wohnung?.Original != null)
            {
                if (Konto == null)
                    throw new Exception("Konto ist nicht ausgewählt!");

                Wohnung wohnung = Wohnung.Original;
                h.Buchungen = Konto.SelectBuchungen(_database, true);
                h.Mieters = wohnung.Mieters;
                h.Eigentümers = wohnung.Eigentümers;
                h.OffenePostens = new OffenepostenManager(_database).SelectByPerson(Konto.MieterId, Konto.EigentümerId);
                h.Bankkonten = new BankkontenManager(_database).SelectGlobale();
                h.Mahngebühren = new MahngebührenManager(_database).SelectById();
            }
            return h;
        }

        /// <summary>
        /// Loads the bookings of one bank account instead of one person, with an empty open item
        /// list. Tenants and owners are added only when an apartment is selected.
        /// </summary>
        [NotNull]
        private Buchungshelper GetHelperByBank(int bankkontoId)
        {
            var h = new Buchungshelper(_database);
            h.Buchungen = new BuchungenManager(_database).SelectByBank(bankkontoId);
            h.OffenePostens = new List<OffenePosten>();
            h.Bankkonten = new BankkontenManager(_database).SelectGlobale();
            h.Mahngebühren = new MahngebührenManager(_database).SelectById();

            if (Wohnung?.Original != null)
            {
                Wohnung wohnung = Wohnung.Original;
                h.Mieters = wohnung.Mieters;
                h.Eigentümers = wohnung.Eigentümers;
            }
            return h;
        }

        /// <summary>
        /// A person account is not required on the expense and bank tabs, but a bank account is
        /// required on every tab, claims included. Negative amounts pass; only a magnitude below
        /// 0.01 is refused. Returns false only when the user declines a duplicate receipt number.
        /// </summary>
        private bool BuchungIstOk()
        {
            if (Gebäude == null)
                throw (new ApplicationException("Bitte Gebäude auswählen!"));
            if (SelectedTab != BuchungenTabs.Ausgaben && SelectedTab != BuchungenTabs.Bank && Konto == null)
                throw (new ApplicationException("Bitte Konto auswählen!"));
            if (Bankkonto == null)
                throw (new ApplicationException("Bitte Bankkonto auswählen!"));

            if (Math.Abs(Betrag) < 0.01)
                throw (new ApplicationException("Der Betrag von 0,00 Euro ist nicht zulässig!"));

            return BelegnummerIstOk(Belegnummer);
        }

        /// <summary>
        /// Like BuchungIstOk, plus a cost account. A visible quantity must be at least 0.00001, so
        /// 0 and negative quantities are refused.
        /// </summary>
        private bool AusgabebuchungIstOk()
        {
            if (Gebäude == null)
                throw (new ApplicationException("Bitte Gebäude auswählen!"));
            if (Umlagekonto == null)
                throw (new ApplicationException("Bitte Umlagekonto auswählen!"));
            if (Bankkonto == null)
                throw (new ApplicationException("Bitte Bankkonto auswählen!"));
            if (MengeIstVisible && Menge < 0.00001)
                throw (new ApplicationException("Die Menge darf nicht 0 oder negativ sein!"));

            if (Math.Abs(Betrag) < 0.01)
                throw (new ApplicationException("Der Betrag von 0,00 Euro ist nicht zulässig!"));

            return BelegnummerIstOk(Belegnummer);
        }

        #endregion


        #region IstForderung

        /// <summary>
        /// Notifies IstZahlung as well, because it is derived from this flag. The default text ends
        /// in "forderung" or "zahlung" depending on it, so that text is rebuilt too.
        /// </summary>
        private bool _istForderung;
        public bool IstForderung
        {
            get => _istForderung;
            set
            {
                if (value == _istForderung)
                    return;
                _istForderung = value;
                OnPropertyChanged(nameof(IstForderung));
                OnPropertyChanged(nameof(IstZahlung));
                SetDefaultBuchungstextUndBetrag();
            }
        }

        public bool IstZahlung => !IstForderung;
        #endregion

        #region Wohnungen

        private ObservableCollection<WohnungViewModel> _wohnungen;

        public ObservableCollection<WohnungViewModel> Wohnungen
        {
            get => _wohnungen;
            set
            {
                if (Equals(value, _wohnungen))
                    return;
                _wohnungen = value;
                OnPropertyChanged(nameof(Wohnungen));
            }
        }
        #endregion

        #region WohnungenAutomatik

        /// <summary>
        /// Same apartments as Wohnungen, but with a "&lt;Alle&gt;" entry at index 0 for the
        /// automatic run.
        /// </summary>
        private ObservableCollection<WohnungViewModel> _wohnungenAutomatik;

        public ObservableCollection<WohnungViewModel> WohnungenAutomatik
        {
            get => _wohnungenAutomatik;
            set
            {
                if (Equals(value, _wohnungenAutomatik))
                    return;
                _wohnungenAutomatik = value;
                OnPropertyChanged(nameof(WohnungenAutomatik));
            }
        }
        #endregion

        #region WohnungAutomatik

        private WohnungViewModel _wohnungAutomatik;
        /// <summary>
        /// Each selection rebuilds the account list of the automatic tab for that apartment,
        /// starting with its own "&lt;Alle&gt;" entry.
        /// </summary>
        public WohnungViewModel WohnungAutomatik
        {
            get => _wohnungAutomatik;
            set
            {
                if (Equals(value, _wohnungAutomatik))
                    return;
                _wohnungAutomatik = value;
                OnPropertyChanged(nameof(WohnungAutomatik));

                try
                {
                    if (_wohnungAutomatik != null)
                        FillKontenAutomatik(_wohnungAutomatik.Original);
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }
        #endregion

        #region Wohnung

        private WohnungViewModel _wohnung;
        /// <summary>
        /// Changing the apartment rebuilds the account list and chooses the account through
        /// GetKonto.
        /// </summary>
        public WohnungViewModel Wohnung
        {
            get => _wohnung;
            set
            {
                if (Equals(value, _wohnung))
                    return;
                _wohnung = value;
                OnPropertyChanged(nameof(Wohnung));
                try
                {
                    SelectedWohnungChanged();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }
        #endregion

        #region Konten

        private ObservableCollection<Konto> _konten;

        public ObservableCollection<Konto> Konten
        {
            get => _konten;
            set
            {
                if (Equals(value, _konten))
                    return;
                _konten = value;
                OnPropertyChanged(nameof(Konten));
            }
        }
        #endregion

        #region Konto

        private Konto _konto;

        /// <summary>
        /// KontoChanging runs before the field is replaced, so it still sees the outgoing account
        /// and stores that account's income type.
        /// </summary>
        public Konto Konto
        {
            get => _konto;
            set
            {
                if (Equals(value, _konto))
                    return;
                KontoChanging();
                _konto = value;
                OnPropertyChanged(nameof(Konto));
                try
                {
                    SelectedKontoChanged();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }
        #endregion

        #region KontenAutomatik

        private ObservableCollection<Konto> _kontenAutomatik;

        public ObservableCollection<Konto> KontenAutomatik
        {
            get => _kontenAutomatik;
            set
            {
                if (Equals(value, _kontenAutomatik))
                    return;
                _kontenAutomatik = value;
                OnPropertyChanged(nameof(KontenAutomatik));
            }
        }
        #endregion

        #region KontoAutomatik

        /// <summary>
        /// On the automatic tab, the chosen person account. Its ids narrow the run only while
        /// AutomatikBeschränkung is set.
        /// </summary>
        private Konto _kontoAutomatik;

        public Konto KontoAutomatik
        {
            get => _kontoAutomatik;
            set
            {
                if (Equals(value, _kontoAutomatik))
                    return;
                _kontoAutomatik = value;
                OnPropertyChanged(nameof(KontoAutomatik));
            }
        }
        #endregion

        #region IstMieter

        private bool _istMieter;

        /// <summary>
        /// Both flags are set together in SelectedKontoChanged, so exactly one of them is true for
        /// a selected account.
        /// </summary>
        public bool IstMieter
        {
            get => _istMieter;
            set
            {
                if (value == _istMieter)
                    return;
                _istMieter = value;
                OnPropertyChanged(nameof(IstMieter));
            }
        }
        #endregion

        #region IstEigentümer

        private bool _istEigentümer;

        public bool IstEigentümer
        {
            get => _istEigentümer;
            set
            {
                if (value == _istEigentümer)
                    return;
                _istEigentümer = value;
                OnPropertyChanged(nameof(IstEigentümer));
            }
        }
        #endregion

        #region IstEigentümerkontoAusgewählt

        /// <summary>
        /// A snapshot taken before the account list is replaced, telling GetKonto whether to look
        /// for an owner account in the new apartment.
        /// </summary>
        private bool _istEigentümerkontoAusgewählt;
        #endregion


        #region Einnahmeart

        private EinnahmeArt _einnahmeart;

        /// <summary>
        /// Changing the income type rebuilds the default text and, with the amount preset on, the
        /// default amount.
        /// </summary>
        public EinnahmeArt Einnahmeart
        {
            get => _einnahmeart;
            set
            {
                if (value == _einnahmeart)
                    return;
                _einnahmeart = value;
                OnPropertyChanged(nameof(Einnahmeart));
                try
                {
                    EinnahmeartChanged();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }
        #endregion

        #region Einnahmeart Sonderumlage

        private EinnahmeArt _einnahmeartSonderumlage;

        /// <summary>
        /// Used only for owner special assessments in BucheSonderzahlungen.
        /// </summary>
        public EinnahmeArt EinnahmeartSonderumlage
        {
            get => _einnahmeartSonderumlage;
            set
            {
                if (value == _einnahmeartSonderumlage)
                    return;
                _einnahmeartSonderumlage = value;
                OnPropertyChanged(nameof(EinnahmeartSonderumlage));
            }
        }
        #endregion

        #region Rücklagen

        /// <summary>
        /// Filled by RücklageFill for owner accounts. Its originals are passed to the income and
        /// special payment rows to resolve reserve accounts.
        /// </summary>
        private ObservableCollection<GebäudekontoCombo> _rücklagen;

        public ObservableCollection<GebäudekontoCombo> Rücklagen
        {
            get => _rücklagen;
            set
            {
                if (Equals(value, _rücklagen))
                    return;
                _rücklagen = value;
                OnPropertyChanged(nameof(Rücklagen));
            }
        }
        #endregion

        #region Rücklage

        private GebäudekontoCombo _rücklage;

        /// <summary>
        /// Changing the reserve account rebuilds the default text and amount, because the amount
        /// for a reserve income depends on it.
        /// </summary>
        public GebäudekontoCombo Rücklage
        {
            get => _rücklage;
            set
            {
                if (Equals(value, _rücklage))
                    return;
                _rücklage = value;
                OnPropertyChanged(nameof(Rücklage));
                try
                {
                    RücklageChanged();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }
        #endregion


        #region Automatik

        /// <summary>
        /// Validation runs before anything is created. The event is wired before DoWork, so the
        /// view can react while the run is in progress; SaveChanges runs after DoWork returns.
        /// </summary>
        public void DoAutomatik()
        {
            PrüfeAutomatikData();
            AutomatikbuchungenParameter p = GetAutobuchungenParameter();
            var Buchungen = new AutomatikBuchungen(Global.Database ?? throw new NullReferenceException("Global.Database"), p);
            Buchungen.ForderungVorhanden += Autobuch_ForderungVorhanden;
            Buchungen.DoWork();
            Buchungen.SaveChanges();
        }

        private void Autobuch_ForderungVorhanden(object sender, ForderungVorhandenEventArgs e)
        {
            ForderungVorhanden?.Invoke(this, e);
        }

        /// <summary>
        /// At least one claim or payment type must be chosen, and any payment type requires a bank
        /// account.
        /// </summary>
        private void PrüfeAutomatikData()
        {
            if (Forderungen == null)
                throw new NullReferenceException(nameof(Forderungen));

            if (Zahlungen == null)
                throw new NullReferenceException(nameof(Zahlungen));

            if (Forderungen.KeineOptionAusgewählt && Zahlungen.KeineOptionAusgewählt)
                throw new ApplicationException("Sie haben keinen Zahlungs-/Forderungstypen angegeben! Es werden keine Buchungen erzeugt.");

            if (!Zahlungen.KeineOptionAusgewählt && Bankkonto == null)
                throw new ApplicationException("Bitte wählen Sie für die Zahlungen zunächst ein Bankkonto aus!");
        }

        /// <summary>
        /// With the restriction on, the person ids come from the chosen account. If it carries
        /// neither id, as the "&lt;Alle&gt;" entry is created with only a Bezeichnung, the
        /// apartment id is used instead, unless it is 0. For example, "&lt;Alle&gt;" with apartment
        /// Id 12 restricts to apartment 12. A payment type with Id 0 becomes null, meaning no
        /// payment type filter.
        /// </summary>
        [NotNull]
        private AutomatikbuchungenParameter GetAutobuchungenParameter()
        {
            if (Gebäude == null)
                throw new NullReferenceException(nameof(Gebäude));

            if (Zeitraum == null)
                throw new NullReferenceException(nameof(Zeitraum));

            var p = new AutomatikbuchungenParameter
            {
                GebäudeId = Gebäude.Id,
                Jahr = AutomatikKalenderJahr,
                Zahlungsdatum = Zahlungsdatum,
                ZeitraumTyp = ZeitraumTyp,
                ZeitraumNr = Zeitraum.Id,
                Forderungen = Forderungen,
                Zahlungen = Zahlungen
            };

            if (Bankkonto != null)
                p.BankkontoId = Bankkonto.Id;

            if (AutomatikBeschränkung)
            {
                if (KontoAutomatik == null)
                    throw new NullReferenceException("KontoAutomatik");
                if (WohnungAutomatik == null)
                    throw new NullReferenceException("WohnungAutomatik");

                p.MieterId = KontoAutomatik.MieterId;
                p.EigentümerId = KontoAutomatik.EigentümerId;

                if (p.MieterId == null && p.EigentümerId == null)
                {
                    if (WohnungAutomatik.Id != 0)
                        p.WohnungId = WohnungAutomatik.Id;
                }
                p.ZahlungsartId = Zahlungsart.Id != 0 ? Zahlungsart.Id : (int?)null;
            }
            return p;
        }
        #endregion


        #region Hilfsmethoden


        /// <summary>
        /// Already cancelled bookings are dropped first. For example, three selected with one
        /// already cancelled leaves two, and the user is asked to confirm two. A single remaining
        /// booking is cancelled without a question, and an all-cancelled selection throws.
        /// </summary>
        private void DoStorno([NotNull] List<Buchung> pBuchungen)
        {
            List<Buchung> liste = pBuchungen.FindAll(x => !x.Storniert);
            if (liste.Count == 0)
                throw (new ApplicationException(pBuchungen.Count > 1 ? "Die ausgewählten Buchungen sind bereits storniert!" : "Die ausgewählte Buchung ist bereits storniert!"));

            if (liste.Count > 1)
            {
                string text = $"Sie haben {liste.Count} Buchungen ausgewählt. Möchten Sie diese Buchungen wirklich stornieren?";
                if (!AntwortIstPositiv(text))
                    return;
            }

            var h = new Buchungshelper(_database);
            if (Gebäude == null)
                throw new NullReferenceException(nameof(Gebäude));

            // The helper is loaded with the data of the currently selected building.
            h.LoadData(Gebäude.Id);
            h.DoStornos(liste);
        }

        /// <summary>
        /// An empty number passes. "auto" in any letter case is reserved and throws. A duplicate in
        /// the current building is checked only when the system data flag BelegNrPruefen is set,
        /// and it needs the user's confirmation.
        /// </summary>
        private bool BelegnummerIstOk(string belegNr)
        {
            if (!string.IsNullOrEmpty(belegNr))
            {
                if (belegNr.ToLower() == "auto")
                    throw new ApplicationException("Das Wort 'AUTO' darf nicht als Belegnummer verwendet werden." +
                                                   Environment.NewLine +
                                                   "Es ist programmintern für die Kennzeichnung von Automatik-Buchungen reserviert." +
                                                   Environment.NewLine +
                                                   "Bitte legen Sie eine andere Belegnummer fest.");

                var sm = new SystemdataManager(_database);
                if (sm.SelectById().BelegNrPruefen)
                {
                    var bm = new BuchungenManager(_database);
                    if (bm.BelegExistiert(Gebäude.Id, belegNr))
                    {
                        string text = "Die Belegnummer '" + belegNr + "' wird im aktuellen Gebäude '" + Gebäude.Bezeichnung + "' bereits verwendet. " + Environment.NewLine + "Sind Sie sicher, dass Sie diese Nummer erneut verwenden wollen?";
                        if (!AntwortIstPositiv(text))
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Stores the outgoing account's income type under tenant or owner, using the field
        /// directly so no setter logic runs.
        /// </summary>
        private void KontoChanging()
        {
            if (_konto != null)
            {
                if (_konto.IstMieter)
                {
                    _lastMieterEinnahmeArt = _einnahmeart;
                }
                else
                {
                    _lastEigentümerEinnahmeArt = _einnahmeart;
                }
            }
        }

        /// <summary>
        /// With no account nothing changes, so the grids keep their previous rows.
        /// </summary>
        private void SelectedKontoChanged()
        {
            if (Konto != null)
            {
                IstMieter = Konto.IstMieter;
                IstEigentümer = !IstMieter;
                // Restores the type last used for this kind of account, so switching from an owner
                // to a tenant brings back the tenant's type.
                Einnahmeart = IstMieter ? _lastMieterEinnahmeArt : _lastEigentümerEinnahmeArt;

                // Reserve accounts are loaded only for owners. A tenant account keeps whatever
                // Rücklagen were loaded before.
                if (IstEigentümer)
                    RücklageFill();

                FillGrids();
            }
        }

        /// <summary>
        /// Keeps the owner side selected when moving between apartments. For example, with an owner
        /// account selected, the new apartment's owner account is chosen instead of its first
        /// account.
        /// </summary>
        private void SelectedWohnungChanged()
        {
            _istEigentümerkontoAusgewählt = Konto != null && !Konto.IstMieter;

            var list = GetWohnungsKontos();
            Konten = new ObservableCollection<Konto>(list);
            Konto = GetKonto(list);
        }

        /// <summary>
        /// Returns null for an empty list, and also when an owner account was requested but the new
        /// list has none.
        /// </summary>
        private Konto GetKonto([NotNull] List<Konto> list)
        {
            if (list.Count > 0)
            {
                if (_istEigentümerkontoAusgewählt)
                    return list.Find(x => !x.IstMieter);
                return list[0];
            }
            return null;
        }

        /// <summary>
        /// Without an apartment an empty list comes back, which makes GetKonto select no account.
        /// </summary>
        private List<Konto> GetWohnungsKontos()
        {
            var list = new List<Konto>();
            if (Wohnung?.Original != null)
            {
                list = Konto.GetList(Wohnung.Original);
            }
            return list;
        }

        /// <summary>
        /// The amount and text are cleared only when no bank statement line is being booked;
        /// otherwise they would lose the values taken from the statement.
        /// </summary>
        private void SelectedTabChanged()
        {
            if (!_setKontoauszugBuchung)
            {
                Betrag = 0;
                Buchungstext = "";
            }
            FillGrids();
            OnHilfeChange();
        }

        /// <summary>
        /// GetHilfeId is called only when someone listens.
        /// </summary>
        private void OnHilfeChange()
        {
            if (SetHilfeId != null)
            {
                var e = new HilfeIdEventArgs(GetHilfeId());
                SetHilfeId?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Combines the building's reserve accounts with the apartment's reserve costs that are
        /// active on BuchenFür, then selects the first result. An apartment must be selected.
        /// </summary>
        private void RücklageFill()
        {
            if (Gebäude == null)
                throw new NullReferenceException("Gebäude");
            if (Wohnung == null)
                throw new NullReferenceException("Wohnung");

            var mgr = new GebäudekontenManager(_database);
            var konten = mgr.SelectByGebäude(Gebäude.Id, GebäudekontoTyp.Rücklage, false);

            var wkMgr = new WohnungskostenManager(_database);
            List<Wohnungskosten> liste = wkMgr.SelectByWohnung(Wohnung.Id);
            liste = WohnungskostenHelper.GetAktiveRücklagekostens(liste, Wohnung.Id, BuchenFür);

            List<GebäudekontoCombo> l = GebäudekontoCombo.GetList(konten, liste);
            Rücklagen = new ObservableCollection<GebäudekontoCombo>(l);
            if (Rücklagen.Count > 0)
                Rücklage = Rücklagen[0];
        }

        /// <summary>
        /// The Automatik tab has no grid. The expense tab also sets its default text, and the
        /// income tab recomputes text and amount through EinnahmeartChanged.
        /// </summary>
        private void FillGrids()
        {
            switch (SelectedTab)
            {
                case BuchungenTabs.Ausgaben:
                    FillGridAusgaben();
                    SetBuchungstext();
                    break;

                case BuchungenTabs.Einnahmen:
                    FillGridEinnahmen();
                    EinnahmeartChanged();
                    break;

                case BuchungenTabs.Zahlungen:
                    FillGridZahlungen();
                    break;

                case BuchungenTabs.Mahngebühren:
                    FillGridMahngebühren();
                    break;

                case BuchungenTabs.Sonderzahlungen:
                    FillGridSonderzahlungen();
                    break;

                case BuchungenTabs.Bank:
                    FillGridBankbuchungen();
                    break;

                case BuchungenTabs.OffenePosten:
                    FillGridOffenePosten();
                    break;
            }
        }

        /// <summary>
        /// Leaves the text alone while a bank statement line is being booked.
        /// </summary>
        private void SetBuchungstext()
        {
            if (!_setKontoauszugBuchung)
            {
                Buchungstext = GetDefaultBuchungstext();
            }
        }

        [NotNull]
        private string GetDefaultBuchungstext()
        {
            switch (SelectedTab)
            {
                case BuchungenTabs.Ausgaben:
                    return Umlagekonto?.Standardbuchungstext ?? "";

                case BuchungenTabs.Einnahmen:
                    return GetEinnahmenBuchungstext();

                default:
                    return "";
            }
        }

        /// <summary>
        /// Acts only on the income tab and only outside statement booking. The amount is preset
        /// only when the system setting asks for it, while the text is rebuilt in either case.
        /// </summary>
        private void SetDefaultBuchungstextUndBetrag()
        {
            if (!_setKontoauszugBuchung)
            {
                if (SelectedTab == BuchungenTabs.Einnahmen)
                {
                    if (_betragsvorgabe)
                    {
                        Betrag = GetDefaultBetrag();
                    }

                    SetBuchungstext();
                }
            }
        }

        private void EinnahmeartChanged()
        {
            SetDefaultBuchungstextUndBetrag();
        }

        private void RücklageChanged()
        {
            SetDefaultBuchungstextUndBetrag();
        }

        /// <summary>
        /// Joins a type prefix, "forderung" or "zahlung", a space and BuchenFür as MM.yyyy. For
        /// example, a rent claim gives "Mietforderung " followed by month and year. Types not
        /// listed, and Rücklage without a selected reserve account, keep an empty prefix, giving
        /// just "forderung" or "zahlung".
        /// </summary>
        [NotNull]
        private string GetEinnahmenBuchungstext()
        {
            string text = "";
            switch (Einnahmeart)
            {
                case EinnahmeArt.Garage:
                    text = "Garagen";
                    break;

                case EinnahmeArt.Hausgeld:
                    text = "Hausgeld";
                    break;

                case EinnahmeArt.Heizkosten:
                    text = "Heizkosten";
                    break;

                case EinnahmeArt.Miete:
                    text = "Miet";
                    break;

                case EinnahmeArt.Nebenkosten:
                    text = "Nebenkosten";
                    break;

                case EinnahmeArt.Rücklage:
                    if (Rücklage?.Original != null)
                    {
                        text = "Rücklagen";
                    }
                    break;
            }
            text += IstForderung ? "forderung" : "zahlung";
            text += " ";
            text += BuchenFür.ToString("MM.yyyy");
            return text;
        }

        /// <summary>
        /// Reads the apartment's cost entries and lets WohnungskostenHelper pick the amount valid
        /// on BuchenFür for the income type. Only for Rücklage is the selected reserve account id
        /// passed; without an apartment the result is 0.
        /// </summary>
        private double GetDefaultBetrag()
        {
            double betrag = 0;
            if (Wohnung != null)
            {
                var wMgr = new WohnungskostenManager(_database);
                var liste = wMgr.SelectByWohnung(Wohnung.Id);

                int? g = Einnahmeart == EinnahmeArt.Rücklage ? Rücklage?.Id : (int?)null;
                betrag = WohnungskostenHelper.GetWohnungskosten(liste, Wohnung.Id, BuchenFür, Einnahmeart, g);
            }
            return betrag;
        }

        /// <summary>
        /// Lists the whole building or only the selected cost account, depending on
        /// AlleKontenAnzeigen. It then keeps expense bookings, applies the period filter, sorts,
        /// and resolves cost and bank accounts into rows. Without a cost account and with
        /// AlleKontenAnzeigen off, the grid is empty.
        /// </summary>
        private void FillGridAusgaben()
        {
            var mgr = new BuchungenManager(_database);
            List<Buchung> buchungen = new List<Buchung>();
            if (Gebäude == null)
                throw new NullReferenceException("Gebäude");
            GebäudeViewModel g = Gebäude;
            if (AlleKontenAnzeigen)
            {
                buchungen = mgr.SelectByGebäude(g.Id, StornoAusblenden);
            }
            else
            {
                if (Umlagekonto != null)
                    buchungen = mgr.SelectByKonto(BuchungskontoType.Umlagekonto, Umlagekonto.Id, StornoAusblenden);
            }

            // The building query returns every booking type, so non-expenses are removed here.
            buchungen = buchungen.FindAll(x => x != null && x.Buchungstyp == Buchungstyp.Ausgabe);

            Periode periode = GetFilterPeriode();
            if (periode != null)
            {
                // Both period bounds are inclusive.
                buchungen = buchungen.FindAll(x => x != null && x.Buchungsdatum >= periode.Von && x.Buchungsdatum <= periode.Bis);
            }

            buchungen.Sort();

            var gmgr = new UmlagekontenManager(_database);
            List<Umlagekonto> konten = gmgr.SelectByGebäude(g.Id);
            
            var bmgr = new BankkontenManager(_database);
            List<Bankkonto> bankkontens = bmgr.Select();

            List<Ausgaben> list = Ausgaben.GetList(buchungen, konten, bankkontens);
            Ausgabebuchungen = new ObservableCollection<Ausgaben>(list);
        }


        /// <summary>
        /// Returns the building's current accounting period, the Von/Bis range, or null for no
        /// filter. The range check throws when Von lies after Bis.
        /// </summary>
        private Periode GetFilterPeriode()
        {
            if (PeriodeType == PeriodeTypen.AtkuellesWirtschaftjahr)
                return Gebäude.Original.AbrechnungsperiodeNebenkosten.Periode;
            if (PeriodeType == PeriodeTypen.NachZeitraum)
            {
                if (ZeitraumVon > ZeitraumBis)
                    throw new ApplicationException("Das Datum 'Von' darf nicht hinter dem Datum 'Bis' liegen.");
                return new Periode(ZeitraumVon, ZeitraumBis);
            }

            return null;
        }

        /// <summary>
        /// The sum counts claims as negative and payments as positive, so a claim of 500.00 plus a
        /// payment of 450.00 shows -50.00 in currency format. Without an account the grid is
        /// emptied but the previous sum text stays.
        /// </summary>
        private void FillGridEinnahmen()
        {
            List<Einnahmen> list;
            if (Konto != null)
            {
                List<Buchung> liste = Konto.SelectBuchungen(_database, StornoAusblenden);
                liste = liste.FindAll(x => x != null && x.Buchungstyp == Buchungstyp.Einnahme);

                Periode periode = GetFilterPeriode();
                if (periode != null)
                {
                    liste = liste.FindAll(x => x != null && x.Buchungsdatum >= periode.Von && x.Buchungsdatum <= periode.Bis);
                }

                liste.Sort();
                var bmgr = new BankkontenManager(_database);
                var bankkontos = bmgr.Select();

                var rücklagens = Rücklagen?.ToList().Select(x => x.Original).ToList();
                list = Einnahmen.GetList(liste, bankkontos, rücklagens);
                double summe = CalculateBuchungssumme(liste);
                EinnahmenSumme = summe.ToString("c");
            }
            else
            {
                list = new List<Einnahmen>();
            }
            Einnahmebuchungen = new ObservableCollection<Einnahmen>(list);
        }

        /// <summary>
        /// Same steps as the income grid, restricted to EinnahmeArt.Zahlung and without reserve
        /// accounts.
        /// </summary>
        private void FillGridZahlungen()
        {
            List<Sonderbuchung> list;
            if (Konto != null)
            {
                List<Buchung> liste = Konto.SelectBuchungen(_database, StornoAusblenden);
                liste = liste.FindAll(x => x != null && x.Einnahmeart == EinnahmeArt.Zahlung);

                Periode periode = GetFilterPeriode();
                if (periode != null)
                {
                    liste = liste.FindAll(x => x != null && x.Buchungsdatum >= periode.Von && x.Buchungsdatum <= periode.Bis);
                }

                liste.Sort();
                var bmgr = new BankkontenManager(_database);
                var bankkontos = bmgr.Select();
                list = Sonderbuchung.GetList(liste, bankkontos, null);
                ZahlungBuchungen = new ObservableCollection<Sonderbuchung>(list);
                double summe = CalculateBuchungssumme(liste);
                ZahlungenSumme = summe.ToString("c");
            }
            else
            {
                list = new List<Sonderbuchung>();
            }
            ZahlungBuchungen = new ObservableCollection<Sonderbuchung>(list);
        }


        /// <summary>
        /// Shows tenant special payments and owner special assessments together. Without an account
        /// both the rows and the sum are reset, to an empty list and 0.
        /// </summary>
        private void FillGridSonderzahlungen()
        {
            List<Sonderbuchung> list;
            List<Buchung> liste;
            if (Konto != null)
            {
                liste = Konto.SelectBuchungen(_database, StornoAusblenden);
                liste = liste.FindAll(x => x != null && (x.Einnahmeart == EinnahmeArt.Sonderzahlung || x.Einnahmeart == EinnahmeArt.Sonderumlage));

                Periode periode = GetFilterPeriode();
                if (periode != null)
                {
                    liste = liste.FindAll(x => x != null && x.Buchungsdatum >= periode.Von && x.Buchungsdatum <= periode.Bis);
                }

                liste.Sort();
                var bmgr = new BankkontenManager(_database);
                var bankkontos = bmgr.Select();

                var rücklagens = Rücklagen?.ToList().Select(x => x.Original).ToList();
                list = Sonderbuchung.GetList(liste, bankkontos,rücklagens);
            }
            else
            {
                liste = new List<Buchung>();
                list = new List<Sonderbuchung>();
            }
            Sonderzahlungen = new ObservableCollection<Sonderbuchung>(list);
            double summe = CalculateBuchungssumme(liste);
            SonderzahlungenSumme = summe.ToString("c");
        }


        /// <summary>
        /// Without an account the grid empties and the sum shows 0.
        /// </summary>
        private void FillGridMahngebühren()
        {
            List<Sonderbuchung> list;
            List<Buchung> liste;
            if (Konto != null)
            {
                liste = GetList(EinnahmeArt.Mahngebühr);
                var bmgr = new BankkontenManager(_database);
                var bankkontos = bmgr.Select();
                list = Sonderbuchung.GetList(liste, bankkontos, null);
            }
            else
            {
                liste = new List<Buchung>();
                list = new List<Sonderbuchung>();
            }
            Mahngebühren = new ObservableCollection<Sonderbuchung>(list);
            double summe = CalculateBuchungssumme(liste);
            MahnungenSumme = summe.ToString("c");
        }


        /// <summary>
        /// Without a bank account nothing is reloaded and the previous rows remain. The bookings
        /// are filtered by the building, the selected bank account and EinnahmeArt.Bank.
        /// </summary>
        private void FillGridBankbuchungen()
        {
            if (Bankkonto != null)
            {
                var mgr = new BuchungenManager(_database);
                var liste = mgr.SelectByGebäude(Gebäude.Id, StornoAusblenden).FindAll(x => x != null && x.BankkontoId == Bankkonto.Id && x.Einnahmeart == EinnahmeArt.Bank);

                Periode periode = GetFilterPeriode();
                if (periode != null)
                {
                    liste = liste.FindAll(x => x != null && x.Buchungsdatum >= periode.Von && x.Buchungsdatum <= periode.Bis);
                }

                liste.Sort();

                var bmgr = new BankkontenManager(_database);
                var bankkontos = bmgr.Select();
                List<Sonderbuchung> list = Sonderbuchung.GetList(liste, bankkontos, null);
                Bankbuchungen = new ObservableCollection<Sonderbuchung>(list);
                double summe = CalculateBuchungssumme(liste);
                BankbuchungenSumme = summe.ToString("c");
            }
        }

        /// <summary>
        /// Shared filter pipeline: bookings of the selected account by income type, then the period
        /// filter, then sorting. It throws when no account is selected.
        /// </summary>
        [NotNull]
        private List<Buchung> GetList(EinnahmeArt einnahmeArt)
        {
            if (Konto == null)
                throw new NullReferenceException("Konto");
            var liste = Konto.SelectBuchungen(_database, StornoAusblenden);
            liste = liste.FindAll(x => x != null && x.Einnahmeart == einnahmeArt);

            Periode periode = GetFilterPeriode();
            if (periode != null)
            {
                liste = liste.FindAll(x => x != null && x.Buchungsdatum >= periode.Von && x.Buchungsdatum <= periode.Bis);
            }

            liste.Sort();
            return liste;
        }


        /// <summary>
        /// Loads the whole building's open items, optionally only those due today or earlier. Then
        /// it either sums them per account or orders them by due date and dunning date, and wraps
        /// them with the apartments (detail rows also with the Buchungsziele).
        /// </summary>
        private void FillGridOffenePosten()
        {
            if (Gebäude == null)
                throw new NullReferenceException("Gebäude");

            var mgr = new OffenepostenManager(_database);
            var liste = mgr.SelectByGebäude(Gebäude.Id);

            if (NurFälligeAnzeigen)
            {
                liste = liste.FindAll(x => x != null && x.FälligAm <= DateTime.Today);
            }

            if (SummeProKonto)
            {
                liste = OffenepostenManager.SummiereProKonto(liste);
            }
            else
            {
                // OrderBy with ThenBy sorts by due date first and breaks ties by dunning date.
                liste = liste.OrderBy(x => x?.FälligAm).ThenBy(x => x?.Mahndatum).ToList();
            }

            if (SummeProKonto)
            {
                var list = OffenepostenBaseViewModel.GetList(liste, GetWohnungen());
                OffenePosten = new ObservableCollection<IOffenePosten>(list);
            }
            else
            {
                var list = OffenepostenViewModel.GetList2(liste, GetWohnungen(), Buchungsziele.ToList());
                OffenePosten = new ObservableCollection<IOffenePosten>(list);
            }
        }

        /// <summary>
        /// Uses Wohnungen, which does not contain the "&lt;Alle&gt;" entry, so only real apartments
        /// are passed on.
        /// </summary>
        [NotNull]
        private List<Wohnung>  GetWohnungen()
        {
            var liste = new List<Wohnung>();
            if (Wohnungen == null)
                throw new NullReferenceException(nameof(Wohnungen));
            foreach (WohnungViewModel w in Wohnungen)
            {
                liste.Add(w.Original);
            }
            return liste;
        }

        /// <summary>
        /// Claims are subtracted and payments added, and null entries are skipped. An empty list
        /// gives 0.
        /// </summary>
        private double CalculateBuchungssumme([NotNull] List<Buchung> buchungs)
        {
            double summe = 0;
            foreach (Buchung b in buchungs.Where(x => x != null))
            {
                if (b.IstForderung)
                    summe -= b.Betrag;
                else
                    summe += b.Betrag;
            }
            return summe;
        }

        #endregion


        #region Load and Save Optionen

        /// <summary>
        /// Each restored option goes through its setter, which reloads the grids if the value
        /// changes.
        /// </summary>
        private void LoadOptionen()
        {
            if (Global.Konfig == null)
                throw new NullReferenceException("Global.Konfig");
            ConfigManager c = Global.Konfig;
            AlleKontenAnzeigen = c.BuchungenAlleKontenAnzeigen;
            PeriodeType = c.BuchungenFilterPeriodeTyp;
            StornoAusblenden = c.BuchungenStornoAusblenden;
        }

        /// <summary>
        /// Writes the three filter options to the configuration object. Whether they reach storage
        /// depends on ConfigManager.
        /// </summary>
        private void SaveOptionen()
        {
            if (Global.Konfig == null)
                throw new NullReferenceException("Global.Konfig");
            ConfigManager c = Global.Konfig;
            c.BuchungenAlleKontenAnzeigen = AlleKontenAnzeigen;
            c.BuchungenFilterPeriodeTyp = PeriodeType;
            c.BuchungenStornoAusblenden = StornoAusblenden;
        }

        #endregion


        #region Füllen der Panels

        /// <summary>
        /// The period filter is loaded first so that the grid fills triggered by the new apartment
        /// and account already use the new building's dates. Apartments, then cost accounts, then
        /// bank accounts follow.
        /// </summary>
        private void GebäudeChanged()
        {
            int? gebäudeId = Gebäude == null ? (int?)null : Gebäude.Id;
            FillZeitraumFilter();
            FillWohnungen(gebäudeId);
            FillUmlagekonten(gebäudeId);
            FillBankkonten(gebäudeId);
        }

        /// <summary>
        /// Copies the building's accounting period into Von and Bis; each setter reloads the grids.
        /// </summary>
        private void FillZeitraumFilter()
        {
            if (Gebäude == null)
                throw new NullReferenceException("Gebäude");
            if (Gebäude.Original == null)
                throw new NullReferenceException("Gebäude.Original");

            ZeitraumVon = Gebäude.Original.AbrechnungsperiodeNebenkosten.Von;
            ZeitraumBis = Gebäude.Original.AbrechnungsperiodeNebenkosten.Bis;
        }


        /// <summary>
        /// Shows the quantity field only for lagerfähig accounts. Fuel costs take their unit from
        /// the building, other accounts from themselves. The default text and the grids follow the
        /// new account.
        /// </summary>
        private void UmlagekontoChanged()
        {
            if (Umlagekonto != null)
            {
                MengeIstVisible = Umlagekonto.Lagerfähig;
                if (MengeIstVisible)
                {
                    if (Umlagekonto.IstBrennstoffkosten)
                        MengeEinheit = new GebäudenManager(_database).GetVerbrauchseinheit(Gebäude.Original);
                    else
                        MengeEinheit = Umlagekonto.Verbrauchseinheit;
                }
                SetBuchungstext();
                FillGrids();
            }
        }

        /// <summary>
        /// Only the bank grid depends on the bank account selection, so other tabs are not
        /// reloaded.
        /// </summary>
        private void BankkontoChanged()
        {
            if (SelectedTab == BuchungenTabs.Bank)
            {
                FillGridBankbuchungen();
            }
        }

        /// <summary>
        /// Leaves out IstWegEinnahme accounts and selects the first remaining one. With an empty
        /// result the previous selection stays.
        /// </summary>
        private void FillUmlagekonten(int? gebäudeId)
        {
            if (gebäudeId != null)
            {
                var umlagekontensManager = new UmlagekontenManager(_database);
                var liste = umlagekontensManager.SelectByGebäude(gebäudeId.Value).FindAll(x => x != null && !x.IstWegEinnahme);
                liste.Sort();
                Umlagekonten = new ObservableCollection<Umlagekonto>(liste);
                if (Umlagekonten.Count > 0)
                {
                    Umlagekonto = Umlagekonten[0];
                }
            }
        }


        /// <summary>
        /// The Wohnungen collection is created from the list before "&lt;Alle&gt;" is inserted.
        /// ObservableCollection copies its source, so only the automatic list gets the extra entry.
        /// Selecting the first apartment cascades into accounts and grids.
        /// </summary>
        private void FillWohnungen(int? gebäudeId)
        {
            if (gebäudeId != null)
            {
                var wm = new WohnungenManager(_database);
                var liste = wm.SelectByGebäudeIdKomplett(gebäudeId.Value, VertragShowType.Alle, false);
                liste.Sort();
                var list = WohnungViewModel.GetList(liste);
                Wohnungen = new ObservableCollection<WohnungViewModel>(list);

                Wohnung = Wohnungen.Count > 0 ? Wohnungen[0] : null;

                var wvmAlle = new WohnungViewModel(new Wohnung {Bezeichnung = "<Alle>", Mieters = new List<Mieter>(), Eigentümers = new List<Eigentümer>()});
                list.Insert(0, wvmAlle);

                WohnungenAutomatik = new ObservableCollection<WohnungViewModel>(list);
                WohnungAutomatik = WohnungenAutomatik[0];
            }
        }

        /// <summary>
        /// The "&lt;Alle&gt;" entry is created with only a Bezeichnung, so
        /// GetAutobuchungenParameter finds no person ids on it and falls back to the apartment.
        /// </summary>
        private void FillKontenAutomatik([NotNull] Wohnung wohnung)
        {
            var list = Konto.GetList(wohnung);
            list.Insert(0, new Konto { Bezeichnung = "<Alle>" });
            KontenAutomatik = new ObservableCollection<Konto>(list);
            KontoAutomatik = KontenAutomatik[0];
        }

        /// <summary>
        /// The "&lt;Alle&gt;" entry has Id 0, which GetAutobuchungenParameter turns into no payment
        /// type filter.
        /// </summary>
        private void FillZahlungsarten()
        {
            var zamgr = new ZahlungsartenManager(_database);
            var liste = zamgr.SelectSortiert();
            liste.Insert(0, new Zahlungsart { Bezeichnung = "<Alle>" });
            Zahlungsarten = new ObservableCollection<Zahlungsart>(liste);
            Zahlungsart = Zahlungsarten[0];
        }


        /// <summary>
        /// Takes the bank account of every account the building returns with the second argument
        /// true, and selects the first entry. The Bankkonto setter then reloads the bank grid when
        /// that tab is open.
        /// </summary>
        private void FillBankkonten(int? gebäudeId)
        {
            if (gebäudeId != null)
            {
                var mgr = new GebäudekontenManager(_database);
                var kontos = mgr.SelectByGebäude(gebäudeId.Value,true);
                var bankkontos = kontos.Select(x => x?.Bankkonto).ToList();
                var list = BankkontoViewModelCmb.GetList(bankkontos);
                Bankkonten = new ObservableCollection<BankkontoViewModelCmb>(list);
                if (Bankkonten.Count > 0)
                {
                    Bankkonto = Bankkonten[0];
                }
            }
        }

        /// <summary>
        /// Loads only active buildings, sorted by the manager, and wraps them in view models.
        /// </summary>
        [NotNull]
        private ObservableCollection<GebäudeViewModel> GetGebäuden()
        {
            var mgr = new GebäudenManager(_database);
            return new ObservableCollection<GebäudeViewModel>(GebäudeViewModel.GetList(mgr.SelectSortiertAktive()));
        }
        #endregion
    }
}
