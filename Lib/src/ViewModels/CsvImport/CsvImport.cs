/*
 * Runs a four-step CSV import wizard. An abstract view model tracks the current page, the file
 * path and the parse options, and reloads the file preview whenever an option changes while the
 * column-format page is shown. Setting Dateipfad first detects the delimiter, the quote character
 * and the header row, then loads the data once; setting SelectedTab refreshes the texts and the
 * preview. After loading, CSV columns are paired with model columns by handling insert events on
 * both lists, and the pairs can be saved as a text option and restored later. Spalte holds one
 * column name, its display text and its assigned partner column.
 */
using Lib.DB;
using Lib.Enums;
using Lib.Extensions;
using Lib.Extensions.MVVM;
using Lib.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Media;

namespace Lib.ViewModels.CsvImport
{
    /// <summary>
    /// Derived classes supply the import type, page texts, model columns, stored mapping string and
    /// the import itself; the base class handles navigation, parsing and column pairing.
    /// </summary>
    public abstract class CsvImportBaseViewModel : BaseViewModel
    {
        protected Database Database;

        /// <summary>
        /// While true, FillGrid does nothing, so several option setters in a row don't each reread
        /// the file.
        /// </summary>
        bool _onIni = false;
        /// <summary>
        /// Column names of the first parsed row, taken from its properties.
        /// </summary>
        List<string> _importFelderAll;

        /// <summary>
        /// The constructor calls SetTexte, which runs the abstract GetImporttyp and
        /// GetPageBeschreibungen, so their overrides execute before the derived constructor body
        /// has run. The option setters here also call FillGrid, which reads nothing while the page
        /// is not Spaltenformat.
        /// </summary>
        protected CsvImportBaseViewModel()
        {
            Database = Global.Database;
            TrennzeichenTyp = TrennzeichenTypen.Semikolon;
            // "{kein}" stands for no quote character; GetFormat turns any entry longer than one
            // character into null.
            TexterkennungszeichenList = new List<string>() { "\"", "'", "{kein}" };
            Texterkennungszeichen = TexterkennungszeichenList[0];
            ButtonNextEnabled = true;
            ErsteZeileNr = 1;
            SetTexte();
        }

        /// <summary>
        /// Reapplies the mapping string from GetCsvZuordnungen to the columns loaded by FillData;
        /// NextErlaubt enables the matching button only when every stored name is present.
        /// </summary>
        public void ZuordnungenWiederholen()
        {
            var optionen = GetOptionen();
            OptionenÜbernehmen(optionen);
        }
        /// <summary>
        /// Assigning the path runs DateiPfadChanged through the setter, which detects the options
        /// and loads the preview.
        /// </summary>
        public void DateiVerarbeiten(string path)
        {
            Dateipfad = path;
        }
        /// <summary>
        /// On Fertig this runs the import and returns its result without changing the page; on
        /// other pages it moves on only when NextErlaubt_ allows it and returns false.
        /// </summary>
        public bool NextPage()
        {
            bool import = false;
            if (SelectedTab == ImportPages.Fertig)
            {
                if (Importieren())
                    import = true;
            }
            else
                SelectedTab = GetNextPage();
            return import;
        }
        /// <summary>
        /// Relies on the pages being consecutive enum values; the setter then updates the texts and
        /// the Previous button.
        /// </summary>
        public void PreviousPage()
        {
            SelectedTab = SelectedTab - 1;
        }

        #region Properties

        string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                if (value == _title)
                    return;
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        private string _pageBeschreibung;

        public string PageBeschreibung
        {
            get { return _pageBeschreibung; }
            set
            {
                if (value == _pageBeschreibung)
                    return;
                _pageBeschreibung = value;
                OnPropertyChanged("PageBeschreibung");
            }
        }

        ImportPages _selectedTab;

        public ImportPages SelectedTab
        {
            get { return _selectedTab; }
            set
            {
                if (value == _selectedTab)
                    return;
                _selectedTab = value;
                OnPropertyChanged("SelectedTab");
                // The new value must be stored first, because the texts and the preview are
                // rebuilt from SelectedTab.
                SelectedTabChanged();
            }
        }

        string _dateipfad;

        public string Dateipfad
        {
            get { return _dateipfad; }
            set
            {
                if (value == _dateipfad)
                    return;
                _dateipfad = value;
                OnPropertyChanged("Dateipfad");
                DateiPfadChanged();
            }
        }

        string _buttonNextText;

        public string ButtonNextText
        {
            get { return _buttonNextText; }
            set
            {
                if (value == _buttonNextText)
                    return;
                _buttonNextText = value;
                OnPropertyChanged("ButtonNextText");
            }
        }

        bool _buttonNextEnabled;

        public bool ButtonNextEnabled
        {
            get { return _buttonNextEnabled; }
            set
            {
                if (value == _buttonNextEnabled)
                    return;
                _buttonNextEnabled = value;
                OnPropertyChanged("ButtonNextEnabled");
            }
        }

        bool _buttonPreviousEnabled;

        public bool ButtonPreviousEnabled
        {
            get { return _buttonPreviousEnabled; }
            set
            {
                if (value == _buttonPreviousEnabled)
                    return;
                _buttonPreviousEnabled = value;
                OnPropertyChanged("ButtonPreviousEnabled");
            }
        }

        bool _buttonZuordnungenEnabled;

        public bool ButtonZuordnungenEnabled
        {
            get { return _buttonZuordnungenEnabled; }
            set
            {
                if (value == _buttonZuordnungenEnabled)
                    return;
                _buttonZuordnungenEnabled = value;
                OnPropertyChanged("ButtonZuordnungenEnabled");
            }
        }

        List<string> _texterkennungszeichenList;

        public List<string> TexterkennungszeichenList
        {
            get { return _texterkennungszeichenList; }
            set
            {
                if (Equals(value, _texterkennungszeichenList))
                    return;
                _texterkennungszeichenList = value;
                OnPropertyChanged("TexterkennungszeichenList");
            }
        }

        string _texterkennungszeichen;

        public string Texterkennungszeichen
        {
            get { return _texterkennungszeichen; }
            set
            {
                if (value == _texterkennungszeichen)
                    return;
                _texterkennungszeichen = value;
                OnPropertyChanged("Texterkennungszeichen");
                // Each parse option setter reloads the preview through FillGrid, which reads the
                // file only on the Spaltenformat page and not during SetDefaultParameter.
                FillGrid();
            }
        }

        TrennzeichenTypen _trennzeichenTyp;

        public TrennzeichenTypen TrennzeichenTyp
        {
            get { return _trennzeichenTyp; }
            set
            {
                if (value == _trennzeichenTyp)
                    return;
                _trennzeichenTyp = value;
                OnPropertyChanged("TrennzeichenTyp");
                FillGrid();
            }
        }

        private bool _spaltenbezeichnungVorhanden;

        public bool SpaltenbezeichnungVorhanden
        {
            get { return _spaltenbezeichnungVorhanden; }
            set
            {
                if (value == _spaltenbezeichnungVorhanden)
                    return;
                _spaltenbezeichnungVorhanden = value;
                OnPropertyChanged("SpaltenbezeichnungVorhanden");
                FillGrid();
            }
        }

        int _ersteZeileNr;

        public int ErsteZeileNr
        {
            get { return _ersteZeileNr; }
            set
            {
                if (value == _ersteZeileNr)
                    return;
                _ersteZeileNr = value;
                OnPropertyChanged("ErsteZeileNr");
                FillGrid();
            }
        }

        /// <summary>
        /// One object per parsed row, built by ToDataSource; the property names of the first object
        /// become the CSV column names.
        /// </summary>
        List<object> _fileDaten;

        public List<object> FileDaten
        {
            get { return _fileDaten; }
            set
            {
                if (Equals(value, _fileDaten))
                    return;
                _fileDaten = value;
                OnPropertyChanged("FileDaten");
            }
        }

        /// <summary>
        /// CSV columns still available for assignment; OptionenÜbernehmen removes the ones it
        /// assigns.
        /// </summary>
        ObservableCollectionEx<Spalte> _fileSpalten;

        public ObservableCollectionEx<Spalte> FileSpalten
        {
            get { return _fileSpalten; }
            set
            {
                if (Equals(value, _fileSpalten))
                    return;
                _fileSpalten = value;
                OnPropertyChanged("FileSpalten");
            }
        }

        /// <summary>
        /// Target columns of the import; each may carry its assigned CSV column in Child.
        /// </summary>
        ObservableCollectionEx<Spalte> _modelSpalten;

        public ObservableCollectionEx<Spalte> ModelSpalten
        {
            get { return _modelSpalten; }
            set
            {
                if (Equals(value, _modelSpalten))
                    return;
                _modelSpalten = value;
                OnPropertyChanged("ModelSpalten");
            }
        }

        private string _errorText;

        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                if (value == _errorText)
                    return;
                _errorText = value;
                OnPropertyChanged("ErrorText");
            }
        }
        #endregion Properties

        #region Abstracts
        protected abstract bool NextErlaubt_();
        protected abstract string GetImporttyp();
        protected abstract bool Importieren();
        protected abstract ObservableCollectionEx<Spalte> GetSpaltenList();
        protected abstract List<string> GetPageBeschreibungen();
        protected abstract string GetCsvZuordnungen();
        #endregion

        #region methods
        /// <summary>
        /// Builds the parse settings for CsvImportHelper from the current option properties.
        /// </summary>
        protected CsvSpaltenFormat GetFormat()
        {
            var f = new CsvSpaltenFormat()
            {
                ErsteZeileNr = this.ErsteZeileNr,
                KopfzeileVorhanden = this.SpaltenbezeichnungVorhanden,
                Trennzeichen = GetTrennzeichen(this.TrennzeichenTyp)
            };
            // "\"" gives the char '"', while "{kein}" (six characters) gives null, meaning no
            // quote character.
            f.Texterkennungszeichen = this.Texterkennungszeichen.Length > 1 ? (char?)null : this.Texterkennungszeichen[0];
            return f;
        }
        /// <summary>
        /// Pairs are written CSV name first, e.g. model column "Name" with child "Nachname" and
        /// "Ort" with "Stadt" give "Nachname-Name;Stadt-Ort"; unassigned model columns are left out
        /// and the trailing ';' is trimmed.
        /// </summary>
        protected string CreateZuordnungOption()
        {
            //Spaltenzuordnungen im Format: "CSV-Feld-Model-Feld;CSV-Feld-Model-Feld;...."
            var paare = ModelSpalten.ToList().FindAll(x => x.Child != null);
            var sb = new StringBuilder();
            foreach (var item in paare)
                sb.Append(item.Child.Bezeichnung1 + "-" + item.Bezeichnung1 + ";");
            return sb.ToString().TrimEnd(';');
        }
        #endregion

        /// <summary>
        /// Parses the whole file with the current format and stores the rows and the error text.
        /// The column lists and their handlers are rebuilt only when there is at least one row and
        /// no error. Returns true whenever the helper reported no errors, even for zero rows, which
        /// NextErlaubt checks separately.
        /// </summary>
        protected bool FillData()
        {
            var helper = new CsvImportHelper(this.Dateipfad);
            var format = GetFormat();
            var res = helper.GetData(format).ToDataSource();
            var daten = res.ToList();
            FileDaten = daten;
            ErrorText = helper.GetLastErrors();
            var isValid = string.IsNullOrEmpty(ErrorText);
            // Both conditions must hold; the single & evaluates both sides.
            if (FileDaten.Count > 0 & isValid)
            {
                var col = ObjectHelper.GetPropertyBezeichnungen(FileDaten[0]);
                _importFelderAll = col;
                FileSpalten = new ObservableCollectionEx<Spalte>(Spalte.GetList(_importFelderAll));
                ModelSpalten = GetSpaltenList();
                // The handlers are attached to the collections created just above.
                FileSpalten.OnInsert += FileSpalten_OnInsert;
                ModelSpalten.OnInsert += TableSpalten_OnInsert;
                ModelSpalten.OnRemove += TableSpalten_OnRemove;
            }
            return isValid;
        }
        /// <summary>
        /// Handles a column dropped onto the CSV list: if it carries an assigned CSV column, that
        /// column is put back at the drop index without raising events and the assignment is
        /// cleared. The event is cancelled in every case, so the dropped item itself is not added.
        /// </summary>
        private void FileSpalten_OnInsert(object sender, ObservableParameter e)
        {
            var spalte = sender as Spalte;
            if (spalte != null)
            {
                if (spalte.Child != null)
                {
                    FileSpalten.InsertOhneEvent(e.Index, spalte.Child);
                    spalte.Child = null;
                }
            }
            //Nix einfügen
            e.Cancel = true;
        }
        /// <summary>
        /// Handles a CSV column dropped onto the model list by assigning it as Child of a model
        /// column instead of inserting it.
        /// </summary>
        private void TableSpalten_OnInsert(object sender, ObservableParameter e)
        {
            var spalte = sender as Spalte;
            if (spalte != null)
            {
                //neues Element einfügen
                var index = e.Index == 0 ? 0 : e.Index - 1;
                // The target is the model column just before the drop position, e.g. dropping at
                // index 3 assigns to ModelSpalten[2], while index 0 targets the first column.
                var modelSp = ModelSpalten[index]; //muss index  sein, weil es ja eine neue CSV-Spalte gibt
                if (modelSp.Child != null)
                {
                    // A CSV column already assigned there is returned to the CSV list at position
                    // Count - 1 before it is replaced.
                    FileSpalten.InsertOhneEvent(FileSpalten.Count - 1, modelSp.Child);
                }

                modelSp.Child = spalte;
                // The insert is cancelled only when the sender is a Spalte.
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Removals from the model list are cancelled so the model columns stay in place.
        /// </summary>
        private void TableSpalten_OnRemove(object sender, ObservableParameter e)
        {
            //Remove nicht berücksichtigen
            e.Cancel = true;
        }
        /// <summary>
        /// Checks the current page before moving on. Start needs a path and throws otherwise;
        /// Spaltenformat needs a successful reload with at least one row, and then decides whether
        /// the stored mappings can be reapplied. Every other page passes.
        /// </summary>
        protected bool NextErlaubt()
        {
            bool ok = true;
            switch (this.SelectedTab)
            {
                case ImportPages.Start:
                    {
                        if (string.IsNullOrEmpty(this.Dateipfad))
                            throw new ApplicationException("Wählen Sie bitte eine Datei zum Importieren!");
                        break;
                    }
                case ImportPages.Spaltenformat:
                    {
                        ok = FillGrid();
                        if (ok)
                        {
                            if (FileDaten.Count == 0)
                            {
                                this.ErrorText = "Es gibt keine Daten!";
                                ok = false;
                            }
                            if (ok)
                            {
                                var optionen = GetOptionen();
                                ButtonZuordnungenEnabled = AlleOptionenExistieren(optionen);
                            }
                        }
                        break;
                    }
            }
            return ok;
        }
        /// <summary>
        /// A null or empty path loads nothing.
        /// </summary>
        private void DateiPfadChanged()
        {
            if (!string.IsNullOrEmpty(Dateipfad))
            {
                // Detection runs first with reloading suppressed, so the single FillGrid
                // afterwards uses all detected values.
                SetDefaultParameter();
                FillGrid();
            }
        }
        private void SelectedTabChanged()
        {
            SetTexte();
            ButtonPreviousEnabled = SelectedTab == ImportPages.Start ? false : true;
            // Loads the preview on arrival at Spaltenformat; on other pages FillGrid returns false
            // without reading.
            FillGrid();
        }
        private ImportPages GetNextPage()
        {
            if (NextErlaubt_())
                return SelectedTab + 1;
            else
                return SelectedTab;
        }

        /// <summary>
        /// Asks CsvImportHelper for the quote character, the delimiter and the header line, and
        /// stores them in the option properties.
        /// </summary>
        void SetDefaultParameter()
        {
            // Keeps every setter below from re-reading the file; it is reset at the end, also when
            // an exception occurs before that.
            _onIni = true;
            try
            {
                var helper = new CsvImportHelper(this.Dateipfad);

                var tk = helper.TexterkennungErmitteln();
                // When no quote character is detected, this selects the "{kein}" entry of
                // TexterkennungszeichenList.
                this.Texterkennungszeichen = tk == null ? "{kein}" : tk.ToString();

                char t = helper.Trennzeichenermitteln();
                this.TrennzeichenTyp = GetTrennzeichen(t);

                var kopfzeilenNr = helper.GetKopfZeileNr();
                // Without a detected header line, ErsteZeileNr and SpaltenbezeichnungVorhanden
                // keep their current values.
                if (kopfzeilenNr != null)
                {
                    this.ErsteZeileNr = (int)kopfzeilenNr;
                    this.SpaltenbezeichnungVorhanden = true;
                }
            }
            finally
            {
                _onIni = false;
            }
        }
        /// <summary>
        /// Every character other than ';' and tab maps to Leerzeichen, e.g. a detected ',' yields
        /// Leerzeichen.
        /// </summary>
        private TrennzeichenTypen GetTrennzeichen(char trenn)
        {
            if (trenn == ';')
                return TrennzeichenTypen.Semikolon;
            else if (trenn == '\t')
                return TrennzeichenTypen.Tabstop;
            else
                return TrennzeichenTypen.Leerzeichen;
        }
        /// <summary>
        /// Inverse of the char overload for the three known types; any other value throws.
        /// </summary>
        private char GetTrennzeichen(TrennzeichenTypen trennzeichenTyp)
        {
            switch (trennzeichenTyp)
            {
                case TrennzeichenTypen.Semikolon:
                    return ';';
                case TrennzeichenTypen.Tabstop:
                    return '\t';
                case TrennzeichenTypen.Leerzeichen:
                    return ' ';
                default:
                    throw new ApplicationException("Trennzeichen ist nicht ausgefüllt!");
            }
        }

        private void SetTexte()
        {
            SetButtonNextText();
            Title = GetTitle();
            PageBeschreibung = GetPageBeschreibung();
        }
        /// <summary>
        /// On Fertig the text and the enabled state are left unchanged.
        /// </summary>
        private void SetButtonNextText()
        {
            if (SelectedTab != ImportPages.Fertig)
            {
                ButtonNextText = "Weiter >";
                ButtonNextEnabled = true;
            }
        }
        /// <summary>
        /// Indexes the list by the page's numeric value, so GetPageBeschreibungen must hold one
        /// entry per page in enum order.
        /// </summary>
        private string GetPageBeschreibung()
        {
            return GetPageBeschreibungen()[(int)SelectedTab];
        }
        private string GetTitle()
        {
            // The page's numeric value plus one, e.g. value 1 gives "Schritt 2 von 4".
            var p = (int)(this.SelectedTab) + 1;
            return $"Import-Assistent: {GetImporttyp()} - Schritt {p} von 4";
        }
        /// <summary>
        /// Returns true only when the file was actually read and reported no errors; exceptions go
        /// to OnException instead of propagating.
        /// </summary>
        private bool FillGrid()
        {
            bool ret = false;
            try
            {
                if (SelectedTab == ImportPages.Spaltenformat)
                {
                    if (!_onIni)
                        ret = FillData();
                }
            }
            catch (Exception ex)
            {
                OnException(ex);
            }
            return ret;
        }
        /// <summary>
        /// Parses the GetCsvZuordnungen string back into model columns, each with its CSV column as
        /// Child; "Nachname-Name;Stadt-Ort" gives Name(Nachname) and Ort(Stadt). A null or empty
        /// string yields an empty list.
        /// </summary>
        private List<Spalte> GetOptionen()
        {
            var list = new List<Spalte>();
            var opt = GetCsvZuordnungen();
            if (!string.IsNullOrEmpty(opt))
            {
                var paare = opt.Split(';');
                foreach (var paar in paare)
                {
                    var val = paar.Split('-');
                    // The second part is the model name and the first part the CSV name, matching
                    // the order written by CreateZuordnungOption.
                    list.Add(new Spalte(val[1]) { Child = new Spalte(val[0]) });
                }
            }

            return list;
        }
        /// <summary>
        /// True only if every stored model name is in ModelSpalten and every stored CSV name is in
        /// FileSpalten; an empty list yields true.
        /// </summary>
        private bool AlleOptionenExistieren(List<Spalte> optionen)
        {
            var ms = ModelSpalten.ToList();
            var fs = FileSpalten.ToList();

            foreach (var opt in optionen)
            {
                var m = ms.Exists(x => x.Bezeichnung1 == opt.Bezeichnung1);
                if (!m)
                    return false;

                var f = fs.Exists(x => x.Bezeichnung1 == opt.Child.Bezeichnung1);
                if (!f)
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Assigns each stored CSV column to the model column of the same name and removes that CSV
        /// column from FileSpalten without events, so it can't be assigned a second time.
        /// </summary>
        private void OptionenÜbernehmen(List<Spalte> optionen)
        {
            foreach (var opt in optionen)
            {
                var m = ModelSpalten.FirstOrDefault(x => x.Bezeichnung1 == opt.Bezeichnung1);
                var f = FileSpalten.FirstOrDefault(x => x.Bezeichnung1 == opt.Child.Bezeichnung1);

                if (m != null)
                {
                    // The assigned Child is the new Spalte built by GetOptionen, not the instance
                    // from FileSpalten; only the names match.
                    m.Child = opt.Child;
                }

                // If no model column matched, the CSV column is still removed when it is found.
                var tmp = FileSpalten.IndexOf(f);

                //Feld löschen
                if (tmp >= 0)
                    FileSpalten.RemoveOhneEvent(tmp);
            }
        }

    }

    /// <summary>
    /// Parse settings passed to CsvImportHelper.GetData; a null Texterkennungszeichen means no
    /// quote character.
    /// </summary>
    public class CsvSpaltenFormat
    {
        public char Trennzeichen { get; set; }
        public char? Texterkennungszeichen { get; set; }
        public int ErsteZeileNr { get; set; }
        public bool KopfzeileVorhanden { get; set; }
    }

    /// <summary>
    /// One column of either list; a model column holds its assigned CSV column in Child, which
    /// changes Bezeichnung, Anzeige and Color.
    /// </summary>
    public class Spalte : INotifyPropertyChanged
    {
        private string _bezeichnung1;
        private Spalte _child;
        private string _anzeige1;

        public Spalte(string bezeichnung)
        {
            Bezeichnung1 = bezeichnung;
            Anzeige1 = bezeichnung;
        }

        /// <summary>
        /// Bezeichnung1 is the enum name, which mapping strings match against; Anzeige1 is its
        /// description for display.
        /// </summary>
        public Spalte(CsvImportAdressen.AdresseFelder feld)
        {
            Bezeichnung1 = feld.ToString();
            Anzeige1 = feld.GetDescription();
        }

        /// <summary>
        /// Gibt die Bezeichnung zusammen mit dem Childelement zurück. 
        /// Wird für das Datagrid von CSV-Spalten benutzt
        /// </summary>
        public string Bezeichnung
        {
            get
            {
                // For example, "Name" with child "Nachname" gives "Name(Nachname)".
                if (Child == null)
                    return Bezeichnung1;
                else
                    return Bezeichnung1 + "(" + Child.Bezeichnung1 + ")";
            }
        }
        public Brush Color
        {
            get
            {
                // Green marks a column that has an assignment.
                if (Child == null)
                    return Brushes.Black;
                else
                    return Brushes.Green;
            }
        }

        public string Bezeichnung1
        {
            get { return _bezeichnung1; }
            set
            {
                if (value == _bezeichnung1)
                    return;
                _bezeichnung1 = value;
                OnPropertyChanged();
                // Bezeichnung is computed from this value, so its change is announced as well.
                OnPropertyChanged("Bezeichnung");
            }
        }

        public string Anzeige1
        {
            get { return _anzeige1; }
            set
            {
                if (value == _anzeige1)
                    return;
                _anzeige1 = value;
                OnPropertyChanged();
                OnPropertyChanged("Anzeige");
            }
        }

        /// <summary>
        /// Gibt Anzeige zusammen mit dem Childelement zurück. 
        /// Wird für das Datagrid von Model-Spalten benutzt
        /// </summary>
        public string Anzeige
        {
            get
            {
                if (Child == null)
                    return Anzeige1;
                else
                    return Anzeige1 + "(" + Child.Anzeige1 + ")";
            }
        }



        public Spalte Child
        {
            get { return _child; }
            set
            {
                if (Equals(value, _child))
                    return;
                _child = value;
                // All three computed properties read Child, so each change is announced.
                OnPropertyChanged();
                OnPropertyChanged("Bezeichnung");
                OnPropertyChanged("Anzeige");
                OnPropertyChanged("Color");
            }
        }

        public static List<Spalte> GetList(IEnumerable<string> list)
        {
            var felder = new List<Spalte>();
            foreach (var item in list)
                felder.Add(new Spalte(item));
            return felder;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }
}
