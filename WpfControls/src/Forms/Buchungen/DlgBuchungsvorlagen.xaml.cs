/*
 * Shows a modal dialog that lists booking templates (Buchungsvorlage) per building. Depending on
 * the mode, the user either manages the templates (add, edit, delete) or books a selected
 * template's distribution lines. The window creates the nested MyViewModel and routes its question
 * and exception events to message boxes. It disposes the view model when the window closes. The
 * view model loads all templates once and filters them by the chosen building. It reloads the
 * distribution lines whenever the selected row changes. Static manager events trigger reloads
 * while the dialog is open, and Dispose unsubscribes them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels;
using Lib.ViewModels.frmBuchungen;
using WpfControls.Properties;
using WpfElements;

namespace WpfControls.Forms.Buchungen
{
    public partial class DlgBuchungsvorlagen
    {
        /// <summary>
        /// ShowDialog blocks until the dialog closes, so the caller resumes only after the user is
        /// done.
        /// </summary>
        public static void ShowMe(Window owner, int gebäudeId, bool istBuchungsmodus)
        {
            var dlg = new DlgBuchungsvorlagen(gebäudeId, istBuchungsmodus) { Owner = owner };
            dlg.ShowDialog();
        }

        private readonly MyViewModel _model;

        public DlgBuchungsvorlagen(int gebäudeId, bool istBuchungsmodus)
        {
            try
            {
                // The wait cursor covers InitializeComponent and the view model constructor, which
                // queries the database. The finally resets the cursor even if construction throws.
                Mouse.OverrideCursor = Cursors.Wait;
                //
                InitializeComponent();
                // The minimize and maximize buttons can only be hidden once the window handle
                // exists, so this runs on SourceInitialized rather than directly.
                SourceInitialized += (sender, args) => WindowExtensions.HideMinimizeAndMaximizeButtons(this);
                //
                _model = new MyViewModel(gebäudeId, istBuchungsmodus);
                _model.FrageMessage += _model_FrageMessage;
                _model.ExceptionPassiert += _model_ExceptionPassiert;
                // Dispose removes the view model's handlers from static manager events. Without
                // it, those events would keep the closed dialog's view model alive and keep
                // refreshing it.
                Closed += (sender, args) => _model.Dispose();
                //
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void _model_ExceptionPassiert(object sender, ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        private void _model_FrageMessage(object sender, FrageEventArgs e)
        {
            // The MessageBoxResult is stored as an int in the event args, so the code that raised
            // the event can read the user's Yes/No answer once the handler returns.
            e.IntResult = (int)MessageBoxEx.Show(this, e.Message, e.Header, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        private void BtnHinzufügen_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The new template gets the currently selected building's id, which is 0 when
                // "Alle Gebäude" is chosen. This handler does not reload the list itself. The view
                // model reloads when BuchungsvorlagenManager raises UpdateTransactionBeendet.
                DlgBuchungsvorlage.ShowMe(this, new Buchungsvorlage { GebäudeId = _model.Gebäude.Id });
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnBearbeiten_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // EditItem throws when no row is selected, and the catch turns that into a message
                // box.
                EditItem();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnLöschen_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.DeleteItem();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                EditItem();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnBuchen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // The success message appears only if Buchen returns normally. On failure, Buchen
                // has already rolled back its transaction and rethrown.
                _model.Buchen();
                MessageBoxEx.Show(this, $"Die Buchungsvorlage '{_model.Buchungsvorlage.Bezeichnung}' wurde erfolgreich gebucht.", "Erfolgreiche Buchung", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Buchen");
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void EditItem()
        {
            // ApplicationException carries a user-facing message, which the callers' catch blocks
            // display.
            if (_model.Buchungsvorlage == null) { throw new ApplicationException("Wählen Sie bitte eine Zeile!"); }
            // Passes the underlying Buchungsvorlage (Original) to the edit dialog, not the row
            // view model.
            DlgBuchungsvorlage.ShowMe(this, _model.Buchungsvorlage.Original);
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void ShowHelp()
        {
            try
            {
                // The help topic depends on whether the dialog was opened in booking mode or
                // management mode.
                Hilfe.Show(_model.GetHilfeId());
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void DlgBuchungsvorlagen_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marking F1 as handled stops the key from being processed further after the help
                // is shown.
                e.Handled = true;
                ShowHelp();
                return;
            }
        }

        #region Nested type: MyViewModel

        /// <summary>
        /// Holds the state the dialog binds to: the building list, the filtered templates, the
        /// selected template with its distribution lines, and the two dates used for booking. It
        /// also does the database work for deleting and booking.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {
            #region Fields

            private readonly Database _database;
            private ObservableCollection<BuchungsvorlageViewModel> _buchungsvorlagen;
            private BuchungsvorlageViewModel _buchungsvorlage;
            /// <summary>
            /// Holds all templates, unfiltered and sorted. It is the source that FilterAnwenden
            /// filters to fill Buchungsvorlagen.
            /// </summary>
            private List<Buchungsvorlage> _listAll;
            private Gebäude _gebäude;
            private bool _rowSelected;
            private ObservableCollection<BuchungsvorlageVerteilung> _verteilungen;
            private DateTime _buchenFür;
            private DateTime _zahlungsdatum;

            #endregion

            #region Constructors

            public MyViewModel(int gebäudeId, bool istBuchungsmodus)
            {
                IstBuchungsmodus = istBuchungsmodus; //this--> Bevor setup aufgerufen wird wegen filter etc.
                // Both dates start as today and are copied into every booking that Buchen_
                // creates.
                BuchenFür = DateTime.Today;
                Zahlungsdatum = DateTime.Today;
                //
                AddEvents();
                _database = Global.Database;
                // FillData must run before FillGebäuden. Setting Gebäude there calls
                // FilterAnwenden, which reads _listAll.
                FillData();
                // An id of 0 selects the "Alle Gebäude" entry and shows every template. An id
                // missing from the active buildings leaves Gebäude null, so the filter is never
                // applied.
                FillGebäuden(gebäudeId);
            }
            #endregion

            #region Methods
            public HilfeId GetHilfeId()
            {
                return IstBuchungsmodus ? HilfeId.BuchungsvorlagenBuchen : HilfeId.BuchungsvorlagenVerwalten;
            }

            public void Buchen()
            {
                // The selection is checked before the transaction starts, so an empty selection
                // never opens a transaction.
                if (Buchungsvorlage == null) { throw new ApplicationException("Wählen Sie eine Buchungsvorlage zum Buchen!"); }
                try
                {
                    // All bookings created from one template are committed together. If any step
                    // fails, none are kept.
                    _database.BeginTransaction();
                    Buchen_();
                    _database.Commit();
                }
                catch (Exception ex)
                {
                    _database.Rollback();
                    // A bare throw keeps the original stack trace and lets the window show the
                    // error under the "Buchen" header.
                    throw;
                }
            }

            public void Dispose()
            {
                RemoveEvents();
            }

            public void DeleteItem()
            {
                if (Buchungsvorlage == null) { throw new ApplicationException("Wählen Sie bitte eine Buchungsvorlage zum Löschen!"); }
                // IstLöschbar either returns true or throws, so the user is asked to confirm only
                // when no invoice uses the template.
                if (IstLöschbar(Buchungsvorlage.Original))
                {
                    if (AntwortIstPositiv($"Soll die Buchungsvorlage '{Buchungsvorlage.Bezeichnung}' wirklich gelöscht werden!", "Buchungsvorlage löschen"))
                    {
                        // Deletion goes through the manager's Update with EditState.Deleted. The
                        // row is then dropped from the displayed list.
                        Buchungsvorlage.Original.EditState = EditState.Deleted;
                        new BuchungsvorlagenManager(_database).Update(Buchungsvorlage.Original);
                        Buchungsvorlagen.Remove(Buchungsvorlage);
                    }
                }
            }
            #endregion

            #region Properties

            public bool IstBuchungsmodus { get; set; }

            /// <summary>
            /// This is the inverse of IstBuchungsmodus and is exposed as its own property for
            /// binding.
            /// </summary>
            public bool IstEditmodus => !IstBuchungsmodus;

            public string Title => IstBuchungsmodus ? "Buchungsvorlagen buchen" : "Buchungsvorlagen verwalten";

            public bool RowSelected
            {
                get { return _rowSelected; }
                set
                {
                    // The guard skips PropertyChanged when the value is unchanged. The other
                    // setters follow the same pattern.
                    if (value == _rowSelected) return;
                    _rowSelected = value;
                    OnPropertyChanged();
                }
            }

            public List<Gebäude> Gebäuden { get; set; }

            public Gebäude Gebäude
            {
                get { return _gebäude; }
                set
                {
                    if (Equals(value, _gebäude)) return;
                    _gebäude = value;
                    OnPropertyChanged();
                    // GebäudeIstVisible is computed from Gebäude, so it must be announced together
                    // with it.
                    OnPropertyChanged(nameof(GebäudeIstVisible));
                    // Every change of building rebuilds the displayed template list.
                    FilterAnwenden();
                }
            }

            /// <summary>
            /// This is true only for the placeholder entry with Id 0 that FillGebäuden inserts.
            /// </summary>
            public bool GebäudeIstVisible => Gebäude.Id == 0;

            public ObservableCollection<BuchungsvorlageViewModel> Buchungsvorlagen
            {
                get { return _buchungsvorlagen; }
                set
                {
                    if (Equals(value, _buchungsvorlagen)) return;
                    _buchungsvorlagen = value;
                    OnPropertyChanged();
                }
            }

            public BuchungsvorlageViewModel Buchungsvorlage
            {
                get { return _buchungsvorlage; }
                set
                {
                    if (Equals(value, _buchungsvorlage)) return;
                    _buchungsvorlage = value;
                    OnPropertyChanged();
                    // After RowSelected is updated, the distribution lines are reloaded for the
                    // new row. A null selection loads an empty list.
                    RowSelected = _buchungsvorlage != null;
                    //
                    FillVerteilungen(_buchungsvorlage?.Original);
                }
            }

            public ObservableCollection<BuchungsvorlageVerteilung> Verteilungen
            {
                get { return _verteilungen; }
                set
                {
                    if (Equals(value, _verteilungen)) return;
                    _verteilungen = value;
                    OnPropertyChanged();
                }
            }

            public DateTime BuchenFür
            {
                get { return _buchenFür; }
                set
                {
                    if (value.Equals(_buchenFür)) return;
                    _buchenFür = value;
                    OnPropertyChanged();
                }
            }

            public DateTime Zahlungsdatum
            {
                get { return _zahlungsdatum; }
                set
                {
                    if (value.Equals(_zahlungsdatum)) return;
                    _zahlungsdatum = value;
                    OnPropertyChanged();
                }
            }
            #endregion

            #region Helpers

            private bool IstLöschbar(Buchungsvorlage buchungsvorlage)
            {
                // Templates still in state New skip the invoice check. Otherwise invoices of the
                // template's own building that reference this template block the delete.
                if (buchungsvorlage.EditState != EditState.New)
                {
                    // All invoices of the template's building are loaded and then narrowed in
                    // memory to those whose BuchungsvorlageId matches. For example, a single
                    // matching invoice is enough to block the delete.
                    var rechnungen = new RechnungManager(_database).SelectByGebäude(buchungsvorlage.GebäudeId);
                    var rechnungen2 = rechnungen.FindAll(x => x.BuchungsvorlageId == buchungsvorlage.Id);
                    if (rechnungen2.Count > 0)
                    {
                        throw new ApplicationException("Diese Buchungsvorlage wird in Rechnungen benutzt und kann nicht gelöscht werden!");
                    }
                }
                // Every path that does not throw returns true. The method never returns false.
                return true;
            }

            private void Buchen_()
            {
                var buchungsvorlage = Buchungsvorlage.Original;
                //
                Buchungshelper helper = new Buchungshelper(_database);
                // The helper loads the data for the template's building before any booking is
                // added.
                helper.LoadData(buchungsvorlage.GebäudeId);
                //
                foreach (BuchungsvorlageVerteilung verteilung in Verteilungen)
                {
                    //
                    var buchung = new Buchung
                    {
                        GebäudeId = buchungsvorlage.GebäudeId,
                        UmlagekontoId = verteilung.UmlagekontoId,
                        BankkontoId = buchungsvorlage.BankkontoId,
                        IstForderung = false,
                        //
                        Buchungstyp = Buchungstyp.Sollstellung,
                        Betrag = verteilung.Betrag,
                        Gesamtbetrag = verteilung.Betrag,
                        Menge = verteilung.Menge,
                        Buchungstext = buchungsvorlage.Buchungstext, 
                        Beleg = buchungsvorlage.Beleg,
                        Buchungsdatum = BuchenFür,
                        Erfassungsdatum = Zahlungsdatum
                    };
                    // Each distribution line becomes one Sollstellung booking. Both Betrag and
                    // Gesamtbetrag are set to the line's amount. BuchenFür becomes the
                    // Buchungsdatum and Zahlungsdatum becomes the Erfassungsdatum. For example, a
                    // template with three lines produces three bookings.
                    helper.DoBuchung(buchung);
                }
                // SaveChanges is called once after all lines, inside the transaction opened by
                // Buchen.
                helper.SaveChanges();
            }

            private void FillVerteilungen(Buchungsvorlage buchungsvorlage)
            {
                try
                {
                    // Starting from an empty list makes a null template clear Verteilungen instead
                    // of leaving old lines in place.
                    var list = new List<BuchungsvorlageVerteilung>();
                    if (buchungsvorlage != null)
                    {
                        var umlagekontenManager = new UmlagekontenManager(_database);
                        list = new BuchungsvorlageVerteilungenManager(_database).SelectByBuchungsvorlage(buchungsvorlage.Id);
                        foreach (var verteilung in list)
                        {
                            // The allocation account is looked up separately for each line, so the
                            // grid can show it next to the amount.
                            verteilung.Umlagekonto = umlagekontenManager.Select(verteilung.UmlagekontoId, false);
                        }
                    }
                    // The whole collection is replaced, which raises a single PropertyChanged for
                    // the grid.
                    Verteilungen = new ObservableCollection<BuchungsvorlageVerteilung>(list);
                }
                catch (Exception ex)
                {
                    // Errors go to OnException instead of propagating out of the Buchungsvorlage
                    // setter or the event handler that called this method.
                    OnException(ex);
                }
            }

            private void AddEvents()
            {
                // These are static events, so they hold a reference to this instance until
                // RemoveEvents runs.
                BuchungsvorlagenManager.UpdateTransactionBeendet += BuchungsvorlagenManager_UpdateTransactionBeendet;
                BuchungsvorlageVerteilungenManager.UpdateTransactionBeendet += BuchungsvorlageVerteilungenManager_UpdateTransactionBeendet;
            }

            private void RemoveEvents()
            {
                BuchungsvorlagenManager.UpdateTransactionBeendet -= BuchungsvorlagenManager_UpdateTransactionBeendet;
                BuchungsvorlageVerteilungenManager.UpdateTransactionBeendet -= BuchungsvorlageVerteilungenManager_UpdateTransactionBeendet;
            }

            private void BuchungsvorlageVerteilungenManager_UpdateTransactionBeendet(object sender, EventArgs e)
            {
                // Reloads only the lines of the currently selected template; with no selection,
                // the list is cleared.
                FillVerteilungen(this.Buchungsvorlage?.Original);
            }

            private void BuchungsvorlagenManager_UpdateTransactionBeendet(object sender, EventArgs e)
            {
                // Reloads every template and reapplies the current building filter. This creates
                // new row view-model instances.
                FillData();
                FilterAnwenden();
            }

            private void FillGebäuden(int gebäudeId)
            {
                var list = new GebäudenManager(_database).SelectSortiertAktive();
                // The placeholder with Id 0 is placed first. FilterAnwenden treats Id 0 as "no
                // filter".
                list.Insert(0, new Gebäude { Id = 0, Bezeichnung = "Alle Gebäude" });
                Gebäuden = list;
                Gebäude = Gebäuden.Find(x => x.Id == gebäudeId);
            }

            private void FillData()
            {
                _listAll = new BuchungsvorlagenManager(_database).SelectKomplett();
                // Sorting relies on Buchungsvorlage's default ordering, since List.Sort() is
                // called without a comparer.
                _listAll.Sort();
            }

            private void FilterAnwenden()
            {
                try
                {
                    // A null building or Id 0 shows all templates. Otherwise, for example,
                    // Gebäude.Id 5 keeps only templates whose GebäudeId is 5.
                    var list = (Gebäude?.Id ?? 0) == 0 ?  _listAll : _listAll.FindAll(x => x.GebäudeId == Gebäude.Id);
                    Buchungsvorlagen = new ObservableCollection<BuchungsvorlageViewModel>(BuchungsvorlageViewModel.GetList(list));
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
            #endregion
        }

        #endregion
    }
}
