/*
 * Edits the activity type table in a modal dialog and saves all changes in one batch. The view
 * model keeps the bound collection, the selected row, and a list of deleted rows that already
 * existed in the database. Removed rows and every row whose EditState is not Unchanged go to
 * AktivitätsartenManager.UpdateTrans in one call. After that the grid is reloaded. OK and the
 * closing prompt both save through DatenSpeichern, so a failed save keeps the window open. The
 * model's FrageMessage questions are answered with a Yes/No/Cancel message box, and the answer is
 * written back into the event args.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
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
    public partial class DlgAktivitätsarten
    {
        private readonly MyViewModel _model;


        public static void ShowMe(Window owner)
        {
            var dlg = new DlgAktivitätsarten
            {
                Owner = owner
            };
            dlg.ShowDialog();
        }

        public DlgAktivitätsarten()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                SourceInitialized += (sender, args) =>
                {
                    this.HideMinimizeAndMaximizeButtons();
                };
                _model = new MyViewModel();
                // The view model's yes/no questions arrive through this event, and the handler
                // answers them with a message box.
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
            var ergebnis = MessageBoxEx.Show(this, e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            // The answer goes back as an int in the event args. Event invocation is synchronous,
            // so the raiser can read it as soon as the event returns.
            e.IntResult = (int) ergebnis;
        }


        private void AddItem(object sender, RoutedEventArgs e)
        {
            try
            {
                // AddItem appends a new row and selects it, and the returned item is then handed
                // to the grid edit-mode helper.
                var akt = _model.AddItem();
                
                DataGridExtension.SetEditMode(DataGrid, akt);


            }
            catch (Exception ex)
            {
                ShowException(ex, "Aktivitätsart hinzufügen");
            }
        }



        private void DeleteItem(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.DeleteItem();
            }
            catch (Exception ex)
            {
               ShowException(ex, "Aktivitätsart löschen");
            }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Close happens only after a successful save; DatenSpeichern shows the error itself
            // and returns false. Close then runs Dlg_OnClosing, which asks again only if the
            // change list is still not empty.
            if (DatenSpeichern())
            {
                Close();
            }
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Cancel still passes through Dlg_OnClosing, so unsaved edits lead to a save prompt
            // instead of being dropped silently.
            Close();
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void Dlg_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                if (_model.DataChanged())
                {
                    string header = "Aktivitätsarten speichern";
                    string msg = "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
                    // Answering No closes and discards the edits; answering Yes closes only if the
                    // save succeeds.
                    if (MessageBoxEx.Show(this, msg, header, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        e.Cancel = !DatenSpeichern();
                    }

                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
                // Any failure while checking or saving keeps the window open, so edits are not
                // lost to an exception.
                e.Cancel = true;
            }

        }

        /// <summary>
        /// Validation errors from DataOk and database errors from UpdateTrans both end up here:
        /// they are shown, and false is returned.
        /// </summary>
        private bool DatenSpeichern()
        {
            bool erfolgt = false;

            try
            {
                _model.Speichern();

                erfolgt = true;
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }

            return erfolgt;
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.Aktivitätsarten);
        }

        private void DlgAktivitätsarten_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }




        public class MyViewModel : BaseViewModel
        {
            private readonly Database _database;
            private ObservableCollection<Aktivitätsart> _aktivitätsarten;
            private Aktivitätsart _aktivitätsart;
            /// <summary>
            /// Holds deleted rows that came from the database, so their deletion is part of the
            /// next save. Deleted New rows never enter this list, because they were never stored.
            /// </summary>
            private readonly List<Aktivitätsart> _removedList;

            public MyViewModel()
            {
                _database = Lib.Global.Database;
                _removedList = new List<Aktivitätsart>();
                FillGrid();
            }








            public ObservableCollection<Aktivitätsart> Aktivitätsarten
            {
                get => _aktivitätsarten;
                set
                {
                    if (Equals(value, _aktivitätsarten)) return;
                    _aktivitätsarten = value;
                    OnPropertyChanged();
                }
            }

            public Aktivitätsart Aktivitätsart
            {
                get => _aktivitätsart;
                set
                {
                    if (Equals(value, _aktivitätsart)) return;
                    _aktivitätsart = value;
                    OnPropertyChanged();
                }
            }

            public Aktivitätsart AddItem()
            {

                var aktivitätsart = new Aktivitätsart();
                // A null collection is reported with the property name as the message, before
                // anything is added.
                if (Aktivitätsarten == null) 
                    throw new NullReferenceException(nameof(Aktivitätsarten));

                Aktivitätsarten.Add(aktivitätsart);
                // Selecting the new row lets a following DeleteItem act on it without another
                // click.
                Aktivitätsart = aktivitätsart;

                return aktivitätsart;

            }

            public void DeleteItem()
            {
                if (Aktivitätsart == null)
                {
                    throw new ApplicationException($"Wählen Sie bitte eine Aktivitätsart zum Löschen!");
                }

                // IstLöschbar either returns true or throws, so a row that cannot be deleted
                // produces a message explaining why.
                if (IstLöschbar(Aktivitätsart))
                {
                    if (AntwortIstPositiv($"Soll die Aktivitätsart '{Aktivitätsart.Bezeichnung}' wirklich gelöscht werden?",
                        $"Aktivitätsart löschen"))
                    {
                        // New rows never reached the database, so removing them from the
                        // collection is enough.
                        if (Aktivitätsart.EditState != EditState.New)
                        {
                            Aktivitätsart.EditState = EditState.Deleted;
                            _removedList.Add(Aktivitätsart);
                        }

                        Aktivitätsarten?.Remove(Aktivitätsart);
                    }

                }
            }

            public void Speichern()
            {
                var changedList = GetChangeList();

                // With an empty change list nothing is validated or written, and the grid is not
                // reloaded.
                if (changedList.Count > 0)
                {
                    // DataOk returns true or throws. On failure the exception reaches
                    // DatenSpeichern with _removedList untouched, so the user can correct the
                    // names and save again.
                    if (DataOk())
                    {
                        new AktivitätsartenManager(_database).UpdateTrans(changedList);
                        // After a successful write the removed rows are gone, and reloading
                        // replaces the collection with freshly loaded rows.
                        _removedList.Clear();
                        FillGrid();
                    }
                }
            }

            public bool DataChanged()
            {
                var changedList = GetChangeList();
                return changedList.Count > 0;
            }



            private bool DataOk()
            {
                var list = Aktivitätsarten.ToList();

                // Null entries count as empty names, so by the next check the list holds no nulls.
                if (list.Exists(x => string.IsNullOrWhiteSpace(x?.Bezeichnung)))
                {
                    throw new ApplicationException($"Aktivitätsarten dürfen nicht leere Bezeichnungen haben!");
                }

                // Distinct uses the default case-sensitive string equality. Example: Anruf,
                // Besuch, Anruf gives two distinct names for three rows, so it throws; Anruf and
                // anruf would pass.
                var distinct = list.Where(x => x != null).Select(x => x.Bezeichnung).Distinct();

                if (distinct.Count() < list.Count)
                {
                    throw new ApplicationException($"Alle Bezeichnungen müssen sich unterscheiden!");
                }

                return true;
            }


            private List<Aktivitätsart> GetChangeList()
            {
                //Änderungsliste ermitteln

                if (Aktivitätsarten == null) throw new NullReferenceException(nameof(Aktivitätsarten));

                var list = new List<Aktivitätsart>();
                list.AddRange(_removedList);
                // Removed rows are no longer in the collection, so no row appears twice. Unchanged
                // rows (EditState.Unchanged) are left out.
                list.AddRange(Aktivitätsarten.ToList().FindAll(x => x != null && x.EditState != EditState.Unchanged));

                return list;
            }

            private bool IstLöschbar(Aktivitätsart aktivitätsart)
            {
                // Rows still in the New state skip both checks, because nothing in the database
                // can refer to them yet.
                if (aktivitätsart.EditState != EditState.New)
                {
                    if (aktivitätsart.IstSystem)
                    {
                        string str = $"Die Vorgangsart '{aktivitätsart.Bezeichnung}' ist eine System-Aktivitätsart und kann nicht gelöscht werden!";
                        throw new ApplicationException(str);
                    }

                    // Loads all activities and filters them in memory; one activity using this
                    // type is enough to block deletion.
                    var aktivitäten = new AktivitätenManager(_database).Select().FindAll(x => x != null && x.AktivitätsartId == aktivitätsart.Id);
                    if (aktivitäten.Count > 0)
                    {
                        string str = $"Aktivitätsart kann nicht gelöscht werden, da sie bereits mindestens einer Aktivität zugeordnet wurde. Bitte wählen Sie in den entsprechenden Vorgangsarten eine andere Aktivitätsart aus und probieren Sie es dann erneut!";
                        throw new ApplicationException(str);
                    }
                }

                return true;
            }

            private void FillGrid()
            {
                // The grid shows rows in the order SelectSortiert returns them; new rows are
                // appended at the end until the next reload.
                var list = new AktivitätsartenManager(_database).SelectSortiert();
                Aktivitätsarten = new ObservableCollection<Aktivitätsart>(list);
            }


        }

    }
}
