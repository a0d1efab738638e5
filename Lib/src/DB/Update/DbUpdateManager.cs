/*
 * Brings a database's schema up to the version this program expects by running yearly updaters in
 * a fixed order. The stored version is a fixed-width "YYYY.NN.NNNN" string, so plain ordinal
 * string comparison orders versions correctly. Update reads the stored version once and caches it,
 * and then gates each yearly step on that same starting value. Each yearly step decides whether
 * its updater runs, and the updater applies its own sub-steps and advances the stored version
 * number. After the steps, the program title and version are written to System.ProgVersion, unless
 * the database turned out to be newer than expected.
 */
using System;
using System.Data;
using System.Windows.Forms;
using DBImportLibrary;
using Lib.Annotations;
using Lib.DB.Update._2019;
using Lib.Manager;
using Lib.Model;

namespace Lib.DB.Update {
    public class DbUpdateManager {
        /// <summary>
        /// Filled on first access and never refreshed, so every later check, including the gate of
        /// each yearly step, sees the version from before any updater ran, even after the updaters
        /// have raised the stored version.
        /// </summary>
        private DbVersion _dbVersion;
        [NotNull] private readonly Database _database;

        public DbUpdateManager([NotNull] Database database) {
            _database = database;
        }

        [NotNull]
        private DbVersion GetDbVersion() {
            // Loads the version row on first use and then reuses the cached object.
            return _dbVersion ?? (_dbVersion = new DbVersionManager(_database).SelectById());
        }

        [NotNull]
        private DbVersion DbVersion => GetDbVersion();

        /// <summary>
        /// Returns only what the 2019 updater reported, and false when that step is skipped or no
        /// update is needed. ApplicationException escapes unchanged, and any other failure is
        /// wrapped in a German message for the user.
        /// </summary>
        public bool Update(string title) {
            Logger.Log("DbUpdateManager.Update(title="+title+")");
            Logger.IndentLevel++;
            var blackbox = false;
            try {
                var version = DbVersion.Version;
                // Ordinal comparison works here because all versions share the same width. For
                // example, "2019.00.0005" against "2025.00.0013" first differs at the fourth
                // character, '1' < '2', so it sorts lower.
                const string maxVersion = "2025.00.0013";
                // A newer database is only flagged and reported, not rejected. No updater runs,
                // and the flag later blocks the ProgVersion write.
                if (String.CompareOrdinal(version, maxVersion) > 0) {
                    _database.DbVersionIstNeuerAlsErwartet = true;
                    var msg = "Die Datenbankversion '" + version + "' ist neuer als '" + maxVersion + "', die diese Programmversion erwartet!";
                    Logger.Log(msg);
                    MessageBox.Show(msg);
                }
                // Strictly lower only, so a database at exactly the maximum version skips all
                // updaters and only gets the ProgVersion write.
                if (String.Compare(version, maxVersion, StringComparison.Ordinal) < 0) {
                    WaitForm.ShowWaitForm();
                    // Pumps pending window messages so the wait form can paint before the long,
                    // blocking update work starts.
                    Application.DoEvents();
                    try {
                        // The order matters, because each year's updater builds on the schema left
                        // by the earlier years. Every step re-checks the cached starting version,
                        // so a database at "2007.00.0005" passes every gate and runs all of them.
                        Update2007();
                        Update2008();
                        Update2009();
                        Update2010();
                        Update2011();
                        Update2012();
                        Update2013();
                        Update2014();
                        Update2015();
                        Update2016();
                        Update2017();
                        Update2018();
                        // Only the 2019 updater reports a result, and it becomes the return value
                        // of Update.
                        blackbox = Update2019();
                        Update2020();
                        Update2021();
                        Update2022();
                        Update2023();
                        Update2024();
                        Update2025();
                    }
                    finally {
                        // In a finally block, so the wait form closes even when an updater throws.
                        WaitForm.HideWaitForm();
                    }
                }
                // Single quotes in the title are doubled so they stay inside the SQL literal, e.g.
                // A'B becomes A''B. A null title is treated as empty, giving " Version " followed
                // by the version number.
                var stmt = "Update System set ProgVersion = '" + (title ?? String.Empty).Replace("'", "''") + " Version " + Settings.VersionNumber + "'";
                if (!_database.DbVersionIstNeuerAlsErwartet) {
                    _database.Execute(stmt, CommandType.Text);
                }

                return blackbox;
            }
            catch (ApplicationException) {
                throw;
            }
            catch (Exception exc) {
                throw new Exception(
                    "Fehler beim Datenbankupdate\n" +
                    "Das Programm kann nicht ausgeführt werden.\n" +
                    "Bitte wenden Sie sich an den Support um Unterstützung zu erhalten.\n\n" +
                    exc, exc);
            }
            finally {
                Logger.IndentLevel--;
                Logger.Log("DbUpdateManager.Update()-finisch");
            }
        }

        private void Update2007() {
            Logger.Log("DbUpdateManager.Update2007()");
            var version = DbVersion.Version;
            const string nextVersion = "2007.99.9999";
            // Uses <= against a ".99.9999" ceiling, so any 2007 version or earlier passes.
            // "2007.00.0019" is not above "2007.99.9999", so the updater is still called and its
            // own checks skip the steps already applied.
            if (String.Compare(version, nextVersion, StringComparison.Ordinal) <= 0) {
                Updater2007.Update(_database, DbVersion.Version);
            }
        }

        private void Update2008() {
            Logger.Log("DbUpdateManager.Update2008()");
            const string nextVersion = "2008.99.9999";
            if (String.Compare(DbVersion.Version, nextVersion, StringComparison.Ordinal) <= 0) {
                new Updater2008(_database).Update(DbVersion.Version);
            }
        }

        private void Update2009() {
            Logger.Log("DbUpdateManager.Update2009()");
            const string nextVersion = "2009.99.9999";
            if (String.Compare(DbVersion.Version, nextVersion, StringComparison.Ordinal) <= 0) {
                Updater2009.Update(_database, DbVersion.Version);
            }
        }

        private void Update2010() {
            Logger.Log("DbUpdateManager.Update2010()");
            const string nextVersion = "2010.99.9999";
            if (String.Compare(DbVersion.Version, nextVersion, StringComparison.Ordinal) <= 0) {
                Updater2010.Update(_database, DbVersion.Version);
            }
        }

        private void Update2011() {
            Logger.Log("DbUpdateManager.Update2011()");
            const string nextVersion = "2011.99.9999";
            if (String.Compare(DbVersion.Version, nextVersion, StringComparison.Ordinal) <= 0) {
                Updater2011.Update(_database, DbVersion.Version);
            }
        }

        private void Update2012() {
            Logger.Log("DbUpdateManager.Update2012()");
            const string nextVersion = "2012.99.9999";
            if (String.Compare(DbVersion.Version, nextVersion, StringComparison.Ordinal) <= 0) {
                Updater2012.Update(_database, DbVersion.Version);
            }
        }

        private void Update2013() {
            Logger.Log("DbUpdateManager.Update2013()");
            const string nextVersion = "2013.99.9999";
            if (String.Compare(DbVersion.Version, nextVersion, StringComparison.Ordinal) <= 0) {
                Updater2013.Update(_database, DbVersion.Version);
            }
        }

        private void Update2014() {
            Logger.Log("DbUpdateManager.Update2014()");
            const string nextVersion = "2014.99.9999";
            if (String.Compare(DbVersion.Version, nextVersion, StringComparison.Ordinal) <= 0) {
                Updater2014.Update(_database, DbVersion.Version);
            }
        }

        private void Update2015() {
            Logger.Log("DbUpdateManager.Update2015()");
            const string nextVersion = "2015.99.9999";
            if (String.Compare(DbVersion.Version, nextVersion, StringComparison.Ordinal) <= 0) {
                new Updater2015(_database).Update(DbVersion.Version);
            }
        }

        private void Update2016() {
            // From here on the ceiling is ".00.9999", so only versions whose middle part is "00"
            // for that year qualify. For example, "2016.01.0000" sorts above "2016.00.9999" and
            // skips this step.
            const string nextVersion = "2016.00.9999";
            if (String.Compare(DbVersion.Version, nextVersion, StringComparison.Ordinal) <= 0) {
                new Updater2016(_database).Update(DbVersion.Version);
            }
        }

        private void Update2017() {
            var version = DbVersion.Version;
            const string nextVersion = "2017.00.9999";
            if (String.Compare(version, nextVersion, StringComparison.Ordinal) <= 0) {
                Updater2017.Update(_database, version);
            }
        }

        private void Update2018() {
            var version = DbVersion.Version;
            const string nextVersion = "2018.00.9999";
            if (String.Compare(version, nextVersion, StringComparison.Ordinal) <= 0) {
                Updater2018.Update(_database, version);
            }
        }

        private bool Update2019() {
            var blackbox = false;
            var version = DbVersion.Version;
            const string nextVersion = "2019.00.9999";
            if (String.Compare(version, nextVersion, StringComparison.Ordinal) <= 0) {
                // Stays false when the gate skips the 2019 updater.
                blackbox = Updater2019.Update(_database, version);
            }

            return blackbox;

        }

        private void Update2020() {
            var version = DbVersion.Version;
            const string nextVersion = "2020.00.9999";
            if (String.Compare(version, nextVersion, StringComparison.Ordinal) <= 0) {
                Updater2020.Update(_database, version);
            }
        }

        private void Update2021() {
            var version = DbVersion.Version;
            const string nextVersion = "2021.00.9999";
            if (String.Compare(version, nextVersion, StringComparison.Ordinal) <= 0) {
                Updater2021.Update(_database, version);
            }
        }

        private void Update2022() {
            var version = DbVersion.Version;
            const string nextVersion = "2022.00.9999";
            if (String.Compare(version, nextVersion, StringComparison.Ordinal) <= 0) {
                Updater2022.Update(_database, version);
            }
        }

        private void Update2023() {
            var version = DbVersion.Version;
            const string nextVersion = "2023.00.9999";
            if (String.Compare(version, nextVersion, StringComparison.Ordinal) <= 0) {
                Updater2023.Update(_database, version);
            }
        }

        private void Update2024() {
            var version = DbVersion.Version;
            const string nextVersion = "2024.00.9999";
            if (String.Compare(version, nextVersion, StringComparison.Ordinal) <= 0) {
                Updater2024.Update(_database, version);
            }
        }

        private void Update2025() {
            var version = DbVersion.Version;
            const string nextVersion = "2025.00.9999";
            if (String.Compare(version, nextVersion, StringComparison.Ordinal) <= 0) {
                Updater2025.Update(_database, version);
            }
        }

    }
}
