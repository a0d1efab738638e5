/*
 * Runs a multi-page wizard that imports addresses from a CSV file chosen by the user. The dialog
 * picks the file, passes its path to CsvImportAdressenViewModel, and moves between the pages
 * through the model's NextPage and PreviousPage methods. The two mapping buttons move Spalte
 * objects between the list of file columns and the list of address fields, and the model builds
 * the column mapping from these lists. The dialog closes after the model reports that the import
 * is done.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lib.Enums;
using Lib.Events;
using Lib.ViewModels.CsvImport;
using Lib.ViewModels.CsvImport.CsvImportAdressen;
using Microsoft.Win32;
using WpfElements;

namespace WpfControls.Forms
{

    public partial class DlgCsvImportAdressen
    {
        /// <summary>
        /// Bound as the DataContext, so the column lists and pages shown in the window come from
        /// this model.
        /// </summary>
        private readonly CsvImportAdressenViewModel _model;

        public static void ShowMe(Window owner)
        {
            var dialog = new DlgCsvImportAdressen { Owner = owner };
            dialog.ShowDialog();
        }

        public DlgCsvImportAdressen()
        {
            // The handler is attached before InitializeComponent so it is in place before the
            // window's native source is created.
            SourceInitialized += (sender, args) => { this.HideMinimizeButton(); };
            InitializeComponent();
            _model = new CsvImportAdressenViewModel();
            _model.ExceptionPassiert += _model_ExceptionPassiert;
            DataContext = _model;
        }

        private void _model_ExceptionPassiert(object sender, ExceptionEventArgs e)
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
            var dialog = new OpenFileDialog
            {
                Title = "Bitte wählen Sie eine Datei im Format .csv aus",
                FileName = "",
                Filter = "CSV Daten|*.csv",
                FilterIndex = 1,
                CheckFileExists = true,
                DefaultExt = "csv"
            };

            var dialogResult = dialog.ShowDialog(this);

            // ShowDialog returns a nullable bool; only an explicit true, meaning a file was
            // picked, starts reading the file.
            if (dialogResult == true)
            {
                DateiVerarbeiten(dialog.FileName);
            }
        }

        private void DateiVerarbeiten(string path)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _model.DateiVerarbeiten(path);
            }
            catch (Exception e)
            {
                // Any failure while reading is shown as an unrecognised file format, with the
                // original message added below.
                var text = "Datei-Format wurde nicht erkannt\n\n" + e.Message;
                MessageBoxEx.Show(this, text, "Fehler beim Lesen", MessageBoxButton.OK, MessageBoxImage.Hand);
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
                var result = _model.NextPage();

                // True means the last page has been passed and the records were imported; false
                // just moves to the next page and keeps the dialog open.
                if (result)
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
        /// Maps the selected CSV column onto the selected address field: removed from the file list
        /// and inserted behind the field, which the model turns into the mapping.
        /// </summary>
        private void BtnZuordnen_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless both a file column and an address field are selected; inserting
            // after the selected field's index places the column right behind that field.
            if (LstFileSpalten.SelectedItem is Spalte spalte && LstModelSpalten.SelectedIndex >= 0)
            {
                _model.FileSpalten.Remove(spalte);
                _model.ModelSpalten.Insert(LstModelSpalten.SelectedIndex + 1, spalte);
            }
        }

        /// <summary>
        /// Gives the CSV column of the selected address field back to the file list.
        /// </summary>
        private void BtnZuordnungLösen_Click(object sender, RoutedEventArgs e)
        {
            if (LstModelSpalten.SelectedItem is Spalte spalte && spalte.Child != null)
            {
                // Inserting at Count adds the column at the end of the file list.
                _model.FileSpalten.Insert(_model.FileSpalten.Count, spalte);
            }
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void ShowHelp()
        {
            try
            {
                // Errors from the help call are caught here, so pressing F1 cannot break the
                // wizard.
                Hilfe.Show(HilfeId.CsvImportAdressen);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void DlgCsvImportAdressen_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }
    }
}
