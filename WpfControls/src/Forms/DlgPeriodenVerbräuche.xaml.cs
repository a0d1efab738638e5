/*
 * Edits one apartment's consumption values per billing period (heating and hot water) in a modal
 * grid, buffering adds, edits and deletions until the user saves. The nested view model loads the
 * building and picks its billing periods. It then fills Periodekostens with the apartment's
 * consumption rows that belong to those periods, sorted by period start. Deleted rows that were
 * already stored go into _removedList; on save, these and every row whose EditState is not
 * Unchanged are validated and handed to PeriodenverbrauchManager.Update in one call, and then the
 * grid is reloaded. Closing with pending changes offers to save, and a failed save cancels the
 * close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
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
    /// <summary>
    /// Interaktionslogik für DlgPeriodenVerbräuche.xaml
    /// </summary>
    public partial class DlgPeriodenVerbräuche
    {
        private readonly MyViewModel _model;

        public static void ShowMe(Window owner, Lib.Model.Wohnung wohnung)
        {
            var dlg = new DlgPeriodenVerbräuche(wohnung) { Owner = owner };
            dlg.ShowDialog();
        }

        public DlgPeriodenVerbräuche( Lib.Model.Wohnung wohnung)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();
                _model = new MyViewModel(wohnung);
                _model.FrageMessage += _model_FrageMessage;
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            InitializeComponent();
        }

        /// <summary>
        /// Questions raised by the view model through FrageMessage are answered with a
        /// Yes/No/Cancel box, and the choice goes back to it as an int in e.IntResult.
        /// </summary>
        private void _model_FrageMessage(object sender, FrageEventArgs e)
        {
            var result = MessageBoxEx.Show(this, e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            e.IntResult = (int) result;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!DatenSpeichern()) return;

            Close();
        }

        private void BtnAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void AddItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var periodekosten = _model.AddItem();
                // The new row is put into edit mode in the grid right away; AddItem throws when
                // the building has no matching billing period, and that error is shown here.
                MyDataGrid.SetEditMode(periodekosten);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // DeleteItem throws an ApplicationException when no row is selected, and its text
                // becomes the message shown to the user.
                _model.DeleteItem();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void DlgPeriodekosten_OnClosing(object sender, CancelEventArgs e)
        {
            // Runs on every close, including the one after OK. Answering No closes without saving,
            // and answering Yes keeps the window open if saving fails.
            if (!_model.DataChanged()) return;

            const string text = "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
            if (MessageBoxEx.Show(this, text, "Abrechnungsinformationen speichern", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            e.Cancel = !DatenSpeichern();
        }

        private bool DatenSpeichern()
        {
            var ok = false;
            try
            {
                // Validation errors from DataOk and database errors both arrive as exceptions, so
                // a false result here means the user has already seen an error message.
                _model.Speichern();
                ok = true;
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }

            return ok;
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void ShowHelp()
        {
            try
            {
                Hilfe.Show(HilfeId.PeriodenVerbräuche);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void DlgPeriodenVerbräuche_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.F1) return;

            e.Handled = true;
            ShowHelp();
        }

        public class MyViewModel : BaseViewModel
        {
            private readonly Database _database;
            private readonly Lib.Model.Wohnung _wohnung;
            private readonly Gebäude _gebäude;
            /// <summary>
            /// Stored rows deleted in the grid; they are no longer in Periodekostens but must still
            /// reach the manager marked Deleted. The list is cleared only after a successful
            /// update.
            /// </summary>
            private readonly List<Periodeverbrauch> _removedList;

            private ObservableCollection<Periodeverbrauch> _periodekostens;
            private Periodeverbrauch _periodekosten;

            public MyViewModel(Lib.Model.Wohnung wohnung)
            {
                _removedList = new List<Periodeverbrauch>();
                _database = Global.Database;
                _wohnung = wohnung;
                _gebäude = new GebäudenManager(_database).Select(wohnung.GebäudeId);
                // Periods are loaded once per dialog; FillData needs them to match the consumption
                // rows and filter them.
                Abrechnungsperioden = GetAbrechnungsperioden();
                FillData();
            }

            public Periodeverbrauch AddItem()
            {
                // New rows start with the first period of the filtered list;
                // Abrechnungsperioden[0] throws when that list is empty.
                var periodekosten = new Periodeverbrauch
                {
                    WohnungId = _wohnung.Id,
                    AbrechnungsperiodeId = Abrechnungsperioden[0].Id
                };
                Periodekostens.Add(periodekosten);

                return periodekosten;
            }

            public void DeleteItem()
            {
                if (Periodekosten == null)
                {
                    throw new ApplicationException("Wählen Sie bitte eine Zeile zum Löschen!");
                }
                var antwortIstPositiv = AntwortIstPositiv("Sollen die ausgewählte Verbräuche wirklich gelöscht werden?", "Verbrauch löschen");
                if (antwortIstPositiv)
                {
                    // A row still marked New was never stored, so it is simply dropped from the
                    // grid; only stored rows are remembered for deletion.
                    if (Periodekosten.EditState != EditState.New)
                    {
                        Periodekosten.EditState = EditState.Deleted;
                        _removedList.Add(Periodekosten);
                    }
                    Periodekostens.Remove(Periodekosten);
                }
            }

            public bool DataChanged()
            {
                var changedList = GetChangedList();
                return changedList.Count > 0;
            }

            public bool Speichern()
            {
                var result = false;
                // Nothing is written when there are no changes; DataOk throws on invalid data
                // instead of returning false.
                if (DataChanged() && DataOk())
                {
                    result = Speichern_();
                    // Reloads the rows from the database after writing, replacing the bound
                    // collection and its selection.
                    FillData();
                }
                return result;
            }

            public string WohnungBezeichnung => _wohnung.BezeichnungMitNummer;
            public List<Abrechnungsperiode> Abrechnungsperioden { get; set; }

            public ObservableCollection<Periodeverbrauch> Periodekostens
            {
                get => _periodekostens;
                set
                {
                    if (Equals(value, _periodekostens)) return;
                    _periodekostens = value;
                    OnPropertyChanged("Periodekostens");
                }
            }

            public Periodeverbrauch Periodekosten
            {
                get => _periodekosten;
                set
                {
                    if (Equals(value, _periodekosten)) return;
                    _periodekosten = value;
                    OnPropertyChanged("Periodekosten");
                }
            }

            private List<Periodeverbrauch> GetChangedList()
            {
                var changedList = new List<Periodeverbrauch>();
                changedList.AddRange(_removedList);
                // Example: with a new row, an edited row and an untouched row in the grid, after
                // two stored rows were deleted, the result holds four entries: the two deleted
                // ones first, then the new and edited rows.
                var inDb = Periodekostens.ToList().FindAll(x => x.EditState != EditState.Unchanged);
                changedList.AddRange(inDb);
                return changedList;
            }

            private bool DataOk()
            {
                var list = Periodekostens.ToList();
                // Each row must use a different period: ids 5, 5 and 7 give two distinct values
                // for three rows, so this throws.
                var distinctVon = list.Select(x => x.AbrechnungsperiodeId).Distinct();
                if (distinctVon.Count() < list.Count)
                {
                    throw new ApplicationException("Alle Kosten müssen unterschiedliche Abrechnungsperioden haben!");
                }

                // A negative heating or hot-water consumption on any row rejects the whole save.
                var amountNegative = list.FindAll(x => x.VerbrauchHeizung < 0 || x.VerbrauchWarmwasser < 0);
                if (amountNegative.Count > 0)
                {
                    throw new ApplicationException("Alle Kosten müssen >= 0 sein!");
                }
                return true;
            }

            private bool Speichern_()
            {
                var result = false;
                var changedList = GetChangedList();
                if (changedList.Count > 0)
                {
                    // All changes, deletions included, go to the manager in a single call;
                    // _removedList is cleared only after that call returns without throwing.
                    new PeriodenverbrauchManager(_database).Update(changedList);
                    _removedList.Clear();
                    result = true;
                }
                return result;
            }

            private void FillData()
            {
                Periodekostens = new ObservableCollection<Periodeverbrauch>(GetPeriodenkosten(Abrechnungsperioden));
            }

            private List<Abrechnungsperiode> GetAbrechnungsperioden()
            {
                var perioden = new AbrechnungsperiodenManager(_database).SelectByGebäude(_gebäude.Id);
                // Buildings with separate billing periods use only their heating periods here;
                // other buildings use only periods not flagged as heating.
                perioden = _gebäude.DiffAbrZeiträume
                    ? perioden.FindAll(x => x.IstHeizung)
                    : perioden.FindAll(x => x.IstHeizung == false);
                return perioden;
            }

            private List<Periodeverbrauch> GetPeriodenkosten(List<Abrechnungsperiode> perioden)
            {
                var list = new PeriodenverbrauchManager(_database).SelectByWohnung(_wohnung.Id);
                foreach (var periodekosten in list)
                {
                    // Rows whose period is not in the filtered list get null here and are dropped
                    // below, so they never show in the grid and are not saved.
                    periodekosten.Abrechnungsperiode = perioden.Find(x => x.Id == periodekosten.AbrechnungsperiodeId);
                }

                list = list.FindAll(x => x.Abrechnungsperiode != null).OrderBy(x => x.Abrechnungsperiode.Von).ToList();
                return list;
            }
        }
    }
}
