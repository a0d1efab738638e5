/*
 * Modal dialog for editing the list of roles in a grid. Its nested view model loads the roles from
 * the database, tracks added, edited and removed entries, validates them and writes all changes in
 * one manager call. The constructor builds the view model, answers its question event with a
 * Yes/No/Cancel box and binds it as DataContext. Stored roles that are deleted leave the bound
 * collection, so they are kept in a separate list. That list plus every changed entry of the
 * collection forms the change list, which drives both the unsaved-changes check on closing and
 * saving.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfElements;
using WpfControls.Elements;
using MessageBoxResult = System.Windows.MessageBoxResult;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Key = System.Windows.Input.Key;

namespace WpfControls.Forms
{
    public partial class DlgRollen : Window
    {
        private readonly MyViewModel _model;

        public static void ShowMe(Window owner)
        {
            var dlg = new DlgRollen {Owner = owner};
            dlg.ShowDialog();
        }

        public DlgRollen()
        {
            try
            {
                // The wait cursor is reset in finally, so it is restored even when
                // InitializeComponent or the database load in the view model throws; the exception
                // still reaches the caller of the constructor.
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                // Runs on SourceInitialized, the first point at which the window has its native
                // handle.
                SourceInitialized += (sender, args) => WindowExtensions.HideMinimizeAndMaximizeButtons(this);
                _model = new MyViewModel();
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
            var result = MessageBoxEx.Show(this, e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question,
                MessageBoxResult.None, null, null);
            // The chosen button is handed back through IntResult as the numeric value of the
            // MessageBoxResult.
            e.IntResult = (int)result;
        }

        private void AddItem(object sender, RoutedEventArgs e)
        {
            try
            {
                var rolle = _model.AddItem();
                // The new row is added and selected by the view model first, then opened for
                // editing in the grid.
                DataGridExtension.SetEditMode(DataGrid, rolle);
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
            // The dialog closes only when saving succeeded; on failure the error was already shown
            // and the edits stay in the grid.
            if (DatenSpeichern())
                Close();
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Close still runs DlgRollen_OnClosing, so unsaved changes trigger the save question
            // here too.
            Close();
        }

        private bool DatenSpeichern()
        {
            // Turns any exception from saving, including validation errors, into a shown message
            // and a false result.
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

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void DlgRollen_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // Answering Yes with a failing save cancels closing; answering No closes and
                // discards the edits; an exception in the check itself also keeps the window open.
                if (_model.DataChanged())
                {
                    var meldung = "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
                    if (MessageBoxEx.Show(this, meldung, "Rollen speichern", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        e.Cancel = !DatenSpeichern();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
                e.Cancel = true;
            }
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.Rollen);
        }

        private void DlgRollen_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marked handled before showing help so F1 is not processed further.
                e.Handled = true;
                ShowHelp();
            }
        }

        public class MyViewModel : BaseViewModel
        {
            private readonly Database _database;
            /// <summary>
            /// Holds stored roles that were deleted from the grid so they still reach the database
            /// on save; deleted new roles are never added here.
            /// </summary>
            private readonly List<Rolle> _removedList;
            private ObservableCollection<Rolle> _rollen;
            private Rolle _rolle;

            public MyViewModel()
            {
                _database = Global.Database;
                _removedList = new List<Rolle>();
                // Loads from the database in the constructor, so a database error surfaces from
                // the dialog's constructor.
                FillGrid();
            }

            public ObservableCollection<Rolle> Rollen
            {
                get { return _rollen; }
                set
                {
                    if (Equals(value, _rollen)) return;
                    _rollen = value;
                    OnPropertyChanged("Rollen");
                }
            }

            public Rolle Rolle
            {
                get { return _rolle; }
                set
                {
                    if (Equals(value, _rolle)) return;
                    _rolle = value;
                    OnPropertyChanged("Rolle");
                }
            }

            public bool DataChanged()
            {
                var changeList = GetChangeList();
                return changeList.Count > 0;
            }

            public void Speichern()
            {
                // Nothing is written when there are no changes; DataOk either returns true or
                // throws, so invalid data reaches the dialog as an ApplicationException.
                var changeList = GetChangeList();

                if (changeList.Count > 0)
                    if (DataOk())
                    {
                        var manager = new RollenManager(_database);
                        manager.UpdateTrans(changeList);
                        // Cleared only after UpdateTrans returned; if it throws, the removed list
                        // and edit states stay as they are and a later save sends them again.
                        _removedList.Clear();
                        FillGrid();
                    }
            }

            public Rolle AddItem()
            {
                var rolle = new Rolle();
                if (Rollen == null) throw new NullReferenceException("Rollen");
                Rollen.Add(rolle);
                Rolle = rolle;
                return rolle;
            }

            public void DeleteItem()
            {
                if (Rolle == null) throw new ApplicationException("Wählen Sie bitte eine Aktivitätsart zum Löschen!");

                // IstLöschbar either returns true or throws, so a role that may not be deleted
                // produces an error message instead of a silent refusal.
                if (IstLöschbar(Rolle))
                    if (AntwortIstPositiv("Soll die Rolle '" + Rolle.Bezeichnung + "' wirklich gelöscht werden?",
                        "Rolle löschen"))
                    {
                        // A new role was never stored, so it is only dropped from the collection;
                        // a stored one is marked Deleted and remembered for saving.
                        if (Rolle.EditState != EditState.New)
                        {
                            Rolle.EditState = EditState.Deleted;
                            _removedList.Add(Rolle);
                        }

                        Rollen?.Remove(Rolle);
                    }
            }

            private void FillGrid()
            {
                var list = new RollenManager(_database).SelectSortiert();
                Rollen = new ObservableCollection<Rolle>(list);
            }

            private bool DataOk()
            {
                // Validates only the entries still in the collection, not the deleted ones.
                var list = Rollen.ToList();

                // A null entry counts as an empty name here.
                if (list.Exists(x => string.IsNullOrWhiteSpace(x?.Bezeichnung)))
                    throw new ApplicationException("Rollen dürfen nicht leere Bezeichnungen haben!");

                // Distinct compares exactly, so names differing only in case or trailing spaces
                // pass; e.g. names "A", "B", "A" give 2 distinct for 3 rows and the save is
                // rejected.
                var bezList = list.Select(x => x.Bezeichnung).Distinct();
                if (bezList.Count() < list.Count)
                    throw new ApplicationException("Alle Bezeichnungen müssen sich unterscheiden!");

                // Any row, stored or new, with exactly one of these two names blocks saving.
                var istAdministrator = list.FindAll(x => x.Bezeichnung == "Mieter" || x.Bezeichnung == "Eigentümer").Count;
                if (istAdministrator > 0)
                    throw new ApplicationException(
                        "Die Bezeichnungen 'Mieter' oder 'Eigentümer' sind reservierte Bezeichnungen und dürfen hier nicht benutzt werden!");

                return true;
            }

            private List<Rolle> GetChangeList()
            {
                // Deleted entries come first, then every collection entry whose state is not
                // Unchanged, including new ones; e.g. one deleted stored role plus one added row
                // gives a count of 2.
                if (Rollen == null) throw new NullReferenceException("Rollen");
                var result = new List<Rolle>();
                result.AddRange(_removedList);
                result.AddRange(Rollen.ToList().FindAll(x => x.EditState != EditState.Unchanged));
                return result;
            }

            private bool IstLöschbar(Rolle rolle)
            {
                // New roles skip all checks. Stored roles are checked in order for the system
                // flag, then for use in Gebäude addresses, then in Vorgang addresses; each lookup
                // loads all rows and filters by RolleId in memory.
                if (rolle.EditState != EditState.New)
                {
                    if (rolle.IstSystem)
                    {
                        var meldung = "Die Vorgangsart '" + rolle.Bezeichnung + "' ist eine System-Rolle und kann nicht gelöscht werden!";
                        throw new ApplicationException(meldung);
                    }

                    var managerGebäudeAdresse = new GebäudeAdressenManager(_database);
                    var users = managerGebäudeAdresse.Select().FindAll(x => x.RolleId == rolle.Id);
                    if (users.Count > 0)
                    {
                        var meldung = "Die Rolle '" + rolle.Bezeichnung + "' kann nicht gelöscht werden, da sie bereits" +
                                      " zugeordnet wurde. Bitte löschen Sie in den entsprechenden Kontakten diese Rolle und probieren Sie es dann erneut!";
                        throw new ApplicationException(meldung);
                    }

                    var managerVorgangAdresse = new VorgangAdressenManager(_database);
                    var listVorgangAdressen = managerVorgangAdresse.Select().FindAll(x => x.RolleId == rolle.Id);
                    if (listVorgangAdressen.Count > 0)
                    {
                        var meldung = $"Die Rolle '{rolle.Bezeichnung}' kann nicht gelöscht werden, da sie bereits {listVorgangAdressen.Count} Vorgang-Beteiligten zugeordnet wurde!";
                        throw new ApplicationException(meldung);
                    }
                }

                return true;
            }
        }
    }
}
