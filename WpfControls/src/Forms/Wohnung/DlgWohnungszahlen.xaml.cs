/*
 * Edits the per-flat figures of one type in a grid and saves them either on OK or, after a prompt,
 * when the window closes. The view model, created for one flat id and type, adds, deletes and
 * saves the rows. The window wires its buttons to the model, shows its errors, and answers its
 * yes/no/cancel questions through the FrageMessage event. Every close passes the Closing handler,
 * which offers to save changed data and cancels the close if that save fails. The model is
 * disposed when the window unloads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.ViewModels.wohnung;
using WpfControls.Elements;
using WpfElements;

namespace WpfControls.Forms.Wohnung
{
    public partial class DlgWohnungszahlen
    {
        [NotNull] private readonly DlgWohnungszahlenViewModel _model;

        public static void ShowMe(Window owner, int wohnungId, WohnungszahlTyp typ )
        {
            var dlg = new DlgWohnungszahlen(wohnungId, typ){Owner = owner};
            dlg.ShowDialog();
        }

        public DlgWohnungszahlen(int wohnungId, WohnungszahlTyp typ)
        {
            InitializeComponent();

            SourceInitialized += delegate { this.HideMinimizeAndMaximizeButtons(); };

            _model = new DlgWohnungszahlenViewModel(wohnungId, typ);
            _model.FrageMessage += Model_FrageMessage;
            DataContext = _model;
        }


        private void Model_FrageMessage(object sender, [NotNull] FrageEventArgs e)
        {
            var result = WpfElements.MessageBoxEx.Show(this, e.Message, e.Header, MessageBoxButton.YesNoCancel);
            // The question is answered synchronously: the MessageBoxResult is cast to its integer
            // value (Yes 6, No 7, Cancel 2) for the view model to read back after raising the
            // event.
            e.IntResult = (int)result;
        }


        /// <summary>
        /// Wraps saving so callers only get a success flag; errors are shown here and reported as
        /// false.
        /// </summary>
        private bool DatenSpeichern()
        {
            var result = false;

            try
            {
                _model.Speichern();
                result = true;
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }

            return result;
        }


        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.Löschen();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }


        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = _model.AddWohnungszahl();
                // Puts the new row into edit mode right away so the user can type into it.
                DataGrid.SetEditMode(item);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }


        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failed save keeps the dialog open; Close then triggers the Closing handler,
                // which checks again for unsaved changes.
                if (DatenSpeichern())
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }


        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void DlgPersonenzahlen_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Disposes the model when the window unloads.
            _model.Dispose();
        }


        private void DlgPersonenzahlen_OnClosing(object sender, [NotNull] System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Both OK and Cancel reach this check, since both call Close.
                var changesDone = _model.DataChanged();
                if (changesDone)
                {
                    var header = @"Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
                    var result = WpfElements.MessageBoxEx.Show(this, header, "Daten speichern", MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.Yes)
                    {
                        // Only a failed save cancels the close; answering No closes the window and
                        // discards the changes.
                        if (!DatenSpeichern())
                        {
                            e.Cancel = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error while checking is shown, but the close still goes ahead because
                // e.Cancel stays false.
                ShowException(ex);
            }
        }


        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.PersonenZahlen);
        }

        private void DlgPersonenzahlen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }


        private void ShowException(Exception ex, string header = "Fehler")
        {
            WpfElements.MessageBoxEx.ShowException(this, ex, header);
        }
    }
}
