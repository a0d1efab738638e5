/*
 * Hosts a modal dialog that adds accounts of a given GebäudekontoTyp to one building. The work is
 * done by a GebäudekontenHinzufügenViewModel built from the building id and type. OK and the
 * Hinzufügen button share one Hinzufügen routine that calls the view model and reports errors. OK
 * closes only when that routine succeeds, while Hinzufügen leaves the dialog open for further
 * additions. F1 opens the building help.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaktionslogik für dlgGebäudekontenHinzufügen.xaml
    /// </summary>
    public partial class DlgGebäudekontenHinzufügen
    {
        [NotNull] private readonly GebäudekontenHinzufügenViewModel _model;

        /// <summary>
        /// Erzeugt und zeigt den Dialog an
        /// </summary>
        /// <param name="owner">Eigentümer des Dialogs</param>
        /// <param name="gebäudeId">Die Id des Gebäudes</param>
        /// <param name="gebäudekontoTyp">Der Gebäudekontotyp dessen Konten in den Dialog angehängt werden</param>
        public static void DialogAnzeigen([NotNull] Window owner, int gebäudeId, GebäudekontoTyp gebäudekontoTyp)
        {
            // Both arguments go through the constructor to the view model; ShowDialog blocks until
            // the dialog closes.
            var dlg = new DlgGebäudekontenHinzufügen(gebäudeId, gebäudekontoTyp) { Owner = owner };
            dlg.ShowDialog();
        }

        /// <summary>
        /// Erzeugt eine neue Instanz von DlgGebäudekontenHinzufügen
        /// </summary>
        /// <param name="gebäudeId">Die Id des Gebäudes</param>
        /// <param name="gebäudekontoTyp">Der Gebäudekontotyp dessen Konten in den Dialog angehängt werden</param>
        public DlgGebäudekontenHinzufügen(int gebäudeId, GebäudekontoTyp gebäudekontoTyp)
        {
            try
            {
                // The wait cursor spans creating the view model, and finally resets it even if
                // construction fails.
                Mouse.OverrideCursor = Cursors.Wait;
                this.InitializeComponent();

                // Deferred to SourceInitialized because the native window handle only exists from
                // then on.
                this.SourceInitialized += (sender, args) => WindowExtensions.HideMinimizeAndMaximizeButtons(this);

                _model = new GebäudekontenHinzufügenViewModel(gebäudeId, gebäudekontoTyp);
                this.DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            if (Hinzufügen())
            {
                Close();
            }
        }

        private void BtnHinzufügen_OnClick(object sender, RoutedEventArgs e)
        {
            // The result is ignored because the dialog stays open either way, and any error has
            // already been shown.
            Hinzufügen();
        }

        private void BtnSchliessen_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns true only when the view model call finishes without an exception; any exception
        /// is shown in a message box and gives false. The wait cursor is reset in finally for both
        /// outcomes.
        /// </summary>
        private bool Hinzufügen()
        {
            var ok = false;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                _model.Hinzufügen();
                ok = true;
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            return ok;
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.Gebäude);
        }

        private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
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
