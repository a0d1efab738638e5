/*
 * Hosts a modal dialog for editing Vorgangsarten and their Aktivitäten, and passes each user
 * action to a DlgVorgangsartenViewModel that is bound as DataContext. Each button handler calls
 * one view model method inside a try block and shows any exception in a message box titled after
 * the action, so a failed step leaves the dialog open. Questions the view model raises through
 * FrageMessage are answered here with a Yes/No/Cancel box. Data is saved either through OK or,
 * when the view model reports changes, through a prompt while the window closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.Model;
using Lib.ViewModels;
using Lib.ViewModels.Vorgänge;
using WpfControls.Elements;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaktionslogik für DlgVorgangsarten.xaml
    /// </summary>
    public partial class DlgVorgangsarten
    {
        /// <summary>
        /// Created once in the constructor and used by every handler; its DataChanged and Speichern
        /// decide whether closing prompts and what gets saved.
        /// </summary>
        [NotNull] private readonly DlgVorgangsartenViewModel _model;

        /// <summary>
        /// Zeigt den Dialog an
        /// </summary>
        /// <param name="owner">Eigentümer des Dialogs</param>
        public static void ShowMe([NotNull] Window owner)
        {
            // Owner is set before ShowDialog so the modal dialog belongs to the calling window;
            // ShowDialog blocks until the dialog is closed.
            var dlg = new DlgVorgangsarten { Owner = owner };
            dlg.ShowDialog();
        }

        /// <summary>
        /// Erzeugt eine neue Instanz von DlgVorgangsart
        /// </summary>
        public DlgVorgangsarten()
        {
            try
            {
                // The wait cursor covers creating the view model, and the finally block resets it
                // even when construction throws.
                Mouse.OverrideCursor = Cursors.Wait;
                this.InitializeComponent();

                // Deferred to SourceInitialized because the native window handle only exists from
                // that point on.
                this.SourceInitialized += (sender, args) => WindowExtensions.HideMinimizeAndMaximizeButtons(this);

                _model = new DlgVorgangsartenViewModel();
                // Lets the view model put questions to the user, with the answer passed back
                // through the event arguments.
                _model.FrageMessage += Model_FrageMessage;
                this.DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Model_FrageMessage(object sender, [NotNull] FrageEventArgs e)
        {
            // The MessageBoxResult is cast to int and written into the event arguments, so the
            // view model that raised the event can read Yes, No or Cancel once the handler
            // returns.
            var result = MessageBoxEx.Show(this, e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            e.IntResult = (int) result;
        }

        private void AddItem(object sender, [NotNull] RoutedEventArgs e)
        {
            try
            {
                // The view model creates the new entry and returns it, so the grid can open that
                // row for editing straight away.
                var vorgangsart = _model.AddItem();
                DataGrid.SetEditMode(vorgangsart);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Vorgangsart hinzufügen");
            }
        }

        private void BtnAddAktivität_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var aktivität = _model.AddAktivität();
                DataGridAktivitäten.SetEditMode(aktivität);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Aktivität hinzufügen");
            }
        }

        private void DeleteItem(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selection in the view model, the grid's active row is used instead, but
                // only if it is a VorgangsartViewModel; otherwise DeleteItem runs with no
                // selection.
                if (_model.Vorgangsart == null)
                {
                    if (DataGrid.ActiveDataItem != null)
                    {
                        if (DataGrid.ActiveDataItem is VorgangsartViewModel zahlungsart)
                        {
                            _model.Vorgangsart = zahlungsart;
                        }
                    }
                }

                _model.DeleteItem();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Vorgangsart löschen");
            }
        }

        private void BtnDeleteAktivität_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.DeleteAktivität();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Aktivität löschen");
            }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            // The dialog closes only after a successful save; on failure the error has already
            // been shown and the user can correct the data. Close raises Closing, which checks for
            // changes again.
            if (DatenSpeichern())
            {
                this.Close();
            }
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private bool DatenSpeichern()
        {
            var ok = false;
            try
            {
                // Any exception from saving is shown and becomes false, so callers only need the
                // return value.
                _model.Speichern();
                ok = true;
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }

            return ok;
        }

        private void DlgVorgangsarten_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // The user is asked only when there are unsaved changes. No closes without saving;
                // Yes saves, and a failed save sets Cancel so the window stays open with the
                // edits.
                if (_model.DataChanged())
                {
                    var msg = "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
                    if (MessageBoxEx.Show(this, msg, "Vorgangsarten speichern", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        e.Cancel = !DatenSpeichern();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void BtnAktivitätUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.MoveAktivitätUp();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnAktivitätDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.MoveAktivitätDown();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.Vorgangsarten);
        }

        private void DlgVorgangsarten_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            // F1 opens the Vorgangsarten help, and marking the event handled stops the key from
            // being processed further.
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }
    }
}
