/*
 * Window for viewing and editing SEPA mandates, opened either for a contract (vertragId plus
 * istMieter) or for a single mandate id. Both constructors build a SepamandateViewModel and then
 * call Ini. Ini connects the model's FrageMessage, ShowSelect and ExceptionPassiert events to
 * handlers here, so the model can ask yes/no questions, move the grid selection and report errors
 * without referencing the window. The buttons call the model to create, delete, save and print,
 * and printing is refused while Main has unsaved edits. The model is disposed when the window
 * closes.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.ViewModels.frmSepaMandate;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Forms
{
    public partial class DlgSepaMandate : Window
    {
        [NotNull] private readonly SepamandateViewModel _model;

        /// <summary>
        /// ShowDialog blocks until the window is closed. The return value is true in every case
        /// because the dialog result is not inspected.
        /// </summary>
        public static bool ShowMe(Window owner, int vertragId, bool istMieter)
        {
            DlgSepaMandate dlg = new DlgSepaMandate(vertragId, istMieter){Owner = owner};
            dlg.ShowDialog();
            return true;
        }

        public static bool ShowMe(Window owner, int sepamandatId)
        {
            DlgSepaMandate dlg = new DlgSepaMandate(sepamandatId){Owner = owner};
            dlg.ShowDialog();
            return true;
        }

        #region Ctor

        public DlgSepaMandate(int sepamandatId)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                InitializeComponent();
                // Hiding the buttons is deferred to SourceInitialized, which WPF raises once the
                // native window handle exists.
                SourceInitialized += (sender, args) =>
                {
                    this.HideMinimizeAndMaximizeButtons();
                };

                _model = new SepamandateViewModel(sepamandatId);

                Ini();
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }


        public DlgSepaMandate(int vertragId, bool istMieter)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                InitializeComponent();
                SourceInitialized += (sender, args) =>
                {
                    this.HideMinimizeAndMaximizeButtons();
                };

                _model = new SepamandateViewModel(vertragId, istMieter);

                Ini();
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

    #endregion Ctor

        /// <summary>
        /// Must run after _model is assigned. The event handlers are attached before the
        /// DataContext is set, so the handlers are in place when the bindings first read the model.
        /// </summary>
        private void Ini()
        {
            _model.FrageMessage += Model_FrageMessage;
            _model.ShowSelect += Model_ShowSelect;
            _model.ExceptionPassiert += _model_ExceptionPassiert;

            DataContext = _model;
        }

        private void _model_ExceptionPassiert(object sender, [NotNull] ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        private void Model_ShowSelect(object sender, [NotNull] IntCancelEventArgs e)
        {
            try
            {
                // e.Zahl is the row index chosen by the model. Failures are shown rather than
                // thrown back into the model's event call.
                VisualHelper.SelectRowByIndex(DataGrid, e.Zahl);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void Model_FrageMessage(object sender, [NotNull] FrageEventArgs e)
        {
            // The MessageBoxResult is cast to int (Yes is 6, No is 7) and stored in e.IntResult,
            // where the model reads it after the event returns.
            e.IntResult = (int) MessageBoxEx.Show(this, e.Message, "SEPA-Mandat wird aktiv geschaltet",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A row is selected at load only when the list has entries; GetSelectedIndex
                // decides which row.
                if (_model.SepaMandate != null && _model.SepaMandate.Count > 0)
                {
                    int index = _model.GetSelectedIndex();
                    VisualHelper.SelectRowByIndex(DataGrid, index);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnMandatLöschen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_model.SelectedMandat != null)
                {
                    // The user is asked to confirm only when a mandate is selected, and
                    // DeleteMandat runs only on Yes.
                    if (MessageBoxEx.Show(this, "Wollen Sie dieses Mandat wirklich löschen?",
                            "Mandat löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        _model.DeleteMandat();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        
        private void Avisierung_Preview(object sender, [NotNull] TextCompositionEventArgs e)
        {
            try
            {
                // The pattern matches any non-digit character. Setting Handled blocks that input,
                // so only digits can be typed; text that arrives another way is corrected by
                // Avisierung_LostFocus.
                Regex regex = new Regex("[^0-9]+");
                e.Handled = regex.IsMatch(e.Text ?? "");
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void Avisierung_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                string text = TxtAvisierung.Text;
                // If parsing fails, zahl stays 0 and is then clamped to 1. For example, "" becomes
                // 1, "45" becomes 30 and "007" becomes 7.
                int.TryParse(text, out int zahl);
                if (zahl < 1)
                {
                    zahl = 1;
                }
                else if (zahl > 30)
                {
                    zahl = 30;
                }

                // The text is written back only when it differs, for example when "007" is
                // normalised to "7".
                if (TxtAvisierung.Text != zahl.ToString()) TxtAvisierung.Text = zahl.ToString();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnNeu_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.SetNewMandat();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnDrucken_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // A missing Main raises an exception, which the catch below shows to the user.
                if (_model.Main == null) throw new NullReferenceException("_model.Main");

                // Printing works from the saved state, so any EditState other than Unchanged stops
                // it with a message.
                if (_model.Main.EditState != EditState.Unchanged)
                {
                    MessageBoxEx.Show(this, "Speichern Sie bitte erst die Änderungen!");
                    return;
                }

                DlgPrintSepaMandate dlg = new DlgPrintSepaMandate(_model.Main, _model.IstListDruck){Owner = this};
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnSpeichern_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Speichern();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Does nothing when Main is null. The cursor is reset in finally, and exceptions from
        /// Speichern propagate to BtnSpeichern_OnClick, which shows them.
        /// </summary>
        private void Speichern()
        {
            try
            {
                if (_model.Main != null)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    _model.Speichern();
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // The model is disposed once the window has closed, whichever way it was closed.
                _model.Dispose();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.SepaMandate);
        }

        private void Window_KeyDown(object sender, [NotNull] KeyEventArgs e)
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
