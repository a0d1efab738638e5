/*
 * Shows one appointment in a modal dialog and can send the user on to a matching area of the main
 * window. ShowMe creates the dialog, waits for it to close, then reads the private _execute flag
 * that BtnExecute sets. The nested MyViewModel loads the appointment together with the buildings
 * and flats, and splits its start and end into separate day and time fields for binding. OK asks
 * the view model to save, which joins those fields back together and writes only own appointments.
 * A failed check comes back as an exception that BtnOk_OnClick shows while the dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Extensions;
using Lib.Interfaces;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    ///     Interaktionslogik für DlgTermin.xaml
    /// </summary>
    public partial class DlgTermin : Window
    {
        /// <summary>
        /// Set only by BtnExecute, and read by ShowMe after ShowDialog returns; closing with OK or
        /// Close leaves it false, so nothing more happens.
        /// </summary>
        private bool _execute;
        private readonly MyViewModel _model;

        /// <summary>
        /// Blocks until the dialog closes. The switch uses the Art of the passed-in termin, and its
        /// cases match those for which GetBtnExecuteBezeichnung returns a caption, so the execute
        /// button is only visible when a branch here can act on it.
        /// </summary>
        public static void ShowMe(Window owner, Termin termin)
        {
            // Constructed() is called before the view model reads the termin.
            if (termin.InConstruction)
            {
                termin.Constructed();
            }

            var wnd = new DlgTermin(termin) {Owner = owner};
            wnd.ShowDialog();
            if (wnd._execute)
            {
                // If the main window does not implement IMainMenu, pressing execute just closes
                // the dialog.
                if (Global.MainWindow is IMainMenu mainForm)
                {
                    switch (termin.Art)
                    {
                        case TerminArten.Mahnungen:
                        case TerminArten.Lastschriften:
                        case TerminArten.Überweisungen:
                            mainForm.ShowZahlungsverkehr(termin.GebäudeId,true);
                            break;
                        case TerminArten.Rechnungen:
                            mainForm.ShowBuchungen(true, termin.GebäudeId);
                            break;
                        case TerminArten.Eichfisten: 
                            mainForm.ZählerStarten(termin.GebäudeId);
                            break;
                    }
                }
            }
        }

        public DlgTermin(Termin termin)
        {
            try
            {
                // The wait cursor covers InitializeComponent and the view model's database loads;
                // the finally block resets it even if construction throws.
                Mouse.OverrideCursor = Cursors.Wait;

                InitializeComponent();
                // Deferred to SourceInitialized because the native window exists only from then
                // on, so its buttons can be changed only at that point.
                SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();
                _model = new MyViewModel(termin);
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// If Speichern throws, for example from a DataOk check, Close is skipped and the message
        /// is shown, so the user can correct the input.
        /// </summary>
        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.Speichern();
                this.Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Closes without calling Speichern, so edits made in the dialog are not saved on this
        /// path.
        /// </summary>
        private void BtnExecute(object sender, RoutedEventArgs e)
        {
            _execute = true;
            Close();
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void ShowHelp()
        {
            try
            {
                Hilfe.Show(HilfeId.TerminplanerDetails);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        #region viewmodel MyViewModel

        public class MyViewModel : BaseViewModel
        {
            /// <summary>
            /// Termin that is bound and edited. It may be a fresh copy from the database, a built
            /// group termin or the caller's own object (see GetTerminZumEdit).
            /// </summary>
            private Termin _item;
            private DateTime _vonTag;
            private DateTime _bisTag;
            private TimeSpan _bisZeit;
            private ObservableCollection<Gebäude> _gebäuden;
            private ObservableCollection<Lib.Model.Wohnung> _wohnungen;
            private Gebäude _gebäude;
            private Lib.Model.Wohnung _wohnung;
            private string _fensterTitle;
            /// <summary>
            /// Termin as passed in. GetWohnungen uses it to choose the placeholder text.
            /// </summary>
            private readonly Termin _terminOrig;
            /// <summary>
            /// Every flat, loaded once in the constructor. GetDetails and GetWohnungen filter it in
            /// memory rather than querying again.
            /// </summary>
            private readonly List<Lib.Model.Wohnung> _wohnungenAll;
            private TimeSpan _vonZeit;
            private bool _istErledigt;
            private readonly Database _database;

            /// <summary>
            /// Order matters: _wohnungenAll must be loaded before Item is set, because building a
            /// group termin calls GetDetails, which looks up flats. Ini runs last because it reads
            /// Item.
            /// </summary>
            public MyViewModel(Termin termin)
            {
                _database = Global.Database;
                _terminOrig = termin ?? throw new ArgumentNullException(nameof(termin));
                _wohnungenAll = new WohnungenManager(_database).Select();
                Gebäuden = new ObservableCollection<Gebäude>(GetGebäuden());
                Item = GetTerminZumEdit(termin);
                FensterTitle = GetFensterTitle(Item);
                BtnExecuteBezeichnung = GetBtnExecuteBezeichnung(Item);
                BtnExecuteIsVisible = !string.IsNullOrEmpty(BtnExecuteBezeichnung);
                Ini();
            }

            /// <summary>
            /// For all-day termine the stored end is midnight of the next day, but the form shows
            /// the last included day. Example: Von 3 May 00:00 and Bis 4 May 00:00 show BisTag 3
            /// May, and GetBis adds the day back on save.
            /// </summary>
            private void Ini()
            {
                VonTag = Item.Von.Date;
                VonZeit = Item.Von.TimeOfDay;
                BisTag = Item.Ganztägig ? Item.Bis.Date.AddDays(-1) : Item.Bis.Date;
                BisZeit = Item.Bis.TimeOfDay;
            }

            public void Speichern()
            {
                Logger.Log("DlgTermin.MyViewModel.Speichern()");
                Logger.IndentLevel++;
                // Only own appointments (EigeneTermine) are written; every other kind is view-only,
                // and marking it done is not saved here.
                if (Editable)
                {
                    // Von and Bis are rebuilt from the day and time fields. Item.Von and Item.Bis
                    // are never written while the dialog is open.
                    var item = Item.GetItemZumSpeichern();
                    item.Von = GetVon();
                    item.Bis = GetBis();
                    // DataOk does not return false; it throws, so an invalid termin leaves
                    // Speichern through the exception and the Logger indent is not restored.
                    if (item.EditState != EditState.Unchanged && DataOk(item))
                    {
                        Logger.Log($"{Item}");
                        new TermineManager(_database).Update(item);
                    }
                }
                Logger.IndentLevel--;
                Logger.Log("DlgTermin.MyViewModel.Speichern()-finisch");
            }

            public bool BtnExecuteIsVisible { get; set; }
            public string BtnExecuteBezeichnung { get; set; }

            public string FensterTitle
            {
                get { return _fensterTitle; }
                set
                {
                    if (value == _fensterTitle)
                        return;

                    _fensterTitle = value;
                    OnPropertyChanged();
                }
            }

            public Termin Item
            {
                get { return _item; }
                set
                {
                    // Replacing Item refreshes IstErledigt from the new item's ErledigtAm.
                    if (Equals(value, _item)) return;
                    _item = value;
                    OnPropertyChanged();
                    ItemChanged();
                }
            }

            /// <summary>
            /// Sets the checkbox from the loaded item without calling ErledigtChanged, so the
            /// stored ErledigtAm is kept.
            /// </summary>
            private void ItemChanged()
            {
                _istErledigt = Item != null && Item.ErledigtAm.HasValue;
                OnPropertyChanged(nameof(IstErledigt));
            }

            /// <summary>
            /// Checking the box stamps the current time, truncated to the second. Unchecking clears
            /// the date.
            /// </summary>
            private void ErledigtChanged(bool value)
            {
                if (Item != null)
                {
                    Item.ErledigtAm = value ? DateTime.Now.TruncateToSecond() : (DateTime?) null;
                }
            }

            public bool IstErledigt
            {
                get { return _istErledigt; }
                set
                {
                    if (value == _istErledigt)
                        return;

                    _istErledigt = value;
                    OnPropertyChanged();
                    ErledigtChanged(_istErledigt);
                }
            }

            /// <summary>
            /// Only EigeneTermine count as editable. NotEditable is the inverse, offered for
            /// bindings.
            /// </summary>
            public bool Editable => Item.Art == TerminArten.EigeneTermine;

            public bool NotEditable => !Editable;

            /// <summary>
            /// An empty result hides the execute button, through BtnExecuteIsVisible in the
            /// constructor.
            /// </summary>
            private string GetBtnExecuteBezeichnung(Termin termin)
            {
                switch (termin.Art)
                {
                    case TerminArten.Mahnungen:
                    case TerminArten.Lastschriften:
                    case TerminArten.Überweisungen:
                        return "Zahlungsverkehr";
                    case TerminArten.Rechnungen:
                        return "OP/Mahnen";
                    case TerminArten.Eichfisten:
                        return "Zähler";
                    default:
                        return string.Empty;
                }
            }

            private string GetFensterTitle(Termin termin)
            {
                // A group termin takes precedence over the new/edit distinction.
                if (termin.IsSammelTermin) return "Details";
                return termin.EditState == EditState.New ? "Neuen Termin anlegen" : "Termin bearbeiten";
            }

            /// <summary>
            /// A termin with an Id is read again through TermineManager. An unsaved termin without
            /// children is used as given, so edits reach the caller's object. One with children
            /// becomes a group termin.
            /// </summary>
            private Termin GetTerminZumEdit(Termin termin)
            {
                Termin item;
                if (termin.Id != 0)
                {
                    item = new TermineManager(_database).Select(termin.Id, false);
                }
                else
                {
                    item = termin.Termine == null ? termin : CreateSammelTermin(termin);
                }

                return item;
            }

            private Termin CreateSammelTermin(Termin termin)
            {
                var item = termin.GetItemZumSpeichern();
                if (termin.Termine != null)
                {
                    item.Details = GetDetails(termin);
                }
                return item;
            }

            /// <summary>
            /// Builds one numbered line per child termin. The total is left out for meter,
            /// Vorgänge and Aktivitäten items, where the sum is not an amount to pay.
            /// </summary>
            private string GetDetails(Termin pTermin)
            {
                var termine = pTermin.Termine;
                var result = new StringBuilder();
                var betrag = termine.Sum(x => x.Summe).Round();
                if (pTermin.Art != TerminArten.Eichfisten && pTermin.Art != TerminArten.Vorgänge &&
                    pTermin.Art != TerminArten.Aktivitäten)
                {
                    result.AppendLine($"Gesamtbetrag: {betrag:C}");
                    result.AppendLine("");
                }
                // The separator is added before every line except the first, so the text ends
                // without a trailing newline. Numbering starts at 1.
                var zähler = 0;
                foreach (var termin in termine)
                {
                    if (zähler > 0)
                    {
                        result.Append(Environment.NewLine);
                    }
                    zähler++;
                    // A child whose WohnungId matches no flat simply gets no flat part.
                    var wohnung = _wohnungenAll.FirstOrDefault(x => x.Id == termin.WohnungId);
                    result.Append($"{zähler}\t");
                    if (!string.IsNullOrEmpty(termin.Nutzer))
                    {
                        result.Append(termin.Nutzer + "; ");
                    }
                    if (wohnung != null) result.Append(wohnung.BezeichnungMitNummer + "; ");
                    // The format is chosen per child Art, while the total above depends on the
                    // parent's Art.
                    if (termin.Art == TerminArten.Eichfisten)
                    {
                        result.Append($" Eichfrist: {termin.FälligAm:d}, Zählertyp: {termin.Zählertyp}");
                    }
                    else if (termin.Art == TerminArten.Aktivitäten || termin.Art == TerminArten.Vorgänge)
                    {
                        result.Append(termin.Details);
                    }
                    else
                    {
                        result.Append($" {termin.EinnahmeArt}: {termin.Summe:C}");
                    }
                }

                return result.ToString();
            }

            /// <summary>
            /// Runs before _gebäude is assigned, so Wohnungen and Wohnung are already updated when
            /// the Gebäude change is announced. Wohnungen[0] always exists because GetWohnungen
            /// inserts a placeholder at index 0.
            /// </summary>
            private void GebäudeChanging(Gebäude gebäude)
            {
                try
                {
                    Wohnungen = new ObservableCollection<Lib.Model.Wohnung>(GetWohnungen(gebäude));
                    Wohnung = Wohnungen[0];
                }
                catch (Exception e)
                {
                    OnException(e);
                }
            }

            /// <summary>
            /// BisTag is compared as a day first. The full timestamps are then checked, so a
            /// same-day end time earlier than the start is caught as well.
            /// </summary>
            private bool DataOk(Termin termin)
            {
                if (BisTag < VonTag)
                {
                    throw new ApplicationException("Bis darf nicht kleiner als Von sein!");
                }
                if (termin.Bis < termin.Von) 
                {
                    throw new ApplicationException("Bis darf nicht kleiner als Von sein!");
                }
                if (string.IsNullOrEmpty(termin.Betreff)) throw new ApplicationException("Betreff darf nicht leer sein!");
                return true;
            }

            private List<Gebäude> GetGebäuden()
            {
                var manager = new GebäudenManager(_database);
                var result = manager.SelectSortiertAktive();
                const string allText = "<Alle Gebäude>";
                // A placeholder with Id 0 at index 0 stands for every building.
                result.Insert(0, new Gebäude {Id = 0, Bezeichnung = allText});
                return result;
            }

            private List<Lib.Model.Wohnung> GetWohnungen(Gebäude gebäude)
            {
                // A null building yields a list holding only the placeholder.
                var result = gebäude != null
                    ? _wohnungenAll.FindAll(x => x.GebäudeId == gebäude.Id)
                    : new List<Lib.Model.Wohnung>();
                // Group termine list their flats in Details, so their placeholder points there
                // instead of offering every flat.
                var allText = _terminOrig.IsSammelTermin ? "siehe Details" : "<Alle Wohnungen>";
                result.Insert(0, new Lib.Model.Wohnung {Bezeichnung = allText});
                return result;
            }

            public ObservableCollection<Gebäude> Gebäuden
            {
                get { return _gebäuden; }
                set
                {
                    if (Equals(value, _gebäuden))
                        return;

                    _gebäuden = value;
                    OnPropertyChanged();
                }
            }

            public Gebäude Gebäude
            {
                get { return _gebäude; }
                set
                {
                    if (Equals(value, _gebäude)) return;
                    GebäudeChanging(value);
                    _gebäude = value;
                    OnPropertyChanged();
                }
            }

            public ObservableCollection<Lib.Model.Wohnung> Wohnungen
            {
                get { return _wohnungen; }
                set
                {
                    if (Equals(value, _wohnungen))
                        return;

                    _wohnungen = value;
                    OnPropertyChanged();
                }
            }

            public Lib.Model.Wohnung Wohnung
            {
                get { return _wohnung; }
                set
                {
                    if (Equals(value, _wohnung))
                        return;

                    _wohnung = value;
                    OnPropertyChanged();
                }
            }

            public bool Ganztägig
            {
                // Reads and writes Item.Ganztägig directly. The setter also announces
                // NichtGanztägig, which is derived from it.
                get { return Item.Ganztägig; }
                set
                {
                    if (value == Item.Ganztägig)
                        return;

                    Item.Ganztägig = value;
                    OnPropertyChanged();
                    OnPropertyChanged("NichtGanztägig");
                    GanztägigChanged();
                }
            }

            /// <summary>
            /// Switching to all-day zeroes both times and takes VonTag from the loaded Item.Von.
            /// Switching back changes no field.
            /// </summary>
            private void GanztägigChanged()
            {
                if (Ganztägig)
                {
                    VonTag = Item.Von.Date;
                    VonZeit = new TimeSpan(0, 0, 0);
                    BisTag = BisTag.Date;
                    BisZeit = new TimeSpan(0, 0, 0);
                }
            }

            public bool NichtGanztägig => !Ganztägig;

            public DateTime VonTag
            {
                get { return _vonTag; }
                set
                {
                    if (value.Equals(_vonTag))
                        return;

                    _vonTag = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// A null from the date control is not stored. The recursive call with the current date
            /// returns at the equality check, and the following OnPropertyChanged makes the control
            /// show the kept date again.
            /// </summary>
            public DateTime? VonTagBinding
            {
                get { return _vonTag; }
                set
                {
                    if (value.Equals(_vonTag))
                        return;
                    if (value.HasValue)
                    {
                        _vonTag = value.Value;
                    }
                    else
                    {
                        VonTagBinding = _vonTag;
                    }
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Same handling as VonTagBinding: a cleared end date is rejected and the previous
            /// BisTag is shown again.
            /// </summary>
            public DateTime? BisTagBinding
            {
                get { return _bisTag; }
                set
                {
                    if (value == _bisTag)
                        return;
                    if (value.HasValue)
                    {
                        _bisTag = value.Value;
                    }
                    else
                    {
                        BisTagBinding = _bisTag;
                    }
                    OnPropertyChanged();
                }
            }

            public DateTime BisTag
            {
                get { return _bisTag; }
                set
                {
                    if (value.Equals(_bisTag))
                        return;

                    _bisTag = value;
                    OnPropertyChanged();
                }
            }

            public TimeSpan VonZeit
            {
                get { return _vonZeit; }
                set
                {
                    if (value.Equals(_vonZeit))
                        return;

                    _vonZeit = value;
                    OnPropertyChanged();
                }
            }

            public TimeSpan BisZeit
            {
                get { return _bisZeit; }
                set
                {
                    if (value.Equals(_bisZeit))
                        return;

                    _bisZeit = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Only hours and minutes are added, so seconds in VonZeit are dropped. Example: VonTag
            /// 3 May and VonZeit 14:30:45 give 3 May 14:30.
            /// </summary>
            private DateTime GetVon()
            {
                if (Ganztägig)
                    return VonTag;

                return
                    VonTag.AddHours(VonZeit.Hours)
                        .AddMinutes(VonZeit.Minutes);
            }

            /// <summary>
            /// All-day turns the inclusive last day back into the exclusive next midnight: BisTag 3
            /// May becomes 4 May 00:00.
            /// </summary>
            private DateTime GetBis()
            {
                if (Ganztägig)
                    return BisTag.AddDays(1);

                return
                    BisTag.AddHours(BisZeit.Hours)
                        .AddMinutes(BisZeit.Minutes);
            }
        }

        #endregion

        /// <summary>
        /// Marking F1 as handled keeps the key from being processed further once help is shown.
        /// </summary>
        private void DlgTermin_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }
    }
}
