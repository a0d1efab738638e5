/*
 * Restores a backup archive into the application folder. Assigning BackupPath builds an
 * UnzipWrapper for the file, wires its events to this model and enables the restore options that
 * match the archive's type; Unzip then asks for confirmation and runs the wrapper. The
 * ItemsToUnzip handler checks every archive entry against the target folder and moves each
 * existing file aside with a _BKUP suffix. After a finished extraction LöscheBkups drops those
 * side copies, and a failure sends RestoreBkups to put them back. For database archives, the
 * extracted copy in the Current folder replaces the live database, found through the path.txt that
 * the backup side writes, and the Current folder is removed afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Helpers;
using Lib.Tasks;
using Lib.ViewModels;

namespace Lib.Backup
{
    public class DlgUnzipViewModel : BaseViewModel
    {
        /// <summary>
        /// The suffix is added to the full file name and does not replace the extension:
        /// Vorlagen\brief.dot is set aside as Vorlagen\brief.dot_BKUP.
        /// </summary>
        private const string _BackupExtension = "_BKUP";
        [NotNull] private readonly BackupHelper _backupHelper;

        private bool _isWorkingNow;
        private int _progressAktuell;
        private int _progressGesamt;
        private int _maxAktuell;
        private int _maxGesamt;
        private string _textAktuell;
        private string _textGesamt;
        private string _backupPath;
        private bool _datenbankEnabled;
        private bool _datenbankenEnabled;
        private bool _datenbankenUndDokumenteEnabled;
        private bool _dokumenteEnabled;
        private bool _archivVorhanden;

        /// <summary>
        /// Entry list accepted by ItemsToUnzip. LöscheBkups and RestoreBkups walk it and do nothing
        /// while it is null.
        /// </summary>
        private List<string> UnzipList { get; set; }

        /// <summary>
        /// Full path the saved database was copied to; it is set only when
        /// AktuelleDatenbankErsetzen actually replaces the file.
        /// </summary>
        public string RestoredDatabase { get; private set; }
        public string BackupVerzeichnis { get; private set; }

        /// <summary>
        /// Root that the archive is extracted into and that every entry must stay inside; Ini sets
        /// it to the application path.
        /// </summary>
        private string ZielDirectory { get; set; }
        /// <summary>
        /// Copied into e.Cancel on every progress report from the wrapper.
        /// </summary>
        public bool Abbrechen { get; set; }
        /// <summary>
        /// Wrapper for the archive at BackupPath. It is null until an existing file is chosen and
        /// is rebuilt on every change of BackupPath.
        /// </summary>
        private UnzipWrapper Zip { get; set; }

        /// <summary>
        /// BackupPath is not set here, so Zip stays null and ArchivVorhanden false until a path is
        /// assigned.
        /// </summary>
        public DlgUnzipViewModel([NotNull] BackupHelper backupHelper)
        {
            _backupHelper = backupHelper;

            Ini();
        }

        private void Ini()
        {
            BackupVerzeichnis = _backupHelper.Systemdata.BackupPath;
            MaxAktuell = 100;
            MaxGesamt = 100;
            TextAktuell = "Aktueller Programmschritt:";
            TextGesamt = "Gesamt:";
            ZielDirectory = FileHelper.GetApplicationPath();
        }

        /// <summary>
        /// Returns false without touching files if a run is active or the user declines the
        /// warning. It throws ApplicationException if BackupPath is not an existing file, which
        /// includes null because File.Exists(null) is false. It returns true after a completed run,
        /// also when the user declined replacing the database.
        /// </summary>
        public bool Unzip(SicherungTyp sicherungTyp)
        {
            Logger.Log($"DlgUnzipViewModel.Unzip({sicherungTyp})");
            Logger.IndentLevel++;
            
            if (_isWorkingNow)
            {
                return false;
            }

            if (!File.Exists(BackupPath))
            {
                throw new ApplicationException("Die Datei '" + BackupPath + "' existiert nicht!");
            }

            // The warning names what will be lost, per GetSicherungsMessage, and a negative answer
            // ends the call before the busy flag is set.
            var sicherungsMessage = GetSicherungsMessage(sicherungTyp);
            if (!AntwortIstPositiv(sicherungsMessage, null))
            {
                return false;
            }
            _isWorkingNow = true;

            try
            {
                DatabaseFactory.DisposeAll();

                if (Zip == null)
                {
                    throw new NullReferenceException(nameof(Zip));
                }

                Zip.DoWork(_backupHelper, sicherungTyp);

                // Reached only after DoWork returned, so side copies are dropped only after a
                // finished extraction. A file the archive did not bring back gets its original
                // restored first.
                LöscheBkups();

                if (sicherungTyp != SicherungTyp.Documents)
                {
                    AktuelleDatenbankErsetzen();
                }
            }
            catch
            {
                RestoreBkups();
                throw;
            }
            finally
            {
                // The Current folder exists only for database archives. It holds the extracted
                // database copy and path.txt and is removed whatever the outcome.
                if (sicherungTyp != SicherungTyp.Documents)
                {
                    if (ZielDirectory == null)
                    {
                        throw new NullReferenceException(nameof(ZielDirectory));
                    }
                    var curr = Path.Combine(ZielDirectory, "Current");
                    if (Directory.Exists(curr))
                    {
                        Directory.Delete(curr, true);
                    }
                }

                _isWorkingNow = false;
            }

            Logger.IndentLevel--;
            Logger.Log($"DlgUnzipViewModel.Unzip({sicherungTyp})-finisch");

            return true;
        }

        /// <summary>
        /// Worked example: the live database is D:\Daten\neu.hvd and path.txt names C:\Alt\alt.hvd.
        /// The source is then &lt;ZielDirectory&gt;\Current\alt.hvd and the target is
        /// D:\Daten\alt.hvd, so the saved file name is placed in the live database's folder.
        /// Because the paths differ, DarfErsetzen asks first, and on a no nothing is copied.
        /// </summary>
        private void AktuelleDatenbankErsetzen()
        {
            var gesicherteDbPfad = GetPathGesicherteDatenbank();

            if (gesicherteDbPfad == null)
            {
                throw new ApplicationException("Die gesicherte Datenbank wurde nicht gefunden!");
            }

            var currDbDir = Path.GetDirectoryName(_backupHelper.DatabasePath);
            if (currDbDir == null)
            {
                throw new ApplicationException("Kann nicht directory von dem Namen='" + _backupHelper.DatabasePath + "' bekommen!");
            }

            var gesichertDbName = Path.GetFileName(gesicherteDbPfad);

            if (ZielDirectory == null)
            {
                throw new NullReferenceException(nameof(ZielDirectory));
            }
            var sourceDbPath = Path.Combine(Path.Combine(ZielDirectory, "Current"), gesichertDbName);

            if (!File.Exists(sourceDbPath))
            {
                throw new ApplicationException("Die Quelle-Datenbank '" + sourceDbPath + "' existiert nicht!");
            }

            var zielDbPath = Path.Combine(currDbDir, gesichertDbName);
            if (DarfErsetzen(gesicherteDbPfad))
            {
                // The old file has to be gone because File.Copy without the overwrite flag throws
                // when the target exists.
                DeleteDatabase(zielDbPath);
                File.Copy(sourceDbPath, zielDbPath);
                RestoredDatabase = zielDbPath;
            }
        }

        /// <summary>
        /// Plain case-sensitive string comparison: when path.txt names exactly the current database
        /// path, the file is replaced without a question.
        /// </summary>
        private bool DarfErsetzen([NotNull] string gesicherteDbPfad)
        {
            var darfErsetzen = true;

            if (_backupHelper.DatabasePath != gesicherteDbPfad)
            {
                darfErsetzen = FragenObDatenbankErsetzen(_backupHelper.DatabasePath, gesicherteDbPfad);
            }

            return darfErsetzen;
        }

        /// <summary>
        /// Makes ten passes whether or not a pass succeeds, which takes about one second. Each pass
        /// clears the database pools, waits 100 ms and deletes the file if present, swallowing
        /// errors. The final delete outside the loop lets its exception reach the caller if the
        /// file still exists.
        /// </summary>
        private void DeleteDatabase([NotNull] string zielDbPath)
        {
            for (int c = 0; c < 10; c++)
            {
                try
                {
                    DatabaseFactory.ClearAllPools();
                    Thread.Sleep(100);
                    if (File.Exists(zielDbPath))
                    {
                        File.Delete(zielDbPath);
                    }
                }
                catch
                {
                }
            }

            if (File.Exists(zielDbPath))
            {
                File.Delete(zielDbPath);
            }
        }

        /// <summary>
        /// Shows both locations and returns the user's yes or no from AntwortIstPositiv.
        /// </summary>
        private bool FragenObDatenbankErsetzen(string aktuelleDb, string gesicherteDb)
        {
            var message = "Die zum Zeitpunkt der Sicherung aktive Datenbank im Sicherungsarchiv" 
                          + "\nbefand sich an folgendem Ort: " + gesicherteDb 
                          + "\nDie derzeit aktive Datenbank befindet sich aktuell an folgendem" 
                          + "\nOrt: " + aktuelleDb 
                          + "\n\nSoll die Datenbank aus dem Sicherungsarchiv die aktuelle Datenbank ersetzen?";

            var antwort = AntwortIstPositiv(message, null);
            return antwort;
        }

        /// <summary>
        /// Returns the first line of Current\path.txt, or null when that file is missing or empty.
        /// AktuelleDatenbankErsetzen treats null as "saved database not found".
        /// </summary>
        private string GetPathGesicherteDatenbank()
        {
            string gesicherteDbPfad = null;

            if (ZielDirectory == null)
            {
                throw new NullReferenceException(nameof(ZielDirectory));
            }
            var pathTxt = Path.Combine(Path.Combine(ZielDirectory, "Current"), "path.txt");
            if (File.Exists(pathTxt))
            {
                using (var myReader = new StreamReader(System.IO.File.OpenRead(pathTxt)))
                {
                    gesicherteDbPfad = myReader.ReadLine();
                }
            }

            return gesicherteDbPfad;
        }

        /// <summary>
        /// Every entry is validated before any file is moved, so one null or escaping entry stops
        /// the run before any side copy exists.
        /// </summary>
        private void ItemsToUnzip(object sender, [NotNull] ListStringEventArgs e)
        {
            if (ZielDirectory == null)
            {
                throw new NullReferenceException(nameof(ZielDirectory));
            }
            var liste = e.Liste;
            if (liste == null)
            {
                throw new NullReferenceException(nameof(UnzipList));
            }

            foreach (var s in liste)
            {
                if (s == null || !LiegtInnerhalb(ZielDirectory, Path.Combine(ZielDirectory, s)))
                {
                    throw new ApplicationException("Der Eintrag '" + s + "' liegt außerhalb des Zielverzeichnisses!");
                }
            }

            UnzipList = liste;

            // Each existing target is copied to its side copy and then deleted, so extraction
            // writes into an empty slot. A stale side copy from an earlier run is removed first
            // because File.Copy will not overwrite it.
            foreach (var s in UnzipList)
            {
                var f = Path.Combine(ZielDirectory, s);
                if (File.Exists(f))
                {
                    var b = f + _BackupExtension;
                    if (File.Exists(b))
                    {
                        File.Delete(b);
                    }

                    File.Copy(f, b);
                    File.Delete(f);
                }
            }
        }

        /// <summary>
        /// Worked example with base C:\App, which becomes C:\App\. Docs\a.doc resolves to
        /// C:\App\Docs\a.doc and passes, while ..\x.txt resolves to C:\x.txt and fails. A rooted
        /// entry such as D:\z replaces the base in Path.Combine and fails. The added separator also
        /// rejects C:\AppOld\y and the base folder itself. Case is ignored.
        /// </summary>
        private static bool LiegtInnerhalb([NotNull] string basisVerzeichnis, [NotNull] string pfad)
        {
            var basis = Path.GetFullPath(basisVerzeichnis)
                            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                        + Path.DirectorySeparatorChar;
            return Path.GetFullPath(pfad).StartsWith(basis, StringComparison.OrdinalIgnoreCase);
        }

        private void AddZipEvents()
        {
            if (Zip != null)
            {
                Zip.StatusMajor += StatusMajor;
                Zip.StatusMinor += StatusMinor;
                Zip.ItemsToUnzip += ItemsToUnzip;
            }
        }

        private void RemoveZipEvents()
        {
            if (Zip != null)
            {
                Zip.StatusMajor -= StatusMajor;
                Zip.StatusMinor -= StatusMinor;
                Zip.ItemsToUnzip -= ItemsToUnzip;
            }
        }

        /// <summary>
        /// Entries are combined with ZielDirectory, where ItemsToUnzip created the side copies.
        /// </summary>
        private void RestoreBkups()
        {
            if (UnzipList != null)
            {
                foreach (var f in UnzipList)
                {
                    var ziel = Path.Combine(ZielDirectory, f);
                    var file = ziel + _BackupExtension;
                    if (File.Exists(file))
                    {
                        // Whatever the extraction left at the target is removed so that the
                        // original can be copied back.
                        if (File.Exists(ziel))
                        {
                            File.Delete(ziel);
                        }
                        File.Copy(file, ziel);
                        File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the extracted files: side copies are deleted, but a target the archive did not
        /// recreate first gets its original back.
        /// </summary>
        private void LöscheBkups()
        {
            if (UnzipList != null)
            {
                foreach (var f in UnzipList)
                {
                    var ziel = Path.Combine(ZielDirectory, f);
                    var file = ziel + _BackupExtension;
                    if (File.Exists(file))
                    {
                        if (!File.Exists(ziel))
                        {
                            File.Copy(file, ziel);
                        }
                        File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// CurrentDatabase and Database keep the generic word Daten; only Documents and
        /// DatabaseAndDocuments name more.
        /// </summary>
        private string GetSicherungsMessage(SicherungTyp sicherungTyp)
        {
            var dat = "Daten";
            switch (sicherungTyp)
            {
                case SicherungTyp.Documents:
                    dat = "Dokumente und Serienbriefvorlagen";
                    break;

                case SicherungTyp.DatabaseAndDocuments:
                    dat = "Datenbanken, Dokumente und Serienbriefvorlagen";
                    break;
            }

            var dbMessage = "Achtung: Bei der Wiederherstellung der Daten aus dem Sicherungsarchiv"
                            + "\ngehen die aktuell vorhandenen " + dat + " unwiderruflich verloren."
                            + "\nLegen Sie daher vor dieser Operation unbedingt von Ihrem aktuellen"
                            + "\nDatenbestand eine Sicherung an."
                            + "\n\nWollen Sie die Wiederherstellung jetzt durchführen?";

            return dbMessage;
        }

        /// <summary>
        /// Old handlers are detached before Zip is replaced, so the previous wrapper no longer
        /// calls into this model. Without an existing file, Zip becomes null and ArchivVorhanden
        /// false, while the four enable flags keep their previous values.
        /// </summary>
        private void BackuppathUpdated()
        {
            if (Zip != null)
            {
                RemoveZipEvents();
            }
            Zip = GetZip();
            ArchivVorhanden = Zip != null;
            if (Zip != null)
            {
                AddZipEvents();
                SetNewState(Zip.SicherungTyp);
            }
        }

        /// <summary>
        /// Worked cases: DatabaseAndDocuments enables all four options. Database enables
        /// DatenbankEnabled and DatenbankenEnabled, CurrentDatabase enables only DatenbankEnabled,
        /// and Documents enables only DokumenteEnabled.
        /// </summary>
        private void SetNewState(SicherungTyp sicherungTyp)
        {
            DatenbankEnabled = sicherungTyp == SicherungTyp.CurrentDatabase 
                               || sicherungTyp == SicherungTyp.Database 
                               || sicherungTyp == SicherungTyp.DatabaseAndDocuments;
            DatenbankenEnabled = sicherungTyp == SicherungTyp.Database 
                                 || sicherungTyp == SicherungTyp.DatabaseAndDocuments;
            DatenbankenUndDokumenteEnabled = sicherungTyp == SicherungTyp.DatabaseAndDocuments;
            DokumenteEnabled = sicherungTyp == SicherungTyp.DatabaseAndDocuments 
                               || sicherungTyp == SicherungTyp.Documents;
        }

        /// <summary>
        /// Null for a null, empty or non-existent path; otherwise a new wrapper that extracts into
        /// ZielDirectory.
        /// </summary>
        private UnzipWrapper GetZip()
        {
            if (!string.IsNullOrEmpty(BackupPath) && File.Exists(BackupPath))
            {
                return new UnzipWrapper(BackupPath, ZielDirectory);
            }

            return null;
        }

        public bool ArchivVorhanden
        {
            get => _archivVorhanden;
            set
            {
                if (value == _archivVorhanden)
                {
                    return;
                }

                _archivVorhanden = value;
                OnPropertyChanged(nameof(ArchivVorhanden));
            }
        }

        public bool DatenbankEnabled
        {
            get => _datenbankEnabled;
            private set
            {
                if (value == _datenbankEnabled)
                {
                    return;
                }

                _datenbankEnabled = value;
                OnPropertyChanged(nameof(DatenbankEnabled));
            }
        }

        public bool DatenbankenEnabled
        {
            get => _datenbankenEnabled;
            private set
            {
                if (value == _datenbankenEnabled)
                {
                    return;
                }

                _datenbankenEnabled = value;
                OnPropertyChanged(nameof(DatenbankenEnabled));
            }
        }

        public bool DatenbankenUndDokumenteEnabled
        {
            get => _datenbankenUndDokumenteEnabled;
            private set
            {
                if (value == _datenbankenUndDokumenteEnabled)
                {
                    return;
                }

                _datenbankenUndDokumenteEnabled = value;
                OnPropertyChanged(nameof(DatenbankenUndDokumenteEnabled));
            }
        }

        /// <summary>
        /// Dokumente und Serienbriefvorlagen ...
        /// </summary>
        /// <value>Dokumente enabled</value>
        public bool DokumenteEnabled
        {
            get => _dokumenteEnabled;
            private set
            {
                if (value == _dokumenteEnabled)
                {
                    return;
                }

                _dokumenteEnabled = value;
                OnPropertyChanged(nameof(DokumenteEnabled));
            }
        }

        public string BackupPath
        {
            get => _backupPath;
            set
            {
                if (value == _backupPath)
                {
                    return;
                }

                _backupPath = value;
                OnPropertyChanged(nameof(BackupPath));
                // The change is announced first, then the wrapper and option flags are rebuilt for
                // the new file.
                BackuppathUpdated();
            }
        }

        public int ProgressAktuell
        {
            get => _progressAktuell;
            set
            {
                if (value == _progressAktuell)
                {
                    return;
                }

                _progressAktuell = value;
                OnPropertyChanged(nameof(ProgressAktuell));
            }
        }

        public int ProgressGesamt
        {
            get => _progressGesamt;
            set
            {
                if (value == _progressGesamt)
                {
                    return;
                }

                _progressGesamt = value;
                OnPropertyChanged(nameof(ProgressGesamt));
            }
        }

        public int MaxAktuell
        {
            get => _maxAktuell;
            set
            {
                if (value == _maxAktuell)
                {
                    return;
                }

                _maxAktuell = value;
                OnPropertyChanged(nameof(MaxAktuell));
            }
        }

        public int MaxGesamt
        {
            get => _maxGesamt;
            set
            {
                if (value == _maxGesamt)
                {
                    return;
                }

                _maxGesamt = value;
                OnPropertyChanged(nameof(MaxGesamt));
            }
        }

        public string TextAktuell
        {
            get => _textAktuell;
            set
            {
                if (value == _textAktuell)
                {
                    return;
                }

                _textAktuell = value;
                OnPropertyChanged(nameof(TextAktuell));
            }
        }

        public string TextGesamt
        {
            get => _textGesamt;
            set
            {
                if (value == _textGesamt)
                {
                    return;
                }

                _textGesamt = value;
                OnPropertyChanged(nameof(TextGesamt));
            }
        }

        /// <summary>
        /// Per-step handler: it answers with the cancel flag and mirrors the step value and text.
        /// </summary>
        private void StatusMinor(object sender, [NotNull] IntCancelEventArgs e)
        {
            e.Cancel = Abbrechen;
            ProgressAktuell = e.Zahl;
            TextAktuell = e.Text;
        }

        /// <summary>
        /// Overall handler: it answers with the cancel flag and updates only the number.
        /// </summary>
        private void StatusMajor(object sender, [NotNull] IntCancelEventArgs e)
        {
            e.Cancel = Abbrechen;
            ProgressGesamt = e.Zahl;
        }
    }
}
