/*
 * Shows a modal dialog for editing the list of Buchungsziel rows, with a view model nested inside
 * the dialog class. The view model loads the rows sorted from the database, tracks additions,
 * edits and deletions through each row's EditState plus a separate list of removed rows, and
 * writes them all in one UpdateTrans call. The dialog's buttons call into the view model and show
 * any exception in a message box. When the dialog closes with unsaved changes, the user is asked
 * whether to save, and a failed save keeps the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WpfControls.Elements;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfElements;
// ReSharper disable UseStringInterpolation

namespace WpfControls.Forms
{
    public partial class DlgBuchungsziele
    {
        /// <summary>
        /// Created once in the constructor and also used as the DataContext, so the grid bindings
        /// and the button handlers work on the same rows.
        /// </summary>
        private readonly MyViewModel _model;
        
        public static void ShowMe(Window owner)
        {
            // Setting Owner ties the dialog to the calling window, and ShowDialog blocks until the
            // dialog is closed.
            var dialog = new DlgBuchungsziele { Owner = owner  };
            dialog.ShowDialog();
        }

        public DlgBuchungsziele()
        {
            try
            {
                // The view model constructor reads the rows from the database, so the wait cursor
                // stays on until construction ends; the finally block resets it even if loading
                // throws.
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                // Runs once the window's native source exists, so the extension method can change
                // the title bar buttons.
                SourceInitialized += (sender, args) => { this.HideMinimizeAndMaximizeButtons(); };
 
                _model = new MyViewModel();
                // Questions raised by the view model, such as the delete confirmation, are
                // answered through this handler.
                _model.FrageMessage += Model_FrageMessage;

                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Model_FrageMessage(object sender, FrageEventArgs e)
        {
            // The chosen button comes back to the view model as an int in e.IntResult, so Yes, No
            // and Cancel can be told apart.
            var x = MessageBoxEx.Show(this, e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            e.IntResult = (int)x;
        }

        private void AddItem(object sender, RoutedEventArgs e)
        {
            try
            {
                var model = _model.AddItem();
                // The new row is put into edit mode in the grid at once, so the user can type its
                // text straight away.
                DataGrid.SetEditMode(model);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Anrede hinzufügen");
            }
        }

        private void DeleteItem(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the view model has no selected row, the grid's active row is used instead; if
                // neither exists, DeleteItem throws the message asking the user to pick a row.
                if (_model.Buchungsziel == null)
                {
                    if (DataGrid.ActiveDataItem != null)
                    {
                        if (DataGrid.ActiveDataItem is Buchungsziel model)
                        {
                            _model.Buchungsziel = model;
                        }
                    }
                }

                _model.DeleteItem();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Anrede löschen");
            }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Closing only after a successful save means a validation or database error leaves the
            // dialog open with the entered data.
            if (DatenSpeichern())
            {
                Close();
            }
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Turns any exception from saving into a message box and returns false, so callers can
        /// decide whether closing may go on.
        /// </summary>
        private bool DatenSpeichern()
        {
            var success = false;

            try
            {
                _model.Speichern();
                success = true;
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }

            return success;
        }

        private void DlgBuchungsziele_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // The check also runs after the OK button has already saved, because Close raises
                // this event again.
                if (_model.DataChanged())
                {
                    var text = "Daten in diesem Formular wurden geändert. " +
                               "Möchten Sie die Daten speichern?";

                    if (MessageBoxEx.Show(this, text, "Daten speichern", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // Answering No closes without saving; answering Yes closes only if the
                        // save succeeds.
                        e.Cancel = !DatenSpeichern();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
                // Any error during the check or the save keeps the window open, so no changes are
                // lost silently.
                e.Cancel = true;
            }
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.Buchungsziele);
        }

        private void DlgBuchungsziele_OnKeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens the help page and marks the key as handled, so no other handler acts on it.
            if (e.Key == Key.F1)
            {
                ShowHelp();
                e.Handled = true;
            }
        }

        #region My Viewmodel
        /// <summary>
        /// Holds the editable rows and the current selection, checks whether a row can be deleted,
        /// and saves every change in one call to the manager.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {
            private readonly Database _database;
            /// <summary>
            /// Deleted rows that already exist in the database are kept here after they leave the
            /// grid, because only they carry the Deleted state that the save must send.
            /// </summary>
            private readonly List<Buchungsziel> _removedList;
            private ObservableCollection<Buchungsziel> _buchungsziele;
            private Buchungsziel _buchungsziel;

            public MyViewModel()
            {
                _database = Global.Database;                
                _removedList = new List<Buchungsziel>();
                // Loading in the constructor makes sure Buchungsziele is set before AddItem or
                // GetChangeList use it.
                FillGrid();
            }

            #region Properties
            public ObservableCollection<Buchungsziel> Buchungsziele
            {
                get => _buchungsziele;
                set
                {
                    if (Equals(value, _buchungsziele)) return;
                    _buchungsziele = value;
                    OnPropertyChanged(nameof(Buchungsziele));
                }
            }

            public Buchungsziel Buchungsziel
            {
                get => _buchungsziel;
                set
                {
                    if (Equals(value, _buchungsziel)) return;
                    _buchungsziel = value;
                    OnPropertyChanged(nameof(Buchungsziel));
                }
            }
            #endregion

            #region public Methods

            public Buchungsziel AddItem()
            {
                var model = new Buchungsziel();

                // The new row object is created before this check, but it is only added and
                // selected if the collection exists.
                if (Buchungsziele == null) throw new NullReferenceException(nameof(Buchungsziele));

                Buchungsziele.Add(model);
                Buchungsziel = model;

                return model;
            }

            public void DeleteItem()
            {
                if (Buchungsziel == null)
                {
                    throw new ApplicationException("Wählen Sie bitte eine Zeile zum Löschen!");
                }

                // IstLöschbar throws with the reason instead of returning false, so a blocked row
                // shows that reason to the user.
                if (IstLöschbar(Buchungsziel))
                {
                    if (AntwortIstPositiv("Soll die Zeile '" + Buchungsziel.Bezeichnung + "' wirklich gelöscht werden?", "Löschen"))
                    {
                        // A row added in this session has never been stored, so removing it from
                        // the grid is enough; only stored rows are marked Deleted and remembered
                        // for the save.
                        if (Buchungsziel.EditState != EditState.New)
                        {
                            Buchungsziel.EditState = EditState.Deleted;
                            _removedList.Add(Buchungsziel);
                        }

                        Buchungsziele.Remove(Buchungsziel);
                    }
                }                
            }

            public bool DataChanged()
            {
                // For example, one deleted row, one new row and one edited row give a change list
                // of 3, so this returns true.
                var changeList = GetChangeList();
                return changeList.Count > 0;
            }
            
            public void Speichern()
            {
                var changeList = GetChangeList();

                if (changeList.Count > 0)
                {
                    // DataOk either returns true or throws, so invalid data stops the save with a
                    // message and writes nothing.
                    if (DataOk())
                    {
                        var m = new BuchungszieleManager(_database);
                        m.UpdateTrans(changeList);                        
                        // After the transaction the removed rows are cleared and the grid is
                        // loaded again from the database, so the next change list starts empty.
                        _removedList.Clear();
                        FillGrid();
                    }
                }
            }
            #endregion

            #region private Methods
            private void FillGrid()
            {
                var list = new BuchungszieleManager(_database).SelectSortiert();
                Buchungsziele = new ObservableCollection<Buchungsziel>(list);
            }

            private bool IstLöschbar(Buchungsziel buchungsziel)
            {
                var m = new BuchungenManager(_database);
                // A row already used by any booking must not be deleted.
                var gefundeneBuchungen = m.BuchungenMitBuchungszielExistieren(buchungsziel.Id);

                if (gefundeneBuchungen)
                {
                    const string msg = "Die Zeile kann nicht gelöscht werden, da sie bereits mindestens einer Buchung zugeordnet wurde.";
                    throw new ApplicationException(msg);                    
                }

                var m2 = new OffenepostenManager(_database);
                // A row used by any open item is blocked as well, even if no booking uses it.
                var liste = m2.SelectByBuchungsziel(buchungsziel.Id);

                if (liste.Count > 0)
                {
                    const string msg2 = "Die Zeile kann nicht gelöscht werden, da sie bereits mindestens einem Offenen-Posten zugeordnet wurde.";
                    throw new ApplicationException(msg2);                    
                }

                return true;
            }

            private List<Buchungsziel> GetChangeList()
            {
                if (Buchungsziele == null) throw new NullReferenceException(nameof(Buchungsziele));

                var list = new List<Buchungsziel>();
                list.AddRange(_removedList);
                // New and edited rows are found by EditState, and ToList takes a copy so the
                // search works on a snapshot of the collection.
                list.AddRange(Buchungsziele.ToList().FindAll(x => x.EditState != EditState.Unchanged));
                return list;
            }

            private bool DataOk()
            {
                var liste = Buchungsziele.ToList();

                // The check uses x?.Bezeichnung, so a null entry in the list also counts as an
                // empty name.
                if (liste.Exists(x => string.IsNullOrWhiteSpace(x?.Bezeichnung)))
                {
                    throw new ApplicationException("Zeilen dürfen nicht leere Bezeichnungen haben!");
                }

                var bezeichnungen = liste.Where(x => x != null).Select(x => x.Bezeichnung).Distinct();

                // Duplicates are found by comparing counts: the names Miete, Miete and Strom give
                // 2 distinct values for 3 rows, so the save is refused. The default string
                // comparison is case-sensitive, so Miete and miete count as different.
                if (bezeichnungen.Count() < liste.Count)
                {
                    throw new ApplicationException("Alle Bezeichnungen müssen sich unterscheiden!");
                }

                return true;
            }            
            #endregion
        } 
        #endregion


    }
}
