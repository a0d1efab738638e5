/*
 * Builds a backup archive. The application folder and/or the live database are copied into a
 * staging folder zipTemp under the application path, the database copies there are compacted, and
 * ZipWrapper packs the folder into the archive path given by BackupfileHelper.GetZipPath. Sichern
 * is the one public method that drives the run. Staging, compaction and zipping must run in that
 * order, because compaction searches for the files that staging created. Progress from ZipWrapper
 * flows back through StatusMajor and StatusMinor into bindable properties, and the Abbrechen flag
 * travels the other way as the cancel answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Helpers;
using Lib.Manager;
using Lib.Tasks;
using Lib.ViewModels;

namespace Lib.Backup
{
    public class DlgBackupViewModel : BaseViewModel
    {
        private SicherungTyp _sicherungTyp;
        /// <summary>
        /// Blocks a second Sichern while one is running; it is cleared in the finally block of
        /// Sichern.
        /// </summary>
        private bool _isWorkingNow;

        [NotNull] private readonly BackupHelper _backupHelper;

        private int _progressAktuell;
        private int _progressGesamt;
        private int _maxAktuell;
        private int _maxGesamt;
        private string _textAktuell;
        private string _textGesamt;
        private string _backupVerzeichnis;
        private bool _pathExists;

        /// <summary>
        /// Each progress callback copies this into e.Cancel, so a change reaches ZipWrapper the
        /// next time it reports progress.
        /// </summary>
        public bool Abbrechen { get; set; }

        /// <summary>
        /// Staging folder &lt;application path&gt;\zipTemp: everything in it is zipped, and it is
        /// deleted after each run that got past the directory check.
        /// </summary>
        [NotNull]
        private string TempDir { get; }

        [NotNull]
        private string CurrentDir { get; }

        public DlgBackupViewModel()
        {
            _backupHelper = new BackupHelper(null);
            // Going through the setter here also sets PathExists from the saved backup path.
            BackupVerzeichnis = _backupHelper.Systemdata.BackupPath;
            // zipTemp sits inside the application folder, which is why PrepareFiles names it as an
            // exception when it copies that folder.
            TempDir = Path.Combine(FileHelper.GetApplicationPath(), "zipTemp");
            CurrentDir = Path.Combine(TempDir, "Current");
            MaxAktuell = 100;
            MaxGesamt = 100;
            TextAktuell = "Aktueller Programmschritt:";
            TextGesamt = "Gesamt:";
        }

        public string BackupVerzeichnis
        {
            get => _backupVerzeichnis;
            set
            {
                if (value == _backupVerzeichnis)
                {
                    return;
                }

                _backupVerzeichnis = value;
                // PathExists is recomputed only when the path text changes, so a folder created
                // later under the same path shows up only after a new assignment.
                PathExists = Directory.Exists(_backupVerzeichnis);
                OnPropertyChanged(nameof(BackupVerzeichnis));
            }
        }

        public bool PathExists
        {
            get => _pathExists;
            set
            {
                if (value == _pathExists)
                {
                    return;
                }

                _pathExists = value;
                OnPropertyChanged(nameof(PathExists));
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
        /// Returns without work when a run is already active. It throws ApplicationException before
        /// any file is touched if the backup directory is missing. Otherwise it stages files,
        /// compacts the staged databases, zips TempDir and calls ResetAppStart on the live
        /// database.
        /// </summary>
        public void Sichern(SicherungTyp sicherungTyp)
        {
            Logger.Log("DlgBackupViewModel.Sichern()");
            Logger.IndentLevel++;

            if (_isWorkingNow)
            {
                return;
            }

            _sicherungTyp = sicherungTyp;

            if (!Directory.Exists(BackupVerzeichnis))
            {
                throw new ApplicationException("Das Verzeichnis '" + BackupVerzeichnis + "' existiert nicht!");
            }

            _isWorkingNow = true;
            try
            {
                PrepareSicherung();

                // Runs after PrepareSicherung, so it compacts the copies in TempDir and CurrentDir
                // and not the live database file.
                CompactDatabases();

                var zipPath = BackupfileHelper.GetZipPath(BackupVerzeichnis, _backupHelper.DatabasePath, _sicherungTyp);

                // Labels are reset before zipping because StatusMinor overwrites TextAktuell with
                // the wrapper's step text.
                TextAktuell = "Aktueller Programmschritt:";
                TextGesamt = "Gesamt:";
                var zw = new ZipWrapper();
                zw.StatusMajor += StatusMajor;
                zw.StatusMinor += StatusMinor;
                zw.DoWork(TempDir, zipPath, _backupHelper.ArchiveDescription);

                using (var db = DatabaseFactory.CreateDatabase(_backupHelper.DatabasePath))
                {
                    new SystemdataManager(db).ResetAppStart();
                }
            }
            finally
            {
                // Runs on success and on failure, so no zipTemp folder is left behind and the busy
                // flag is released for the next run.
                FileHelper.DeleteDirectory(TempDir);
                _isWorkingNow = false;
                Logger.IndentLevel--;
                Logger.Log("DlgBackupViewModel.Sichern()-finisch");
            }
        }

        /// <summary>
        /// Per-step handler: it answers with the cancel flag and copies the step value and text
        /// into the bound properties.
        /// </summary>
        private void StatusMinor(object sender, [NotNull] IntCancelEventArgs e)
        {
            e.Cancel = Abbrechen;
            ProgressAktuell = e.Zahl;
            TextAktuell = e.Text;
        }

        private void StatusMajor(object sender, [NotNull] IntCancelEventArgs e)
        {
            e.Cancel = Abbrechen;
            ProgressGesamt = e.Zahl;
        }

        /// <summary>
        /// Worked cases: CurrentDatabase skips PrepareFiles and only stages the database, Documents
        /// only copies the application folder, and Database and DatabaseAndDocuments do both. On
        /// failure the partly filled staging folder is removed before the exception is rethrown.
        /// </summary>
        private void PrepareSicherung()
        {
            try
            {
                FileHelper.RecreateDirectory(TempDir);

                if (_sicherungTyp != SicherungTyp.CurrentDatabase)
                {
                    PrepareFiles();
                }

                if (_sicherungTyp != SicherungTyp.Documents)
                {
                    DatenbankVorbereiten();
                }
            }
            catch
            {
                if (Directory.Exists(TempDir))
                {
                    FileHelper.DeleteDirectory(TempDir);
                }

                throw;
            }
        }

        /// <summary>
        /// The exceptions list holds the staging folder name and the live database file name. The
        /// database is staged separately by DatenbankVorbereiten.
        /// </summary>
        private void PrepareFiles()
        {
            var appPath = FileHelper.GetApplicationPath();
            var exceptions = new List<string>
                             {
                                 "zipTemp",
                                 Path.GetFileName(_backupHelper.DatabasePath)
                             };
            var archivHelp = new ArchivHelper(GetArchiveType());
            archivHelp.CopyDirectory(appPath, TempDir, exceptions);
        }

        /// <summary>
        /// Database maps to Datenbanken, Documents maps to Documente, and every other value maps to
        /// DatenbankenUndDokumente. CurrentDatabase never gets here because PrepareFiles is skipped
        /// for it.
        /// </summary>
        private ArchivType GetArchiveType()
        {
            switch (_sicherungTyp)
            {
                case SicherungTyp.Database:
                    return ArchivType.Datenbanken;
                case SicherungTyp.Documents:
                    return ArchivType.Documente;
                default:
                    return ArchivType.DatenbankenUndDokumente;
            }
        }

        private void CompactDatabases()
        {
            var dbs = GetDatabasesToCompact();
            foreach (var db in dbs)
            {
                if (File.Exists(db))
                {
                    DatabaseFactory.KomprimiereDatabase(db);
                }
            }
        }

        /// <summary>
        /// Collects *.hvd files that sit directly in TempDir and in CurrentDir, without subfolders.
        /// It returns an empty list when TempDir is missing, and CurrentDir is searched only when
        /// TempDir exists.
        /// </summary>
        [NotNull]
        private List<string> GetDatabasesToCompact()
        {
            var dbs = new List<string>();

            var fileEnding = "*.hvd";
            if (Directory.Exists(TempDir))
            {
                var databases = Directory.GetFiles(TempDir, fileEnding).ToList();
                dbs.AddRange(databases);
                
                if (Directory.Exists(CurrentDir))
                {
                    databases = Directory.GetFiles(CurrentDir, fileEnding).ToList();
                    dbs.AddRange(databases);
                }
            }

            return dbs;
        }

        /// <summary>
        /// Stages the live database. path.txt records its full path, and the file is copied under
        /// its own name into CurrentDir, overwriting an earlier copy. AppendText adds to an
        /// existing path.txt, while the restore side reads only its first line.
        /// </summary>
        private void DatenbankVorbereiten()
        {
            Directory.CreateDirectory(CurrentDir);

            using (var sw = File.AppendText(Path.Combine(CurrentDir, "path.txt")))
            {
                sw.WriteLine(_backupHelper.DatabasePath);
            }

            File.Copy(_backupHelper.DatabasePath, Path.Combine(CurrentDir, Path.GetFileName(_backupHelper.DatabasePath)), true);
        }

        /// <summary>
        /// Confirmation text: a backup on a local hard disk is lost together with that disk, and
        /// the user is asked whether to back up to the set path anyway.
        /// </summary>
        public string LokaleSicherungPfadMessage =>
            "Ihr Sicherungspfad befindet sich auf einer lokalen Festplatte!"
            + "\nBitte beachten Sie, dass bei einem möglichen Defekt dieses Datenträgers"
            + "\nder Zugriff auf das Sicherungsarchiv ebenfalls nicht mehr möglich ist."
            + "\nWir raten zur Verwendung von externen Sicherungsdatenträgern (z.B. USB-Sticks)."
            + "\n\nMöchten Sie Ihre Sicherung dennoch auf den eingestellten Pfad vornehmen?";
        
    }
}
