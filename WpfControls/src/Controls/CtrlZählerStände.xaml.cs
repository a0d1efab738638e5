/*
 * Code-behind for a WPF control that lists the readings of one meter, bound to the nested
 * MyViewModel. Ini loads the meter's readings together with the tenants and owners of its flat.
 * Each reading is wrapped in a ZählerstandViewModel that also carries the names of the tenant and
 * owner whose period covers the reading's date. Edit and new open DlgZählerstand, and delete asks
 * for confirmation first. The view model listens to static ZählerständeManager events and reloads
 * the list after any insert, update or delete, so Dispose must be called to end those
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Lib;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfControls.Forms.Zählersachen;
using WpfElements;

namespace WpfControls.Controls
{
    public partial class CtrlZählerStände : IDisposable
    {
        /// <summary>
        /// Created in the constructor and bound as the DataContext; every button handler reads the
        /// selected meter and reading from it.
        /// </summary>
        [NotNull]
        private readonly MyViewModel _model;

        public CtrlZählerStände()
        {
            InitializeComponent();
            _model = new MyViewModel();
            DataContext = _model;
        }

        /// <summary>
        /// Passing null clears the selected meter but leaves the previous list and title unchanged.
        /// </summary>
        public void Ini(Zähler zähler)
        {
            _model.Ini(zähler);
        }

        private void EditZählerstand(object sender, RoutedEventArgs e)
        {
            try
            {
                Edit();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// The two checks either return true or throw an ApplicationException, so the condition
        /// never ends up false; the callers' catch blocks show the message.
        /// </summary>
        private void Edit()
        {
            if (ZählerIstOk()
                && ZählerstandIstSelected()
                && _model.Zählerstand != null)
            {
                if (_model.Zähler == null) throw new NullReferenceException(nameof(_model.Zähler));
                if (_model.Mieters == null) throw new NullReferenceException(nameof(_model.Mieters));
                if (_model.Eigentümers == null) throw new NullReferenceException(nameof(_model.Eigentümers));

                // The dialog receives the reading's Id rather than the view model, together with
                // the tenant and owner lists already loaded for this meter.
                DlgZählerstand.ShowMe(Window.GetWindow(this), _model.Zähler, _model.Zählerstand.Original.Id, _model.Mieters, _model.Eigentümers);
            }
        }

        private void DeleteZählerstand(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ZählerIstOk()
                    && ZählerstandIstSelected()
                    && _model.Zählerstand != null)
                {
                    var msg = $"Soll der gewählte Zählerstand vom '{_model.Zählerstand.Stichtag}' wirklich gelöscht werden?";
                    var ergebnis = MessageBoxEx.Show(Window.GetWindow(this), msg, "Zähler löschen", 
                        MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (ergebnis == MessageBoxResult.Yes)
                    {
                        // The list is not refreshed here; the reload comes from the manager's
                        // Deleted event, which MyViewModel handles.
                        _model.ZählerstandLöschen();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void NewZählerstand(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ZählerIstOk())
                {
                    if (_model.Zähler == null) throw new NullReferenceException(nameof(_model.Zähler));
                    if (_model.Mieters == null) throw new NullReferenceException(nameof(_model.Mieters));
                    if (_model.Eigentümers == null) throw new NullReferenceException(nameof(_model.Eigentümers));

                    // A null reading id tells the dialog to create a new reading for this meter.
                    DlgZählerstand.ShowMe(Window.GetWindow(this), _model.Zähler, null,
                        _model.Mieters, _model.Eigentümers);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void Grid_OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Edit();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Used as a guard: it reports a missing meter as an exception with a user-facing text.
        /// </summary>
        private bool ZählerIstOk()
        {
            if (_model.Zähler is null)
            {
                throw new ApplicationException("Es ist kein Zähler ausgewählt!");
            }

            return true;
        }

        private bool ZählerstandIstSelected()
        {
            if (_model.Zählerstand is null)
            {
                throw new ApplicationException("Wählen Sie bitte erst ein Zählerstand!");
            }

            return true;
        }
        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }

        public void Dispose()
        {
            if (_model == null) throw new NullReferenceException(nameof(_model));
            _model.Dispose();
        }

        /// <summary>
        /// Holds the selected meter, its readings and the current selection. The address lists are
        /// loaded once when it is created and reused by every later refill.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {
            private readonly Database _database;
            private List<Mieter> _mieters;
            private List<Eigentümer> _eigentümers;
            private ObservableCollection<ZählerstandViewModel> _zählerstände;

            [NotNull]
            private readonly List<Adresse> _adressen;
            [NotNull]
            private readonly List<MieterAdresse> _mieterAdressen;
            [NotNull]
            private readonly List<EigentümerAdresse> _eigentümerAdressen;
            private ZählerstandViewModel _zählerstand;
            private Zähler _zähler;
            private string _bezeichnung;

            public MyViewModel()
            {
                _database = Global.Database;
                _adressen = new AdressenManager(_database).Select();
                _mieterAdressen = new MieteradressenManager(_database).Select();
                _eigentümerAdressen = new EigentümeradressenManager(_database).Select();

                AddEvents();
            }

            private void AddEvents()
            {
                // These are static events, so each subscription keeps this instance reachable
                // until RemoveEvents runs.
                ZählerständeManager.Updated += ZählerständeManager_Updated;
                ZählerständeManager.Inserted += ZählerständeManager_Inserted;
                ZählerständeManager.Deleted += ZählerständeManager_Deleted;
            }

            /// <summary>
            /// Sender and arguments are ignored, so a change to a reading of any meter reloads the
            /// list of the current meter.
            /// </summary>
            private void ZählerständeManager_Deleted(object sender, EventArgs e)
            {
                if (Zähler != null) FillZählerstände(Zähler);
            }

            private void ZählerständeManager_Inserted(object sender, EventArgs e)
            {
                if (Zähler != null) FillZählerstände(Zähler);
            }

            private void ZählerständeManager_Updated(object sender, EventArgs e)
            {
                if (Zähler != null) FillZählerstände(Zähler);
            }

            private void RemoveEvents()
            {
                ZählerständeManager.Updated -= ZählerständeManager_Updated;
                ZählerständeManager.Inserted -= ZählerständeManager_Inserted;
                ZählerständeManager.Deleted -= ZählerständeManager_Deleted;
            }

            /// <summary>
            /// Disposal only unsubscribes from the static manager events.
            /// </summary>
            public void Dispose()
            {
                RemoveEvents();
            }

            public void ZählerstandLöschen()
            {
                if (Zählerstand == null) throw new NullReferenceException(nameof(Zählerstand));
                // The reading is deleted by saving it with EditState.Deleted, not by a separate
                // delete call; the list refresh comes from the manager's Deleted event.
                var original = Zählerstand.Original;
                // The flag is set on the wrapped Zählerstand object itself, and then that object
                // is passed to Update.
                original.EditState = EditState.Deleted;
                new ZählerständeManager(_database).Update(original);

            }

            /// <summary>
            /// The list is filled before Zähler is set, so the readings are already present when
            /// the Zähler change notification fires. Example: a meter named "Wasser" with
            /// IstKostenumlage false gets the column label "Stand" and the title "Zählerstände
            /// Wasser".
            /// </summary>
            public void Ini(Zähler zähler)
            {
                if (zähler != null)
                {
                    FillZählerstände(zähler);

                    StandBezeichnung = zähler.IstKostenumlage ? "Anteil" : "Stand";
                    var ep = zähler.IstKostenumlage ? "Anteile" : "Zählerstände";
                    Bezeichnung = ep + " " + zähler.Bezeichnung;
                }

                Zähler = zähler;
            }

            public List<Mieter> Mieters => _mieters;

            public List<Eigentümer> Eigentümers => _eigentümers;

            /// <summary>
            /// An auto-property that raises no change notification of its own.
            /// </summary>
            public string StandBezeichnung { get; set; }

            public Zähler Zähler
            {
                get => _zähler;
                private set
                {
                    // Setting the same meter again raises no notifications, but Ini has already
                    // refilled the list by then.
                    if (Equals(value, _zähler)) return;
                    _zähler = value;
                    OnPropertyChanged(nameof(Zähler));
                    OnPropertyChanged(nameof(ControlsVisible));
                    OnPropertyChanged(nameof(ResetVisible));
                }
            }

            public string Bezeichnung
            {
                get => _bezeichnung;
                set
                {
                    if (value == _bezeichnung) return;
                    _bezeichnung = value;
                    OnPropertyChanged(nameof(Bezeichnung));
                }
            }

            /// <summary>
            /// A lifted comparison: a null meter gives null &gt; 0, which is false, and an unsaved
            /// meter with Id 0 also hides the controls.
            /// </summary>
            public bool ControlsVisible => Zähler?.Id > 0;

            /// <summary>
            /// Only meters whose Art is Zähler show the reset option.
            /// </summary>
            public bool ResetVisible => Zähler != null && Zähler.Art == ZählerArt.Zähler;

            public bool IstZähler => Zähler != null && Zähler.Art != ZählerArt.Kostenumlage;

            public ObservableCollection<ZählerstandViewModel> Zählerstände
            {
                get => _zählerstände;
                set
                {
                    if (Equals(value, _zählerstände)) return;
                    _zählerstände = value;
                    OnPropertyChanged(nameof(Zählerstände));
                }
            }

            public ZählerstandViewModel Zählerstand
            {
                get => _zählerstand;
                set
                {
                    if (Equals(value, _zählerstand)) return;
                    _zählerstand = value;
                    OnPropertyChanged(nameof(Zählerstand));
                }
            }

            /// <summary>
            /// A meter without a WohnungId gets empty tenant and owner lists, so the Mieter and
            /// Eigentümer columns stay blank. The cached address lists are used to complete the
            /// tenant and owner addresses.
            /// </summary>
            private void FillZählerstände([NotNull] Zähler zähler)
            {
                _mieters= zähler.WohnungId.HasValue
                    ? new MieterManager(_database).SelectByWohnung(zähler.WohnungId.Value)
                    : new List<Mieter>();

                _eigentümers=zähler.WohnungId.HasValue
                    ? new EigentümerManager(_database).SelectByWohnung(zähler.WohnungId.Value)
                    : new List<Eigentümer>();

                MieterManager.KomplettiereAdressen(_mieters, _mieterAdressen, _adressen);
                EigentümerManager.KomplettiereAdressen(_eigentümers, _eigentümerAdressen, _adressen);

                var zs = new ZählerständeManager(_database).SelectByZähler(zähler.Id);
                zs.Sort();
                // GetList reads the readings from zähler.Zählerstände, so the sorted list must be
                // stored on the meter first.
                zähler.Zählerstände = zs;

                var zählerstandViewModels = ZählerstandViewModel.GetList(zähler, _mieters, _eigentümers);
                // A new collection replaces the old one, so bindings receive a single change
                // notification for Zählerstände.
                Zählerstände = new ObservableCollection<ZählerstandViewModel>(zählerstandViewModels);
            }
        }

        /// <summary>
        /// A read-only projection of one Zählerstand for the grid, plus tenant and owner names set
        /// by GetList.
        /// </summary>
        public class ZählerstandViewModel : BaseViewModel
        {
            public ZählerstandViewModel([NotNull] Zählerstand zählerstand)
            {
                Original = zählerstand;
            }

            public DateTime Stichtag => Original.Stichtag;

            public DateTime? Ablesedatum => Original.Ablesedatum;

            public double Stand => Original.Stand;

            public bool MitReset => Original.MitReset;

            public double Verbrauch => Original.Verbrauch;

            public string Bemerkung => Original.Bemerkung;

            public string Mieter { get; set; }

            public string Eigentümer { get; set; }

            [NotNull]
            public Zählerstand Original
            {
                get;
                // ReSharper disable once UnusedMember.Local
                set;
            }

            /// <summary>
            /// Builds one row per non-null reading, in the order of the meter's reading list.
            /// </summary>
            [NotNull]
            public static List<ZählerstandViewModel> GetList([NotNull] Zähler zähler,
                [NotNull] List<Mieter> mieters, 
                [NotNull] List<Eigentümer> eigentümers)
            {
                var list = new List<ZählerstandViewModel>();

                // Called on the meter before any of its readings are read.
                ZählerverbrauchHelper.FillZählerstandverbräuche(zähler);
                if (zähler.Zählerstände == null) throw new NullReferenceException(nameof(zähler.Zählerstände));

                foreach (var zählerstand in zähler.Zählerstände.Where(x => x != null))
                {
                    // Find returns the first tenant in list order whose period contains the
                    // reading's Stichtag, so overlapping periods resolve to the earlier entry.
                    // When no period matches, the name stays null.
                    var mieter = mieters.Find(x => x != null && x.Periode.IstInPeriode(zählerstand.Stichtag));
                    var eigentümer = eigentümers.Find(x => x != null && x.Periode.IstInPeriode(zählerstand.Stichtag));

                    var newZählerstand = new ZählerstandViewModel(zählerstand)
                    {
                        Mieter = mieter?.Bezeichnung,
                        Eigentümer = eigentümer?.Bezeichnung
                    };
                    list.Add(newZählerstand);
                }

                return list;
            }
        }
    }
}
