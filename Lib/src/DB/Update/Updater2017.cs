/*
 * Brings a database below version 2017.00.0001 up to that version in a single transaction. The
 * report removals and the new version number are committed together, or on any exception both are
 * rolled back and the exception is rethrown. Versions compare as ordinal strings, so
 * '2016.00.0009' sorts below '2017.00.0001' as long as every version keeps this zero-padded
 * layout.
 */
using System;
using System.Data;
using Lib.DB.Update._2016;

namespace Lib.DB.Update
{
    public class Updater2017
    {
        public static void Update(Database db, string currentVersion)
        {
            db.BeginTransaction();
            try
            {
                if (String.Compare(currentVersion, "2017.00.0001", StringComparison.Ordinal) < 0)
                {
                    Update001(db);
                    db.Execute("Update System set Versionsnummer = '2017.00.0001'", CommandType.Text);
                }
                // Commit also runs when the version is already current and nothing was executed.
                db.Commit();
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Removes two report entries by name from both Reports and ReportFiles.
        /// </summary>
        private static void Update001(Database db)
        {
            var sql = "DELETE FROM Reports WHERE ReportBez = 'Unvollständige Bankverbindungen'";
            db.Execute(sql, CommandType.Text);
            sql = "DELETE FROM ReportFiles WHERE Report = 'Unvollständige Bankverbindungen'";
            db.Execute(sql, CommandType.Text);
            sql = "DELETE FROM Reports WHERE ReportBez = 'Unvollständige Nutzungsverhältnisse'";
            db.Execute(sql, CommandType.Text);
            sql = "DELETE FROM ReportFiles WHERE Report = 'Unvollständige Nutzungsverhältnisse'";
            db.Execute(sql, CommandType.Text);
        }
    }
}
