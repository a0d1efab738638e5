/*
 * Lets the user pick a bank statement file, have it read by a view model and then import it.
 * SelectDatei asks for a file, and DateiVerarbeiten passes the path to the model. Any failure
 * while reading is reported as an unknown file format. BtnImportieren then calls the model's
 * Importieren. Both the reading and the import show a wait cursor and always restore the normal
 * one afterwards. The static ShowDialog creates the window, sets its owner and shows it modally.
 */
using System;
using System.IO;
using System.Windows;
using Lib.Annotations;
using Lib.Enums;
using WpfElements;
using Cursors = System.Windows.Input.Cursors;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using Mouse = System.Windows.Input.Mouse;
using Key = System.Windows.Input.Key;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Lib.ViewModels;


namespace WpfControls.Forms.Kontoauszug
{
    public partial class DlgImportKontoauszügeDatei : Window
    {
        [NotNull]
        private readonly ImportkontoauszügeViewModel _model;

        /// <summary>
        /// A helper for callers: they only pass the owner window, and the call returns once the
        /// dialog is closed.
        /// </summary>
        public static void ShowDialog(Window owner)
        {
            var dlg = new DlgImportKontoauszügeDatei() { Owner = owner };
            dlg.ShowDialog();
        }

        public DlgImportKontoauszügeDatei()
        {
            this.InitializeComponent();
            this.SourceInitialized += (sender, args) => this.HideMinimizeButton();

            _model = new ImportkontoauszügeViewModel();
            this.DataContext = _model;
        }

        private void BtnDateipfad_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectDatei();
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
        }

        private void SelectDatei()
        {
            // The path is cleared before the file dialog opens, so a cancelled or failed choice
            // leaves no path from an earlier file in the model.
            _model.Dateipfad = "";

            var dlg = new OpenFileDialog() { Title = "Bitte wählen Sie eine Datei im Format MT940/camt.O53 aus" };

            // ShowDialog returns a bool?. Only true goes on, while false or null, as on cancel,
            // leaves the cleared path.
            var result = dlg.ShowDialog(this);
            if (result == true)
            {
                // An empty name, or a file that no longer exists, is ignored without a message.
                if (!String.IsNullOrEmpty(dlg.FileName) && File.Exists(dlg.FileName))
                {
                    DateiVerarbeiten(dlg.FileName);
                }
            }
        }

        private void DateiVerarbeiten([NotNull] string path)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                _model.DateiVerarbeiten(path);
            }
            catch (Exception ex)
            {
                // Every exception from reading is shown as "format not recognised", followed by
                // the exception's own message after a blank line.
                var message = "Datei-Format wurde nicht erkannt" +
                              "\n\n" +
                              ex.Message;
                MessageBoxEx.Show(this, message, "Fehler beim Lesen", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, null, null);
            }
            finally
            {
                // Resetting in finally restores the normal pointer on both success and failure.
                Mouse.OverrideCursor = null;
            }
        }

        private void BtnImportieren_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor stays for the whole import. The finally block below always
                // clears it, and an error is only shown in a message box.
                Mouse.OverrideCursor = Cursors.Wait;

                _model.Importieren(); 
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            // Closing needs no try block, because this window has no closing handler.
            this.Close();
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.ZahlungenKontoauszug);
        }

        private void DlgImportKontoauszügeDatei_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            // ReSharper disable once InvertIf
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                this.ShowHelp();
            }
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
    }
}
