/*
 * Code-behind for a restore dialog that works on a backup archive through DlgUnzipViewModel. The
 * constructor creates one BackupHelper and shares it between the view model and the
 * DlgArchivInhalt window opened from the hyperlink. SelectZip stores the chosen archive path in
 * the model; each of four buttons then calls Unzip with a different SicherungTyp. Unzip closes the
 * dialog afterward in every case. Yes/no questions raised by the model through FrageMessage are
 * answered with a message box, and callers read RestoredDatabase from the instance returned by the
 * static ShowDialog.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Backup;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Tasks;
using Microsoft.Win32;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaktionslogik für DlgUnzip.xaml
    /// </summary>
    public partial class DlgUnzip
    {
        private readonly BackupHelper _backupHelper;

        [NotNull]
        private readonly DlgUnzipViewModel _model;

        /// <summary>
        /// Returns the closed dialog so the caller can read RestoredDatabase from it.
        /// </summary>
        [NotNull]
        public static DlgUnzip ShowDialog(Window owner)
        {
            var dlg = new DlgUnzip {Owner = owner};
            dlg.ShowDialog();
            return dlg;
        }

        /// <summary>
        /// Passes the model's value through; it is meaningful once Unzip has run.
        /// </summary>
        public string RestoredDatabase
        {
            get { return _model.RestoredDatabase; }
        }

        public DlgUnzip()
        {
            Logger.Log("DlgUnzip.Constructor()");

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Constructed with null; the same instance is later handed to DlgArchivInhalt so
                // both work with one helper.
                _backupHelper = new BackupHelper(null);
                InitializeComponent();
                SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();

                _model = new DlgUnzipViewModel(_backupHelper);
                DataContext = _model;
                _model.FrageMessage += ViewModel_FrageMessage;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void ViewModel_FrageMessage(object sender, [NotNull] FrageEventArgs e)
        {
            // The result is stored as an int in e.IntResult, which is how the user's Yes or No
            // answer reaches the model that raised the event.
            var xx = MessageBoxEx.Show(this, e.Message, Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
            e.IntResult = (int) xx;
        }

        private void BtnBackupPath_OnClick(object sender, RoutedEventArgs e)
        {
            SelectZip();
        }

        private void BtnDatenbank_OnClick(object sender, RoutedEventArgs e)
        {
            Logger.Log("DlgUnzip.BtnDatenbank_OnClick()");
            // Adds one extra indent level around Unzip, which raises and lowers the level again on
            // its own.
            Logger.IndentLevel++;
            Unzip(SicherungTyp.Datenbank);
            Logger.IndentLevel--;
            Logger.Log("DlgUnzip.BtnDatenbank_OnClick()-finisch");
        }

        private void BtnAlleDatenbanken_OnClick(object sender, RoutedEventArgs e)
        {
            Unzip(SicherungTyp.AlleDatenbanken);
        }

        private void BtnDatenbankenUndDokumente_OnClick(object sender, RoutedEventArgs e)
        {
            Unzip(SicherungTyp.DatenbankenUndDokumente);
        }

        private void BtnDokumente_OnClick(object sender, RoutedEventArgs e)
        {
            Unzip(SicherungTyp.Dokumente);
        }

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            // Sets the cancel flag on the model before closing, so the model can see that the user
            // cancelled.
            _model.Abbrechen = true;
            Close();
        }

        private void SelectZip()
        {
            var ofd = new OpenFileDialog
            {
                Title = "Bitte wählen Sie ein Sicherungsarchiv aus",
                Filter = "Datensicherung|*.hds"
            };

            // Starts in the model's BackupVerzeichnis only when that folder exists; otherwise the
            // file dialog picks its own start folder.
            if (System.IO.Directory.Exists(_model.BackupVerzeichnis))
            {
                ofd.InitialDirectory = _model.BackupVerzeichnis;
            }

            // ShowDialog returns bool?, so comparing with true treats both false and null as a
            // cancel, which keeps the previous BackupPath.
            if (ofd.ShowDialog(this) == true)
            {
                if (!string.IsNullOrEmpty(ofd.FileName))
                {
                    _model.BackupPath = ofd.FileName;
                }
            }
        }

        /// <summary>
        /// Logs entry and exit with indentation, shows the success message only when the model
        /// returns true, and shows any exception. In every case it clears the wait cursor and
        /// closes the dialog, so a failed restore cannot be retried without reopening it.
        /// </summary>
        private void Unzip(SicherungTyp sicherungTyp)
        {
            Logger.Log($"DlgUnzip.Unzip({sicherungTyp})");
            Logger.IndentLevel++;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                var ok = _model.Unzip(sicherungTyp);
                if (ok)
                {
                    MessageBoxEx.Show(this, "Datenwiederherstellung erfolgreich abgeschlossen.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                // Closing inside finally means the dialog closes after success, after a false
                // result and after an exception alike.
                Close();
            }
            Logger.IndentLevel--;
            Logger.Log("DlgUnzip.Unzip()-finisch");
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the archive contents for the current BackupPath with the shared
                // BackupHelper; any error while building or showing that window is shown here.
                var dlg = new DlgArchivInhalt(_model.BackupPath, _backupHelper) {Owner = this};

                dlg.ShowDialog();
            }
            catch (Exception exception)
            {
                ShowException(exception);
            }
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.BackupRestore);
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
