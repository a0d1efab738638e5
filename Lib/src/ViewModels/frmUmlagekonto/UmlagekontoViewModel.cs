/*
 * These view models edit cost-allocation accounts (Umlagekonto) and their dated stock balances
 * (UmlagekontoBestand), and one of them enters a new account. UmlagekontoViewModel is the main
 * one. After Ini it loads the account's balances through UmlagekontobeständeManager and shows them
 * as UmlagekontobestandViewModel wrappers that write straight into the model objects. Pending
 * deletions are kept in a separate list until SaveData writes the account, then an optional
 * opening booking, then the balances. Editing any wrapped balance raises the static BestandChanged
 * event, which every account view model that ran Ini and has not run Dispose handles by
 * recomputing its end stock. Invalid data is reported by throwing ApplicationException with a
 * German message, not by returning false.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Lib.ViewModels.frmUmlagekonto
{
    /// <summary>
    /// Edits one balance on a working copy of date and amount, so the model stays unchanged until
    /// SaveData has validated the values.
    /// </summary>
    public class UmlagebestandBearbeitenViewModel : BaseViewModel
    {
        /// <summary>
        /// Taken from Global.Database once in the constructor and used both for the duplicate-date
        /// query and for the update.
        /// </summary>
        [NotNull] private readonly Lib.DB.Database _database;
        private DateTime _datum;
        private double _bestand;
        [NotNull] private readonly UmlagekontoBestand _original;

        /// <summary>
        /// Throws NullReferenceException when no global database is set. The properties are seeded
        /// from the model so the form opens with its current values.
        /// </summary>
        public UmlagebestandBearbeitenViewModel([NotNull]UmlagekontoBestand original)
        {
            _database = Global.Database ?? throw new NullReferenceException(nameof(Global.Database));
            _original = original;
            Datum = _original.Datum;
            Bestand = _original.Bestand;
        }

        public DateTime Datum
        {
            get { return _datum; }
            set
            {
                // Setting the same date again raises no PropertyChanged.
                if (value.Equals(_datum)) return;
                _datum = value;
                OnPropertyChanged(nameof(Datum));
            }
        }

        public double Bestand
        {
            get { return _bestand; }
            set
            {
                if (value.Equals(_bestand)) return;
                _bestand = value;
                OnPropertyChanged(nameof(Bestand));
            }
        }

        /// <summary>
        /// Copies the edited values back into the model and writes it only when the model no longer
        /// reports Unchanged. The logger indent is restored in finally, even when validation
        /// throws.
        /// </summary>
        public void SaveData()
        {
            Logger.Log("UmlagebestandBearbeitenViewModel.SaveData()");
            Logger.IndentLevel++;

            try
            {
                // DataOk never returns false: invalid data leaves through an exception, so nothing
                // is copied back in that case.
                if (DataOk())
                {
                    _original.Datum = Datum;
                    _original.Bestand = Bestand;
                    // Skips the database write when the model still reports Unchanged after the
                    // values were assigned.
                    if (_original.EditState != Enums.EditState.Unchanged)
                    {
                        new UmlagekontobeständeManager(_database).Update(_original);
                    }
                }
            }
            finally
            {
                Logger.IndentLevel--;
                Logger.Log("UmlagebestandBearbeitenViewModel.SaveData()-finish");
            }
        }

        /// <summary>
        /// Returns true or throws ApplicationException, and reads the account's balances from the
        /// database on each call.
        /// </summary>
        private bool DataOk()
        {
            Logger.Log("UmlagebestandBearbeitenViewModel.DataOk()");
            if(Bestand < 0) throw new ApplicationException("Bestand darf keine negative Werte enthalten!");

            var bestände = new UmlagekontobeständeManager(_database).SelectByUmlagekonto(_original.UmlagekontoId);
            // Another balance of the same account on the same date is a conflict. The balance
            // being edited is excluded by Id so that saving it with its own date does not collide
            // with itself. Example: moving the balance with Id 7 to a date already held by Id 9
            // throws.
            if (bestände.Exists(x => x != null && x.Datum == Datum && !x.Id.Equals(_original.Id)))
            {
                throw new ApplicationException("Es gibt schon ein Zwischenbestand mit diesem Datum!");
            }

            return true;
        }
    }
    /// <summary>
    /// Wraps one balance row. Getters and setters go straight to the model, so edits in the grid
    /// change the UmlagekontoBestand object held in the owner's lists.
    /// </summary>
    public class UmlagekontobestandViewModel : BaseViewModel
    {
        /// <summary>
        /// The event is static, so it fires for balances of any account. Each UmlagekontoViewModel
        /// subscribed through Ini recomputes its end stock, and the static event keeps every
        /// subscriber reachable until its handler is removed.
        /// </summary>
        public static event EventHandler<EventArgs> BestandChanged;

        public UmlagekontobestandViewModel([NotNull] UmlagekontoBestand umlagekontoBestand)
        {
            Original = umlagekontoBestand;
        }

        [Browsable(false)]
        [NotNull]
        public UmlagekontoBestand Original { get; }

        public DateTime Datum
        {
            get => Original.Datum;
            set
            {
                if (value.Equals(Original.Datum))
                    return;
                Original.Datum = value;
                OnPropertyChanged(nameof(Datum));
                // Raised after PropertyChanged, so listeners already see the new date when they
                // recompute.
                BestandChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public double Bestand
        {
            get => Original.Bestand;
            set
            {
                if (value.Equals(Original.Bestand))
                    return;

                Original.Bestand = value;
                OnPropertyChanged(nameof(Bestand));
                // Raises the same event as the date does, because both date and amount feed the
                // end-stock lookup.
                BestandChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Wraps each non-null balance in list order. Null entries are dropped, so the result can
        /// be shorter than the input.
        /// </summary>
        [NotNull]
        public static List<UmlagekontobestandViewModel> GetList([NotNull] List<UmlagekontoBestand> bestände)
        {
            var res = new List<UmlagekontobestandViewModel>();
            foreach (var best in bestände.Where(x => x != null))
            {
                res.Add(new UmlagekontobestandViewModel(best));
            }
            return res;
        }
    }
    /// <summary>
    /// Collects number, name and sub-account flag for a new account, and builds the model only
    /// after checking them against the numbers already in use.
    /// </summary>
    public class UmlagekontoNeuViewModel : BaseViewModel
    {
        /// <summary>
        /// Numbers already taken. GetUmlagekonto compares them by exact string equality, so
        /// differences in case or spacing count as different numbers.
        /// </summary>
        [NotNull] private readonly List<string> _existierendeNummern;
        private string _nummer;
        private string _bezeichnung;
        private bool _istUnterkonto;

        public UmlagekontoNeuViewModel([NotNull] List<string> existierendeNummern)
        {
            _existierendeNummern = existierendeNummern;
        }

        public string Nummer
        {
            get => _nummer;
            set
            {
                if (value == _nummer)
                    return;
                _nummer = value;
                OnPropertyChanged(nameof(Nummer));
            }
        }

        public string Bezeichnung
        {
            get => _bezeichnung;
            set
            {
                if (value == _bezeichnung)
                    return;
                _bezeichnung = value;
                OnPropertyChanged(nameof(Bezeichnung));
            }
        }

        public bool IstUnterkonto
        {
            get => _istUnterkonto;
            set
            {
                if (value == _istUnterkonto)
                    return;
                _istUnterkonto = value;
                OnPropertyChanged(nameof(IstUnterkonto));
            }
        }

        /// <summary>
        /// Checks run in the order number, name, uniqueness, and the first one that fails throws
        /// ApplicationException. Only after all three pass is a new model created.
        /// </summary>
        public Umlagekonto GetUmlagekonto()
        {
            if (string.IsNullOrEmpty(Nummer))
                throw new ApplicationException("Bitte geben Sie eine Kontonummer an!");

            if(string.IsNullOrEmpty(Bezeichnung))
                throw new ApplicationException("Bitte geben Sie eine Kontobezeichnung an!");

            // Example: with existing "4100" and "4200", entering "4100" throws, while "4100 "
            // passes because the comparison is exact.
            if (_existierendeNummern.Exists(x => x == Nummer))
                throw new ApplicationException(
                    "Ein Konto mit dieser Nummer existiert bereits. Bitte geben Sie eine andere Nummer!");
            var k = Umlagekonto.GetNewKonto();
            k.Nummer = Nummer;
            k.Bezeichnung = Bezeichnung;
            k.IstUnterkonto = IstUnterkonto;
            // A sub-account is never flagged as Nebenkosten, and a top-level account always starts
            // as Nebenkosten.
            k.IstNebenkosten = !IstUnterkonto;
            return k;
        }
    }
    /// <summary>
    /// View model one umlage konto
    /// </summary>
    public class UmlagekontoViewModel : BaseViewModel
    {
        /// <summary>
        /// Guards Ini so the event is not subscribed twice and the lists are not recreated.
        /// </summary>
        private bool _istInitialisiert;
        /// <summary>
        /// Balances deleted in the UI that already exist in the database. They are no longer in
        /// _alleBestände, so they are kept here, marked Deleted, and sent with the next save.
        /// </summary>
        private List<UmlagekontoBestand> _removedBestände;
        /// <summary>
        /// Every loaded balance of the account, unfiltered. The displayed Bestände is a filtered
        /// subset, but validation and change detection work on this full list.
        /// </summary>
        private List<UmlagekontoBestand> _alleBestände;
        /// <summary>
        /// Built by IniHelper and supplies the period, opening stock, purchases and building. It
        /// stays null until the account turns out lagerfähig or IstNebenkosten changes.
        /// </summary>
        private UmlagebestandHelper _helper;
        private bool _anfangsbestandEditierbar;
        private double _anfangsbestand;
        private double _anfangspreis;
        private double _zukauf;
        private ObservableCollection<UmlagekontobestandViewModel> _bestände;
        /// <summary>
        /// Kept only in this view model and held at 100 minus the model's Umlageprozent1.
        /// </summary>
        private int _umlageprozent2;
        private double _endbestand;
        private bool _nurAktuelleBestände;
        private DateTime _periodeBis;
        private DateTime _periodeVon;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="umlagekonto"></param>
        public UmlagekontoViewModel([NotNull] Umlagekonto umlagekonto)
        {
            // Only stores the model. Loading and event subscription happen in Ini, which must run
            // before the balance functions are used.
            Original = umlagekonto;
        }

        /// <summary>
        /// Initialisierung
        /// </summary>
        public void Ini()
        {
            // Order matters: _removedBestände must exist before LagerfähigChanged can reach
            // FillAlleBestände, which clears it.
            if (!_istInitialisiert)
            {
                Logger.Log("UmlagekontoViewModel.Ini()");
                Logger.IndentLevel++;
                _removedBestände = new List<UmlagekontoBestand>();
                Bemerkung = GetBemerkung();
                LabelText = GetLabelText();
                // Derives Umlageprozent2 from the stored Umlageprozent1 before the form binds to
                // it.
                UmlageprozentChanged();
                AddEvents();
                // The field starts false, so this assignment triggers FillBestände. With no helper
                // yet, that produces an empty collection and an end stock of 0.
                NurAktuelleBestände = true;
                // For a lagerfähig account this builds the helper and fills the balances again,
                // this time with data.
                LagerfähigChanged();
                _istInitialisiert = true;

                
                Logger.IndentLevel--;
                Logger.Log("UmlagekontoViewModel.Ini()-finisch");
            }
        }

        private void AddEvents()
        {
            // Subscribes to the static event; Dispose must undo this.
            UmlagekontobestandViewModel.BestandChanged += UmlagekontobestandViewModel_BestandChanged;
        }

        /// <summary>
        /// Recomputes the end stock on every balance edit, including edits to other accounts'
        /// balances, because the event is shared.
        /// </summary>
        void UmlagekontobestandViewModel_BestandChanged(object sender, EventArgs e)
        {
            SetEndbestand();
        }

        private void RemoveEvents()
        {
            
            UmlagekontobestandViewModel.BestandChanged -= UmlagekontobestandViewModel_BestandChanged;
        }

        /// <summary>
        /// For closeform, removes the event handlers
        /// </summary>
        public void Dispose()
        {
            // Without this, the static event keeps calling this instance after its form is closed.
            RemoveEvents();
        }

        /// <summary>
        /// Indicates, if data was changed
        /// </summary>
        /// <returns></returns>
        public bool DataChanged()
        {
            // An opening stock or price typed into the still-editable fields counts as a change,
            // even though these values live only in this view model and not in Original.
            if (LagerfähigVisibleUndLagefähig && AnfangsbestandEditierbar)
            {
                if (!Anfangsbestand.Equals(0) || !Anfangspreis.Equals(0.0)) //anzahl angegeben
                    return true;
            }

            if (Original.EditState != Enums.EditState.Unchanged)
                return true;

            // Otherwise only pending balance edits or deletions count as changes.
            return BeständeChanged();
        }

        /// <summary>
        /// Saves data
        /// </summary>
        public void SaveData()
        {
            Logger.Log("UmlagekontoViewModel.SaveData()");
            Logger.IndentLevel++;
            // DataOk throws on invalid balances, so the false branch is not reached in practice.
            if (DataOk())
            {
                // An account that is not umlagefähig cannot keep the owner exception.
                if (!Original.Umlagefähig && Original.AusnahmeEigentümer) Original.AusnahmeEigentümer = false;
                if (Original.EditState != Enums.EditState.Unchanged)
                {
                    // UpdateTrans returns the database Id. It is copied only for a new account, so
                    // balances saved afterwards get a real UmlagekontoId.
                    var id = new UmlagekontenManager(Global.Database).UpdateTrans(Original);
                    if (Original.EditState == Enums.EditState.New) Original.Id = id;
                }

                // The opening-stock booking only applies when the stock fields are shown and
                // editable.
                if (LagerfähigVisibleUndLagefähig && AnfangsbestandEditierbar)
                {
                    // Quantity and price must be both zero or both non-zero. Example: stock 5 with
                    // price 0 throws; stock 5 with price 2.5 passes. This check runs after the
                    // account itself has already been written above.
                    if (Anfangsbestand.Equals(0) && !Anfangspreis.Equals(0.0)
                        || Anfangspreis.Equals(0) && !Anfangsbestand.Equals(0.0))
                        throw new ApplicationException("Anfangsbestand und Anfangspreis müssen beide 0 oder > 0 sein!");
                    // IniHelper sets _helper whenever the account is lagerfähig, and this branch
                    // requires that.
                    if(_helper == null)throw new NullReferenceException(nameof(_helper));
                    // The opening booking is created at most once: not when one already exists,
                    // and not when both values are zero.
                    if (!_helper.AnfangsbestandVorhanden)
                    {
                        if (!Anfangsbestand.Equals(0))
                        {
                            if (!Anfangspreis.Equals(0.0))
                            _helper.CreateAnfangsbestandBuchung(Anfangsbestand, Anfangspreis);
                        }
                    }
                }
                // Balances are written last so new ones can take the account Id assigned above.
                BeständeSpeichern();
            }
            Logger.IndentLevel--;
            Logger.Log("UmlagekontoViewModel.SaveData()-Finisch");
        }

        /// <summary>
        /// Alle Bestände füllen (bei refill neu aus der Datenbank gelesen)
        /// </summary>
        public void FillBestände(bool refill)
        { 
            // Wraps the filtered list in a new collection. Assigning it raises the Bestände
            // notification and recalculates Endbestand.
            Bestände = new ObservableCollection<UmlagekontobestandViewModel>(
                UmlagekontobestandViewModel.GetList(GetGefiltert(refill)));
        }

        /// <summary>
        /// set to true, if only actual bestände should be filled
        /// </summary>
        public bool NurAktuelleBestände
        {
            get => _nurAktuelleBestände;
            set
            {
                if (value == _nurAktuelleBestände)
                    return;
                _nurAktuelleBestände = value;
                OnPropertyChanged(nameof(NurAktuelleBestände));
                // Switching the filter rebuilds the visible list from the cached balances without
                // reading the database again.
                FillBestände(false);
            }
        }

        /// <summary>
        /// Indicates, if field Lagerfähig is visible
        /// </summary>
        public bool LagerfähigVisible => Original.GebäudeId != null && !Original.IsSystemKonto && !IstUnterkonto;

        /// <summary>
        /// Indicates, if Lagerfähig = true and Field-Visible
        /// </summary>
        public bool LagerfähigVisibleUndLagefähig => LagerfähigVisible && Lagerfähig;

        /// <summary>
        /// Angezeigte Bestände
        /// </summary>
        public ObservableCollection<UmlagekontobestandViewModel> Bestände
        {
            get => _bestände;
            set
            {
                if (Equals(value, _bestände)) return;
                _bestände = value;
                OnPropertyChanged(nameof(Bestände));
                // A new collection can hold a different balance on the period end, so the end
                // stock is recalculated.
                SetEndbestand();
            }
        }

        /// <summary>
        /// indicates, of anfangsbestand sind editable
        /// </summary>
        public bool AnfangsbestandEditierbar
        {
            get => _anfangsbestandEditierbar;
            set
            {
                if(value == _anfangsbestandEditierbar)
                    return;
                _anfangsbestandEditierbar = value;
                OnPropertyChanged(nameof(AnfangsbestandEditierbar));
            }
        }

        /// <summary>
        /// Original model
        /// </summary>
        [NotNull]
        public Umlagekonto Original { get; }

        /// <summary>
        /// Indicates, if record is new
        /// </summary>
        public bool IstNeu => Original.EditState == Enums.EditState.New;

        /// <summary>
        /// Indicates, if record belongs to Heizanlage (main or sub)
        /// </summary>
        public bool GehörtZuHeizanlage => Original.GehörtZuHeizanlage;

        /// <summary>
        /// Gets the bemerkung
        /// </summary>
        public string Bemerkung { get; private set; }

        /// <summary>
        /// LabelText
        /// </summary>
        public string LabelText { get; private set;}

        /// <summary>
        /// Id
        /// </summary>
        public int Id => Original.Id;

        /// <summary>
        /// Nummer
        /// </summary>
        public string Nummer
        {
            get => Original.Nummer;
            set
            {
                // Writes straight into Original, whose EditState is what DataChanged and SaveData
                // consult.
                if (value == Original.Nummer)
                    return;
                Original.Nummer = value;
                OnPropertyChanged(nameof(Nummer));
            }
        }

        /// <summary>
        /// Bezeichnung
        /// </summary>
        public string Bezeichnung
        {
            get => Original.Bezeichnung;
            set
            {
                if (value == Original.Bezeichnung)
                    return;
                Original.Bezeichnung = value;
                OnPropertyChanged(nameof(Bezeichnung));
            }
        }   

        /// <summary>
        /// Gets full bezeichnung
        /// </summary>
        public  string BezeichnungMitNummer
        {
            get
            {
                // Sub-accounts get four leading spaces so they appear indented under the
                // heizanlage in lists ordered by GetList.
                if (Original.IstUnterkonto)
                    return "    " + Original.BezeichnungMitNummer;
                return Original.BezeichnungMitNummer;
            }
        }
        /// <summary>
        /// Standardbuchungstext
        /// </summary>
        public string Standardbuchungstext
        {
            get => Original.Standardbuchungstext;
            set
            {
                if (value == Original.Standardbuchungstext)
                    return;
                Original.Standardbuchungstext = value;
                OnPropertyChanged(nameof(Standardbuchungstext));
            }
        }

        /// <summary>
        /// umlagefähig?
        /// </summary>
        public bool Umlagefähig
        {
            get => Original.Umlagefähig;
            set
            {
                if (value == Original.Umlagefähig)
                    return;
                Original.Umlagefähig = value;
                OnPropertyChanged(nameof(Umlagefähig));
                // Applies the dependent defaults for the allocation percentage and the reserve
                // flag.
                UmlagefähigChanged();
            }
        }

        /// <summary>
        /// Ausnahme Eigentümer
        /// </summary>
        public bool AusnahmeEigentümer
        {
            get => Original.AusnahmeEigentümer;
            set
            {
                if (value == Original.AusnahmeEigentümer)
                    return;
                Original.AusnahmeEigentümer = value;
                OnPropertyChanged(nameof(AusnahmeEigentümer));
            }
        }

        /// <summary>
        /// Example: turning Umlagefähig on with Umlageprozent 0 sets it to 100 and clears
        /// IstRücklage, while an existing 60 is kept. Turning it off sets the percentage to 0.
        /// </summary>
        private void UmlagefähigChanged()
        {
            if (Umlagefähig)
            {
                IstRücklage = false;
                if (Umlageprozent == 0)
                {
                    Umlageprozent = 100;
                }
            }
            else
            {
                Umlageprozent = 0;
            }
        }

        /// <summary>
        /// Umlageprozent
        /// </summary>
        public int Umlageprozent
        {
            get => Original.Umlageprozent;
            set
            {
                if (value == Original.Umlageprozent)
                    return;
                Original.Umlageprozent = value;
                OnPropertyChanged(nameof(Umlageprozent));
            }
        }

        /// <summary>
        /// Rücklage
        /// </summary>
        public bool IstRücklage
        {
            get => Original.IstRücklage;
            set
            {
                if (value == Original.IstRücklage)
                    return;
                Original.IstRücklage = value;
                OnPropertyChanged(nameof(IstRücklage));
            }
        }

        /// <summary>
        /// Nebenkosten?
        /// </summary>
        public bool IstNebenkosten
        {
            get => Original.IstNebenkosten;
            set
            {
                if (value == Original.IstNebenkosten)
                    return;
                Original.IstNebenkosten = value;
                OnPropertyChanged(nameof(IstNebenkosten));
                // Changing this flag rebuilds the helper and the end stock. Failures there go to
                // OnException instead of escaping from the setter into the binding.
                try
                {
                    IniHelper();
                    SetEndbestand();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }

        /// <summary>
        /// Lagerfähig
        /// </summary>
        public bool Lagerfähig
        {
            get => Original.Lagerfähig;
            set
            {
                if (value == Original.Lagerfähig)
                    return;
                Original.Lagerfähig = value;
                OnPropertyChanged(nameof(Lagerfähig));
                LagerfähigChanged();
            }
        }

        /// <summary>
        /// Verbrauchseinheit
        /// </summary>
        public string Verbrauchseinheit
        {
            get => Original.Verbrauchseinheit;
            set
            {
                if (value == Original.Verbrauchseinheit)
                    return;
                Original.Verbrauchseinheit = value;
                OnPropertyChanged(nameof(Verbrauchseinheit));
            }
        }
        /// <summary>
        /// Anfangsbestand
        /// </summary>
        public double Anfangsbestand
        {
            get { return _anfangsbestand; }
            set
            {
                if (value.Equals(_anfangsbestand)) return;
                _anfangsbestand = value;
                OnPropertyChanged(nameof(Anfangsbestand));
                // Verbrauch depends on this value, so its binding is refreshed too. Example:
                // opening stock 100, purchases 50 and end stock 30 give Verbrauch 120.
                OnPropertyChanged(nameof(Verbrauch));
            }
        }

        /// <summary>
        /// Anfangspreis
        /// </summary>
        public double Anfangspreis
        {
            get { return _anfangspreis; }
            set
            {
                if (value.Equals(_anfangspreis)) return;
                _anfangspreis = value;
                OnPropertyChanged(nameof(Anfangspreis));
            }
        }

        /// <summary>
        /// summe der zukäufe (ausberchnungsperiode)
        /// </summary>
        public double Zukauf
        {
            get { return _zukauf; }
            set
            {
                if (value.Equals(_zukauf)) return;
                _zukauf = value;
                OnPropertyChanged(nameof(Zukauf));
            }
        }

        /// <summary>
        /// Endbestand
        /// </summary>
        public double Endbestand
        {
            get { return _endbestand; }
            set
            {
                if (value.Equals(_endbestand)) return;
                _endbestand = value;
                OnPropertyChanged(nameof(Endbestand));
                // The end stock is subtracted in Verbrauch, so that binding is refreshed as well.
                OnPropertyChanged(nameof(Verbrauch));
            }
        }

        /// <summary>
        /// Periode bis
        /// </summary>
        public DateTime PeriodeBis
        {
            get { return _periodeBis; }
            set
            {
                if (value.Equals(_periodeBis)) return;
                _periodeBis = value;
                OnPropertyChanged(nameof(PeriodeBis));
            }
        }
        /// <summary>
        /// Periode Von
        /// </summary>
        public DateTime PeriodeVon
        {
            get { return _periodeVon; }
            set
            {
                if (value.Equals(_periodeVon)) return;
                _periodeVon = value;
                OnPropertyChanged(nameof(PeriodeVon));
            }
        }

        /// <summary>
        /// Gets the verbrauch of the dates period
        /// </summary>
        public double Verbrauch => Anfangsbestand + Zukauf - Endbestand;

        /// <summary>
        /// Mwstkategorie
        /// </summary>
        public int? MwstTypId
        {
            get => Original.MwstTypId;
            set
            {
                if (value == Original.MwstTypId)
                    return;
                Original.MwstTypId = value;
                OnPropertyChanged(nameof(MwstTypId));
            }
        }

        /// <summary>
        /// Steuerkategorie
        /// </summary>
        public int? SteuerkategorieId
        {
            get => Original.SteuerkategorieId;
            set
            {
                if (value == Original.SteuerkategorieId)
                    return;
                Original.SteuerkategorieId = value;
                OnPropertyChanged(nameof(SteuerkategorieId));
            }
        }
        /// <summary>
        /// Umlageschlüssel 1
        /// </summary>
        public int? UmlageschlüsselId1
        {
            get => Original.UmlageschlüsselId1;
            set
            {
                if (value == Original.UmlageschlüsselId1)
                    return;
                Original.UmlageschlüsselId1 = value;
                OnPropertyChanged(nameof(UmlageschlüsselId1));
            }
        }
        /// <summary>
        /// Umlageschlüssel 2
        /// </summary>
        public int? UmlageschlüsselId2
        {
            get => Original.UmlageschlüsselId2;
            set
            {
                if (value == Original.UmlageschlüsselId2)
                    return;
                Original.UmlageschlüsselId2 = value;
                OnPropertyChanged(nameof(UmlageschlüsselId2));
            }
        }

        /// <summary>
        /// Umlageprozent 1 (nur bei heizanlagenkonto) prozent für Heizung
        /// </summary>
        public int Umlageprozent1
        {
            get => Original.Umlageprozent1;
            set
            {
                if (value == Original.Umlageprozent1)
                    return;
                Original.Umlageprozent1 = value;
                OnPropertyChanged(nameof(Umlageprozent1));
                // Keeps Umlageprozent2 as the complement of the new value.
                UmlageprozentChanged();
            }
        }

        private void UmlageprozentChanged()
        {
            // Example: Umlageprozent1 70 gives Umlageprozent2 30. That setter then assigns 100 -
            // 30 = 70 back to Umlageprozent1, which equals the current value, so the mutual update
            // stops after one round.
            Umlageprozent2 = 100 - Original.Umlageprozent1;
        }

        /// <summary>
        /// Umlageprozent 2 (nur bei heizanlagenkonto und nur für ww relevant!)
        /// </summary>
        public int Umlageprozent2
        {
            get { return _umlageprozent2; }
            set
            {
                if (value == _umlageprozent2)
                    return;
                _umlageprozent2 = value;
                OnPropertyChanged(nameof(Umlageprozent2));
                // Example: typing 25 here sets Umlageprozent1 to 75. Its setter sets this property
                // to 25 again, and the equality guard ends the cycle.
                Umlageprozent1 = 100 - Umlageprozent2;
            }
        }

        /// <summary>
        /// Returns if Heizanlagen-Unterkonto
        /// </summary>
        public bool IstUnterkonto => Original.IstUnterkonto;

        /// <summary>
        /// indicates, if it is heizanlage
        /// </summary>
        public bool IstHeizanlage => Original.IstHeizanlage;

        /// <summary>
        /// Only a lagerfähig account loads the helper and balances. Turning the flag off leaves
        /// existing values in place but still refreshes the two visibility properties that depend
        /// on it.
        /// </summary>
        private void LagerfähigChanged()
        {
            if (Lagerfähig)
            {
                IniHelper();
                FillBestände(false);
            }
            OnPropertyChanged(nameof(LagerfähigVisible));
            OnPropertyChanged(nameof(LagerfähigVisibleUndLagefähig));
        }

        private void IniHelper()
        {
            // A new helper is created on every call, so the values are read again for the current
            // state of Original.
            _helper = new UmlagebestandHelper(Global.Database, Original);
            var per = _helper.GetPeriode();
            PeriodeVon = per.Von;
            PeriodeBis = per.Bis;
            // Opening stock can only be entered while none is recorded yet.
            AnfangsbestandEditierbar = !_helper.AnfangsbestandVorhanden;
            Anfangsbestand = _helper.Anfangsbestand;
            Anfangspreis = _helper.Anfangspreis;
            Zukauf = _helper.Zukauf;
        }

        private bool DataOk()
        {
            return BeständeOk();
        }

        /// <summary>
        /// Explanatory text for the heizanlage and its sub-accounts; empty for any other account.
        /// </summary>
        private string GetBemerkung()
        {
            if (IstHeizanlage)
                return "Dies ist ein Heizanlagekonto" + Environment.NewLine + Environment.NewLine
                                         + "Auf diesem Konto werden die Kosten aller Heizanlagen-Unterkonten gesammelt und bei der Abrechnung über die eingestellte Heizkostenformel auf die beiden Konten 'Heizkosten' und 'Warmwasseraufbereitung' aufgeteilt."
                                         + "Die Umlageschlüssel müssen daher in diesen beiden Konten definiert werden!";
            if (IstUnterkonto)
                return "Dies ist ein Unterkonto des Heizanlagen-Kontos." + Environment.NewLine + Environment.NewLine 
                                    + "Die Kosten aller Unterkonten werden auf dem Konto 'Heizanlage' zusammengefaßt und bei der Abrechnung entsprechend der eingestellten Heizkostenformel auf die Konten 'Heizkosten' und 'Warmwasseraufbereitung' verteilt. "
                                    + Environment.NewLine
                                    + "Die Umlageschlüssel für die Heizkosten und Kosten der Warmwasseraufbereitung müssen auf den Sammelkonten 'Heizkosten' und 'Warmwasseraufbereitung' definiert werden.";
            return "";
        }

        private string GetLabelText()
        {
            // With no building, the account is global or part of the standard chart of accounts.
            // GebäudeId 0 is treated as a building not yet saved.
            if(Original.GebäudeId == null) return Original.IstGlobal ? "Global" : "Standardkontenplan";
            if (Original.GebäudeId == 0) return "Neues Gebäude";
            // Otherwise shows the building's name with number from the database, or null when the
            // building is not found.
            return new GebäudenManager(Global.Database).Select((int) Original.GebäudeId, false)?.BezeichnungMitNummer;

        }

        private List<UmlagekontoBestand> GetGefiltert(bool refill)
        {
            List<UmlagekontoBestand> res = new List<UmlagekontoBestand>();
            // Without a helper or its building the list stays empty, for example for accounts that
            // are not lagerfähig.
            if (_helper?.Gebäude != null)
            {
                // Balances are read from the database only on first use or when refill is
                // requested. Otherwise the cached list, with its pending edits, is kept.
                if(_alleBestände == null | refill)
                    FillAlleBestände();

                // Current means dated within the building's heating settlement period, both ends
                // inclusive. Otherwise all non-null balances are shown.
                res = NurAktuelleBestände
                    ? _alleBestände.FindAll(x => x?.Datum >= _helper.Gebäude.AbrechnungsperiodeHeizkosten.Von && x.Datum <= _helper.Gebäude.AbrechnungsperiodeHeizkosten.Bis)
                    : _alleBestände.FindAll(x => x != null);
            }

            return res;
        }

        /// <summary>
        /// Füllt _alle bestände und räumt _removedBestände
        /// </summary>
        private void FillAlleBestände()
        {
            // Reading again replaces any unsaved edits, so pending deletions are discarded too.
            _alleBestände = new UmlagekontobeständeManager(Global.Database).SelectByUmlagekonto(Original.Id);
            _removedBestände.Clear();
        }

        /// <summary>
        /// Fügt einen neuen Bestand hinzu
        /// </summary>
        public UmlagekontobestandViewModel AddBestand()
        {
            // Creates a new balance dated today for this account. Original.Id may still be 0 for a
            // new account; BeständeSpeichern corrects this on save.
            var b = new UmlagekontoBestand();
            b.UmlagekontoId = Original.Id;
            b.Datum = DateTime.Today;
            var vm = new UmlagekontobestandViewModel(b);
            // Added to the full list, used for saving and validation, and to the displayed
            // collection. A second balance on the same date makes the next save throw.
            _alleBestände.Add(b);
            Bestände.Add(vm);
            return vm;
        }

        /// <summary>
        /// Löscht den Bestand
        /// </summary>
        /// <param name="bestand"></param>
        public void BestandLöschen(UmlagekontobestandViewModel bestand)
        {
            var o = bestand.Original;
            // A balance that was never saved is simply dropped. A saved one is marked Deleted and
            // queued so the save removes it from the database.
            if (o.EditState != Enums.EditState.New)
            {
                o.EditState = Enums.EditState.Deleted;
                 _removedBestände.Add(o);
            }

            if (Bestände != null)
            {
                Bestände.Remove(bestand);
                _alleBestände.Remove(o);
            }

            // The deleted balance may have been the one on the period end.
            SetEndbestand();
        }

        private void SetEndbestand()
        {
            Endbestand = GetEndbestand();
        }

        /// <summary>
        /// The end stock is the displayed balance dated exactly on the helper's period end. It is 0
        /// when no balance matches or no helper exists. Example: a balance of 40 on the period end
        /// and 55 a month earlier give 40.
        /// </summary>
        private double GetEndbestand()
        {
            double res = 0;
            if (Bestände != null)
            {
                // Asks the helper for its period on each call.
                var datum = _helper?.GetPeriode().Bis;
                if (datum != null)
                    res = Bestände.FirstOrDefault(x => x.Datum == datum)?.Bestand ?? 0;
            }

            return res;
        }

        private void BeständeSpeichern()
        {
            // Holds removed and modified balances together; empty when nothing changed.
            var changed = GetChangedBestände();
            if (changed != null && changed.Count > 0)
            {
                if (BeständeOk())
                {
                    // New balances get the account Id here, because the account may have received
                    // it in this same save.
                    foreach (var b in changed.Where(x => x.EditState == Enums.EditState.New))
                        b.UmlagekontoId = Original.Id;
                    new UmlagekontobeständeManager(Global.Database).Update(changed);
                    _removedBestände.Clear();
                    // Reloads from the database so Ids and edit states reflect the saved data.
                    FillBestände(true);
                }
            }
        }

        /// <summary>
        /// Prüft die aktuellen Daten, ebevor sie gespeichert werden
        /// </summary>
        /// <returns></returns>
        private bool BeständeOk()
        {
            // Checks the full list, not just the filtered view, so balances hidden by the filter
            // also count for negatives and duplicates.
            if (_alleBestände != null)
            {
                var bestände = _alleBestände;
                //Datum darf kein Duplikat enthalten, und Bestand darf nicht negaitv sein!
                if (bestände.Exists(x => x.Bestand < 0))
                    throw new ApplicationException(
                        "Bestände dürfen keine negative Mengen haben (Umlagekonto:" + BezeichnungMitNummer + ")!");
                var dates = bestände.Select(x => x.Datum).Distinct();
                // Example: three balances where two share a date give two distinct dates, fewer
                // than three, so the save throws.
                if (dates.Count() < bestände.Count)
                    throw new ApplicationException(
                        "An einem Datum darf nur ein Bestand existieren (Umlagekonto:" + BezeichnungMitNummer + ") !");
            }

            return true;
        }

        private bool BeständeChanged()
        {
            // A null result, when balances were never loaded, compares as false.
            return GetChangedBestände()?.Count > 0;
        }

        /// <summary>
        /// Gets bestände for saving
        /// </summary>
        /// <returns></returns>
        private List<UmlagekontoBestand> GetChangedBestände()
        {
            // Returns null rather than an empty list when no balances were loaded, so deletions
            // are only reported after loading.
            if (_alleBestände != null)
            {
                var changed = new List<UmlagekontoBestand>();
                // Deleted balances come first, since they are no longer in _alleBestände.
                changed.AddRange(_removedBestände);
                var changedBestände = _alleBestände.FindAll(x => x.EditState != Enums.EditState.Unchanged);
                changed.AddRange(changedBestände);
                return changed;
            }
            return null;
        }
        /// <summary>
        /// Gets view models for all umlagekonten, sub accounts after the heizanlage
        /// </summary>
        /// <param name="umlagekontos"></param>
        /// <returns></returns>
        [NotNull]
        public static List<UmlagekontoViewModel> GetList([NotNull] List<Umlagekonto> umlagekontos)
        {
            // Nulls are dropped; the order within both groups follows the input.
            var normaleKonten = umlagekontos.FindAll(x => x != null && !x.IstUnterkonto);
            var unterkonten = umlagekontos.FindAll(x => x != null && x.IstUnterkonto);

            var heizanlage = normaleKonten.Find(x => x != null && x.IstHeizanlage);
            // Sub-accounts go directly after the heizanlage. Without a heizanlage, Find returns
            // null, IndexOf gives -1 and the sub-accounts are inserted at the front. Example: [A,
            // H, B] with sub-accounts U1 and U2 becomes [A, H, U1, U2, B].
            var index = normaleKonten.IndexOf(heizanlage);
            normaleKonten.InsertRange(index + 1, unterkonten);

            var list = new List<UmlagekontoViewModel>();
            foreach (var uk in normaleKonten)
            {
                list.Add(new UmlagekontoViewModel(uk));
            }

            return list;
        }
    }
}
