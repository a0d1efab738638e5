/*
 * Dialog for maintaining a building's billing periods in two grids, one for service-charge periods
 * and one for heating-cost periods. The nested MyViewModel loads both lists for the building and
 * tracks edits through each period's EditState plus a private list of deleted periods. On save it
 * checks the periods and writes everything in one database transaction. PeriodeViewModel wraps one
 * period as a grid row and writes edits straight into it. The window's handlers pass grid buttons
 * and check boxes to the model, turn the model's questions and errors into message boxes, and on
 * closing offer to save pending changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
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
    public partial class DlgAbrechnungsperioden
    {
        /// <summary>
        /// Set by each save to Speichern's result, so it is true only when period rows were
        /// written; ShowMe returns it after the dialog closes.
        /// </summary>
        private bool _dataChanged;
        private readonly MyViewModel _model;

        /// <summary>
        /// Opens the dialog modally for the building. It returns false when the dialog is closed
        /// without saving, and also when a save changed only the building.
        /// </summary>
        public static bool ShowMe(Window owner, int gebäudeId)
        {
            DlgAbrechnungsperioden dlg = new DlgAbrechnungsperioden(gebäudeId) {Owner = owner};
            dlg.ShowDialog();
            return dlg._dataChanged;
        }

        public DlgAbrechnungsperioden(int gebäudeId)
        {
            try
            {
                // The wait cursor covers loading both period lists in the MyViewModel constructor;
                // the finally resets it even when loading throws.
                Mouse.OverrideCursor = Cursors.Wait;

                InitializeComponent();

                SourceInitialized += (sender, args) => { this.HideMinimizeAndMaximizeButtons(); };

                _model = new MyViewModel(gebäudeId);
                _model.ExceptionPassiert += _model_ExceptionPassiert;
                _model.FrageMessage += _model_FrageMessage;
                DataContext = _model;
            }
            finally { Mouse.OverrideCursor = null; }
        }

        private void _model_FrageMessage(object sender, FrageEventArgs e)
        {
            // The Yes/No/Cancel answer is passed back to the model as an int in IntResult, which
            // the model reads after the event returns.
            MessageBoxResult result = MessageBoxEx.Show(this, e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            e.IntResult = (int)result;
        }

        private void _model_ExceptionPassiert(object sender, ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        private void AddItemNebenkosten_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // AddItem has already selected the new row; SetEditMode then opens it for editing
                // in the service-charge grid.
                PeriodeViewModel periode = _model.AddItem(false);
                MyDataGrid.SetEditMode(periode);
            }
            catch (Exception ex) { ShowException(ex, "Abrechnungsperiode-Nebenkosten hinzufügen"); }
        }

        private void AddItemHeizkosten_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PeriodeViewModel periode = _model.AddItem(true);
                MyDataGridHeizkosten.SetEditMode(periode);
            }
            catch (Exception ex) { ShowException(ex, "Abrechnungsperiode-Heizkosten hinzufügen"); }
        }

        private void DeleteItemNebenkosten_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.DeleteItem(false);
            }
            catch (Exception ex) { ShowException(ex, "Abrechnungsperiode löschen"); }
            
        }

        private void DeleteItemHeizkosten_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.DeleteItem(true);
            }
            catch (Exception ex) { ShowException(ex, "Abrechnungsperiode löschen"); }
        }


        private void CheckBoxNebenkosten_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each check box carries its period's Id in Tag. SetAktiv turns that period on and
                // every other period of the same list off. Example: with ids 5 and 7 and 5 active,
                // clicking 7 leaves 5 inactive and 7 active.
                if (sender is CheckBox checkbox && checkbox.Tag is int periodeId)
                {
                    _model.SetAktiv(periodeId, false);
                }
            }
            catch (Exception ex) { ShowException(ex); }
        }

        private void CheckBoxHeizkosten_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same as for service charges, applied to the heating-cost list.
                if (sender is CheckBox checkbox && checkbox.Tag is int periodeId)
                {
                    _model.SetAktiv(periodeId, true);
                }
            }
            catch (Exception ex) { ShowException(ex); }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Closes only when saving did not throw, so validation messages keep the dialog open.
            // The following Closing then finds nothing left to save.
            if (DatenSpeichern())
            {
                Close();
            }
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void DlgAbrechnungsperioden_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // If the user answers No, the dialog closes and pending edits are discarded; on
                // Yes, a failed save cancels the close. An exception during the check is shown and
                // the close goes on.
                if (_model.DataChanged())
                {
                    string text = "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
                    if (MessageBoxEx.Show(this, text, "Abrechnungsperioden speichern", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        e.Cancel = !DatenSpeichern();
                    }
                }
            }
            catch (Exception ex) { ShowException(ex); }
        }

        private void BtnHilfe_Click(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }

        #region internal functions
        /// <summary>
        /// Returns true whenever Speichern does not throw, even if nothing was written, while
        /// _dataChanged takes Speichern's own result. Exceptions, including validation messages
        /// from DataOk, are shown here and yield false.
        /// </summary>
        private bool DatenSpeichern()
        {
            bool result = false;
            try
            {
                _dataChanged = _model.Speichern();
                result = true;
            }
            catch (Exception ex) { ShowException(ex); }
            return result;
        }

        private void ShowHelp()
        {
            try
            {
                const HilfeId hilfeId = HilfeId.AbrechnungsperiodenPflegen;
                Hilfe.Show(hilfeId);
            }
            catch (Exception ex) { ShowException(ex); }
        }

        private void DlgAbrechnungsperioden_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marked handled so that F1 is not processed again by other handlers.
                e.Handled = true;
                ShowHelp();
            }
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
        #endregion


        /// <summary>
        /// Holds the building and its two period lists. Each row edits its Abrechnungsperiode in
        /// place, and pending changes are found through each period's EditState plus the removed
        /// list.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {
            private readonly Database _database;
            /// <summary>
            /// Deleted periods that were not New. They stay here, marked Deleted, until a save
            /// passes them to the manager and clears the list.
            /// </summary>
            private readonly List<Abrechnungsperiode> _removedList;
            private ObservableCollection<PeriodeViewModel> _nebenkostenPerioden;
            private PeriodeViewModel _nebenkostenPeriode;
            private ObservableCollection<PeriodeViewModel> _heizkostenPerioden;
            private PeriodeViewModel _heizkostenPeriode;
            private Gebäude _gebäude;

            public MyViewModel(int gebäudeId)
            {
                _database = Global.Database;
                // The building must be loaded before FillGrids, which queries periods by its Id.
                Gebäude = new GebäudenManager(_database).Select(gebäudeId, false);
                _removedList = new List<Abrechnungsperiode>();
                FillGrids();
            }

            public Gebäude Gebäude
            {
                get => _gebäude;
                set
                {
                    if (Equals(value, _gebäude)) return;
                    _gebäude = value;
                    OnPropertyChanged();
                }
            }

            public ObservableCollection<PeriodeViewModel> NebenkostenPerioden
            {
                get => _nebenkostenPerioden;
                set
                {
                    if (Equals(value, _nebenkostenPerioden)) return;
                    _nebenkostenPerioden = value;
                    OnPropertyChanged();
                }
            }

            public PeriodeViewModel NebenkostenPeriode
            {
                get => _nebenkostenPeriode;
                set
                {
                    if (Equals(value, _nebenkostenPeriode)) return;
                    _nebenkostenPeriode = value;
                    OnPropertyChanged();
                }
            }

            public ObservableCollection<PeriodeViewModel> HeizkostenPerioden
            {
                get => _heizkostenPerioden;
                set
                {
                    if (Equals(value, _heizkostenPerioden)) return;
                    _heizkostenPerioden = value;
                    OnPropertyChanged();
                }
            }

            public PeriodeViewModel HeizkostenPeriode
            {
                get => _heizkostenPeriode;
                set
                {
                    if (Equals(value, _heizkostenPeriode)) return;
                    _heizkostenPeriode = value;
                    OnPropertyChanged();
                }
            }

            public void SetAktiv(int id, bool istHeizkosten)
            {
                // Matching is by Original.Id, so each row needs an Id that no other row has;
                // AddItem ensures this for new rows.
                ObservableCollection<PeriodeViewModel> list = istHeizkosten ? HeizkostenPerioden : NebenkostenPerioden;
                foreach (PeriodeViewModel item in list)
                {
                    item.SetAktiv(item.Original.Id == id);
                }
            }

            public PeriodeViewModel AddItem(bool istHeizkosten)
            {
                // New rows get a temporary random Id from 1000 to 99999 and draw again until no
                // row in either list has it. SetAktiv and the check box Tags can then tell the new
                // row apart. The seed is the current second, so the uniqueness loop also handles
                // repeated draws.
                PeriodeViewModel periode = new PeriodeViewModel(Abrechnungsperiode.GetNewAbrechnungsperiodeAktuell(_gebäude.Id, istHeizkosten));
                Random r = new Random(DateTime.Now.Second);
                do
                {
                    periode.Original.Id = r.Next(1000, 100000);
                } while (HeizkostenPerioden.Concat(NebenkostenPerioden).Any(x => x.Original.Id == periode.Original.Id));
                if (istHeizkosten)
                {
                    HeizkostenPerioden.Add(periode);
                    HeizkostenPeriode = periode;
                }
                else
                {
                    NebenkostenPerioden.Add(periode);
                    NebenkostenPeriode = periode;
                }
                return periode;
            }

            public void DeleteItem(bool istHeizkosten)
            {
                PeriodeViewModel periode = istHeizkosten ? HeizkostenPeriode : NebenkostenPeriode;
                ObservableCollection<PeriodeViewModel> list = istHeizkosten ? HeizkostenPerioden : NebenkostenPerioden;
                // A missing selection reaches the dialog as an exception. IstLöschbar throws for
                // periods that may not be deleted, so the question is asked only for deletable
                // ones.
                if (periode == null)
                    throw new ApplicationException("Wählen Sie bitte eine Zeile zum Löschen!");
                if (IstLöschbar(periode.Original))
                {
                    string header = "Abrechnungsperiode löschen";
                    string text = $"Soll die Abrechnungsperiode '{periode.Original.DefaultBezeichnung}' wirklich gelöscht werden?";
                    if (AntwortIstPositiv(text, header))
                    {
                        // Only periods that are not New are marked Deleted and kept for the save.
                        // A New row is just dropped from its list and never reaches the change
                        // list.
                        if (periode.Original.EditState != EditState.New)
                        {
                            periode.Original.EditState = EditState.Deleted;
                            _removedList.Add(periode.Original);
                        }
                        list?.Remove(periode);
                    }
                }
            }

            public bool DataChanged()
            {
                // True also when only the building itself has changed, even if no period has.
                if (_gebäude.EditState != EditState.Unchanged)
                    return true;
                List<Abrechnungsperiode> list = GetChangedList();
                return list.Count > 0;
            }

            public bool Speichern()
            {
                bool result = false;
                // Nothing is written when there are no changes. DataOk throws on invalid periods,
                // so a failed check reaches the caller as an exception, not as false.
                if (DataChanged() && DataOk())
                {
                    //Daten speichern:
                    EditState gebäudeState = _gebäude.EditState;
                    // The building's state is saved beforehand because Speichern_ sets it to
                    // Unchanged before the period update, which may still fail. The catch restores
                    // that state, rolls back the database and rethrows.
                    try
                    {
                        _database.BeginTransaction();

                        result = Speichern_();
                        _database.Commit();
                    }
                    catch { _database.Rollback(); _gebäude.EditState = gebäudeState; throw; }
                }
                return result;
            }

            /// <summary>
            /// Writes the building if it changed, then all changed and deleted periods in one
            /// Update call. Returns true only for period changes. Afterwards it clears the removed
            /// list and replaces both collections with freshly loaded rows.
            /// </summary>
            private bool Speichern_()
            {
                bool result = false;

                if (_gebäude.EditState != EditState.Unchanged)
                {
                    new GebäudenManager(_database).Update(_gebäude);
                    _gebäude.EditState = EditState.Unchanged;
                }
                List<Abrechnungsperiode> changedList = GetChangedList();
                if (changedList.Count > 0)
                {
                    new AbrechnungsperiodenManager(_database).Update(changedList);
                    _removedList.Clear();
                    FillGrids();
                    result = true;
                }
                return result;
            }

            private void FillGrids()
            {
                // One query returns both kinds of period; IstHeizung splits them into the two
                // grids.
                List<Abrechnungsperiode> list = new AbrechnungsperiodenManager(_database).SelectByGebäude(_gebäude.Id, true);
                NebenkostenPerioden = GetCollection(list.FindAll(x => !x.IstHeizung));
                HeizkostenPerioden = GetCollection(list.FindAll(x => x.IstHeizung));
            }

            private ObservableCollection<PeriodeViewModel> GetCollection(List<Abrechnungsperiode> list)
            {
                // Sorts in place by Abrechnungsperiode's own ordering before each period is
                // wrapped as a row.
                list.Sort();
                return new ObservableCollection<PeriodeViewModel>(PeriodeViewModel.GetList(list));
            }

            private bool IstLöschbar(Abrechnungsperiode periode)
            {
                // Never returns false: each reason against deleting is thrown as an
                // ApplicationException carrying its message. New rows skip all checks.
                if (periode.EditState != EditState.New)
                {
                    if (periode.IstAktiv)
                        throw new ApplicationException("Diese Periode ist aktiv und kann nicht gelöscht werden!");
                    if (periode.JahresabschlussDurchgeführt)
                        throw new ApplicationException("Diese Periode kann nicht gelöscht werden, da bereits ein Jahresabschluss vorgenommen wurde.");
                    if (periode.Abrechnungsinfo != null)
                    {
                        throw new ApplicationException("Zu dieser Periode wurde Abrechnungsinformation erfasst. Löschen Sie die Abrechnungsinformation und versuchen Sie es noch einmal!");
                    }
                }
                return true;
            }

            private List<Abrechnungsperiode> GetChangedList()
            {
                // Collects what Speichern_ must write for each kind: removed periods first, then
                // rows whose EditState is not Unchanged. Heating periods, whether removed or
                // edited, count only when the building has DiffAbrZeiträume set; otherwise change
                // detection and saving leave them out.
                if (NebenkostenPerioden == null) throw new NullReferenceException("NebenkostenPerioden");
                List<Abrechnungsperiode> changedList = new List<Abrechnungsperiode>();
                //Nebenkosten
                changedList.AddRange(_removedList.FindAll(x => !x.IstHeizung));
                changedList.AddRange(NebenkostenPerioden.Select(x => x.Original).ToList().FindAll(x => x.EditState != EditState.Unchanged));
                //Heizkosten
                if (_gebäude.DiffAbrZeiträume)
                {
                    changedList.AddRange(_removedList.FindAll(x => x.IstHeizung));
                    changedList.AddRange(HeizkostenPerioden.Select(x => x.Original).ToList().FindAll(x => x.EditState != EditState.Unchanged));
                }
                return changedList;
            }

            private bool DataOk()
            {
                // The heating list is checked only when DiffAbrZeiträume is set, matching
                // GetChangedList. Any failure throws, so the result is true whenever this method
                // returns.
                bool result = DataOk(NebenkostenPerioden);
                if (_gebäude.DiffAbrZeiträume)
                {
                    result = DataOk(HeizkostenPerioden);
                }
                return result;
            }

            private static bool DataOk(ObservableCollection<PeriodeViewModel> collection)
            {
                // Orders the periods by Von, then checks in turn: no period has Von after Bis;
                // each Bis plus one day equals the next Von, so there are no gaps or overlaps; no
                // Bezeichnung is blank; and all are distinct. Example: 01.01.–31.12. followed by
                // 01.01. of the next year passes, but followed by 02.01. it throws. An empty list
                // passes.
                List<Abrechnungsperiode> list = collection.Select(x => x.Original).ToList().OrderBy(x => x.Von).ToList();
                Abrechnungsperiode th = list.Find(x => x.Von > x.Bis);
                if (th != null)
                {
                    throw new ApplicationException($"In der Periode '{th.DefaultBezeichnung}' Von darf nicht größer als Bis sein!");
                }
                for (int i = 0; i < list.Count - 1; i++)
                {
                    th = list[i];
                    Abrechnungsperiode th1 = list[i + 1];
                    if (list[i].Bis.AddDays(1) != list[i + 1].Von)
                    {
                        string text = "Die Perioden müssen kontinuierlich sein!" + Environment.NewLine +
                            "Diese Perioden sind nicht kontinuierlich:" + Environment.NewLine +
                            $"'{th.DefaultBezeichnung}' --> '{th1.DefaultBezeichnung}'";
                        throw new ApplicationException(text);
                    }
                }
                if (list.Exists(x => string.IsNullOrWhiteSpace(x.Bezeichnung)))
                    throw new ApplicationException("Bezeichnungen dürfen nicht leer sein!");
                IEnumerable<string> bezList = list.Where(x => x != null).Select(x => x.Bezeichnung).Distinct();
                // A distinct count below the row count means a name repeats. For example, names A,
                // B, A give 2 < 3.
                if (bezList.Count() < list.Count)
                    throw new ApplicationException("Alle Bezeichnungen müssen sich unterscheiden!");
                return true;
            }
        }

        /// <summary>
        /// One grid row bound to an Abrechnungsperiode. Its setters write directly into Original,
        /// the same object the view model later passes to the manager.
        /// </summary>
        public class PeriodeViewModel : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public static List<PeriodeViewModel> GetList(List<Abrechnungsperiode> list)
            {
                List<PeriodeViewModel> result = new List<PeriodeViewModel>();
                foreach (Abrechnungsperiode periode in list)
                {
                    result.Add(new PeriodeViewModel(periode));
                }
                return result;
            }

            public PeriodeViewModel(Abrechnungsperiode periode)
            {
                Original = periode;
            }

            public Abrechnungsperiode Original { get; }

            public bool InfoVorhanden => Original.Abrechnungsinfo != null;

            /// <summary>
            /// Rows with a year-end closing or recorded billing info are read-only, the same cases
            /// in which IstLöschbar refuses deletion.
            /// </summary>
            public bool IsEnabled => !Jahresabschluss && Original.Abrechnungsinfo == null;

            public int Id => Original.Id;

            public DateTime Von
            {
                get => Original.Von;
                set
                {
                    if (value.Equals(Original.Von)) return;
                    // If the name equals the default before the change, it is replaced by the
                    // default read after the change. Generated names therefore follow the dates,
                    // while names the user typed are kept.
                    bool setBezDefault = Original.Bezeichnung == Original.DefaultBezeichnung;
                    Original.Von = value;
                    OnPropertyChanged();
                    if (setBezDefault) Bezeichnung = Original.DefaultBezeichnung;
                }
            }

            public DateTime Bis
            {
                get => Original.Bis;
                set
                {
                    if (value.Equals(Original.Bis)) return;
                    // Same name rule as in Von.
                    bool setBezDefault = Original.Bezeichnung == Original.DefaultBezeichnung;
                    Original.Bis = value;
                    OnPropertyChanged();
                    if (setBezDefault) Bezeichnung = Original.DefaultBezeichnung;
                }
            }

            public string Bezeichnung
            {
                get => Original.Bezeichnung;
                set
                {
                    if (value == Original.Bezeichnung) return;
                    Original.Bezeichnung = value;
                    OnPropertyChanged();
                }
            }

            public bool IstAktiv => Original.IstAktiv;

            public void SetAktiv(bool value)
            {
                // IstAktiv has no setter, so its change is announced here by name.
                Original.IstAktiv = value;
                OnPropertyChanged(nameof(IstAktiv));
            }

            public bool Jahresabschluss
            {
                get => Original.JahresabschlussDurchgeführt;
                set
                {
                    if (value == Original.JahresabschlussDurchgeführt) return;
                    Original.JahresabschlussDurchgeführt = value;
                    OnPropertyChanged();
                }
            }

            public string Bemerkung
            {
                get => Original.Bemerkung;
                set
                {
                    if (value == Original.Bemerkung) return;
                    Original.Bemerkung = value;
                    OnPropertyChanged();
                }
            }

            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
