/*
 * Builds file paths for backup archives. The name combines the database file name, the backup kind
 * and today's date with the .hds extension. The file is placed in the target folder and gets a
 * numbered suffix if that name is already taken. GetZipPath chains these steps, while each helper
 * can also be called on its own.
 */
using System;
using System.IO;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.Tasks
{
    public class BackupfileHelper
    {
        /// <summary>
        /// Returns null when dbPath has no file name part, for example null or a path ending in a
        /// separator, because GetZipName_ then yields null.
        /// </summary>
        public static string GetZipPath([NotNull] string zielVerzeichnis, string dbPath, SicherungTyp sicherungTyp)
        {
            string zipPath = null;

            var dbName = Path.GetFileName(dbPath);
            if (dbName != null)
            {
                var name = GetZipName_(dbName, sicherungTyp);
                if (name != null)
                {
                    zipPath = GetPathErweitert(Path.Combine(zielVerzeichnis, name));
                }
            }

            return zipPath;
        }

        /// <summary>
        /// A free fullPath is returned unchanged; otherwise counters from 2 upward are tried until
        /// no file exists. If archive.hds and archive(2).hds both exist, the result is
        /// archive(3).hds. Nothing is created here, so the name is free only at the moment of the
        /// check.
        /// </summary>
        public static string GetPathErweitert(string fullPath)
        {
            if (File.Exists(fullPath))
            {
                var counter = 2;
                var pathMitCounter = GetPathMitCounter(fullPath, counter);
                while (File.Exists(pathMitCounter))
                {
                    pathMitCounter = GetPathMitCounter(fullPath, ++counter);
                }

                return pathMitCounter;
            }

            return fullPath;
        }

        /// <summary>
        /// Inserts the counter in parentheses before the extension and keeps the folder when the
        /// path has one.
        /// </summary>
        public static string GetPathMitCounter(string path, int counter)
        {
            var directory = Path.GetDirectoryName(path);
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);

            var newName = $"{name}({counter}){extension}";

            return directory != null ? Path.Combine(directory, newName) : newName;
        }

        [CanBeNull]
        public static string GetZipName_(string dbName, SicherungTyp sicherungTyp)
        {
            string zipName = null;
            if (!string.IsNullOrEmpty(dbName))
            {
                // Spaces become underscores; today's short date follows in the current culture's
                // format, with slashes in that format replaced by dots.
                dbName = dbName.Replace(' ', '_');
                var zusatz = GetZusatzName(sicherungTyp);
                var datum = DateTime.Today.ToShortDateString().Replace('/', '.').Replace('\\', '.');
                // Example: "Meine Daten.db" with CurrentDatabase gives
                // "Meine_Daten.db_Datenbanksicherung_Aktuell_", then the date and ".hds"; the
                // database's own extension stays inside the name.
                zipName = dbName + "_" + zusatz + "_" + datum + ".hds";
            }

            return zipName;
        }

        /// <summary>
        /// Any value not handled by a case falls back to "Sicherung".
        /// </summary>
        private static string GetZusatzName(SicherungTyp sicherungTyp)
        {
            switch (sicherungTyp)
            {
                case SicherungTyp.CurrentDatabase:
                    return "Datenbanksicherung_Aktuell";
                case SicherungTyp.Database:
                    return "Datenbanksicherung_Alle";
                case SicherungTyp.DatabaseAndDocuments:
                    return "Komplettsicherung";
                case SicherungTyp.Documents:
                    return "Dokumentensicherung";
                default:
                    return "Sicherung";
            }
        }
    }
}
