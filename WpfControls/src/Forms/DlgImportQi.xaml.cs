/*
 * Hosts an import wizard whose steps and import work live in DlgImportQiViewModel. The window
 * forwards Back and Next clicks, lets the user pick a folder and reacts to the model's two import
 * events. ImportDurchführen shows the window modally and reports whether the model raised
 * ÜbernahmeBeendet, which sets _ok and closes the window. Every close, whether from that event or
 * from Cancel, passes the Closing handler. That handler reopens the database held by
 * DatabaseFactory.DatabaseKonstant if it was disposed or closed, and keeps the window open when
 * reopening fails. Event handlers are attached in the constructor and detached once the window has
 * closed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.ViewModels;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaktionslogik für DlgImportQi.xaml
    /// </summary>
    public partial class DlgImportQi : Window
    {
        /// <summary>
        /// Blocks until the window closes. The result is true only when the model signalled that
        /// the import finished, and false after Cancel or any other close.
        /// </summary>
        public static bool ImportDurchführen(Window owner)
        {
            DlgImportQi dlg = new DlgImportQi { Owner = owner };
            dlg.ShowDialog();
            return dlg._ok;
        }

        [NotNull]
        private readonly DlgImportQiViewModel _model;
        private bool _ok;

        public DlgImportQi()
        {
            try
            {
                // The wait cursor covers creation of the window and the view model. The finally
                // block restores the normal cursor even when construction throws.
                Mouse.OverrideCursor = Cursors.Wait;

                InitializeComponent();

                WindowBehavior.SetHideCloseButton(this, true);
                _model = new DlgImportQiViewModel();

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
            _model.ÜbernahmeGestartet += Model_ÜbernahmeGestartet;
            _model.ÜbernahmeBeendet += Model_ÜbernahmeBeendet;
        }

        private void RemoveEvents()
        {
            _model.ÜbernahmeGestartet -= Model_ÜbernahmeGestartet;
            _model.ÜbernahmeBeendet -= Model_ÜbernahmeBeendet;
        }

        /// <summary>
        /// Sets the result flag before Close, so it is already true when ImportDurchführen reads it
        /// after ShowDialog returns.
        /// </summary>
        private void Model_ÜbernahmeBeendet(object sender, EventArgs e)
        {
            _ok = true;
            // ReSharper disable once PossibleNullReferenceException
            Close();
        }

        /// <summary>
        /// Leaves the wait cursor on during the import. The finally block of BtnWeiter_OnClick
        /// clears it again once Weiter returns.
        /// </summary>
        private void Model_ÜbernahmeGestartet(object sender, EventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        private void BtnZurück_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.Zurück();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnWeiter_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.Weiter();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            string meldung = "Möchten Sie den Assistenten wirklich abbrechen?";
            MessageBoxResult res = MessageBoxEx.Show(this, meldung, Title,
                MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (res == MessageBoxResult.Yes)
            {
                // Close ruft Closing- und Closed-Event auf. 
                Close();
            }
        }

        private void BtnPathAuswahl(object sender, RoutedEventArgs e)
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

        private void SelectFolder()
        {
            // Starts the Windows Forms folder browser at the model's current path. An empty
            // selection is ignored, so the model keeps its previous path.
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Bitte wählen Sie das Programmverzeichnis der QuickImmobilie (ab 2011) - Installation aus.",
                SelectedPath = _model.SelectedPath
            };

            // this: Auswahldialog ist modal zu diesem Fenster!

            if (folderBrowserDialog.ShowDialog(new WindowWrapper(this)) == System.Windows.Forms.DialogResult.OK)
            {
                if (!string.IsNullOrEmpty(folderBrowserDialog.SelectedPath))
                {
                    _model.SelectedPath = folderBrowserDialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// If reopening the database fails, the error is shown and the close is cancelled. The
        /// wizard then stays open, even after the import finished or the user confirmed Cancel.
        /// </summary>
        private void DlgImportQi_OnClosing(object sender, [NotNull] CancelEventArgs e)
        {
            try
            {
                Database quickie = DatabaseFactory.DatabaseKonstant;
                if (quickie == null) throw new NullReferenceException("DatabaseFactory.DatabaseKonstant");

                // ReSharper disable once RedundantCheckBeforeAssignment
                if ((quickie.IsDisposed) || (quickie.IsClosed()))
                // ReSharper restore RedundantCheckBeforeAssignment
                {
                    DatabaseFactory.ChangeDatabase(quickie.PathToDatabase);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Detaching here, after the window has closed, means later model events no longer reach
        /// this window.
        /// </summary>
        private void DlgImportQi_OnClosed(object sender, EventArgs e)
        {
            RemoveEvents();
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.AssistentImportQi);
        }

        private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }

      #region Helper

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

      #endregion
    }
}
