/*
 * Code-behind for an edit dialog over CtrlVerwalterViewModel, which the constructor creates and
 * binds. OK saves and then closes, and Abbrechen closes without saving; both set _closeExplizit
 * first, so Window_Closing lets those closes through without asking. Any other close goes through
 * CanClose, which offers to save changed data and disposes the model when it lets the close
 * proceed. Further buttons open the bank account dialog, a mailto address and the homepage stored
 * on the model's Verwalter.
 */
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels;
using Lib.Tasks;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaktionslogik für DlgVerwalter.xaml
    /// </summary>
    public partial class DlgVerwalter
    {
        [NotNull]
        private readonly CtrlVerwalterViewModel _model;

        /// <summary>
        /// Set by the OK and Abbrechen handlers just before Close, so Window_Closing skips the
        /// unsaved-changes prompt for them.
        /// </summary>
        private bool _closeExplizit;

        public static void ShowMe(Window owner)
        {
            var d = new DlgVerwalter {Owner = owner};
            d.ShowDialog();
        }

        public DlgVerwalter()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();

                _model = new CtrlVerwalterViewModel();
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Shows the full exception text and returns false when the model's save throws, so callers
        /// can keep the window open.
        /// </summary>
        public bool SaveData()
        {
            try
            {
                _model.SaveData();

                return true;
            }
            catch (Exception e)
            {
                MessageBoxEx.Show(this, e.ToString(), "Daten speichern", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        private bool CanClose()
        {
            // Taking focus from the current input control lets bindings that update on lost focus,
            // as TextBox.Text does by default in WPF, push pending edits into the model before
            // DataChanged is checked.
            BtnAbbrechen.Focus();

            var ok = false;

            // ok ends up true when nothing changed, when the user answers No, or when the user
            // answers Yes and the save succeeds. Cancel or a failed save leave it false; for
            // example, changed data, Yes, and a throwing SaveData show the error and keep the
            // window open with the model undisposed.
            if (_model.DataChanged())
            {
                const string msg = "Die Daten wurden geändert. Möchten Sie diese speichern?";
                var result = MessageBoxEx.Show(this, msg, "Daten speichern", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    ok = SaveData();
                }
                else if (result == MessageBoxResult.No)
                {
                    ok = true;
                }
            }
            else
            {
                ok = true;
            }

            if (ok)
            {
                _model.Dispose();
            }

            return ok;
        }

        private void BtnOkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes only after a successful save; a failed SaveData has already shown its
                // error and leaves the dialog open.
                if (SaveData())
                {
                    _closeExplizit = true;
                    Close();
                }
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
        }

        private void BtnAbortClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes without saving and without the prompt, because _closeExplizit bypasses
                // CanClose in Window_Closing.
                _closeExplizit = true;
                Close();
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
        }

        private void BtnBankkonto(object sender, RoutedEventArgs e)
        {
            try
            {
                DlgBankkonto.BankkontoAnlegen(this, null, true);
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
        }

        private void BtnEmail(object sender, RoutedEventArgs e)
        {
            try
            {
                // The mailto: address built from the Verwalter's Email is handed to
                // ProcessHelper.StartProcess, and a false return is reported as a mail error.
                var executable = @"mailto:" + _model.Verwalter.Email;
                if (!ProcessHelper.StartProcess(executable))
                {
                    MessageBoxEx.Show(this, "Konnte Mail nicht erstellen!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
        }

        private void BtnInternet(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ProcessHelper.StartProcess(_model.Verwalter.Homepage))
                {
                    MessageBoxEx.Show(this, "Konnte Internetadresse nicht öffnen!", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
        }

        /// <summary>
        /// Cancels the close when CanClose returns false or throws; closes from OK or Abbrechen
        /// skip the check entirely.
        /// </summary>
        private void Window_Closing(object sender, [NotNull] CancelEventArgs e)
        {
            try
            {
                if (!_closeExplizit)
                {
                    e.Cancel = !CanClose();
                }
            }
            catch (Exception exception)
            {
                ShowException(exception);
                e.Cancel = true;
            }
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.Verwalter);
        }

        private void DlgVerwalter_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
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
