/*
 * Asks for the options of a new report and returns them only when the user confirms with a valid
 * name. The nested Model holds the bound name and two flags. OK asks Model.DataOk, which throws
 * for an empty name or for one the report file store already knows, and the resulting message box
 * keeps the dialog open for correction. Only a successful check sets _istOk, and MyModel hands out
 * the model only when that flag is set, so cancel or closing the window yields null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Manager;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms
{
    #region public partial class DlgNeuerReport : Window
    public partial class DlgNeuerReport : Window
    {
        #region public static Model GetNewReportOptionen(Window owner)
        [NotNull]
        public static Model GetNewReportOptionen(Window owner)
        {
            // ShowDialog blocks until Close, and the returned value is the model after a confirmed
            // OK and null in every other case.
            var dlg = new DlgNeuerReport {Owner = owner};
            dlg.ShowDialog();
            return dlg.MyModel;
        }
        #endregion

        #region private readonly Model _model;
        [NotNull]
        private readonly Model _model;
        #endregion

        #region private bool _istOk;
        /// <summary>
        /// Set only by a successful OK and cleared by the close button. It stays false when the
        /// window is closed any other way.
        /// </summary>
        private bool _istOk;
        #endregion

        #region public Model MyModel
        public Model MyModel => _istOk ? _model : null;
        #endregion

        #region public DlgNeuerReport()
        public DlgNeuerReport()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                _model = new Model();
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        #endregion

        #region private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // DataOk either returns true or throws, so a failed check skips Close and lands in
                // the catch, which shows the message under the header for creating a report.
                if (_model.DataOk())
                {
                    _istOk = true;
                    Close();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Bericht erstellen");
            }
        }
        #endregion

        #region private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            _istOk = false;
            Close();
        }
        #endregion

        #region private void ShowException(Exception ex, string header = "Fehler")
        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
        #endregion

        #region private void ShowHelp()
        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.ReportVerwaltung);
        }
        #endregion

        #region private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }
        #endregion

        #region public class Model : BaseViewModel
        /// <summary>
        /// Bindable options for the new report. Each setter raises PropertyChanged only when the
        /// value actually changes.
        /// </summary>
        public class Model : BaseViewModel
        {
            #region private string _bezeichnung;
            private string _bezeichnung;
            #endregion

            #region private bool _istWinword;
            private bool _istWinword;
            #endregion

            #region private bool _auswahlAnzeigen;
            private bool _auswahlAnzeigen;
            #endregion

            #region public Model()
            public Model()
            {
                // The field already defaults to false, so the equality check in the setter means
                // no notification is raised here.
                AuswahlAnzeigen = false;
            }
            #endregion

            #region public string Bezeichnung
            public string Bezeichnung
            {
                get => _bezeichnung;
                set
                {
                    if (value == _bezeichnung) return;
                    _bezeichnung = value;
                    OnPropertyChanged();
                }
            }
            #endregion

            #region public bool IstWinword
            public bool IstWinword
            {
                get => _istWinword;
                set
                {
                    if (value == _istWinword) return;
                    _istWinword = value;
                    OnPropertyChanged();
                }
            }
            #endregion

            #region public bool AuswahlAnzeigen
            public bool AuswahlAnzeigen
            {
                get => _auswahlAnzeigen;
                set
                {
                    if (value == _auswahlAnzeigen) return;
                    _auswahlAnzeigen = value;
                    OnPropertyChanged();
                }
            }
            #endregion

            #region public bool DataOk
            /// <summary>
            /// The checks run in order: an empty or null name is rejected before the store is
            /// queried, so the lookup never receives an empty name.
            /// </summary>
            public bool DataOk()
            {
                if (string.IsNullOrEmpty(Bezeichnung))
                {
                    throw new ApplicationException("Die Bezeichnung darf nicht leer sein!");
                }

                if (BezeichnungIstSchonVergeben(Bezeichnung))
                {
                    throw new ApplicationException("Ein Bericht / ein Serienbrief mit diesem Namen ist bereits vorhanden. Bitte wählen Sie einen anderen Namen!");
                }

                return true;
            }
            #endregion

            #region private bool BezeichnungIstSchonVergeben(string bezeichnung)
            /// <summary>
            /// Creates a new ReportfileManager over Global.Database on each call and lets it decide
            /// whether a report file with that name exists.
            /// </summary>
            private bool BezeichnungIstSchonVergeben(string bezeichnung)
            {
                var mgr = new ReportfileManager(Global.Database);
                return mgr.ReportfileNameVorhanden(bezeichnung);
            }
            #endregion
        }
        #endregion
    }
    #endregion
}
