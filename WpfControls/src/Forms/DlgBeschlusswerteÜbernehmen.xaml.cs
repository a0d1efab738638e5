/*
 * Entry window for taking over Beschluss values for one building. It builds a BeschlussViewModel
 * from a database and a building id. It then subscribes to the model's events, so the model can
 * report exceptions, ask yes/no questions, show warnings and switch the wait cursor without
 * knowing the window. Start first asks the model to validate. It then fetches the preview values
 * and the rounding description and opens DlgBeschlusswerte modally over this window with the
 * model's database.
 */
using System;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using WpfControls.Helpers;
using WpfElements;
using Window = System.Windows.Window;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgBeschlusswerteÜbernehmen.xaml
    /// </summary>
    public partial class DlgBeschlusswerteÜbernehmen : Window
    {
        /// <summary>
        /// The model both supplies the data and drives UI feedback through the events wired in
        /// AddEvents.
        /// </summary>
        [NotNull] private readonly Lib.ViewModels.DlgBeschlussÜbernehmen.BeschlussViewModel _model;

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        public static void ShowDialog(System.Windows.Window owner, Database database, int gebäudeId)
        {
            var wnd = new DlgBeschlusswerteÜbernehmen(database, gebäudeId) { Owner = owner };
            wnd.ShowDialog();
        }

        public DlgBeschlusswerteÜbernehmen(Database database, int gebäudeId)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                InitializeComponent();
                SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();
                // Events are wired only after the model's constructor returns, so anything it
                // raises while being built reaches no handler.
                _model = new Lib.ViewModels.DlgBeschlussÜbernehmen.BeschlussViewModel(database, gebäudeId);
                AddEvents();

                DataContext = _model;
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Maps each model event to one UI reaction: an error box, a yes/no question, a warning, or
        /// a cursor change.
        /// </summary>
        private void AddEvents()
        {
            _model.ExceptionPassiert += Model_ExceptionPassiert;
            _model.AbrechnungFrageMessage += Model_AbrechnungFrageMessage;
            _model.AbrechnungInfoMessage += Model_AbrechnungInfoMessage;
            _model.CursorNormal += Model_CursorNormal;
            _model.CursorIsBusy += Model_CursorIsBusy;
        }

        private void Model_CursorIsBusy(object sender, EventArgs e)
        {
            // The wait cursor stays until the model raises CursorNormal.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        }

        private void Model_CursorNormal(object sender, EventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        private void Model_AbrechnungInfoMessage(object sender, [NotNull] InfomessageEventArgs e)
        {
            MessageBoxEx.Show(this, e.Message, "Einzelwirtschaftsplan", System.Windows.MessageBoxButton.OK,
                              System.Windows.MessageBoxImage.Warning);
        }

        private void Model_AbrechnungFrageMessage(object sender, [NotNull] FrageEventArgs e)
        {
            // The answer flows back to the model through e.IntResult as the MessageBoxResult cast
            // to int; for example Yes becomes 6 and No becomes 7. Ausrufezeichen only switches the
            // icon from question mark to exclamation mark.
            e.IntResult = (int)MessageBoxEx.Show(this, e.Message, "Einzelwirtschaftsplan", System.Windows.MessageBoxButton.YesNo,
                                                 e.Ausrufezeichen
                                                     ? System.Windows.MessageBoxImage.Exclamation
                                                     : System.Windows.MessageBoxImage.Question);
        }

        private void Model_ExceptionPassiert(object sender, [NotNull] ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        private void StarteDatenübernahme()
        {
            try
            {
                // Called only after DataOk passed, so the model's input has been checked.
                var beschlusswerte = _model.GetBeschlusswerte();
                var bezeichnung = _model.GetBezeichnungFürRundung();
                // The preview dialog uses the model's database. This window stays open after it
                // closes, so another run can start.
                var wnd = new DlgBeschlusswerte(_model.Database, beschlusswerte, bezeichnung) { Owner = this };
                wnd.ShowDialog();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnAbbrechen_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void BtnStart_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // When validation fails, the method returns without opening the preview and
                // without a message of its own.
                if (!_model.DataOk()) return;
                StarteDatenübernahme();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Beschlusswerte übernehmen");
            }
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.Beschlusswerte);
        }

        private void Window_KeyDown(object sender, [NotNull] System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }
    }
}
