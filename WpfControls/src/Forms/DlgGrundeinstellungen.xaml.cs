/*
 * Runs the modal options dialog around a GrundeinstellungenViewModel, which the constructor
 * creates and sets as DataContext. Edits live in the model until OK calls Save, while Cancel
 * closes without calling it. The backup-path button opens a folder picker, warns when the chosen
 * folder is on a local fixed disk and writes the path into the model. F1 and the help button open
 * the help topic the model supplies, and errors from OK or the picker appear in a message box
 * headed "Optionen".
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels.dlgOptionen;
using WpfElements;

namespace WpfControls.Forms
{
    #region public partial class DlgGrundeinstellungen : Window
    public partial class DlgGrundeinstellungen : Window
    {
        #region public static void ShowMe(Window owner)
        /// <summary>
        /// Blocks until the dialog closes and returns nothing, so a caller cannot tell whether OK
        /// or Cancel ended it.
        /// </summary>
        public static void ShowMe(Window owner)
        {
            var dlg = new DlgGrundeinstellungen { Owner = owner};
            dlg.ShowDialog();
        }
        #endregion

        #region private readonly GrundeinstellungenViewModel _model;
        [NotNull]
        private readonly GrundeinstellungenViewModel _model;
        #endregion

        #region public DlgGrundeinstellungen()
        public DlgGrundeinstellungen()
        {
            try
            {
                // The wait cursor covers the XAML load and model creation, and finally clears it
                // even if either throws.
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();

                // The minimize and maximize buttons can only be hidden once the native window
                // handle exists, which happens at SourceInitialized.
                SourceInitialized += (sender, args) => { this.HideMinimizeAndMaximizeButtons(); };


                // Created before DataContext is assigned, so the first binding pass already sees
                // the loaded settings.
                _model = new GrundeinstellungenViewModel();
                DataContext = _model;

            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        #endregion

        #region private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // If Save throws, the error is shown and the dialog stays open, so nothing entered
                // is lost.
                _model.Save();
                Close();
            }
            catch(Exception ex)
            {
                ShowException(ex, "Optionen");
            }
        }
        #endregion

        #region private void BtnSicherungspfad_OnClick(object sender, RoutedEventArgs e)
        private void BtnSicherungspfad_OnClick(object sender, RoutedEventArgs e)
        {
            // Errors from the picker or the drive check are shown under the "Optionen" header
            // instead of ending the dialog.
            try{ SicherungPfad(); }catch(Exception ex){ShowException(ex, "Optionen");}
        }
        #endregion

        #region private void SicherungPfad()
        private void SicherungPfad()
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog
                      {
                          Description = "Bitte wählen Sie den Pfad aus, an dem Sie ihre Datensicherung speichern möchten.",
                          ShowNewFolderButton = true
                      };

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // This throw is caught in BtnSicherungspfad_OnClick and shown there, so the dialog
                // stays open.
                if (dlg.SelectedPath == null) throw new NullReferenceException(nameof(dlg.SelectedPath));

                // Reduces the chosen folder to its drive root, e.g. "D:\Daten\Sicherung" becomes
                // "D:\", to ask for the drive type.
                var root = Directory.GetDirectoryRoot(dlg.SelectedPath);
                // UNC paths have no drive letter, so no DriveInfo is built for them and info stays
                // null, which skips the warning. For example "\\srv\daten\sich" gives the root
                // "\\srv\daten" and is taken without asking.
                var info = root.StartsWith(@"\\") ? null : new DriveInfo(root);
                // Only fixed disks trigger the warning. Removable and network drives are accepted
                // without asking.
                if (info != null && info.DriveType == DriveType.Fixed)
                {
                    var txt = "Ihr Sicherungspfad befindet sich auf einer lokalen Festplatte!\n" +
                              "Bitte beachten Sie, dass bei einem möglichen Defekt dieses Datenträgers\n" +
                              "der Zugriff auf das Sicherungsarchiv ebenfalls nicht mehr möglich ist.\nWir raten zur Verwendung von externen Sicherungsdatenträgern (z.B. USB-Sticks).\n\n" +
                              "Möchten Sie Ihre Sicherung dennoch auf den eingestellten Pfad vornehmen?";

                    // Yes falls through to the assignment below, just as if the disk had not been
                    // fixed.
                    var result = MessageBoxEx.Show(this, txt, "Optionen", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    // Answering No leaves the previous backup path unchanged.
                    if (result == MessageBoxResult.No) return;
                }

                // Written to the view model only. The OK button then calls Save.
                _model.Systemdata.BackupPath = dlg.SelectedPath;
            }
        }
        #endregion
        #region private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
        #endregion

        #region private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Any edits made in the dialog are not saved, because Save is only called from
            // BtnOk_OnClick.
            Close();
        }
        #endregion

        #region private void BtnHilfe_OnClick(object sender, RoutedEventArgs e)
        private void BtnHilfe_OnClick(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }
        #endregion

        #region private void ShowHelp()
        private void ShowHelp()
        {
            // The help topic comes from the view model rather than being fixed like in the other
            // dialogs.
            Hilfe.Show(_model.GetHilfeId());
        }
        #endregion

        #region private void DlgGrundeinstellungen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        private void DlgGrundeinstellungen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marking F1 as handled stops it from also reaching handlers further up.
                e.Handled = true;
                ShowHelp();
            }
        }
        #endregion

        #region private void ShowException(Exception ex, string header = "Optionen")
        private void ShowException(Exception ex, string header = "Optionen")
        {
            // Passing this window as owner keeps the error box above the dialog.
            MessageBoxEx.ShowException(this, ex, header);
        }
        #endregion
    }
    #endregion
}
