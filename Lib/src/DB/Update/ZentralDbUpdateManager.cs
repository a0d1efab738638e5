/*
 * Prepares and updates the central database. The constructor makes sure a System table with a
 * version row exists, seeding it at "2024.00.0001" when the table is missing, so that the version
 * read in Update always has a row to load. Update compares the cached version with the expected
 * maximum "2024.00.0002" using ordinal string comparison. It reports a newer database and runs the
 * 2024 step for an older one. Failures other than ApplicationException are wrapped in a German
 * support message.
 */
using System;
using System.Data;
using System.Windows.Forms;
using DBImportLibrary;
using Lib.DB.Update.Zentral;
using Lib.Manager;
using Lib.Model;

namespace Lib.DB.Update {
    public class ZentralDbUpdateManager {
        private DbVersion _dbVersion;
        private readonly Database _database;

        public ZentralDbUpdateManager(Database database) {
            _database = database;
            var def = new DbDefinition(database);
            // Runs in the constructor, so the version table exists before Update first reads the
            // version.
            CreateVersionstabelleWennNötig(def);
        }

        public bool Update() {
            try {
                var version = DbVersion.Version;
                const string maxVersion = "2024.00.0002";
                if (String.CompareOrdinal(version, maxVersion) > 0) {
                    _database.DbVersionIstNeuerAlsErwartet = true;
                    var msg = "Die Datenbankversion '" + version + "' ist neuer als '" + maxVersion +
                              "', die diese Programmversion erwartet!";
                    Logger.Log(msg);
                    MessageBox.Show(msg);
                }
                if (String.Compare(version, maxVersion, StringComparison.Ordinal) < 0) {
                    WaitForm.ShowWaitForm();
                    Application.DoEvents();
                    try {
                        Update2024();
                    }
                    finally {
                        WaitForm.HideWaitForm();
                    }
                }
                // Reports true whenever no exception occurred, including when the database was
                // newer than expected or already current.
                return true;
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
                Logger.Log("ZentralDbUpdateManager.Update()-finisch");
            }
        }

        private void Update2024() {
            var version = DbVersion.Version;
            const string nextVersion = "2024.00.9999";
            if (String.Compare(version, nextVersion, StringComparison.Ordinal) <= 0) {
                // With the Zentral prefix, the name resolves to Lib.DB.Update.Zentral.Updater2024
                // rather than to another class called Updater2024.
                Zentral.Updater2024.Update(_database, version);
            }
        }

        private DbVersion DbVersion => GetDbVersion();

        private DbVersion GetDbVersion() {
            return _dbVersion ?? (_dbVersion = new DbVersionManager(_database).SelectById());
        }

        private void CreateVersionstabelleWennNötig(DbDefinition def) {
            var database = def.Database;
            def.Database.BeginTransaction();
            try {
                if (!def.TableExists("System")){
                    // Versionsnummer is Text(12), exactly the length of a version string such as
                    // "2024.00.0001" (4+1+2+1+4 characters).
                    string stmt = $@"CREATE TABLE System ({Environment.NewLine}" + 
                                  $"    Id Text(50),{Environment.NewLine}" + 
                                  $"    Versionsnummer Text(12),{Environment.NewLine}" + 
                                  "    Constraint PK_System Primary Key (Id))";
                    database.Execute(stmt, CommandType.Text);
                    // Seeds the central database one step below the maximum, so the 2024 step runs
                    // right after the table is created.
                    stmt = "INSERT INTO System (Id, Versionsnummer) VALUES ('SYSTEM', '2024.00.0001')";
                    database.Execute(stmt, CommandType.Text);
                }
                database.Commit();
            }
            catch (Exception exc) {
                // Logs the failure before rolling back and rethrowing, so nothing from the table
                // creation persists.
                Logger.Log(exc.ToString());
                database.Rollback();
                throw;
            }
        }
    }
}
