/*
 * Builds the path of the daily log file in a "log" folder under the application path. It also
 * reports two logging switches, each of which is on when a marker file exists in the application
 * folder.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Lib.Parameters;

namespace Lib.Helpers {
    public static class LogHelper {
        /// <summary>
        /// This creates the log folder if it is missing, so calling it has a side effect on the
        /// file system.
        /// </summary>
        public static string GetLogName() {
            var path = Path.Combine(Global.ApplicationPath, "log");
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }

            // There is one file per calendar day, named from today's local date in yyyyMMdd form.
            // Entries written on the same day go into the same file.
            var filename = string.Format("Log_{0:yyyyMMdd}.log", DateTime.Today);
            return Path.Combine(path, filename);
        }

        public static bool LogDirekt() {
            return File.Exists(Path.Combine(Global.ApplicationPath, "logonDirekt.txt"));
        }

        public static bool LogStarten() {
            return File.Exists(Path.Combine(Global.ApplicationPath, "logon.txt"));
        }
    }
}
