/*
 * Provides a modal dialog for editing tax categories in a grid. The nested view model loads the
 * categories through SteuerkategorienManager and tracks added and edited rows by each item's
 * EditState. It keeps deleted rows in a separate list and writes every change back in one Update
 * call. The window passes button clicks to the view model and answers its FrageMessage event with
 * a Yes/No/Cancel box. Exceptions are shown in a message box instead of escaping, and closing with
 * pending changes asks whether to save.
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
using Cursors = System.Windows.Input.Cursors;

namespace WpfControls.Forms
{
    public partial class DlgSteuerkategorien : BaseWindow
    {
        [NotNull]
        private readonly MyViewModel _model;

        public static void ShowMe(Window owner)
        {
            var dlg = new DlgSteuerkategorien { Owner = owner };
            // Blocks until the window closes, so any saving has happened by the time ShowMe
            // returns.
            dlg.ShowDialog();
        }

        public DlgSteuerkategorien()
        {
            try
            {
                // The view model constructor reads from the database, so the wait cursor covers
                // that load; the finally block resets it even if loading throws.
                Mouse.OverrideCursor = Cursors.Wait;

                InitializeComponent();
                // Deferred to SourceInitialized because the native window handle exists only from
                // that point.
                this.SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();

                _model = new MyViewModel();
                // Subscribed before DataContext is set so questions raised by the view model
                // always have a handler.
                _model.FrageMessage += _model_FrageMessage;
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// verarbeitet die Ereignisse des ViewModels
        /// </summary>
        private void _model_FrageMessage(object sender, [NotNull] FrageEventArgs e)
        {
            MessageBoxResult result = MessageBoxEx.Show(this, e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            // The answer is written back into the event args, where the raising code reads it
            // after the event returns.
            e.IntResult = (int)result;
        }

        /// <summary>
        /// fügt der Datenquelle einen neuen Datensatz hinzu
        /// </summary>
        private void AddItem(object sender, RoutedEventArgs e)
        {
            try
            {
                Steuerkategorie kategorie = _model.AddItem();
                // Puts the freshly appended row straight into edit mode in the grid.
                DataGrid.SetEditMode(kategorie);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Kategorie hinzufügen");
            }
        }

        private void DeleteItem(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a selection in the model, the grid's active row is used; if that is not
                // a Steuerkategorie, Kategorie stays null and DeleteItem throws the "select a
                // category" message.
                if (_model.Kategorie == null)
                {
                    if (DataGrid.ActiveDataItem != null)
                    {
                        if (DataGrid.ActiveDataItem is Steuerkategorie kategorie)
                        {
                            _model.Kategorie = kategorie;
                        }
                    }
                }
                _model.DeleteItem();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Kategorie löschen");
            }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // A validation failure in Speichern throws before Close, so the dialog stays open
                // with the user's edits intact.
                _model.Speichern();
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Closing still runs the Closing handler, so Cancel also prompts when there are
            // unsaved changes.
            Close();
        }

        private void DlgSteuerkategorien_OnClosing(object sender, [NotNull] CancelEventArgs e)
        {
            try
            {
                if (_model.DataChanged())
                {
                    string msg = "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
                    // Answering No closes the window and discards the pending changes.
                    if (MessageBoxEx.Show(this, msg, "Daten speichern", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        _model.Speichern();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
                // Keeps the window open when the save triggered from closing fails.
                e.Cancel = true;
            }
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        #region Hilfe-Behandlung

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.UmlagekontoKategorien);
        }

        private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }

        #endregion

        public class MyViewModel : BaseViewModel
        {
            private readonly Database _database;

            /// <summary>
            /// Deleted rows that already exist in the database are no longer in Kategorien, so this
            /// list is what carries their deletion into the change list.
            /// </summary>
            [NotNull]
            private readonly List<Steuerkategorie> _removedList;

            private ObservableCollection<Steuerkategorie> _kategorien;
            private Steuerkategorie _kategorie;

            public MyViewModel()
            {
                _database = Global.Database;

                _removedList = new List<Steuerkategorie>();

                FillGrid();
            }

            public ObservableCollection<Steuerkategorie> Kategorien
            {
                get => _kategorien;
                set
                {
                    // Skips assignment and notification when the same instance is set again.
                    if (Equals(value, _kategorien)) return;
                    _kategorien = value;
                    OnPropertyChanged();
                }
            }

            public Steuerkategorie Kategorie
            {
                get => _kategorie;
                set
                {
                    if (Equals(value, _kategorie)) return;
                    _kategorie = value;
                    OnPropertyChanged();
                }
            }

            public Steuerkategorie AddItem()
            {
                var steuerkategorie = new Steuerkategorie();
                Kategorien.Add(steuerkategorie);
                // Selecting the new row makes it the target of a following delete.
                Kategorie = steuerkategorie;
                return steuerkategorie;
            }

            public void DeleteItem()
            {
                if (Kategorie == null) throw new ApplicationException("Wählen Sie bitte eine Kategorie zum Löschen!");

                // IstLöschbar returns true or throws, so a category in use aborts here with an
                // exception instead of being silently skipped.
                if (IstLöschbar(Kategorie))
                {
                    if (AntwortIstPositiv("Soll die Kategorie '" + Kategorie.Bezeichnung + "' wirklich gelöscht werden?", "Kategorie löschen"))
                    {
                        // Rows still marked New were never stored, so they are just dropped from
                        // the collection and not tracked for deletion.
                        if (Kategorie.EditState != EditState.New)
                        {
                            Kategorie.EditState = EditState.Deleted;
                            _removedList.Add(Kategorie);
                        }
                        if (Kategorien == null) throw new NullReferenceException(nameof(Kategorien));
                        Kategorien.Remove(Kategorie);
                    }
                }
            }

            public void Speichern()
            {
                // Example: one edited row plus one deleted row gives a list of two, all passed to
                // a single Update call.
                List<Steuerkategorie> list = GetChangeList();
                if (list.Count > 0)
                {
                    if (DataOk())
                    {
                        var manager = new SteuerkategorienManager(_database);
                        manager.Update(list);
                        // Clearing the removed list and reloading after Update keeps the same
                        // deletions from being sent twice.
                        _removedList.Clear();
                        FillGrid();
                    }
                }
            }

            public bool DataChanged()
            {
                List<Steuerkategorie> list = GetChangeList();
                return list.Count > 0;
            }

            private bool DataOk()
            {
                if (Kategorien == null) throw new NullReferenceException(nameof(Kategorien));
                var list = Kategorien.ToList();
                // Validation covers every row, unchanged ones included; a null row counts as empty
                // because x?.Bezeichnung is null.
                if (list.Exists(x => String.IsNullOrWhiteSpace(x?.Bezeichnung)))
                {
                    throw new ApplicationException("Kategorien dürfen nicht leere Bezeichnungen haben!");
                }
                // Uses the default string comparison, so names differing only in case both pass.
                // Example: names A, B, A give two distinct values against three rows, so the save
                // is refused.
                IEnumerable<string> distinct = list.Select(x => x?.Bezeichnung).Distinct();
                if (distinct.Count() < list.Count)
                {
                    throw new ApplicationException("Alle Bezeichnungen müssen sich unterscheiden!");
                }

                return true;
            }

            [NotNull]
            private List<Steuerkategorie> GetChangeList()
            {
                if (Kategorien == null) throw new NullReferenceException(nameof(Kategorien));
                // Null rows are skipped; removed rows are appended because they are no longer in
                // the collection.
                List<Steuerkategorie> list = Kategorien.ToList().FindAll(x => x != null && x.EditState != EditState.Unchanged);
                list.AddRange(_removedList);
                return list;
            }

            private void FillGrid()
            {
                var manager = new SteuerkategorienManager(_database);
                List<Steuerkategorie> list = manager.Select();
                // Replacing the whole collection raises PropertyChanged, so the bound grid rebinds
                // to the reloaded data.
                Kategorien = new ObservableCollection<Steuerkategorie>(list);
            }

            private bool IstLöschbar([NotNull] Steuerkategorie steuerkategorie)
            {
                var manager = new UmlagekontenManager(_database);
                // Loads every Umlagekonto and filters in memory by the category's Id; any match
                // blocks deletion.
                List<Umlagekonto> umlagekonten = manager.Select().FindAll(x => x?.SteuerkategorieId == steuerkategorie.Id);
                if (umlagekonten.Count > 0)
                {
                    string msg = "Diese Kategorie wird derzeit verwendet und kann daher nicht gelöscht werden!";
                    throw new ApplicationException(msg);
                }
                return true;
            }
        }
    }
}
