/*
 * Supports backup and restore. It reads the report file list and the system data from one database
 * when constructed, then answers later questions without further database access. Those questions
 * are whether a file is a system report, what description a new archive gets, and whether a
 * backup's recorded version matches the running program. The version that ArchiveDescription
 * writes after its marker is what GetVersionnummerAusDescription reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Extensions;
using Lib.Manager;
using Lib.Model;

namespace Lib.Tasks
{
    /// <summary>
    /// Klasse für die Wiederherstellung der Datenbank. Alle Abfragen müssen in einer Datenbank erfolgen.
    /// </summary>
    public class BackupHelper
    {
        [NotNull] private readonly List<ReportFile> _reportFiles;

        /// <summary>
        /// Without a path, DatabaseFactory.DbPath is used. The database stays open only for the two
        /// reads and is disposed at the end of the using block.
        /// </summary>
        public BackupHelper(string databasePath = null)
        {
            this.DatabasePath = databasePath ?? DatabaseFactory.DbPath;

            using (var database = DatabaseFactory.CreateDatabase(this.DatabasePath))
            {
                this._reportFiles = new ReportfileManager(database).Select();
                this.Systemdata = new SystemdataManager(database).SelectById(null);
            }
        }

        [NotNull] public Systemdata Systemdata { get; }
        [NotNull] public string DatabasePath { get; }

        public string ArchiveDescription
        {
            get
            {
                return $"{Global.AppSettings.AppName} - Datensicherung vom {DateTime.Today.ToShortDatum()}\nArchivversion: {Settings.VersionNumber}";
            }
        }

        /// <summary>
        /// Compares the file name, without folder and extension, against the report names;
        /// "Rechnung.rpt" is looked up as "Rechnung". Empty or unknown names count as not being
        /// system reports.
        /// </summary>
        public bool IsSystemReport(string fileName)
        {
            var ret = false;
            if (!string.IsNullOrEmpty(fileName))
            {
                var file = System.IO.Path.GetFileNameWithoutExtension(fileName);
                var reportFile = this._reportFiles.Find(x => x != null && x.Bezeichnung == file);
                if (reportFile != null)
                {
                    ret = reportFile.IstSystemReport;
                }
            }

            return ret;
        }

        /// <summary>
        /// Prüft, ob die aktuelle Programmversion mit der Versionsnummer eines Backup übereinstimmt
        /// </summary>
        /// <param name="description">Beschreibung des Backup</param>
        public bool IsRestoreAllowed(string description)
        {
            // Requires an exact ordinal string match with Settings.VersionNumber; a description
            // without the marker is compared as an empty string.
            return Settings.VersionNumber == this.GetVersionnummerAusDescription(description);
        }

        /// <summary>
        /// Ermittelt die Versionsnummer aus der Backup Description
        /// </summary>
        /// <param name="description">Archivbeschreibung der Backup Datei</param>
        public string GetVersionnummerAusDescription(string description)
        {
            // Takes everything after the first occurrence of the marker and trims it; this fits
            // ArchiveDescription, where the marker and version end the text.
            const string versionMarker = "Archivversion:";
            var versionNumber = string.Empty;
            if (!string.IsNullOrEmpty(description))
            {
                var index = description.IndexOf(versionMarker, StringComparison.Ordinal);
                if (index != -1)
                {
                    versionNumber = description.Substring(index + versionMarker.Length).Trim();
                }
            }

            return versionNumber;
        }
    }
}
