/*
 * A modal WPF dialog that shows Verbrauchseinheit records in a grid and lets the user add, delete,
 * edit and save them. It is backed by the nested MyViewModel, which loads the rows through
 * VerbrauchseinheitenManager and is bound as the window's DataContext. The window passes the
 * model's question and error events on to message boxes. Button handlers call into the model,
 * which changes the bound ObservableCollection and keeps deleted stored rows in a separate list.
 * Saving, from OK or from answering Yes on close, gathers rows whose EditState is not Unchanged
 * plus the deleted ones, validates names, writes them through the manager, and reloads. Closing
 * asks about pending changes and cancels the close if saving fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfControls.Elements;
using WpfElements;

namespace WpfControls.Forms
{
    public partial class DlgVerbrauchseinheiten : BaseWindow
    {

        #region Statische Methoden

        /// <summary>
        /// Hier wird das Fenster angezeigt
        /// </summary>
        /// <param name="owner"></param>
        public static void ShowMe(Window owner)
        {
            // A new dialog is built on each call, with the caller set as its owner window.
            var dlg = new DlgVerbrauchseinheiten
            {
                Owner = owner
            };
            // ShowDialog blocks until the dialog closes; its result is ignored because saving
            // happens inside the dialog.
            dlg.ShowDialog();
        }

        #endregion

        /// <summary>
        /// Created once in the constructor; every handler works through it, and it is also the
        /// DataContext.
        /// </summary>
        private readonly MyViewModel _model;

        #region Konstruktoren

        public DlgVerbrauchseinheiten()
        {
            try
            {
                // The wait cursor covers InitializeComponent and the view model constructor, which
                // reads all rows from the database; the finally block resets it even when loading
                // throws.
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                // Hooked to SourceInitialized, which is raised once the window's native handle
                // exists, rather than run directly in the constructor.
                SourceInitialized += (sender, args) => { this.HideMinimizeAndMaximizeButtons(); };

                _model = new MyViewModel();
                // These two handlers let the view model report errors and ask Yes/No/Cancel
                // questions through this window's message boxes.
                _model.ExceptionPassiert += _model_ExceptionPassiert;
                _model.FrageMessage += _model_FrageMessage;
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Hier wird der FrageMessage ausgelöst
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _model_FrageMessage(object sender, FrageEventArgs e)
        {
            // The answer is written back into the event args as an int, so the code that raised
            // the event can read it once the handler returns.
            var res = WpfElements.MessageBoxEx.Show(this, e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.None);
            e.IntResult = (int)res;
        }

        /// <summary>
        /// Hier wird bei einem Exceptionfehler im Fenster der Fehler angezeigt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _model_ExceptionPassiert(object sender, ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        #endregion



        /// <summary>
        /// Hier wird ein Item hinzugefügt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddItem(object sender, RoutedEventArgs e)
        {
            try
            {
                // The model appends a new row and makes it the selected row; the returned row is
                // handed to the grid's SetEditMode.
                var verbrauchseinheiten = _model.AddItem();
                MyDataGrid.SetEditMode(verbrauchseinheiten);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Verbrauchseinheit hinzufügen");
            }
        }

        /// <summary>
        /// Hier wird das aktuelle Item gelöscht
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteItem(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the model has no selected row, the grid's active item is used, but only when
                // it is a Verbrauchseinheit. Otherwise DeleteItem throws its "select a row"
                // message, which the catch block shows.
                if (_model.Verbrauchseinheit == null)
                {
                    if (MyDataGrid.ActiveDataItem != null)
                    {
                        if (MyDataGrid.ActiveDataItem is Lib.Model.Verbrauchseinheit verbrauchseinheit)
                        {
                            _model.Verbrauchseinheit = verbrauchseinheit;
                        }
                    }
                }

                _model.DeleteItem();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Verbrauchseinheit löschen");
            }
        }

        #region Button Ok

        /// <summary>
        /// Hier wird auf einen Button Ok geklickt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            // The dialog closes only when saving did not throw; otherwise the error is shown and
            // the dialog stays open with the edits intact.
            if (DatenSpeichern())
            {
                Close();
            }
        }

        /// <summary>
        /// Hier werden die Daten gespeichert
        /// </summary>
        private bool DatenSpeichern()
        {
            // Stays false when Speichern throws. Speichern also returns normally when there is
            // nothing to save, so true means "nothing left unsaved", not "something was written".
            var returnValue = false;

            try
            {
                _model.Speichern();
                returnValue = true;
            }
            catch (Exception e)
            {
                ShowException(e);
            }

            return returnValue;
        }

        #endregion

        #region Button Cancel

        /// <summary>
        /// Hier wird auf den Button Cancel geklickt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // No save here; Close raises the window's Closing event.
            Close();
        }

        #endregion

        #region Fenster Closing

        private void DlgVerbrauchseinheiten_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                //Prüfen, ob es ungespeicherte Änderungen gibt
                if (_model.DataChanged())
                {
                    var message = "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
                    // Only Yes or No is offered; No closes the window and drops the pending edits.
                    if (MessageBoxEx.Show(this, message, "Verbrauchseinheiten speichern", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // On Yes, a failed save cancels the close, so the user can correct, for
                        // example, a duplicate name without losing the rest.
                        e.Cancel = !DatenSpeichern();
                    }
                }
            }
            catch (Exception exception)
            {
                ShowException(exception);
                // Any exception, for example from DataChanged when the collection is null, keeps
                // the window open.
                e.Cancel = true;
            }
        }

        #endregion

        /// <summary>
        /// Hier wird ein Fehler in einem MessageFenster angezeigt
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="header"></param>
        private void ShowException(Exception ex, string header = "Fehler")
        {
            // Every error in this window is shown through here, with "Fehler" as the default
            // header.
            WpfElements.MessageBoxEx.ShowException(this, ex, header);
        }

        #region Hilfe anzeigen

        /// <summary>
        /// Hier wird die Hilfe angezeigt
        /// </summary>
        private void ShowHelp()
        {
            try
            {
                Hilfe.Show(HilfeId.Verbrauchseinheiten);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }

        }

        private void DlgVerbrauchseinheiten_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marked handled before the help is shown, so F1 is not processed any further.
                e.Handled = true;
                ShowHelp();
            }
        }

        #endregion

        /// <summary>
        /// Alle Methoden und Funktionen für die Verbrauchseinheiten sind hier zentralisiert.
        /// Es werden sowohl die einzelnen Felder repräsentiert und an die WPF-Maske gebunden als auch die Manager benutzt, um Daten in der Datenbank zu bearbeiten.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {
            #region Fields

            /// <summary>
            /// Shared by the managers, which are created fresh for each operation.
            /// </summary>
            private readonly Database _database;
            /// <summary>
            /// Holds stored rows that were deleted from the grid. They are no longer in
            /// Verbrauchseinheiten, so GetChangedList adds them back for the update. The list is
            /// cleared only after a successful Update.
            /// </summary>
            private readonly List<Verbrauchseinheit> _removedList;
            private ObservableCollection<Verbrauchseinheit> _verbrauchseinheiten;
            private Verbrauchseinheit _verbrauchseinheit;

            #endregion

            #region Konstruktoren

            /// <summary>
            /// Hier wird die ViewModel Klasse aufgebaut
            /// </summary>
            public MyViewModel()
            {
                _database = Global.Database;
                _removedList = new List<Verbrauchseinheit>();
                // Loading here means the collection is set before the window binds to it.
                FillVerbrauchseinheiten();
            }

            #endregion

            #region Methoden

            #region AddItem

            /// <summary>
            /// Hier wird ein Item hinzugefügt
            /// </summary>
            public Verbrauchseinheit AddItem()
            {
                var verbrauchseinheit = new Verbrauchseinheit();
                Verbrauchseinheiten.Add(verbrauchseinheit);
                // Selecting the new row means a Delete that follows acts on it.
                Verbrauchseinheit = verbrauchseinheit;
                return verbrauchseinheit;
            }

            #endregion

            #region DeleteItem

            /// <summary>
            /// Hier wird eine Zeile gelöscht
            /// </summary>
            public void DeleteItem()
            {
                // The window catches this and shows it with the "Verbrauchseinheit löschen"
                // header.
                if (Verbrauchseinheit == null)
                {
                    throw new ApplicationException("Wählen Sie bitte eine Zeile zum Löschen!");
                }

                // IstLöschbar either returns true or throws; it never returns false, so a blocked
                // deletion always ends in a message.
                if (IstLöschbar(Verbrauchseinheit))
                {
                    if (AntwortIstPositiv($"Soll die Verbrauchseinheit '{Verbrauchseinheit.Bezeichnung}' wirklich gelöscht werden?", "Verbrauchseinheit löschen"))
                    {
                        // New rows were never stored and are just dropped from the collection. Any
                        // other row is marked Deleted and kept. Example: deleting a loaded
                        // Unchanged row sets it to Deleted, adds it to _removedList and removes it
                        // from the grid, and the next GetChangedList still returns it.
                        if (Verbrauchseinheit.EditState != EditState.New)
                        {
                            Verbrauchseinheit.EditState = EditState.Deleted;
                            _removedList.Add(Verbrauchseinheit);
                        }

                        Verbrauchseinheiten?.Remove(Verbrauchseinheit);
                    }
                }
            }

            #endregion

            #region Speichern

            /// <summary>
            /// Hier wird gespeichert
            /// </summary>
            public void Speichern()
            {
                var list = GetChangedList();

                // With no changes, nothing is validated or written.
                if (list.Count > 0)
                {
                    // DataOk throws instead of returning false, so invalid data leaves through an
                    // exception and _removedList is kept.
                    if (DataOk())
                    {
                        var mgr = new VerbrauchseinheitenManager(_database);
                        mgr.Update(list);
                        // Cleared only after Update returns; if Update throws, the pending
                        // deletions survive for another try.
                        _removedList.Clear();
                        // The reload replaces the collection with a new instance, which raises
                        // PropertyChanged so the grid rebinds.
                        FillVerbrauchseinheiten();
                    }
                }
            }

            #endregion

            #region DataChanged

            public bool DataChanged()
            {
                var list = GetChangedList();
                // True when any row has an EditState other than Unchanged or any deletion is
                // pending.
                return list.Count > 0;
            }

            #endregion

            #endregion

            #region Properties

            /// <summary>
            /// Hier wird eine Liste von Verbrauchseinheiten bereitgestellt
            /// </summary>
            public ObservableCollection<Verbrauchseinheit> Verbrauchseinheiten
            {
                get => _verbrauchseinheiten;
                set
                {
                    // Equals on the collection compares references, so only a new instance, as
                    // FillVerbrauchseinheiten always builds, raises the notification.
                    if (Equals(value, _verbrauchseinheiten)) return;
                    _verbrauchseinheiten = value;
                    OnPropertyChanged("Verbrauchseinheiten");
                }
            }

            /// <summary>
            /// Hier wird die ausgewählte Verbrauchseinheit zurückgegeben
            /// </summary>
            public Verbrauchseinheit Verbrauchseinheit
            {
                get => _verbrauchseinheit;
                set
                {
                    if (Equals(value, _verbrauchseinheit)) return;
                    _verbrauchseinheit = value;
                    OnPropertyChanged("Verbrauchseinheit");
                }
            }

            #endregion

            #region Daten-Logik

            /// <summary>
            /// Hier werden die Verbrauchseinheiten eingelesen
            /// </summary>
            private void FillVerbrauchseinheiten()
            {
                var mgr = new VerbrauchseinheitenManager(_database);
                var list = mgr.Select();
                // List.Sort uses the default comparer of Verbrauchseinheit, so the grid opens in
                // that order.
                list.Sort();
                Verbrauchseinheiten = new ObservableCollection<Verbrauchseinheit>(list);
            }

            /// <summary>
            /// Hier werden die Daten auf Richtigkeit geprüft
            /// </summary>
            private bool DataOk()
            {
                // The whole current collection is checked, not only changed rows, so one bad row
                // blocks saving any change. Deleted rows are no longer in it and do not count.
                var list = Verbrauchseinheiten.ToList();

                // Dürfen keine leeren Bezeichnungen haben
                if (list.Exists(x => string.IsNullOrWhiteSpace(x.Bezeichnung)))
                {
                    throw new ApplicationException("Verbrauchseinheiten dürfen nicht leere Bezeichnungen haben!");
                }

                // Dürfen keine gleichen Namen haben
                var lstBez = list.Where(x => x != null).Select(x => x.Bezeichnung).Distinct();
                // Distinct uses ordinal, case-sensitive string equality. Example: "kg", "l", "kg"
                // gives 2 distinct names against 3 rows and throws, while "kg" and "KG" both pass.
                if (lstBez.Count() < list.Count)
                {
                    throw new ApplicationException("Alle Bezeichnungen müssen sich unterscheiden!");
                }

                return true;
            }

            /// <summary>
            /// Hier wird die Liste von geänderten Verbrauchseinheiten zurückgegeben
            /// </summary>
            /// <returns></returns>
            private List<Verbrauchseinheit> GetChangedList()
            {
                // The closing handler catches this and keeps the window open.
                if (Verbrauchseinheiten == null) throw new NullReferenceException(nameof(Verbrauchseinheiten));
                // Any EditState other than Unchanged counts as a change; rows removed from the
                // grid come from _removedList instead.
                var list = Verbrauchseinheiten.ToList().FindAll(x => x.EditState != EditState.Unchanged);
                list.AddRange(_removedList);

                return list;
            }

            /// <summary>
            /// Hier wird geprüft, ob eine Verbrauchseinheiten gelöscht werden kann
            /// </summary>
            private bool IstLöschbar(Verbrauchseinheit verbrauchseinheit)
            {
                // New rows have nothing stored, so both checks are skipped.
                if (verbrauchseinheit.EditState != EditState.New)
                {
                    if (verbrauchseinheit.IstSystem)
                    {
                        var text = $"Die Verbrauchseinheit '{verbrauchseinheit.Bezeichnung}' ist eine System-Verbrauchseinheit und kann nicht gelöscht werden!";
                        throw new ApplicationException(text);
                    }

                    var mgr = new BrennstoffeManager(_database);
                    // Loads all Brennstoffe and filters them in memory by VerbrauchseinheitId; a
                    // single match is enough to block the deletion.
                    var listBrennstoffe = mgr.Select().FindAll(x => x.VerbrauchseinheitId == verbrauchseinheit.Id);

                    if (listBrennstoffe.Count > 0)
                    {
                        var text = $"Die Verbrauchseinheit '{verbrauchseinheit.Bezeichnung}' kann nicht gelöscht werden, da diese bereits mindestens einem Brennstof zugeordnet wurde. Bitte wählen Sie in den Brennstoffen eine andere Verbrauchseinheit aus und probieren Sie es dann erneut!";
                        throw new ApplicationException(text);
                    }
                }

                return true;
            }

            #endregion
        }
    }
}
