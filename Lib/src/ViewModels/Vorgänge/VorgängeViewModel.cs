/*
 * Loads every Vorgang together with lookup lists (building, flat, account, type and priority) and
 * exposes them for a screen that filters the Vorgänge list. Refresh loads the data, either on Ini
 * or when static DatabaseChanged and UpdateTransactionBeendet events fire. Choosing a building
 * refills the flats and picks the first one, and choosing a flat refills the accounts in the same
 * way. Every filter setter ends in FilterChanged, which rebuilds the visible list from the full
 * cached list. The shared _internalChange flag stops FilterChanged during batch updates, so only
 * the outermost step runs one filter pass at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using Lib.Annotations;
using Lib.DB;
using Lib.Extensions;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.ctrlTerminplaner;
using Lib.ViewModels.frmBooking;

namespace Lib.ViewModels.Vorgänge
{
    public class VorgängeViewModel : BaseViewModel
    {
        #region fields

        /// <summary>
        /// Raised by the CursorIsBusy setter with the new value, and only when the value actually
        /// changes.
        /// </summary>
        public event EventHandler<Lib.Events.BoolEventArgs> CursorChanged;


        /// <summary>
        /// While true, FilterChanged does nothing. Nested methods save the old value and reset it
        /// only if they set it themselves.
        /// </summary>
        private bool _internalChange;
        private Database _database;
        private List<Wohnung> _wohnungenAll;
        private List<Mieter> _mieters;
        private List<Eigentümer> _eigentümers;
        private bool _ribbonVisible;
        private bool _cursorIsBusy;
        /// <summary>
        /// The unfiltered list from the last Refresh. It stays null until the first load, and
        /// FilterChanged skips its work while it is null.
        /// </summary>
        private List<Vorgang> _vorgängeAll;

        #endregion

        #region ctor

        /// <summary>
        /// Loads no data, so Ini must run before the lists are used. Handlers are attached to
        /// static events, so Dispose has to detach them or the instance keeps receiving refreshes.
        /// </summary>
        public VorgängeViewModel()
        {
            _database = Lib.Global.Database;
            this.Prioritäten = GetPrioritäten();
            this.AddEvents();
        }

        private void AddEvents()
        {
            DatabaseFactory.DatabaseChanged += this.DatabaseFactory_DatabaseChanged;
            VorgängeManager.UpdateTransactionBeendet += this.VorgängeManager_UpdateTransactionBeendet;
        }

        private void RemoveEvents()
        {
            DatabaseFactory.DatabaseChanged -= this.DatabaseFactory_DatabaseChanged;
            VorgängeManager.UpdateTransactionBeendet -= this.VorgängeManager_UpdateTransactionBeendet;
        }

        /// <summary>
        /// After an update transaction only the Vorgänge are reloaded, and the lookup lists and
        /// current filter are kept.
        /// </summary>
        private void VorgängeManager_UpdateTransactionBeendet(object sender, EventArgs e)
        {
            this.Refresh(true, false);
        }

        /// <summary>
        /// Takes the new global database and reloads everything, but keeps the filter selections.
        /// </summary>
        private void DatabaseFactory_DatabaseChanged(object sender, EventArgs e)
        {
            _database = Lib.Global.Database;
            this.Refresh(false, false);
        }

        #endregion

        #region init

        /// <summary>
        /// Full load followed by a reset of every filter. It must run before IniFilter is called on
        /// its own, because IniFilter indexes lists that Refresh builds.
        /// </summary>
        public void Ini()
        {
            Logger.Log("VorgängeViewModel.Ini()");
            Logger.IndentLevel++;
            this.Refresh(false, true);
            Logger.IndentLevel--;
            Logger.Log("VorgängeViewModel.Ini()-finisch");
        }

        #endregion

        #region properties

        public bool CursorIsBusy
        {
            get { return _cursorIsBusy; }
            set
            {
                if (value == _cursorIsBusy) return;
                _cursorIsBusy = value;
                // The CursorChanged event fires before the property notification.
                this.CursorChanged?.Invoke(this, new Lib.Events.BoolEventArgs(value));
                OnPropertyChanged(nameof(this.CursorIsBusy));
            }
        }



        public void Next()
        {
            this.PeriodeMove(true);
        }

        public void Previous()
        {
            this.PeriodeMove(false);
        }

        /// <summary>
        /// Resets every filter to its "all" entry. When called from Refresh the flag is already
        /// true, so resetting it and running the filter are left to Refresh. When called on its
        /// own, it runs one filter pass at the end.
        /// </summary>
        public void IniFilter()
        {
            Logger.Log("VorgängeViewModel.IniFilter()");
            Logger.IndentLevel++;
            var internalChange = _internalChange;
            try
            {
                _internalChange = true;
                this.Priorität = this.Prioritäten[0];
                // Index 0 holds the placeholder that Refresh inserts. Setting Gebäude still
                // triggers the cascade into flats and accounts, but the filter stays off.
                this.Gebäude = this.Gebäuden[0];
                this.Vorgangsart = this.Vorgangsarten[0];
                this.ErledigteAusblenden = false;

                this.PeriodeType = PeriodeType.Alle;
                this.Schnellsuche = "";
                // If the type was already Alle, the setter returned early and Von/Bis may still
                // hold another range. Bis differs from MaxValue only then, so the Alle range is
                // applied explicitly.
                if (this.Bis != DateTime.MaxValue) PeriodetypeChanged();
            }
            finally
            {
                if (!internalChange)
                {
                    _internalChange = false;
                    FilterChanged();
                }
            }
            Logger.IndentLevel--;
            Logger.Log("VorgängeViewModel.IniFilter()-finisch");
        }

        /// <summary>
        /// Does nothing when no Vorgang is selected. It marks the record as deleted and hands it to
        /// the manager, and it does not touch the Vorgänge collection itself.
        /// </summary>
        public void Delete()
        {
            if (this.Vorgang != null)
            {
                this.Vorgang.Original.EditState = Lib.Enums.EditState.Deleted;
                new VorgängeManager(_database).UpdateTrans(this.Vorgang.Original);
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Only detaches the static event handlers.
        /// </summary>
        public void Dispose()
        {
            RemoveEvents();
        }

        #endregion

        #region public properties

        public bool RibbonVisible
        {
            get { return _ribbonVisible; }
            set
            {
                if (value == _ribbonVisible) return;
                _ribbonVisible = value;
                OnPropertyChanged(nameof(this.RibbonVisible));
            }
        }

        private ObservableCollection<Gebäude> _gebäuden;

        /// <summary>
        /// Gebäudeliste
        /// </summary>
        public ObservableCollection<Gebäude> Gebäuden
        {
            get { return _gebäuden; }
            set
            {
                if (Equals(value, _gebäuden)) return;
                _gebäuden = value;
                OnPropertyChanged(nameof(this.Gebäuden));
            }
        }

        private Gebäude _gebäude;

        /// <summary>
        /// Gebäude
        /// </summary>
        public Gebäude Gebäude
        {
            get { return _gebäude; }
            set
            {
                if (Equals(value, _gebäude)) return;
                _gebäude = value;
                OnPropertyChanged(nameof(this.Gebäude));
                // Runs after the notification: it refills Wohnungen and selects its first entry,
                // which in turn refills the accounts.
                GebäudeChanged();
            }
        }

        private ObservableCollection<Wohnung> _wohnungen;

        /// <summary>
        /// WohnungsListe
        /// </summary>
        public ObservableCollection<Wohnung> Wohnungen
        {
            get { return _wohnungen; }
            set
            {
                if (Equals(value, _wohnungen)) return;
                _wohnungen = value;
                OnPropertyChanged(nameof(this.Wohnungen));
            }
        }

        private Wohnung _wohnung;

        /// <summary>
        /// Wohnung
        /// </summary>
        public Wohnung Wohnung
        {
            get { return _wohnung; }
            set
            {
                if (Equals(value, _wohnung)) return;
                _wohnung = value;
                OnPropertyChanged(nameof(this.Wohnung));
                // Refills Konten for the new flat and selects its first entry.
                WohnungChanged();
            }
        }

        private ObservableCollection<Konto> _konten;

        /// <summary>
        /// Liste der Konten
        /// </summary>
        public ObservableCollection<Konto> Konten
        {
            get { return _konten; }
            set
            {
                if (Equals(value, _konten)) return;
                _konten = value;
                OnPropertyChanged(nameof(this.Konten));
            }
        }

        private Konto _konto;

        /// <summary>
        /// Konto
        /// </summary>
        public Konto Konto
        {
            get { return _konto; }
            set
            {
                if (Equals(value, _konto)) return;
                _konto = value;
                OnPropertyChanged(nameof(this.Konto));
                // Like the other filter setters, this calls FilterChanged, which does nothing
                // during a batch update.
                FilterChanged();
            }
        }

        private List<ComboValue> _prioritäten;

        /// <summary>
        /// Prioritaeten
        /// </summary>
        public List<ComboValue> Prioritäten
        {
            get { return _prioritäten; }
            set
            {
                if (Equals(value, _prioritäten)) return;
                _prioritäten = value;
                OnPropertyChanged(nameof(this.Prioritäten));
            }
        }

        private ComboValue _priorität;

        /// <summary>
        /// Priortität
        /// </summary>
        public ComboValue Priorität
        {
            get { return _priorität; }
            set
            {
                if (Equals(value, _priorität)) return;
                _priorität = value;
                OnPropertyChanged(nameof(this.Priorität));
                FilterChanged();
            }
        }

        private ObservableCollection<Vorgangsart> _vorgangsarten;

        /// <summary>
        /// Vorgagsartenliste
        /// </summary>
        public ObservableCollection<Vorgangsart> Vorgangsarten
        {
            get { return _vorgangsarten; }
            set
            {
                if (Equals(value, _vorgangsarten)) return;
                _vorgangsarten = value;
                OnPropertyChanged(nameof(this.Vorgangsarten));
            }
        }

        private Vorgangsart _vorgangsart;

        /// <summary>
        /// Vorgangsart
        /// </summary>
        public Vorgangsart Vorgangsart
        {
            get { return _vorgangsart; }
            set
            {
                if (Equals(value, _vorgangsart)) return;
                _vorgangsart = value;
                OnPropertyChanged(nameof(this.Vorgangsart));
                FilterChanged();
            }
        }

        private string _schnellsuche;

        /// <summary>
        /// Schnellsuche
        /// </summary>
        public string Schnellsuche
        {
            get { return _schnellsuche; }
            set
            {
                if (value == _schnellsuche) return;
                _schnellsuche = value;
                OnPropertyChanged(nameof(this.Schnellsuche));
                FilterChanged();
            }
        }

        private ObservableCollection<VorgangViewModel> _vorgänge;

        /// <summary>
        /// Die Vorgänge
        /// </summary>
        public ObservableCollection<VorgangViewModel> Vorgänge
        {
            get { return _vorgänge; }
            set
            {
                if (Equals(value, _vorgänge)) return;
                _vorgänge = value;
                OnPropertyChanged(nameof(this.Vorgänge));
            }
        }

        private VorgangViewModel _vorgang;

        /// <summary>
        /// Der aktuelle PVorgang
        /// </summary>
        public VorgangViewModel Vorgang
        {
            get { return _vorgang; }
            set
            {
                if (Equals(value, _vorgang)) return;
                _vorgang = value;
                OnPropertyChanged(nameof(this.Vorgang));
            }
        }

        private DateTime _von;

        public DateTime Von
        {
            get { return _von; }
            set
            {
                if (value.Equals(_von)) return;

                _von = value;
                OnPropertyChanged(nameof(Von));
                this.FilterChanged();
            }
        }
        private DateTime _bis;

        public DateTime Bis
        {
            get { return _bis; }
            set
            {
                if (value.Equals(_bis)) return;

                _bis = value;
                OnPropertyChanged(nameof(Bis));
                this.FilterChanged();
            }
        }


        private bool _erledigteAusblenden;

        /// <summary>
        /// Filter erledigte ausblenden
        /// </summary>
        public bool ErledigteAusblenden
        {
            get { return _erledigteAusblenden; }
            set
            {
                if (value == _erledigteAusblenden) return;
                _erledigteAusblenden = value;
                OnPropertyChanged(nameof(this.ErledigteAusblenden));
                FilterChanged();
            }
        }

        public bool PeriodeEnabled
        {
            // Manual date entry makes sense only for a user-defined range.
            get { return this.PeriodeType == PeriodeType.NachZeitraum; }
        }

        public bool PeriodeButtonEnabled
        {
            // Matches the types that PeriodeMove can shift, so Next/Previous are enabled only for
            // these.
            get { return this.PeriodeType == PeriodeType.Heute || this.PeriodeType == PeriodeType.AktMonat; }
        }

        public PeriodeType PeriodeType
        {
            get { return _periodeType; }
            set
            {
                if (value == _periodeType) return;
                _periodeType = value;
                OnPropertyChanged(nameof(this.PeriodeType));
                // Both flags are derived from PeriodeType, so bindings to them need their own
                // notifications.
                OnPropertyChanged(nameof(this.PeriodeEnabled));
                OnPropertyChanged(nameof(this.PeriodeButtonEnabled));
                try
                {
                    // Errors go to OnException so the setter does not throw back into the binding.
                    this.PeriodetypeChanged();
                }
                catch (Exception ex)
                {
                    this.OnException(ex);
                }
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Reload Daten
        /// </summary>
        private void Refresh(bool nurVorgänge, bool mitIniFilter)
        {
            Logger.Log("VorgängeViewModel.Refresh()");
            Logger.IndentLevel++;
            // Set unconditionally for the whole load. The finally block clears it and runs a
            // single filter pass, even if loading fails.
            _internalChange = true;
            try
            {
                this.CursorIsBusy = true;
                _vorgängeAll = new VorgängeManager(_database).Select();
                // With nurVorgänge set, the lookup lists and caches from the previous load are
                // reused.
                if (!nurVorgänge)
                {
                    var list = this.GetVorgangsarten();
                    this.Vorgangsarten = new ObservableCollection<Vorgangsart>(list);
                    this.Gebäuden = new ObservableCollection<Gebäude>(GetGebäuden());
                    _wohnungenAll = new WohnungenManager(_database).Select();
                    _mieters = new MieterManager(_database).SelectKomplett();
                    _eigentümers = new EigentümerManager(_database).SelectKomplett();
                    // GetGebäuden always inserts a placeholder, so the list is never empty here.
                    if (this.Gebäuden.Count > 0)
                    {
                        this.Gebäude = this.Gebäuden[0];
                    }
                }
                if (mitIniFilter) this.IniFilter();
            }
            finally
            {
                _internalChange = false;
                this.FilterChanged();
                this.CursorIsBusy = false;
            }
            Logger.IndentLevel--;
            Logger.Log("VorgängeViewModel.Refresh()-finisch");
        }


        private PeriodeType _periodeType;
        /// <summary>
        /// Only Heute and AktMonat move. Heute shifts both bounds by one day. AktMonat shifts Von
        /// by a month and recomputes Bis from Von, because shifting Bis would lose month ends (30
        /// Apr plus one month gives 30 May instead of 31 May). Example for a Von on the first of
        /// the month: Von 1 Mar becomes 1 Apr, and Bis becomes 1 May minus one day, which is 30
        /// Apr.
        /// </summary>
        private void PeriodeMove(bool next)
        {
            Logger.Log("VorgängeViewModel.PeriodeMove()");
            Logger.IndentLevel++;
            if (this.PeriodeType == PeriodeType.Heute || this.PeriodeType == PeriodeType.AktMonat)
            {
                try
                {
                    var days = next ? 1 : -1;
                    _internalChange = true;
                    if (this.PeriodeType == PeriodeType.Heute)
                    {
                        Von = Von.AddDays(days);
                        Bis = Bis.AddDays(days);
                    }
                    else
                    {
                        Von = Von.AddMonths(days);
                        Bis = Von.AddMonths(1).AddDays(-1);
                    }

                }
                finally
                {
                    // Unlike the other batch methods, this one does not save the previous flag
                    // value and clears it unconditionally.
                    _internalChange = false;
                    this.FilterChanged();
                }
            }
            Logger.IndentLevel--;
            Logger.Log("VorgängeViewModel.PeriodeMove()-Refresh");
        }


        /// <summary>
        /// bei änderungen des Gebäudes
        /// </summary>
        private void GebäudeChanged()
        {
            Logger.Log("VorgängeViewModel.GebäudeChanged()");
            Logger.IndentLevel++;
            // Remembers whether a batch update was already running, so that a call nested in
            // Refresh or IniFilter leaves the final filter pass to its caller.
            var intern = _internalChange;
            try
            {
                if (!intern) _internalChange = true;
                // A null building passes a null id, which leaves only the placeholder flat.
                this.FillWohnungen(this.Gebäude?.Id);

            }
            catch (Exception ex)
            {
                this.OnException(ex);
            }
            finally
            {
                if (!intern)
                {
                    _internalChange = false;
                    FilterChanged();
                }
            }
            Logger.IndentLevel--;
            Logger.Log("VorgängeViewModel.GebäudeChanged()-finisch");
        }

        private void FillWohnungen(int? gebäudeId)
        {
            Logger.Log("VorgängeViewModel.FillWohnungen()");
            Logger.IndentLevel++;
            //Wohnung vom Gebäude 
            var wohnungen = this.GetWohnungen(gebäudeId);
            this.Wohnungen = new ObservableCollection<Wohnung>(wohnungen);
            // Index 0 always exists because GetWohnungen starts with a placeholder. Setting it
            // triggers WohnungChanged.
            this.Wohnung = this.Wohnungen[0];
            Logger.IndentLevel--;
            Logger.Log("VorgängeViewModel.FillWohnungen()-finisch");
        }

        private void WohnungChanged()
        {
            Logger.Log("VorgängeViewModel.WohnungChanged()");
            Logger.IndentLevel++;
            var intern = _internalChange;
            try
            {
                if (!intern) _internalChange = true;
                var list = this.GetWohnungsKontos();
                this.Konten = new ObservableCollection<Konto>(list);
                // Konten always starts with the "<Alle>" entry, so index 0 exists.
                this.Konto = this.Konten[0];
            }
            catch (Exception ex)
            {
                this.OnException(ex);
            }
            finally
            {
                if (!intern)
                {
                    _internalChange = false;
                    this.FilterChanged();
                }
            }
            Logger.IndentLevel--;
            Logger.Log("VorgängeViewModel.WohnungChanged()-finisch");
        }

        private List<Konto> GetWohnungsKontos()
        {
            var list = new List<Konto>
            {
                new Konto() {Bezeichnung = "<Alle>"}
            };

            // A null flat or the placeholder with Id 0 fails this comparison, so only the
            // placeholder account is offered.
            if (Wohnung?.Id > 0)
            {
                var l = Konto.GetList(Wohnung);
                list.AddRange(l);
            }

            return list;
        }

        /// <summary>
        /// Maps the period type to a date range. Heute covers today to today, AktMonat comes from
        /// Periode.GetMonatPeriode, Alle runs from 1 Jan 2000 to MaxValue, and any other type keeps
        /// the current Von/Bis. Filtering runs only if both assignments completed, and exceptions
        /// propagate to the caller.
        /// </summary>
        private void PeriodetypeChanged()
        {
            Logger.Log("VorgängeViewModel.PeriodetypeChanged()");
            Logger.IndentLevel++;
            var intern = _internalChange;
            var changed = false;
            try
            {
                Periode neu;
                switch (this.PeriodeType)
                {
                    case PeriodeType.Heute:
                        neu = new Periode(DateTime.Today, DateTime.Today);
                        break;
                    case PeriodeType.AktMonat:
                        neu = Periode.GetMonatPeriode(DateTime.Today);
                        break;
                    case PeriodeType.Alle:
                        // Bis = MaxValue is the value that IniFilter checks to tell whether the
                        // Alle range is in place.
                        neu = new Periode(new DateTime(2000,1,1), DateTime.MaxValue);
                        break;
                    default:
                        neu = new Periode(this.Von, this.Bis);
                        break;
                }
                if (!intern) _internalChange = true;
                this.Von = neu.Von;
                this.Bis = neu.Bis;
                changed = true;
            }
            finally
            {
                if (!intern)
                {
                    _internalChange = false;
                    if (changed)
                    {
                        FilterChanged();
                    }
                }
            }
            Logger.IndentLevel--;
            Logger.Log("VorgängeViewModel.PeriodetypeChanged()-finisch");
        }

        private List<Gebäude> GetGebäuden()
        {
            //Gebäude
            var gM = new GebäudenManager(_database);
            var list = gM.SelectSortiertAktive();
            // Id 0 means "all buildings", because GetGefiltert filters only on Id > 0.
            list.Insert(0, new Gebäude() { Id = 0, Bezeichnung = "<Alle Gebäude>" });
            return list;
        }

        /// <summary>
        /// Wohnungen, die zum Patameter passen
        /// </summary>
        private List<Wohnung> GetWohnungen(int? gebäudeId)
        {
            var list = new List<Wohnung>
                {new Wohnung() {Id = 0, Bezeichnung = "<Alle Wohnungen>"}};
            // A null or zero id returns only the placeholder.
            if (gebäudeId != null && gebäudeId > 0)
            {
                var wohnungsList =
                    new WohnungenManager(_database).SelectByGebäude(gebäudeId.Value, false);
                // Sorts with the Wohnung type's default comparison.
                wohnungsList.Sort();
                foreach (var wohnung in wohnungsList)
                {
                    // Attaches tenants and owners from the caches filled by a full Refresh, so a
                    // full Refresh must have run before this is called.
                    wohnung.Mieters = _mieters.FindAll(x => x.WohnungId == wohnung.Id);
                    wohnung.Eigentümers = _eigentümers.FindAll(x => x.WohnungId == wohnung.Id);
                }
                list.AddRange(wohnungsList);
            }

            return list;
        }

        /// <summary>
        /// Liefert die VorgangsArten
        /// </summary>
        /// <returns></returns>
        private List<Vorgangsart> GetVorgangsarten()
        {
            //Vorgangsart
            var listToReturn = new List<Vorgangsart>
                {new Vorgangsart() {Bezeichnung = "<Alle>"}};
            var list = new VorgangsartenManager(_database).Select();
            // Sorts by the type's default comparison, and the "<Alle>" entry stays in front.
            list.Sort();
            listToReturn.AddRange(list);
            return listToReturn;
        }

        /// <summary>
        /// Liefert Prioritäten
        /// </summary>
        /// <returns></returns>
        private List<ComboValue> GetPrioritäten()
        {
            // -1 marks "all", because GetGefiltert filters on priority only when Id >= 0, which
            // leaves room for an enum value of 0.
            return new List<ComboValue>
                {
                    new ComboValue(-1, "<Alle>"),
                    new ComboValue((int) Enums.VorgangPrio.Niedrig, Enums.VorgangPrio.Niedrig.ToString()),
                    new ComboValue((int) Enums.VorgangPrio.Normal, Enums.VorgangPrio.Normal.ToString()),
                    new ComboValue((int) Enums.VorgangPrio.Hoch, Enums.VorgangPrio.Hoch.ToString())
                };
        }

        /// <summary>
        /// Führt den Filter aus
        /// </summary>
        private void FilterChanged()
        {
            try
            {
                // Skipped during a batch update and before the first load.
                if (!_internalChange && _vorgängeAll != null)
                {
                    Logger.Log("VorgängeViewModel.FilterChanged()");
                    // View models are rebuilt from the full cached list on every pass, using the
                    // lookup lists to resolve related names.
                    var list = VorgangViewModel.GetList(_vorgängeAll,
                        this.Vorgangsarten.ToList(),
                        this.Gebäuden.ToList(),
                        _wohnungenAll,
                        _mieters,
                        _eigentümers);

                    var listFiltered = this.GetGefiltert(list);

                    // Replaces the collection instead of editing it. The current Vorgang selection
                    // is not reset here.
                    this.Vorgänge = new ObservableCollection<VorgangViewModel>(listFiltered);
                }
            }
            catch (Exception ex)
            {
                this.OnException(ex);
            }
        }

        /// <summary>
        /// Applies the active filters one after another, so all of them must match. FindAll returns
        /// new lists, so the input list is left unchanged.
        /// </summary>
        private List<VorgangViewModel> GetGefiltert(List<VorgangViewModel> vorgänge)
        {
            var list = vorgänge;
            if (vorgänge == null) return list;

            //nach Gebäude
            if (this.Gebäude?.Id > 0)
            {
                list = list.FindAll(x => x.Original.GebäudeId == Gebäude.Id);
            }
            //nach Wohnung
            if (this.Wohnung?.Id > 0)
            {
                list = list.FindAll(x => x.Original.WohnungId == Wohnung.Id);
            }
            //nach Konto
            if (this.Konto?.MieterId != null)
            {
                list = list.FindAll(x => x.Original.MieterId == Konto.MieterId);
            }
            else if (this.Konto?.EigentümerId != null)
            {
                list = list.FindAll(x => x.Original.EigentümerId == Konto.EigentümerId);
            }

            //nach Vorgangsart
            if (this.Vorgangsart?.Id > 0)
            {
                list = list.FindAll(x => x.Original.VorgangsartId == Vorgangsart.Id);
            }
            //erledigt ausblenden
            if (this.ErledigteAusblenden)
            {
                // Only Vorgänge without an ErledigtAm date remain.
                list = list.FindAll(x => !x.Original.ErledigtAm.HasValue);
            }
            //nach Priorität
            if (this.Priorität?.Id >= 0)
            {
                list = list.FindAll(x => (int)x.Original.Priorität == Priorität.Id);
            }

            //Schnellsuche
            if (!string.IsNullOrEmpty(this.Schnellsuche))
            {
                // A hit in any of the six text fields keeps the entry, and matching ignores case.
                list = list.FindAll(x => x.Bezeichnung.ContainsIgnoreCase(this.Schnellsuche) ||
                                         x.Wohnung.ContainsIgnoreCase(this.Schnellsuche) ||
                                         x.Gebäude.ContainsIgnoreCase(this.Schnellsuche) ||
                                         x.Original.Beschreibung.ContainsIgnoreCase(this.Schnellsuche) ||
                                         x.Vertrag.ContainsIgnoreCase(this.Schnellsuche) ||
                                         x.Art.ContainsIgnoreCase(this.Schnellsuche));
            }

            // There is no date filter for Alle. A Bis before Von is treated as the single day Von:
            // Von 10 May with Bis 3 May filters on 10 May only.
            if (this.PeriodeType != PeriodeType.Alle)
            {
                var bis = this.Bis < this.Von ? this.Von : this.Bis;
                var periode = new Periode(this.Von, bis);
                // A Vorgang without a due date is tested as DateTime.MinValue, so it falls outside
                // any range that starts later.
                list = list.FindAll(x => periode.IstInPeriode(x.Original.FälligAm ?? DateTime.MinValue));
            }

            return list;
        }
        #endregion
    }
}
