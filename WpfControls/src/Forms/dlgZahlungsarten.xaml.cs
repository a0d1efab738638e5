/*
 * Hosts a modal dialog for maintaining Zahlungsarten, with its own nested view model MyViewModel
 * that loads, edits and saves them through ZahlungsartenManager on Global.Database. Edits stay in
 * memory: rows in the grid carry an EditState, and deleted stored rows move to a separate removal
 * list. Speichern writes both sets in one Update call and then reloads the grid. The window
 * handlers call the view model inside try blocks and show exceptions as message boxes, so
 * validation and deletion rules reach the user as thrown ApplicationExceptions. Closing with
 * unsaved changes asks whether to save, and a failed save or an error keeps the window open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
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
    /// <summary>
    /// Interaktionslogik für dlgZahlungsarten.xaml
    /// </summary>
    public partial class DlgZahlungsarten
    {
        /// <summary>
        /// Created in the constructor and used by every handler; its DataChanged and Speichern
        /// decide whether closing prompts and what is written.
        /// </summary>
        [NotNull] private readonly MyViewModel _model;

        /// <summary>
        /// Zeigt den Dialog an
        /// </summary>
        /// <param name="owner">Eigentümer des Dialogs</param>
        public static void ShowMe([NotNull] Window owner)
        {
            var dlg = new DlgZahlungsarten { Owner = owner };
            dlg.ShowDialog();
        }

        /// <summary>
        /// Erzeugt eine neue Instanz von DlgZahlungsarten
        /// </summary>
        public DlgZahlungsarten()
        {
            try
            {
                // The wait cursor covers MyViewModel construction, which already loads the list
                // from the database; finally resets it.
                Mouse.OverrideCursor = Cursors.Wait;
                this.InitializeComponent();

                // Deferred to SourceInitialized because the native window handle only exists from
                // then on.
                this.SourceInitialized += (sender, args) => WindowExtensions.HideMinimizeAndMaximizeButtons(this);

                _model = new MyViewModel();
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
            // The answer is cast to int and handed back through the event arguments for the view
            // model to read.
            var result = MessageBoxEx.Show(this, e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            e.IntResult = (int) result;
        }

        private void AddItem(object sender, [NotNull] RoutedEventArgs e)
        {
            try
            {
                // AddItem also selects the new entry; returning it lets the grid open that row in
                // edit mode.
                var zahlungsart = _model.AddItem();
                DataGrid.SetEditMode(zahlungsart);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Zahlungsart hinzufügen");
            }
        }

        private void DeleteItem(object sender, RoutedEventArgs e)
        {
            try
            {
                // Falls back to the grid's active row when nothing is selected and that row is a
                // Zahlungsart. If neither gives an entry, DeleteItem throws an
                // ApplicationException, which is shown here.
                if (_model.Zahlungsart == null)
                {
                    if (DataGrid.ActiveDataItem != null)
                    {
                        if (DataGrid.ActiveDataItem is Zahlungsart zahlungsart)
                        {
                            _model.Zahlungsart = zahlungsart;
                        }
                    }
                }

                _model.DeleteItem();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Zahlungsart löschen");
            }
        }

        private void BtnOk_OnClick(object sender, [NotNull] RoutedEventArgs e)
        {
            // Close raises Closing, which runs the change check again.
            if (DatenSpeichern())
            {
                Close();
            }
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void DlgZahlungsarten_OnClosing(object sender, [NotNull] CancelEventArgs e)
        {
            try
            {
                if (_model.DataChanged())
                {
                    var msg = "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
                    // Yes saves and cancels the close if saving fails; No closes and drops the
                    // in-memory edits.
                    if (MessageBoxEx.Show(this, msg, "Zahlungsarten speichern", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        e.Cancel = !DatenSpeichern();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
                // An error while checking or asking also keeps the window open, so the edits are
                // not lost.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Turns any exception from Speichern, including the ApplicationException from DataOk, into
        /// a shown message and false.
        /// </summary>
        private bool DatenSpeichern()
        {
            var ok = false;
            try
            {
                _model.Speichern();
                ok = true;
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            return ok;
        }

        private void DlgZahlungsarten_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }

        private void ShowHelp()
        {
            // Errors from the help call are shown instead of leaving the key handler.
            try
            {
                Hilfe.Show(HilfeId.Zahlungsarten);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Holds the in-memory list of Zahlungsarten, the current selection and the pending
        /// deletions between loading and saving.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {
            private readonly Database _database;
            /// <summary>
            /// Deleted entries that already existed in the database. They are gone from
            /// Zahlungsarten but must still reach Update, and they are cleared only after a
            /// successful save.
            /// </summary>
            private readonly List<Zahlungsart> _removedList;
            private ObservableCollection<Zahlungsart> _zahlungsarten;
            private Zahlungsart _zahlungsart;

            public MyViewModel()
            {
                _database = Global.Database;
                _removedList = new List<Zahlungsart>();

                FillGrid();
            }

            /// <summary>
            /// FillGrid replaces the whole collection, so the setter raises PropertyChanged to
            /// rebind the grid; assigning the same instance does nothing.
            /// </summary>
            public ObservableCollection<Zahlungsart> Zahlungsarten
            {
                get => _zahlungsarten;
                set
                {
                    if (Equals(value, _zahlungsarten)) return;
                    _zahlungsarten = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// The current selection; DeleteItem acts on it and AddItem sets it to the new entry.
            /// </summary>
            public Zahlungsart Zahlungsart
            {
                get => _zahlungsart;
                set
                {
                    if (Equals(value, _zahlungsart)) return;
                    _zahlungsart = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Fügt ein neue Zahlungsart hinzu
            /// </summary>
            /// <returns>Die hinzugefügte Zahlungsart</returns>
            public Zahlungsart AddItem()
            {
                // The new object is added to the bound collection and selected. GetChangList picks
                // it up only if its EditState is not Unchanged.
                var newZahlungsart = new Zahlungsart();
                Zahlungsarten.Add(newZahlungsart);
                Zahlungsart = newZahlungsart;

                return newZahlungsart;
            }

            /// <summary>
            /// Löscht die aktuelle ausgewählte Zahlungsart
            /// </summary>
            /// <exception cref="ApplicationException">Wenn die Zahlungsart nicht ausgewählt wurde, wird eine ApplicationException geworfen</exception>
            public void DeleteItem()
            {
                if (Zahlungsart == null)
                {
                    throw new ApplicationException("Wählen Sie bitte eine Zahlungsart zum Löschen!");
                }

                // IstLöschbar either returns true or throws, so a blocked delete surfaces as an
                // exception rather than being skipped without a message.
                if (IstLöschbar(Zahlungsart))
                {
                    var msg = "Soll die Zahlungsart '" + Zahlungsart.Bezeichnung + "' wirklich gelöscht werden?";
                    if (AntwortIstPositiv(msg, "Zahlungsart löschen"))
                    {
                        // Only stored entries are marked Deleted and remembered. An entry that is
                        // still New has never been saved, so removing it from the collection is
                        // enough.
                        if (Zahlungsart.EditState != EditState.New)
                        {
                            Zahlungsart.EditState = EditState.Deleted;
                            _removedList.Add(Zahlungsart);
                        }

                        Zahlungsarten?.Remove(Zahlungsart);
                    }
                }
            }

            /// <summary>
            /// Speichert die Änderungen in die Datenbank
            /// </summary>
            public void Speichern()
            {
                // Nothing is validated or written when there are no changes.
                var changeList = GetChangList();
                if (changeList.Count > 0)
                {
                    // DataOk throws on invalid data instead of returning false, so on failure the
                    // list and the removal list stay untouched.
                    if (DataOk())
                    {
                        var manager = new ZahlungsartenManager(_database);
                        manager.Update(changeList);
                        // After Update, the removal list is emptied and the grid is reloaded from
                        // the database, so the in-memory state matches what was stored.
                        _removedList.Clear();
                        FillGrid();
                    }
                }
            }

            /// <summary>
            /// Überprüft ob Änderungen vorgenommen wurden
            /// </summary>
            /// <returns>Liefert true, wenn Änderungen erkannt wurden, andern false</returns>
            public bool DataChanged()
            {
                // Uses the same change list as Speichern, so it is true exactly when Speichern
                // would validate and write.
                var changeList = GetChangList();
                return changeList.Count > 0;
            }

            private void FillGrid()
            {
                var manager = new ZahlungsartenManager(_database);
                // The sorted result is wrapped in a new collection that replaces the previous one
                // and drops any unsaved rows.
                var list = manager.SelectSortiert();

                Zahlungsarten = new ObservableCollection<Zahlungsart>(list);
            }

            private bool DataOk()
            {
                var items = Zahlungsarten.ToList();
                // Every row needs a non-blank Bezeichnung, and whitespace-only counts as blank.
                if (items.Exists(x => string.IsNullOrWhiteSpace(x.Bezeichnung)))
                {
                    throw new ApplicationException("Zahlungsarten dürfen nicht leere Bezeichnungen haben!");
                }

                // Duplicates are found by counting distinct Bezeichnung values. For "Bar", "Bar",
                // "Karte" there are 2 distinct values against 3 rows, so it throws. The comparison
                // is case-sensitive, so "Bar" and "bar" count as different.
                var distict = items.Where(x => x != null).Select(x => x.Bezeichnung).Distinct();
                if (distict.Count() < items.Count)
                {
                    throw new ApplicationException("Alle Bezeichnungen müssen sich unterscheiden!");
                }
                
                return true;
            }

            private List<Zahlungsart> GetChangList()
            {
                // Throws when no list has been loaded yet.
                if (Zahlungsarten == null) throw new NullReferenceException(nameof(Zahlungsarten));

                // Rows in the collection whose EditState is not Unchanged, followed by every
                // removed stored row.
                var changeList = Zahlungsarten.ToList().FindAll(x => x != null && x.EditState != EditState.Unchanged);
                changeList.AddRange(_removedList);

                return changeList;
            }

            private bool IstLöschbar([NotNull] Zahlungsart zahlungsart)
            {
                // An entry that is still New can always be deleted. Stored entries go through
                // three checks, and each one throws an ApplicationException with a message for the
                // user.
                if (zahlungsart.EditState != EditState.New)
                {
                    // System entries can never be deleted.
                    if (zahlungsart.IstSystem)
                    {
                        var txt = "Die Zahlungsart '" + zahlungsart.Bezeichnung + "' ist eine System-Zahlungsart und kann nicht gelöscht werden!";
                        throw new ApplicationException(txt);
                    }

                    // Loads all Mieter and filters them in memory by ZahlungsartId; a single match
                    // is enough to block the delete.
                    var mieterManager = new MieterManager(_database);
                    var mieterMitZahlungsart = mieterManager.Select().FindAll(x => x.ZahlungsartId == zahlungsart.Id);
                    if (mieterMitZahlungsart.Count > 0)
                    {
                        var txt = "Die Zahlungsart '" + zahlungsart.Bezeichnung + "' kann nicht gelöscht werden, da sie bereits mindestens einem Mieter zugeordnet wurde. " +
                                  "Bitte wählen Sie in den entsprechenden Mietern eine andere Zahlungsart aus und probieren Sie es dann erneut!";
                        throw new ApplicationException(txt);
                    }

                    // The same check against Eigentümer, which runs only when no Mieter uses the
                    // entry.
                    var eigentümerManager = new EigentümerManager(_database);
                    var eigentümerMitZahlungsart = eigentümerManager.Select().FindAll(x => x.ZahlungsartId == zahlungsart.Id);
                    if (eigentümerMitZahlungsart.Count > 0)
                    {
                        var txt = "Die Zahlungsart '" + zahlungsart.Bezeichnung + "' kann nicht gelöscht werden, da sie bereits mindestens einem Eigentümer zugeordnet wurde. " +
                                  "Bitte wählen Sie in den entsprechenden Eigentümern eine andere Zahlungsart aus und probieren Sie es dann erneut!";
                        throw new ApplicationException(txt);
                    }
                }

                return true;
            }
        }

    }
}
