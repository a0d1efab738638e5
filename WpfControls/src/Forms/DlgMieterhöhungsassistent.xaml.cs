/*
 * Hosts a step-by-step rent-increase wizard whose logic lives in MieterhöhungAssistentViewModel.
 * The window forwards Next and Back clicks to the model and reacts to the model's events.
 * Exceptions and info texts are shown in message boxes, Fertig closes the window, and DoReport
 * asks for the reason text and then runs the report. The handlers are attached in the constructor
 * after the model exists and detached when the window unloads.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels.frmFlat;
using Lib.ViewModels.Mieterhöhungsassistent;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Forms
{
    public partial class DlgMieterhöhungsassistent
    {
        [NotNull]
        private readonly MieterhöhungAssistentViewModel _model;

        /// <summary>
        /// Blocks until the wizard closes; the parameters are passed straight to the view model.
        /// </summary>
        public static void ShowMe(Window owner, [NotNull] Mieterhöhungsparameter mieterhöhungsparameter)
        {
            var dlg = new DlgMieterhöhungsassistent(mieterhöhungsparameter) { Owner = owner};
            dlg.ShowDialog();
        }

        public DlgMieterhöhungsassistent([NotNull] Mieterhöhungsparameter mieterhöhungsparameter)
        {
            try
            {
                // The wait cursor spans building the view model; finally resets it even when that
                // throws.
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                _model = new MieterhöhungAssistentViewModel(mieterhöhungsparameter);
                // Must run after the model is created, because the handlers are attached to its
                // events.
                AddEvents();
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void AddEvents()
        {
            _model.ExceptionPassiert += Model_ExceptionPassiert;
            _model.InfoMessage += Model_InfoMessage;
            _model.DoReport += Model_DoReport;
            _model.Fertig += Model_Fertig;
        }

        private void RemoveEvents()
        {
            _model.ExceptionPassiert -= Model_ExceptionPassiert;
            _model.InfoMessage -= Model_InfoMessage;
            _model.Fertig -= Model_Fertig;
        }

        /// <summary>
        /// Needs a selected report file, whose Bezeichnung (or an empty string) serves as the
        /// reason for the text dialog. A null result means the user cancelled, so nothing runs and
        /// e.Value is left unchanged. After the report, e.Value = true tells the model it was
        /// produced. Any exception is shown, and e.Value is not set.
        /// </summary>
        private void Model_DoReport(object sender, [NotNull] Lib.Events.BoolEventArgs e)
        {
            try
            {
                var file = _model.ReportFile;
                if (file == null) throw new ApplicationException($"Keine Reportdatei ist ausgewählt!");
                var mhgText = DlgMieterhöhungsparameter.GetMieterhöhungstext(this, file.Bezeichnung ?? "");
                var doIt = mhgText != null;
                if (doIt)
                {
                    var mhg = _model.GetMieterhöhungen(mhgText);
                    if (_model.Report == null) throw new NullReferenceException("_model.Report");
                    ReportHelper.MieterhöhungDoWork(this, _model.Report, false, mhg);
                    e.Value = true;
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Info texts from the model appear as an OK box titled with the window's title.
        /// </summary>
        private void Model_InfoMessage(object sender, [NotNull] Lib.Events.StringEventArgs e)
        {
            MessageBoxEx.Show(this, e.String, Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void Model_Fertig(object sender, EventArgs e)
        {
            Close();
        }

        private void Model_ExceptionPassiert(object sender, [NotNull] Lib.Events.ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        /// <summary>
        /// Page changes run in the model; their exceptions are shown here instead of propagating
        /// out of the click handler.
        /// </summary>
        private void NextPage(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.NextPage();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        private void PreviousPage(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.PreviousPage();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Opens the options dialog modally on top of the wizard.
        /// </summary>
        private void Info_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DlgMhgOptionen.ShowMe(this);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        private void DlgMieterhöhungsassistent_OnUnloaded(object sender, RoutedEventArgs e)
        {
            RemoveEvents();
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {

        }
        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.Mieterhöhungsassistent);
        }
        /// <summary>
        /// F1 opens the wizard's help page; marking the event handled stops further processing of
        /// the key.
        /// </summary>
        private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key != Key.F1) return;
            e.Handled = true;
            ShowHelp();
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
    }
}
