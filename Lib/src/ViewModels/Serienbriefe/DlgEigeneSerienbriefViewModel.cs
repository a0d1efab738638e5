/*
 * Drives the dialog that creates, duplicates or edits a letter template (Vorlage). The mode comes
 * from ModeNew and the template passed in: new without a template means Neu, new with one means
 * Duplizieren, otherwise Edit. Ini fills the properties for that mode. Speichern validates the
 * file name and Bezeichnung; Speichern_ then writes the record and, for the two new modes, copies
 * a source file into the EigeneBriefvorlagen folder. The class subscribes to
 * BriefartenManager.Inserted on construction and unsubscribes in Dispose; the database is supplied
 * by the caller and is not disposed here.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager.Serienbriefe;
using Lib.Model.Serienbirefe;

namespace Lib.ViewModels.Serienbriefe
{
    public class DlgEigeneSerienbriefViewModel : BaseViewModel
    {
        #region Enums

        private enum Modus
        {
            Neu,
            Duplizieren,
            Edit
        }

        #endregion Enums

        #region Fields

        [NotNull] private readonly Database _database;

        /// <summary>
        /// Snapshot of templates taken once in the constructor; Speichern uses it for the duplicate
        /// file name check, so templates saved later are not included.
        /// </summary>
        [NotNull] private readonly System.Collections.Generic.List<Vorlage> _vorlagenAlle;

        private Modus _modus;

        private ObservableCollection<Briefart> _briefarten;

        [NotNull]
        private Vorlage _vorlage;

        /// <summary>
        /// The template to duplicate or edit; null in Neu mode.
        /// </summary>
        private readonly Vorlage _templateVorlage;
        private bool _editorIstWord;

        #region HelpViewModel

        /// <summary>
        /// In the new modes this is the name without extension, joined with Dateierweiterung on
        /// save; in Edit mode Ini stores the full file name here.
        /// </summary>
        private string _dateiname;
        private string _dateierweiterung;
        private bool _modeNew;

        private string _title;
        private Briefart _briefart;
        private bool _editorIstWählbar;

        #endregion HelpViewModel

        #endregion Fields

        #region Constructors

        public DlgEigeneSerienbriefViewModel([NotNull] Database database, [CanBeNull] Vorlage vorlage, bool modeNew)
        {
            _templateVorlage = vorlage;
            // Must be set before Ini, because GetModus reads it.
            ModeNew = modeNew;
            _database = database;
            _vorlagenAlle = new VorlagenManager(_database).SelectMitDateien();
            AddEvents();
            // Gives Vorlage an instance before Ini runs, so the property is never null even before
            // Ini replaces it.
            _vorlage = new Vorlage();
            Ini();
        }

        #endregion Constructors

        #region Methods

        private void Ini()
        {
            FillBriefarten();

            // The mode and EditorIstWählbar are set before EditorIstWord, because SetErweiterung
            // changes the extension only when the editor is selectable. In Neu, setting
            // EditorIstWord to true therefore yields ".docx". In Duplizieren, the extension is
            // copied from the template instead.
            _modus = GetModus();
            Title = GetTitle(_modus);
            EditorIstWählbar = (_modus == Modus.Neu);

            if (ModeNew)
            {
                Vorlage = new Vorlage();
                if (_modus == Modus.Duplizieren)
                {
                    if (_templateVorlage == null) throw new NullReferenceException(nameof(_templateVorlage));
                    EditorIstWord = _templateVorlage.IstWord;
                    // Example: a template named "Mahnung" gives the proposed name "Mahnung_1".
                    // Bezeichnung is set afterwards, and because Dateiname is no longer empty,
                    // BezeichnungChanged leaves it alone.
                    Dateiname = _templateVorlage.DateinameOhneErweiterung + "_1";
                    Dateierweiterung = _templateVorlage.DateinameErweiterung;
                    Bezeichnung = _templateVorlage.Bezeichnung;
                    Vorlage.EmpfängerkreisId = _templateVorlage.EmpfängerkreisId;
                    Vorlage.BriefartId = _templateVorlage.BriefartId;
                    Vorlage.Beschreibung = _templateVorlage.Beschreibung;
                    Vorlage.Aktiv = _templateVorlage.Aktiv;
                }
                else
                {
                    Vorlage.Aktiv = true;
                    Bezeichnung = "";
                    Vorlage.EmpfängerkreisId = Empfängerkreis.Kontakt;
                    EditorIstWord = true;
                }
                Vorlage.Constructed();
            }
            else
            {
                // Edit mode requires a template. Vorlage is the passed instance itself, so changes
                // apply to the caller's object.
                Vorlage = _templateVorlage ?? throw new NullReferenceException(nameof(_templateVorlage));
                Dateiname = _templateVorlage.Dateiname;
                EditorIstWord = _templateVorlage.IstWord;
            }
        }

        private string GetTitle(Modus modus)
        {
            switch (modus)
            {
                case Modus.Neu: return "Neue Briefvorlage";
                case Modus.Duplizieren: return "Briefvorlage duplizieren";
                default: return "Briefvorlage bearbeiten";
            }
        }

        private Modus GetModus()
        {
            if (ModeNew)
            {
                if (_templateVorlage != null) return Modus.Duplizieren;
                return Modus.Neu;
            }
            return Modus.Edit;
        }

        public void AddEvents()
        {
            BriefartenManager.Inserted += BriefartenManager_Inserted;
        }

        public void RemoveEvents()
        {
            BriefartenManager.Inserted -= BriefartenManager_Inserted;
        }

        private void BriefartenManager_Inserted(object sender, EventArgs e)
        {
            // Senders that are not a Briefart are ignored. A new one is appended to the existing
            // list and selected by Id, without reloading.
            var x = sender as Briefart;
            if (x != null)
            {
                if (Briefarten == null) throw new NullReferenceException(nameof(Briefarten));
                Briefarten.Add(x);
                Briefart = Briefarten.FirstOrDefault(y => (y != null) && (y.Id == x.Id));
            }
        }

        public void Dispose()
        {
            RemoveEvents();
        }

        /// <summary>
        /// Checks differ by mode. In the new modes the file name is built, checked for emptiness,
        /// cleaned of invalid characters and tested for uniqueness; Bezeichnung is required in
        /// every mode. Returns the Id reported by Speichern_.
        /// </summary>
        public int Speichern()
        {
            Logger.Log("DlgEigeneserienbriefeNeuViewModel.Speichern()");
            Logger.IndentLevel++;

            if (Vorlage == null) throw new NullReferenceException(nameof(Vorlage));
            var v = Vorlage;

            if (ModeNew)
            {
                // Example: Dateiname "  Brief " with ".docx" becomes "Brief.docx". The emptiness
                // check runs on the trimmed name without the extension.
                v.Dateiname = (Dateiname ?? "").Trim() + Dateierweiterung;
                if (string.IsNullOrEmpty((Dateiname ?? "").Trim()))
                {
                    throw new ApplicationException("Dateiname darf nicht leer sein!");
                }

                // Example: "A/B.docx" becomes "A_B.docx".
                v.Dateiname = GetSaveFilename(Vorlage.Dateiname);
                // The match is an exact string comparison against the snapshot, ignoring the
                // template with the same Id.
                if (_vorlagenAlle.Exists(x => (x != null) && (x.Dateiname == v.Dateiname) && (x.Id != v.Id)))
                {
                    throw new ApplicationException("Es existiert schon eine Vorlage mit der Datei '" + v.Dateiname + "' ");
                }
            }

            if (string.IsNullOrEmpty(v.Bezeichnung))
            {
                throw new ApplicationException("Bezeichnung darf nicht leer sein!");
            }

            var r = Speichern_();
            Logger.IndentLevel--;
            Logger.Log("DlgEigeneserienbriefeNeuViewModel.Speichern()-finisch");
            return r;
        }

        public HilfeId GetHilfeId()
        {
            switch (_modus)
            {
                case Modus.Neu: return HilfeId.SerienbriefeNeu;
                case Modus.Duplizieren: return HilfeId.SerienbriefeDuplizieren;
                default: return HilfeId.SerienbriefeBasis;
            }
        }

        private int Speichern_()
        {
            Logger.Log("DlgEigeneserienbriefeNeuViewModel.Speichern_()");
            Logger.IndentLevel++;

            if (Vorlage == null) throw new NullReferenceException(nameof(Vorlage));
            // Marking the record New ensures the update below runs even if no property was
            // changed.
            if (!Vorlage.RegistrierungVorhanden)
            {
                Vorlage.EditState = EditState.New;
            }

            if (Vorlage.EditState != EditState.Unchanged)
            {
                if (_modus != Modus.Edit)
                {
                    // Only the new modes copy a file, and only when Vorlage.DateiVorhanden is
                    // false; Edit mode never touches files.
                    if (!Vorlage.DateiVorhanden) KopiereTemplateToFile();
                }

                new VorlagenManager(_database).Update(Vorlage);
                // After the reset, a repeated call skips the update unless something changed again
                // or RegistrierungVorhanden is false.
                Vorlage.EditState = EditState.Unchanged;
            }

            // Returns Vorlage.Id as it stands after Update.
            var r = Vorlage.Id;
            Logger.IndentLevel--;
            Logger.Log("DlgEigeneserienbriefeNeuViewModel.Speichern_-Finisch");
            return r;
        }

        private void KopiereTemplateToFile()
        {
            Logger.Log("DlgEigeneserienbriefeNeuViewModel.KopiereTemplateToFile()");
            Logger.IndentLevel++;
            var sourceFilepath = GetTemplatePath();
            // The target is always EigeneBriefvorlagen under the application path, using the
            // already cleaned Vorlage.Dateiname.
            var path = Path.Combine(Global.ApplicationPath, "EigeneBriefvorlagen");
            if (Vorlage.Dateiname == null) throw new NullReferenceException($"{nameof(Vorlage)}.{nameof(Vorlage.Dateiname)}");

            var filename = Vorlage.Dateiname;
            var destFilepath = Path.Combine(path, filename);
            // An existing file is never overwritten; the save stops with an error instead.
            if (File.Exists(destFilepath))
                throw new ApplicationException($"Die Datei mit dem Namen '{destFilepath}' ist schon vorhanden!");

            Logger.Log($"Kopiere '{sourceFilepath}'-->'{destFilepath}'");
            File.Copy(sourceFilepath, destFilepath);
            Logger.IndentLevel--;
        }

        [NotNull]
        private string GetTemplatePath()
        {
            Logger.Log("DlgEigeneserienbriefeNeuViewModel.GetTemplatePath()");
            Logger.IndentLevel++;

            // Neu copies "_Vorlage" plus the chosen extension from Reporting, for example
            // Reporting/_Vorlage.docx for Word. Duplizieren copies the template's own file from
            // EigeneBriefvorlagen.
            var subDirName = _modus == Modus.Neu ? "Reporting" : "EigeneBriefvorlagen";
            var path = Path.Combine(Global.ApplicationPath, subDirName);
            if (!Directory.Exists(path))
            {
                throw new ApplicationException($"Verzeichnis '{path}' existiert nicht!");
            }

            var fileName = _modus == Modus.Neu ? $"_Vorlage{Dateierweiterung}" : _templateVorlage?.Dateiname;
            // Fails in Duplizieren mode when the template has no file name.
            if (fileName == null) throw new NullReferenceException(nameof(fileName));
            var filePath = Path.Combine(path, fileName);
            if (!File.Exists(filePath))
                throw new ApplicationException($"Die Datei '{filePath}' existiert nicht!");

            Logger.IndentLevel--;
            Logger.Log("DlgEigeneserienbriefeNeuViewModel.GetTemplatePath()-finsch");
            return filePath;
        }

        #endregion Methods

        #region Properties

        public Database Database => _database;

        public bool ModeNew
        {
            get => _modeNew;
            set
            {
                if (value == _modeNew) return;
                _modeNew = value;
                OnPropertyChanged(nameof(ModeNew));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (value == _title) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Reads and writes Vorlage.Bezeichnung directly, so there is no separate field to keep in
        /// sync.
        /// </summary>
        public string Bezeichnung
        {
            get => Vorlage.Bezeichnung;
            set
            {
                if (value == Vorlage.Bezeichnung) return;
                Vorlage.Bezeichnung = value;
                OnPropertyChanged(nameof(Bezeichnung));
                BezeichnungChanged();
            }
        }

        /// <summary>
        /// Only proposes a file name while none is set. Example: Bezeichnung "Einladung" with an
        /// empty Dateiname sets Dateiname to "Einladung"; later changes to Bezeichnung leave it
        /// unchanged.
        /// </summary>
        private void BezeichnungChanged()
        {
            if (string.IsNullOrEmpty(Dateiname)) Dateiname = Bezeichnung;
        }

        public string Dateiname
        {
            get => _dateiname;
            set
            {
                if (value == _dateiname) return;
                _dateiname = value;
                OnPropertyChanged(nameof(Dateiname));
            }
        }

        [NotNull]
        public Vorlage Vorlage
        {
            get => _vorlage;
            private set
            {
                if (Equals(value, _vorlage)) return;
                _vorlage = value;
                OnPropertyChanged(nameof(Vorlage));
            }
        }

        public string Dateierweiterung
        {
            get => _dateierweiterung;
            set
            {
                if (value == _dateierweiterung) return;
                _dateierweiterung = value;
                OnPropertyChanged(nameof(Dateierweiterung));
            }
        }

        public bool EditorIstWord
        {
            get => _editorIstWord;
            set
            {
                if (value == _editorIstWord) return;
                _editorIstWord = value;
                OnPropertyChanged(nameof(EditorIstWord));
                // Recomputes the extension, which takes effect only while the editor is
                // selectable.
                SetErweiterung();
            }
        }

        public bool VorlageIstNeu => Vorlage.Id == 0;

        public bool EditorIstWählbar
        {
            get => _editorIstWählbar;
            set
            {
                if (value == _editorIstWählbar) return;
                _editorIstWählbar = value;
                OnPropertyChanged(nameof(EditorIstWählbar));
            }
        }

        public ObservableCollection<Briefart> Briefarten
        {
            get => _briefarten;
            set
            {
                if (Equals(value, _briefarten)) return;
                _briefarten = value;
                OnPropertyChanged(nameof(Briefarten));
            }
        }

        public Briefart Briefart
        {
            get => _briefart;
            set
            {
                if (Equals(value, _briefart)) return;
                _briefart = value;
                OnPropertyChanged(nameof(Briefart));
            }
        }

        /// <summary>
        /// In Neu mode, Word gives ".docx" and the other editor gives ".crd"; in the other modes
        /// the extension is left as Ini set it.
        /// </summary>
        private void SetErweiterung()
        {
            if (EditorIstWählbar) Dateierweiterung = EditorIstWord ? ".docx" : ".crd";
        }

        private void FillBriefarten()
        {
            Logger.Log("DlgEigeneserienbriefeNeuViewModel.FillBriefarten()");
            Logger.IndentLevel++;

            var list = new BriefartenManager(_database).Select();

            Briefarten = new ObservableCollection<Briefart>(list);

            Logger.IndentLevel--;
            Logger.Log("DlgEigeneserienbriefeNeuViewModel.FillBriefarten()-finisch");
        }

        /// <summary>
        /// Splits the name at every invalid file name character and joins the pieces with "_".
        /// Adjacent invalid characters therefore produce adjacent underscores, for example "a:?b"
        /// becomes "a__b".
        /// </summary>
        private string GetSaveFilename([NotNull] string filename)
        {
            return string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
        }

        #endregion Methods
    }
}
