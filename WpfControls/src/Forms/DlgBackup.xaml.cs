/*
 * Lets the user choose a backup folder and start one of four backup kinds. DlgBackupViewModel
 * holds the folder and performs the backup, while the window handles folder selection,
 * confirmations and messages. SelectFolder stores a folder only if the user confirms the browser,
 * the folder is writable and, on a fixed local drive, the user accepts a warning. Each backup
 * button calls Sichern with its SicherungTyp. Sichern runs the backup under a wait cursor and
 * closes the window afterwards, whether the backup succeeded or failed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Backup;
using Lib.Enums;
using Lib.Helpers;
using WpfElements;
using MessageBox = WpfElements.MessageBoxEx;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgBackup
    /// </summary>
    public partial class DlgBackup
    {
        /// <summary>
        /// Static entry point that opens the dialog modally over owner.
        /// </summary>
        public static void ShowDialog(Window owner)
        {
            DlgBackup dlg = new DlgBackup { Owner = owner };

            dlg.ShowDialog();
        }

        [NotNull]
        readonly DlgBackupViewModel _model;

        public DlgBackup()
        {
            Logger.Log("DlgBackup.Constructor()");
            {
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    InitializeComponent();

                    SourceInitialized += (sender, args) => { this.HideMinimizeAndMaximizeButtons(); };

                    _model = new DlgBackupViewModel();

                    DataContext = _model;
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        #region clicks

        private void BtnSicherungspfad_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectFolder();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            _model.Abbrechen = true;
            Close();
        }

        #endregion clicks

        void SelectFolder()
        {
            // The browser starts at the current backup folder and allows the user to create a new
            // folder.
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog
            {
                SelectedPath = _model.BackupVerzeichnis,
                Description = "Bitte wählen Sie ein Verzeichnis aus, in dem die Datensicherung abgespeichert werden soll.",
                ShowNewFolderButton = true
            };

            // WindowWrapper passes this WPF window as the owner that the WinForms dialog expects;
            // anything other than OK leaves the folder unchanged.
            if (folderBrowserDialog.ShowDialog(new WindowWrapper(this)) != System.Windows.Forms.DialogResult.OK) return;
            // An empty selection is ignored, the same as a cancel.
            if (string.IsNullOrEmpty(folderBrowserDialog.SelectedPath)) return;

            // check whether the selected directory is writable or not
            if (FileHelper.IsDirectoryWritable(folderBrowserDialog.SelectedPath, out var errorMessage))
            {
                // For a UNC path such as \\server\share the root starts with two backslashes, so
                // no DriveInfo is created and network shares skip the local-drive warning.
                string pathRoot = Path.GetPathRoot(folderBrowserDialog.SelectedPath);
                DriveInfo drive = pathRoot.StartsWith(@"\\") ? null : new DriveInfo(pathRoot);

                // Only fixed drives trigger the warning, and other drive types are accepted
                // without it. Answering anything but Yes keeps the previous folder.
                if (drive != null && drive.DriveType == DriveType.Fixed)
                {
                    var ergebnis = MessageBox.Show(this, _model.LokaleSicherungPfadMessage, Title, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    if (ergebnis != MessageBoxResult.Yes) return;
                }

                _model.BackupVerzeichnis = folderBrowserDialog.SelectedPath;
            }
            else
            {
                // Shows the error message from the writability check; the previous folder stays
                // selected.
                MessageBox.Show(this, $"{errorMessage}\n\nBitte wählen Sie ein anderes Verzeichnis aus.", Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region button clicks

        private void BtnDatenbank_OnClick(object sender, RoutedEventArgs e)
        {
            Sichern(SicherungTyp.EinzelneDatenbank);
        }

        /// <summary>
        /// On success shows a confirmation, and on failure shows the exception. In both cases the
        /// finally block restores the cursor, undoes the log indent and closes the window, so one
        /// opening of the dialog runs at most one backup.
        /// </summary>
        void Sichern(SicherungTyp sicherungTyp)
        {
            Logger.Log("DlgBackup.Sichern()");
            // The log indent is raised here and lowered in finally, so log nesting stays balanced
            // even when the backup throws.
            Logger.IndentLevel++;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                _model.Sichern(sicherungTyp);
                // This message appears while the wait cursor is still set; the cursor is reset
                // only in finally.
                MessageBox.Show(this, "Datensicherung erfolgreich abgeschlossen.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                Logger.IndentLevel--;
                Logger.Log("DlgBackup.Sichern()-finisch");
                Close();
            }
        }

        private void BtnAlleDatenbanken_OnClick(object sender, RoutedEventArgs e)
        {
            Sichern(SicherungTyp.AlleDatenbanken);
        }

        private void BtnDatenbankenUndDokumente_OnClick(object sender, RoutedEventArgs e)
        {
            Sichern(SicherungTyp.AlleDatenbankenUndDokumente);
        }

        private void BtnDokumente_OnClick(object sender, RoutedEventArgs e)
        {
            Sichern(SicherungTyp.Dokumente);
        }

        #endregion button clicks

        #region help

        void ShowHelp()
        {
            Hilfe.Show(HilfeId.BackupCreate);
        }

        #endregion help

        private void DlgBackup_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key != Key.F1) return;

            e.Handled = true;
            ShowHelp();
        }

        void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBox.ShowException(this, ex, header);
        }
    }
}
