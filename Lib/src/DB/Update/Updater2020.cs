/*
 * Applies 2020 steps 0001 to 0004 in one transaction when the current version sorts ordinally
 * before '2020.00.0004', then records that version. Each private step checks the same version
 * string again against its own number, so only steps not yet applied run. For example, from
 * '2020.00.0002', Update001 and Update002 are skipped and only Update004 runs. Update returns
 * false whether or not anything ran, and on failure it rolls back and rethrows.
 */
using System.Data;

namespace Lib.DB.Update
{
    public class Updater2020
    {
        public static bool Update(Database db, string currentVersion)
        {
            if (string.CompareOrdinal(currentVersion, "2020.00.0004") < 0)
            {
                db.BeginTransaction();
                try
                {
                    Update001(db, currentVersion);
                    Update002(db, currentVersion);
                    Update004(db, currentVersion);

                    db.Execute("Update System set Versionsnummer = '2020.00.0004'", CommandType.Text);

                    db.Commit();
                }
                catch (System.Exception)
                {
                    db.Rollback();
                    throw;
                }
            }

            return false;
        }

        private static void Update001(Database db, string currentVersion)
        {
            if (string.CompareOrdinal(currentVersion, "2020.00.0001") < 0)
            {
                var sql = "UPDATE ReportFiles SET IstSystemReport = -1 WHERE Bezeichnung = 'Sonderumlageliste'";
                db.Execute(sql, CommandType.Text);
            }
        }

        private static void Update002(Database db, string currentVersion)
        {
            if (string.CompareOrdinal(currentVersion, "2020.00.0002") < 0)
            {
                var dbDefinition = new DbDefinition(db);
                // Adds Lastschrifttyp when it is missing, then sets it to 0 on every SepaMandate
                // row, including rows that already held a value.
                dbDefinition.AddColumnIntIfNotExists("SepaMandate","Lastschrifttyp", true);
                var sql = "UPDATE SepaMandate SET Lastschrifttyp = 0";
                db.Execute(sql, CommandType.Text);
            }
        }

        private static void Update004(Database db, string currentVersion)
        {
            if (string.CompareOrdinal(currentVersion, "2020.00.0004") < 0)
            {
                // Updater2021 step 0008 drops these two index names again.
                var sql = "CREATE INDEX IND_Buchungsdatum ON Buchungen(GebäudeId, Buchungsdatum, StornoId)";
                db.Execute(sql, CommandType.Text);

                sql = "CREATE INDEX IND_Buchungstext ON Buchungen(GebäudeId, Buchungstext, StornoId)";
                db.Execute(sql, CommandType.Text);
            }
        }
    }
}
