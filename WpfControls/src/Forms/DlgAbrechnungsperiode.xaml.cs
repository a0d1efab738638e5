/*
 * Shows a modal dialog for one building that lists its settlement periods in two lists, one for
 * heating periods and one for the rest, and lets the user save changes to the building record. The
 * window builds a nested view model from the building id. The view model loads the periods and the
 * building from the global database and exposes them for binding. Both the OK button and closing
 * the window go through DatenSpeichern, which saves only when the building's edit state is not
 * Unchanged. Validation failures arrive as exceptions and are shown in a message box. Editing the
 * periods opens a separate dialog and, if that dialog reports changes, everything is reloaded.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgAbrechnungsperiode.xaml
    /// </summary>
    public partial class DlgAbrechnungsperiode
    {
        /// <summary>
        /// Created once in the constructor and set as the DataContext, so the bindings and the
        /// event handlers share the same instance.
        /// </summary>
        readonly MyViewModel _model;
        /// <summary>
        /// Set only by DatenSpeichern after a save attempt; ShowMe returns it so the caller learns
        /// whether the building was written.
        /// </summary>
        private bool _dataChanged;
        /// <summary>
        /// Blocks until the dialog closes, then reports whether a save happened; a dialog closed
        /// without saving returns false.
        /// </summary>
        public static bool ShowMe(Window owner,int gebäudeId)
        {
            var dlg = new DlgAbrechnungsperiode(gebäudeId) { Owner = owner };
            dlg.ShowDialog();
            return dlg._dataChanged;
        }
        public DlgAbrechnungsperiode(int gebäudeId)
        {
            try
            {
                // The wait cursor covers the database loading in the view model constructor; the
                // finally block restores it even when loading throws.
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                // Deferred to SourceInitialized, the point at which the window's native handle
                // exists.
                SourceInitialized += (sender, args) => { this.HideMinimizeAndMaximizeButtons(); };
                _model = new MyViewModel(gebäudeId);
                this.DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog stays open if saving returns false; a validation exception from the
                // view model also keeps it open and is shown to the user.
                if (DatenSpeichern())
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }
        /// <summary>
        /// Returns true when there was nothing to save, so callers treat "no changes" and "saved"
        /// alike.
        /// </summary>
        private bool DatenSpeichern()
        {
            var retVal = true;
            if (_model.DataChanged())
            {
                retVal = _model.Speichern();
                _dataChanged = retVal;
            }

            return retVal;
        }

        /// <summary>
        /// Runs on every close, including the Close call after OK; a successful save sets EditState
        /// to Unchanged, so the question is not asked a second time.
        /// </summary>
        private void DlgAbrechnungsperiode_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                if (_model.DataChanged())
                {
                    var msg = "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
                    if (MessageBoxEx.Show(this, msg, "Abrechnungsperiode speichern", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // Cancels the close when saving reports failure; answering No closes the
                        // window without saving.
                        e.Cancel = !DatenSpeichern();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
                // A failed save, such as a missing period selection, keeps the window open so the
                // user can correct the input.
                e.Cancel = true;
            }

        }

        private void BtnAbrechnungsperiodenNk_Click(object sender, RoutedEventArgs e)
        {
            AbrechnungsperiodenBearbeiten(false);
        }

        private void BtnAbrechnungsperiodenHk_Click(object sender, RoutedEventArgs e)
        {
            AbrechnungsperiodenBearbeiten(true);
        }
        /// <summary>
        /// Both buttons open the same period-editing dialog for this building; when it reports
        /// changes, the lists, the selections and the building are reloaded.
        /// </summary>
        private void AbrechnungsperiodenBearbeiten(bool istHeizung)
        {
            try
            {
                if(DlgAbrechnungsperioden.ShowMe(this, _model.Gebäude.Id))
                {
                    // Reloading replaces Gebäude with a freshly selected copy from the database,
                    // so edits to the building made in this dialog and not yet saved are not
                    // carried over.
                    _model.RefreshData();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }

        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
        /// <summary>
        /// Holds the building and its periods for binding; the selected periods are taken from each
        /// period's IstAktiv flag when the data is loaded.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {
            private readonly Database _database;
            private readonly int _gebäudeId;
            private ObservableCollection<Abrechnungsperiode> _nebenkostenPerioden;
            private ObservableCollection<Abrechnungsperiode> _heizkostenPerioden;
            private Lib.Model.Gebäude _gebäude;
            private Abrechnungsperiode _nebenkostenPeriode;
            private Abrechnungsperiode _heizkostenPeriode;
            public MyViewModel(int gebäudeId)
            {
                _database = Global.Database;
                _gebäudeId = gebäudeId;
                // Loads immediately, so the bound properties are filled before the window is
                // shown.
                RefreshData();
            }

            public Gebäude Gebäude
            {
                get => _gebäude;
                set
                {
                    if (Equals(value, _gebäude)) return;
                    _gebäude = value;
                    OnPropertyChanged();
                    // Gebäudebezeichnung is computed from Gebäude, so its change notification is
                    // raised by hand whenever the building is replaced.
                    OnPropertyChanged(nameof(Gebäudebezeichnung));
                }
            }

            public string Gebäudebezeichnung => Gebäude.BezeichnungMitNummer;

            public ObservableCollection<Abrechnungsperiode> NebenkostenPerioden
            {
                get => _nebenkostenPerioden;
                set
                {
                    if (Equals(value, _nebenkostenPerioden)) return;
                    _nebenkostenPerioden = value;
                    OnPropertyChanged();
                }
            }

            public Abrechnungsperiode NebenkostenPeriode
            {
                get => _nebenkostenPeriode;
                set
                {
                    if (Equals(value, _nebenkostenPeriode)) return;
                    _nebenkostenPeriode = value;
                    OnPropertyChanged();
                }
            }

            public ObservableCollection<Abrechnungsperiode> HeizkostenPerioden
            {
                get => _heizkostenPerioden;
                set
                {
                    if (Equals(value, _heizkostenPerioden)) return;
                    _heizkostenPerioden = value;
                    OnPropertyChanged();
                }
            }

            public Abrechnungsperiode HeizkostenPeriode
            {
                get => _heizkostenPeriode;
                set
                {
                    if (Equals(value, _heizkostenPeriode)) return;
                    _heizkostenPeriode = value;
                    OnPropertyChanged();
                }
            }

            public void RefreshData()
            {
                FillAbrechnungsperioden();
                Gebäude = new GebäudenManager(_database).Select(_gebäudeId, false);
            }

            public bool DataChanged()
            {
                // Only the building's edit state counts; changing the selected period properties
                // alone does not mark the dialog as changed.
                return Gebäude.EditState != EditState.Unchanged;
            }

            /// <summary>
            /// Writes the building when it is changed and valid, then marks it Unchanged; the
            /// result is true whenever no exception escapes, and invalid input is reported through
            /// the exception thrown by DataOk.
            /// </summary>
            public bool Speichern()
            {
                if (DataChanged())
                {
                    if (DataOk())
                    {
                        if(Gebäude.EditState != EditState.Unchanged)
                            new GebäudenManager(_database).Update(Gebäude);

                        Gebäude.EditState = EditState.Unchanged;
                    }
                }

                return true;
            }

            /// <summary>
            /// A non-heating period must always be selected; a heating period is required only when
            /// the building uses separate settlement periods (DiffAbrZeiträume).
            /// </summary>
            bool DataOk()
            {
                if (NebenkostenPeriode == null)
                {
                    throw new ApplicationException("Wählen Sie bitte ein Abrechnungszeitraum!");
                }
                if (Gebäude.DiffAbrZeiträume && HeizkostenPeriode == null)
                {
                    throw new ApplicationException("Wählen Sie bitte ein Abrechnungszeitraum Heizkosten");
                }
                return true;
            }
            private void FillAbrechnungsperioden()
            {
                var managerAbk = new AbrechnungsperiodenManager(_database);
                var perioden = managerAbk.SelectByGebäude(_gebäudeId, false);

                // Periods are split by IstHeizung and sorted by their start Von, so a list loaded
                // in any order is shown with the earliest start first. Find then picks the first
                // active period in that order, or null when none is active, which DataOk rejects
                // on save.
                var bisherigeNebenkostenPerioden = perioden.FindAll(x => !x.IstHeizung).OrderBy(x => x.Von).ToList();
                NebenkostenPerioden = new ObservableCollection<Abrechnungsperiode>(bisherigeNebenkostenPerioden);
                NebenkostenPeriode = bisherigeNebenkostenPerioden.Find(x => x.IstAktiv);

                var bisherigeHeizkostenPerioden = perioden.FindAll(x => x.IstHeizung).OrderBy(x => x.Von).ToList();
                HeizkostenPerioden = new ObservableCollection<Abrechnungsperiode>(bisherigeHeizkostenPerioden);
                HeizkostenPeriode = bisherigeHeizkostenPerioden.Find(x => x.IstAktiv);
            }

        }
    }
}
