/*
 * Lets the user pick a directory and returns its path. The view model carries the label text and
 * the current path. The browse button replaces that path only with a writable folder picked in a
 * Windows Forms folder browser. OK returns the current path only when it is not empty.
 * GetVerzeichnis reads Result after the modal dialog closes, and cancel or closing the window
 * leaves it null.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;
using Lib.Helpers;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms
{
	#region public partial class DlgSelectVerzeichnis : Window
	public partial class DlgSelectVerzeichnis : Window
    {
        #region public static string GetVerzeichnis(Window parent, string labelText, string defaultVerzeichnis)

        public static string GetVerzeichnis(Window parent, string labelText, string defaultVerzeichnis)
        {
            // Blocks until the window closes, and the return value is the accepted path or null.
            var dlg = new DlgSelectVerzeichnis(labelText, defaultVerzeichnis) { Owner = parent};
            dlg.ShowDialog();
            return dlg.Result;
        }

        #endregion
        [NotNull]
        private readonly SelectVerzeichnisViewModel _model;

        /// <summary>
        /// Public field read by GetVerzeichnis. It stays null unless OK accepted a non-empty path.
        /// </summary>
        public string Result;
        #region public DlgSelectVerzeichnis(string labelText, string defaultVerzeichnis)
        public DlgSelectVerzeichnis(string labelText, string defaultVerzeichnis)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();

                // Hiding the title bar buttons needs the native window, which exists only from
                // SourceInitialized on, so the call is deferred to that event.
                SourceInitialized += (sender, args) => { this.HideMinimizeAndMaximizeButtons(); };

                _model = new SelectVerzeichnisViewModel(labelText, defaultVerzeichnis);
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
                // Only an empty path is rejected here, and the write check takes place in the
                // browse handler.
                if (string.IsNullOrEmpty(_model.Verzeichnis))
                {
                    throw new ApplicationException("Wählen Sie ein Verzeichnis!");
                }

                Result = _model.Verzeichnis;
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        #endregion

        #region private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Result = null;
            Close();
        }
        #endregion

        #region private void BtnSicherungspfad_OnClick(object sender, RoutedEventArgs e)
        private void BtnSicherungspfad_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The browser opens on the current path and shows the label text as its
                // description.
                var dlg = new System.Windows.Forms.FolderBrowserDialog
                          {
                              SelectedPath = _model.Verzeichnis,
                              Description = _model.LabelText,
                              ShowNewFolderButton = true
                          };
                const System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.OK;

                // WindowWrapper passes this window as the owner of the Windows Forms dialog. Any
                // result other than OK leaves the path unchanged.
                if (dlg.ShowDialog(new WindowWrapper(this)) == result)
                {
                    if (!string.IsNullOrEmpty(dlg.SelectedPath))
                    {
                        // A folder that is not writable keeps the previous path and shows the
                        // helper's error text with a request to pick another directory.
                        if (FileHelper.IsDirectoryWritable(dlg.SelectedPath, out var errorMessage))
                        {
                            _model.Verzeichnis = dlg.SelectedPath;
                        }
                        else
                        {
                            MessageBoxEx.Show(this, $"{errorMessage}\n\nBitte wählen Sie ein anderes Verzeichnis aus.", Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                }
            }catch(Exception ex){ShowException(ex);}
        }
        #endregion

        #region private void ShowHelp()
        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.ReportVerwaltung);
        }
        #endregion

        #region private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }
        #endregion

        #region private void ShowException(Exception ex, string header = "Fehler")
        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
        #endregion
    }
    #endregion
}
