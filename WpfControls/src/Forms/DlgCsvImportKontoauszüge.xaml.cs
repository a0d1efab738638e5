/*
 * Dialog that runs a CSV import of bank statements for the given bank account through
 * CsvImportKontoauszügeViewModel, its DataContext. The user picks a .csv file, which the model
 * reads. The page buttons move the model's steps back and forth, and when NextPage reports
 * completion the dialog confirms the import and closes. The mapping buttons move column entries
 * between the model's FileSpalten and ModelSpalten lists directly. Model errors appear in a
 * message box; files that cannot be read get a format message.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib.Model;
using Lib.ViewModels.CsvImport.CsvImportKontoauszüge;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaktionslogik für DlgCsvImportKontoauszüge.xaml
    /// </summary>
    public partial class DlgCsvImportKontoauszüge : Window
    {
        public static void ShowMe(Window owner, Bankkonto bankkonto)
        {
            var dlg = new DlgCsvImportKontoauszüge(bankkonto) {Owner = owner};
            dlg.ShowDialog();
        }

        private readonly CsvImportKontoauszügeViewModel _model;

        public DlgCsvImportKontoauszüge(Bankkonto bankkonto)
        {
            InitializeComponent();
            SourceInitialized += (sender, args) =>
            {
                this.HideMinimizeButton();
            };

            _model = new CsvImportKontoauszügeViewModel(bankkonto);
            _model.ExceptionPassiert += _model_ExceptionPassiert;

            DataContext = _model;
        }
        
        private void _model_ExceptionPassiert(object sender, Lib.Events.ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        private void BtnDateipfad_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectDatei();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void SelectDatei()
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Bitte wählen Sie eine Datei im Format .csv aus",
                FileName = "",
                Filter = "CSV Daten|*.csv",
                FilterIndex = 1,
                CheckFileExists = true,
                DefaultExt = "csv"
            };

            var res = openFileDialog.ShowDialog(this);
            // ShowDialog returns bool?, and only an explicit true means a file was chosen, so
            // cancelling does nothing.
            if (res == true)
            {
                DateiVerarbeiten(openFileDialog.FileName);
            }
        }

        private void DateiVerarbeiten(string path)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                _model.DateiVerarbeiten(path);
            }
            catch (Exception ex)
            {
                // Any failure while reading is reported as an unrecognised file format, with the
                // exception text below, rather than through ShowException.
                string mes = $"Datei-Format wurde nicht erkannt\n\n{ex.Message}";
                MessageBoxEx.Show(this, mes, "Fehler beim Lesen",
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void NextPage(object sender, RoutedEventArgs e)
        {
            try
            {
                bool ok = _model.NextPage();

                // False means the import is not finished yet, and the dialog stays open.
                if (ok)
                {
                    MessageBoxEx.Show(this, "Datensätze wurden importiert!");
                    Close();
                }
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

        #region Helper

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void BtnZuordnungenWiederholen(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.ZuordnungenWiederholen();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }


        /// <summary>
        /// Maps the selected CSV column onto the selected model column: removed from the file list
        /// and inserted behind the model column, which the model turns into the mapping.
        /// </summary>
        private void BtnZuordnen_Click(object sender, RoutedEventArgs e)
        {
            // Both a CSV column and a model column must be selected. Example: with the model
            // column at index 2 selected, the CSV column lands at index 3, right after it.
            if (LstFileSpalten.SelectedItem is Lib.ViewModels.CsvImport.Spalte spalte && LstModelSpalten.SelectedIndex >= 0)
            {
                _model.FileSpalten.Remove(spalte);
                _model.ModelSpalten.Insert(LstModelSpalten.SelectedIndex + 1, spalte);
            }
        }

        /// <summary>
        /// Gives the CSV column of the selected model column back to the file list.
        /// </summary>
        private void BtnZuordnungLösen_Click(object sender, RoutedEventArgs e)
        {
            // Only a model entry with a Child counts as mapped; the selected entry is appended at
            // the end of the file list.
            if (LstModelSpalten.SelectedItem is Lib.ViewModels.CsvImport.Spalte spalte && spalte.Child != null)
            {
                _model.FileSpalten.Insert(_model.FileSpalten.Count, spalte);
            }
        }

        #endregion

        #region Hilfe

        private void ShowHelp()
        {
            try
            {
                Hilfe.Show(Lib.Enums.HilfeId.CsvImportKontoAuszüge);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void DlgCsvImportKontoauszüge_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marked handled so that F1 is not processed again by other handlers.
                e.Handled = true;
                ShowHelp();
            }
        }

        #endregion
    }
}
