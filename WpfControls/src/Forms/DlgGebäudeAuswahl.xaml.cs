/*
 * Modal dialog that asks for a building selection for a report of the given ReportType. The static
 * GetAuswahl creates it for an owner window, blocks on ShowDialog, then reads the choice back from
 * _result. The Start button has the view model validate first. An error text is shown as a warning
 * and the dialog stays open; otherwise the view model's selection is stored and the window closes.
 * Cancel, or closing any other way, leaves the result null.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Parameters;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms
{
    public partial class DlgGebäudeAuswahl : BaseWindow
    {
        public static GebäudeWohnungen? GetAuswahl(Window owner, Database database, ReportType reportType,
            int? gebäudeId = null)
        {
            // A building id passed in explicitly wins; with null the globally current building id
            // is used instead.
            var gebId = gebäudeId ?? Global.GebäudeId;

            var dlg = new DlgGebäudeAuswahl(database, reportType, gebId)
            {
                Owner = owner
            };
            // ShowDialog returns only after the window is closed, so the result read next is
            // final.
            dlg.ShowDialog();

            var result = dlg.GetAuswahl();

            return result;
        }

        /// <summary>
        /// Stays null until Start passes validation, so null after the dialog closes means nothing
        /// was chosen.
        /// </summary>
        private GebäudeWohnungen? _result;
        [NotNull]
        private readonly GebäudeAuswahlViewModel _model;

        public DlgGebäudeAuswahl(Database database, ReportType reportType, int? gebäudeId)
        {
            try
            {
                // The wait cursor covers control and view model setup; finally restores the normal
                // cursor even if construction throws.
                Mouse.OverrideCursor = Cursors.Wait;

                InitializeComponent();

                SourceInitialized += (sender, args) =>
                {
                    this.HideMinimizeAndMaximizeButtons();
                };
                _model = new GebäudeAuswahlViewModel(database, reportType, gebäudeId);
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        public GebäudeWohnungen? GetAuswahl()
        {
            return _result;
        }

        private void BtnStart_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // DataOk returns an error text when the input is not usable and null when it is.
                var fehler = _model.DataOk();
                if (fehler != null)
                {
                    MessageBoxEx.Show(this, fehler, "Auswertungen", MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                _result = _model.GetAuswahl();
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            _result = null;

            Close();
        }

        private void ShowHelp()
        {
            global::WpfControls.Hilfe.Show(HilfeId.Gebäude);
        }

        private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marking F1 as handled before showing help keeps the key from being processed
                // further.
                e.Handled = true;
                ShowHelp();
            }
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
    }
}
