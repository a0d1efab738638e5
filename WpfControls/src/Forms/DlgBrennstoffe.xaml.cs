/*
 * A modal dialog for editing the list of fuels (Brennstoff) in a grid. Its nested view model loads
 * the consumption units and the sorted fuels from the global database and tracks changes: rows in
 * the collection carry an EditState, and deleted rows that already exist in the database are kept
 * in a separate list. Saving validates every row, passes the changed and removed rows to
 * BrennstoffeManager.Update, then reloads the grid. The window handles errors by showing them in
 * message boxes and answers the view model's questions through the FrageMessage event. Closing the
 * window by any route first offers to save pending changes.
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
using MessageBox = System.Windows.MessageBox;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaktionslogik für DlgBrennstoffe.xaml
    /// </summary>
    public partial class DlgBrennstoffe
    {
        #region ShowMe
        /// <summary>
        /// Opens the dialog modally over the given owner and returns once it has been closed.
        /// </summary>
        public static new void ShowMe(Window owner)
        {
            // Constructing the dialog already loads units and fuels from the database through the
            // view model.
            var dlg = new DlgBrennstoffe { Owner = owner };
            dlg.ShowDialog();
        }

        #endregion

        #region Instance-Variables

        /// <summary>
        /// Created once in the constructor and used as DataContext, so every binding and handler in
        /// this window shares the same instance.
        /// </summary>
        private readonly MyViewModel _model;

        #endregion

        #region Constructors

        public DlgBrennstoffe()
        {
            try
            {
                // Shows the wait cursor while the view model queries the database; the finally
                // block resets it even if construction throws.
                Mouse.OverrideCursor = Cursors.Wait;

                InitializeComponent();

                // Deferred to SourceInitialized, which is raised once the window's native handle
                // exists.
                SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();

                _model = new MyViewModel();
                // The view model reports errors and asks questions through events, so it never
                // shows UI itself.
                _model.ExceptionPassiert += ModelExceptionPassiert;
                _model.FrageMessage += _model_FrageMessage;
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Asks the view model's question with Yes/No/Cancel and hands the answer back by storing
        /// the MessageBoxResult as an integer in e.IntResult.
        /// </summary>
        private void _model_FrageMessage(object sender, FrageEventArgs e)
        {
            var res = MessageBoxEx.Show(this, e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            e.IntResult = (int)res;
        }

        #endregion

        #region Event-Handlers

        /// <summary>
        /// Adds a fuel row and switches the grid to edit mode on it; if no consumption unit exists,
        /// the index access in AddBrennstoff throws and the error is shown here.
        /// </summary>
        private void AddItem(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = _model.AddBrennstoff();
                MyDataGrid.SetEditMode(item);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Brennstoff hinzufügen");
            }
        }

        private void DeleteItem(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the view model has no selected fuel, the grid's active row is used instead,
                // but only if it really is a Brennstoff.
                if (_model.Brennstoff == null)
                {
                    if (MyDataGrid.ActiveDataItem != null)
                    {
                        if (MyDataGrid.ActiveDataItem is Brennstoff item) _model.Brennstoff = item;
                    }
                }

                // If nothing is selected even after the fallback, this throws an
                // ApplicationException whose text is shown to the user.
                _model.DeleteItem();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Brennstoff löschen");
            }
        }

        private void ModelExceptionPassiert(object sender, ExceptionEventArgs e)
        {
            ShowException(e.Exception, "Fehler");
        }

        /// <summary>
        /// Returns true only if Speichern completed without throwing; validation failures arrive as
        /// exceptions, are shown, and give false.
        /// </summary>
        private bool DatenSpeichern()
        {
            var result = false;
            try
            {
                _model.Speichern();
                result = true;
            }
            catch (Exception e)
            {
                ShowException(e, "Fehler");
            }
            return result;
        }

        /// <summary>
        /// Runs for OK, Cancel and the title-bar close button alike, so unsaved changes are always
        /// offered for saving.
        /// </summary>
        private void Dlg_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                if (_model.DataChanged())
                {
                    const string msg =
                        "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
                    if (MessageBoxEx.Show(this, msg, "Brennstoffe speichern", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // A failed save cancels the close so the edits are not lost; answering No
                        // closes without saving.
                        e.Cancel = !DatenSpeichern();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
                // Any error while checking or saving also keeps the window open.
                e.Cancel = true;
            }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Closing after a successful save still goes through Dlg_OnClosing, which checks
            // DataChanged again.
            if (DatenSpeichern()) Close();
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Does not discard silently: Dlg_OnClosing still asks whether to save changed data.
            Close();
        }

        #endregion

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void ShowHelp()
        {
            try
            {
                Hilfe.Show(HilfeId.Brennstoffe);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void DlgBrennstoffe_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marked handled so F1 is not processed further after the help page is opened.
                e.Handled = true;
                ShowHelp();
            }
        }

        #region MyViewModel

        /// <summary>
        /// Holds the fuel and consumption-unit collections bound by the grid, the selected fuel,
        /// and the list of deleted rows still to be written to the database.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {
            #region Instance-Variables

            private readonly Database _database;
            private ObservableCollection<Brennstoff> _brennstoffe;
            private Brennstoff _brennstoff;
            private ObservableCollection<Verbrauchseinheit> _verbrauchseinheiten;
            /// <summary>
            /// Deleted fuels that already exist in the database, marked Deleted and kept until the
            /// next save; rows still in state New are just dropped.
            /// </summary>
            private readonly List<Brennstoff> _removedList;

            #endregion

            #region Constructors

            public MyViewModel()
            {
                _database = Global.Database;
                _removedList = new List<Brennstoff>();
                // Units are loaded first; AddBrennstoff takes its default unit from this list.
                FillVerbrauchseinheiten();
                FillGrid();
            }

            #endregion

            #region public-Methods

            public Brennstoff AddBrennstoff()
            {
                // The new fuel gets the first unit of the sorted unit list as default and becomes
                // the selected fuel, so a following delete acts on it.
                var brennstoff = new Brennstoff { VerbrauchseinheitId = Verbrauchseinheiten[0].Id };
                Brennstoffe.Add(brennstoff);
                Brennstoff = brennstoff;

                return brennstoff;
            }

            public void DeleteItem()
            {
                if (Brennstoff == null)
                    throw new ApplicationException("Wählen Sie bitte eine Zeile zum Löschen!");

                // IstLöschbar either returns true or throws with the reason, so a blocked delete
                // surfaces as an error message.
                if (IstLöschbar(Brennstoff))
                {
                    var msg = "Soll der Brennstoff '" + Brennstoff.Bezeichnung + "' wirklich gelöscht werden?";

                    if (AntwortIstPositiv(msg, "Brennstoff löschen"))
                    {
                        // A row that was never saved needs no database delete, so it is only
                        // removed from the grid; existing rows are remembered for Speichern.
                        if (Brennstoff.EditState != EditState.New)
                        {
                            Brennstoff.EditState = EditState.Deleted;
                            _removedList.Add(Brennstoff);
                        }

                        Brennstoffe?.Remove(Brennstoff);
                    }
                }
            }

            /// <summary>
            /// Does nothing when no row is changed; otherwise DataOk throws on invalid data, which
            /// leaves the removed list and the grid untouched.
            /// </summary>
            public void Speichern()
            {
                var changedList = GetChangedList();

                if (changedList.Count > 0)
                {
                    if (DataOk())
                    {
                        var manager = new BrennstoffeManager(_database);
                        manager.Update(changedList);
                        // After the update the removed list is emptied and the grid reloaded from
                        // the database, so the collection matches the stored state.
                        _removedList.Clear();
                        FillGrid();
                    }
                }
            }

            /// <summary>
            /// Counts changed rows plus pending deletions, e.g. one edited row and one deleted row
            /// give two and return true.
            /// </summary>
            public bool DataChanged()
            {
                var changedList = GetChangedList();

                return changedList.Count > 0;
            }

            #endregion

            #region public properties

            public ObservableCollection<Brennstoff> Brennstoffe
            {
                get => _brennstoffe;
                set
                {
                    // The Equals checks in these setters suppress PropertyChanged when the same
                    // instance is assigned again.
                    if (Equals(value, _brennstoffe)) return;
                    _brennstoffe = value;
                    OnPropertyChanged();
                }
            }

            public Brennstoff Brennstoff
            {
                get => _brennstoff;
                set
                {
                    if (Equals(value, _brennstoff)) return;
                    _brennstoff = value;
                    OnPropertyChanged();
                }
            }

            public ObservableCollection<Verbrauchseinheit> Verbrauchseinheiten
            {
                get => _verbrauchseinheiten;
                set
                {
                    if (Equals(value, _verbrauchseinheiten)) return;
                    _verbrauchseinheiten = value;
                    OnPropertyChanged();
                }
            }

            #endregion

            #region private methods

            /// <summary>
            /// Checks every row in the grid, not only the changed ones; returns true or throws an
            /// ApplicationException naming the rule that was broken.
            /// </summary>
            private bool DataOk()
            {
                var list = Brennstoffe.ToList();

                var erg = list.Exists(x => string.IsNullOrWhiteSpace(x.Bezeichnung));
                if (erg)
                    throw new ApplicationException("Brennstoffe dürfen nicht leere Bezeichnungen haben!");

                // Duplicates are found by comparing the distinct count with the row count, e.g.
                // "Gas", "Öl", "Gas" give 2 distinct names for 3 rows and fail; the default string
                // comparison is case-sensitive, so "gas" and "Gas" count as different.
                var strs = list.Where(x => x != null)
                    .Select(x => x.Bezeichnung)
                    .Distinct();
                var anz1 = strs.Count();
                if (anz1 < list.Count)
                    throw new ApplicationException("Alle Bezeichnungen müssen sich unterscheiden!");

                return true;
            }

            /// <summary>
            /// Throws if the collection has not been loaded yet, which makes DataChanged and
            /// Speichern throw as well.
            /// </summary>
            private List<Brennstoff> GetChangedList()
            {
                if (Brennstoffe == null) throw new NullReferenceException(nameof(Brennstoffe));
                var list = new List<Brennstoff>();
                // Deleted rows are no longer in the collection, so combining both sources lists no
                // row twice.
                list.AddRange(Brennstoffe.ToList().FindAll(x => x.EditState != EditState.Unchanged));
                list.AddRange(_removedList);
                return list;
            }

            private bool IstLöschbar(Brennstoff brennstoff)
            {
                // Rows in state New are not in the database yet, so they can always be deleted.
                if (brennstoff.EditState != EditState.New)
                {
                    if (brennstoff.IstSystem)
                    {
                        var msg = "Der Brennstoff '" + brennstoff.Bezeichnung +
                                  "' ist ein System-Brennstoff und kann nicht gelöscht werden!";
                        throw new ApplicationException(msg);
                    }

                    var mgf = new UmlagekontenManager(_database);
                    // Loads all allocation accounts and filters them in memory for references to
                    // this fuel.
                    var umlagekonten = mgf.Select().FindAll(x => x.BrennstoffId == brennstoff.Id);
                    if (umlagekonten.Count > 0)
                    {
                        var msg = "Der Brennstoff '" + brennstoff.Bezeichnung +
                                  "' kann nicht gelöscht werden, da dieser bereits mindestens einem Umlagekonto zugeordnet wurde. " +
                                  "Bitte wählen Sie in den Umlagekonten einen anderen Brennstoff aus und probieren Sie es dann erneut!";
                        throw new ApplicationException(msg);
                    }

                    var enmgr = new EnergieträgerManager(_database);
                    var energieträger = enmgr.Select().FindAll(x => x.BrennstoffId == brennstoff.Id);
                    if (energieträger.Count > 0)
                    {
                        var msg = "Der Brennstoff '" + brennstoff.Bezeichnung +
                                  "' kann nicht gelöscht werden, da dieser bereits mindestens einem Energieträger zugeordnet wurde. " +
                                  "Bitte wählen Sie in den Energieträgern einen anderen Brennstoff aus und probieren Sie es dann erneut!";
                        throw new ApplicationException(msg);
                    }
                }

                return true;
            }

            private void FillVerbrauchseinheiten()
            {
                var mng = new VerbrauchseinheitenManager(_database);
                var list = mng.Select();
                // Sorted with the unit type's default ordering, which decides which unit
                // AddBrennstoff picks as default.
                list.Sort();
                Verbrauchseinheiten = new ObservableCollection<Verbrauchseinheit>(list);
            }

            private void FillGrid()
            {
                var manager = new BrennstoffeManager(_database);
                var list = manager.SelectSortiert();
                // Replacing the whole collection raises PropertyChanged for Brennstoffe, so the
                // bound grid shows the freshly loaded rows.
                Brennstoffe = new ObservableCollection<Brennstoff>(list);
            }

            #endregion
        }

        #endregion
    }
}
