/*
 * Provides a modal dialog for editing the list of document categories in a grid. A nested view
 * model loads the categories from the database, tracks additions, edits and deletions, and writes
 * them back in one update. Button handlers delegate to the view model and show any exception it
 * throws in a message box, so validation errors reach the user the same way as other failures. The
 * view model's FrageMessage event is answered with a Yes/No/Cancel box. Saving happens on OK, or
 * after asking when the window closes with pending changes, and a failed save keeps the window
 * open.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Lib;
using Lib.Model;
using Lib.DB;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.ViewModels;
using Infragistics.Windows.Controls;
using WpfControls.Controls;
using WpfControls.Elements;
using WpfElements;

using Cursors = System.Windows.Input.Cursors;
using MessageBox = WpfElements.MessageBoxEx;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgDokumentKategorien.xaml
    /// </summary>
    public partial class DlgDokumentKategorien
    {
        /// <summary>
        /// Created once in the constructor and also used as the DataContext, so grid bindings and
        /// event handlers act on the same instance.
        /// </summary>
        private readonly MyViewModel _model;

        public static void ShowMe(Window owner)
        {
            // Setting Owner makes the dialog modal relative to that window, and ShowDialog blocks
            // until the dialog closes.
            var form = new DlgDokumentKategorien { Owner = owner };
            form.ShowDialog();
        }

        /// <summary>
        /// Initialisiert ein neues Objekt der Klasse <see cref="DlgDokumentKategorien"/>.
        /// </summary>
        public DlgDokumentKategorien()
        {
            try
            {
                // The wait cursor covers XAML loading and the database query run by the view
                // model's constructor. The finally block resets it even when either of them
                // throws, and the exception then leaves the constructor.
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                // Deferred to SourceInitialized, the point at which the window has its native
                // handle.
                SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();
                _model = new MyViewModel();
                _model.FrageMessage += Model_FrageMessage;
              
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// The view model reads the answer from e.IntResult after the event returns, receiving the
        /// MessageBoxResult enum value cast to int.
        /// </summary>
        private void Model_FrageMessage(object sender, FrageEventArgs e)
        {
            MessageBoxResult mr = MessageBox.Show(this, e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            e.IntResult = (int) mr;
        }

        /// <summary>
        /// The new row is put straight into edit mode so its name can be typed at once, and any
        /// failure is shown instead of being thrown.
        /// </summary>
        private void AddItem(object sender, RoutedEventArgs e)
        {
            try
            {
                DokumentKategorie added = _model.AddItem();
                DataGridExtension.SetEditMode(DataGrid, added);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Dokumentenkategorie hinzufügen");
            }
        }

        private void DeleteItem(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the bound selection is empty, the grid's active row is used instead. Only a
                // DokumentKategorie is accepted, so otherwise the selection stays null and
                // DeleteItem throws its "select a category" message.
                if (_model.DokumentKategorie == null)
                {
                    if (DataGrid.ActiveDataItem != null)
                    {
                        var item = DataGrid.ActiveDataItem as DokumentKategorie;
                        if (item != null)
                        {
                            _model.DokumentKategorie = item;
                        }
                    }
                }
                _model.DeleteItem();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Dokumentenkategorie löschen");
            }
        }

        /// <summary>
        /// Closes only after a successful save, because on failure DatenSpeichern has already shown
        /// the error. Close still runs Dlg_OnClosing, which checks DataChanged again.
        /// </summary>
        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            if (DatenSpeichern())
            {
                Close();
            }
        }

        /// <summary>
        /// Unsaved changes are not simply lost, because the Closing handler still offers to save
        /// them.
        /// </summary>
        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBox.ShowException(this, ex, header);
        }

        /// <summary>
        /// Only a Yes answer saves, and No closes without saving. If the save fails, or anything
        /// here throws (including DataChanged), closing is cancelled and the window stays open.
        /// </summary>
        private void Dlg_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                if (_model.DataChanged())
                {
                    string message = "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
                    if (MessageBox.Show(this, message, "Dokumentenkategorien speichern", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        e.Cancel = !DatenSpeichern();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Returns true exactly when Speichern finished without throwing. Speichern returns quietly
        /// when nothing changed, which also counts as success. Validation errors from DataOk arrive
        /// here as ApplicationException and are shown.
        /// </summary>
        private bool DatenSpeichern()
        {
            bool result = false;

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

        private void ShowHelp()
        {
            try
            {
                Hilfe.Show(HilfeId.Dokumentenkategorien);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Marking the key as handled stops further routing of F1 before the help opens.
        /// </summary>
        private void DlgDokumentKategorien_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }

        /// <summary>
        /// Holds the working copy of the categories. New rows live only in the collection, while
        /// stored rows that the user deletes are marked Deleted and moved to _removedList, so
        /// GetChangList can hand both kinds to the manager in one Update call.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {
            private readonly Database _database;

            /// <summary>
            /// Stored categories removed from the grid, kept so their deletion reaches the database
            /// on the next save. The list is cleared only after a successful update.
            /// </summary>
            private readonly List<DokumentKategorie> _removedList;

            private ObservableCollection<DokumentKategorie> _dokumentKategorien;
            private DokumentKategorie _dokumentKategorie;

            public MyViewModel()
            {
                _database = Global.Database;
                _removedList = new List<DokumentKategorie>();

                 // Loading here means DokumentKategorien is already set when the dialog assigns
                 // the DataContext.
                 FillGrid();
            }

            public ObservableCollection<DokumentKategorie> DokumentKategorien
            {
                get { return _dokumentKategorien; }
                set
                {
                    if (Equals(value, _dokumentKategorien))
                        return;
                    _dokumentKategorien = value;
                    OnPropertyChanged();
                }
            }

            public DokumentKategorie DokumentKategorie
            {
                get { return _dokumentKategorie; }
                set
                {
                    if (Equals(value, _dokumentKategorie))
                        return;
                    _dokumentKategorie = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// The new item is also selected, so DeleteItem acts on it if used next.
            /// </summary>
            public DokumentKategorie AddItem()
            {
                var added = new DokumentKategorie();
                DokumentKategorien.Add(added);
                DokumentKategorie = added;

                return added;
            }

            /// <summary>
            /// Checks run in order: a missing selection throws, then IstLöschbar throws for blocked
            /// categories, then the user is asked. An item in state New never reached the database
            /// and is just dropped from the collection. Any other item is marked Deleted and
            /// remembered for the next save.
            /// </summary>
            public void DeleteItem()
            {
                if (DokumentKategorie == null)
                {
                    throw new ApplicationException("Wählen Sie bitte eine Dokumentenkategorie zum Löschen!");
                }

                if (IstLöschbar(DokumentKategorie))
                {
                    if (AntwortIstPositiv($"Soll die Dokumentenkategorie '{DokumentKategorie.Bezeichnung}' wirklich gelöscht werden?",
                            "Dokumentenkategorie löschen"))
                    {
                        if (DokumentKategorie.EditState != EditState.New)
                        {
                            DokumentKategorie.EditState = EditState.Deleted;
                            _removedList.Add(DokumentKategorie);
                        }

                        DokumentKategorien?.Remove(DokumentKategorie);
                    }
                }
            }
            /// <summary>
            /// Does nothing when there are no changes. DataOk throws on invalid names, so Update is
            /// reached only with valid data. Afterwards the removed list is cleared and the
            /// collection is rebuilt from the database, replacing every local object.
            /// </summary>
            public void Speichern()
            {
                var changeds = GetChangList();
                if (changeds.Count > 0)
                {
                    if (DataOk())
                    {
                        new DokumentKategorienManager(_database).Update(changeds);
                        _removedList.Clear();
                        FillGrid();
                    }
                }
            }

            public bool DataChanged()
            {
                var changeds = GetChangList();
                return changeds.Count > 0;
            }

            private void FillGrid()
            {
                List<DokumentKategorie> list = new DokumentKategorienManager(_database).SelectSortiert();
                DokumentKategorien = new ObservableCollection<DokumentKategorie>(list);
            }

            /// <summary>
            /// Validates every row in the grid, not only the changed ones. For example, names "A",
            /// "B", "A" give 2 distinct values against 3 rows, so it throws. Distinct uses default
            /// string equality, so "Rechnung" and "rechnung" count as different.
            /// </summary>
            private bool DataOk()
            {
                List<DokumentKategorie> list = DokumentKategorien.ToList();

                if (list.Exists(x => string.IsNullOrWhiteSpace(x.Bezeichnung)))
                {
                    throw new ApplicationException("Dokumentenkategorien dürfen nicht leere Bezeichnungen haben!");
                }

                IEnumerable<string> bezeichnungen = list.Where(x => x != null).Select(x => x.Bezeichnung).Distinct();
                if (bezeichnungen.Count() < list.Count)
                {
                    throw new ApplicationException("Alle Bezeichnungen müssen sich unterscheiden!");
                }

                return true;
            }

            /// <summary>
            /// Returns the new or edited rows still in the grid plus the deleted ones. For example,
            /// one renamed row and one deleted row give a count of 2. Throws if the collection was
            /// never loaded.
            /// </summary>
            private List<DokumentKategorie> GetChangList()
            {
                if (DokumentKategorien == null) throw new NullReferenceException(nameof(DokumentKategorien));

                List<DokumentKategorie> result = DokumentKategorien.ToList().FindAll(x => x != null && x.EditState != EditState.Unchanged);
                result.AddRange(_removedList);
                return result;
            }

            /// <summary>
            /// Returns true or throws, never false. Items in state New pass unchecked. For stored
            /// items, system categories are blocked, and so is any category referenced by a
            /// document; all documents are loaded and filtered in memory by DokumentKategorieId.
            /// </summary>
            private bool IstLöschbar([NotNull] DokumentKategorie kategorie)
            {
                if (kategorie.EditState != EditState.New)
                {
                    if (kategorie.IstSystem)
                    {
                        var message = $"Die Dokumentenkategorie '{kategorie.Bezeichnung}' ist eine System-Dokumentenkategorie und kann nicht gelöscht werden!";
                        throw new ApplicationException(message);
                    }
                    List<Dokument> dokumenten = new DokumentenManager(_database).Select().FindAll(x => x.DokumentKategorieId == kategorie.Id);
                    if (dokumenten.Count > 0)
                    {
                        string message = $"Die Dokumentenkategorie '{kategorie.Bezeichnung}' kann nicht gelöscht werden, da sie bereits " +
                                         "mindestens einem Dokument zugeordnet wurde. Bitte wählen Sie in den entsprechenden " +
                                         "Dokumenten eine andere Dokumentenkategorie aus und probieren Sie es dann erneut!";
                        throw new ApplicationException(message);
                    }
                }

                return true;
            }
        }


    }
}
