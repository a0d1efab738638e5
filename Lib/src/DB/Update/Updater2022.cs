/*
 * Applies the 2022 updates, Update001 to Update009, in one transaction to databases below version
 * 2022.00.0010. Each step compares currentVersion against its own threshold with an ordinal string
 * comparison and runs only when the database is older. For example, a database at 2022.00.0005
 * skips Update001 to Update005 and runs Update006 to Update009. The version is set to 2022.00.0010
 * only after all steps, inside the same transaction, so an exception rolls back every step and the
 * version change, then is rethrown. The steps resize address columns, add columns and tables, and
 * insert or change report rows.
 */
using System;
using System.Data;
using Lib.DB.Update._2016;

namespace Lib.DB.Update
{
    public class Updater2022
    {
        /// <summary>
        /// Returns false on every path that returns; failures reach callers as rethrown exceptions,
        /// not through the result.
        /// </summary>
        public static bool Update(Database db, string currentVersion)
        {
            // Databases at 2022.00.0010 or later skip everything, and no transaction is opened for
            // them.
            if (String.Compare(currentVersion, "2022.00.0010", StringComparison.Ordinal) < 0)
            {
                db.BeginTransaction();
                try
                {
                    // Every step receives the version read before the update, so each one decides
                    // against the original version.
                    Update001(db, currentVersion);
                    Update002(db, currentVersion);
                    Update003(db, currentVersion);
                    Update004(db, currentVersion);
                    Update005(db, currentVersion);
                    Update006(db, currentVersion);
                    Update007(db, currentVersion);
                    Update008(db, currentVersion);
                    Update009(db, currentVersion);
                    db.Execute("Update System set Versionsnummer = '2022.00.0010'", CommandType.Text);
                    db.Commit();
                }
                catch (Exception)
                {
                    db.Rollback();
                    throw;
                }
            }

            return false;
        }

        private static void Update001(Database db, string currentVersion)
        {
            if (String.Compare(currentVersion, "2022.00.0001", StringComparison.Ordinal) < 0)
            {
                UpdateGesamtKosten(db);
            }
        }

        private static void Update002(Database db, string currentVersion)
        {
            if (String.Compare(currentVersion, "2022.00.0002", StringComparison.Ordinal) < 0)
            {
                UpdateAdressen(db);
            }
        }

        private static void Update003(Database db, string currentVersion)
        {
            if (String.Compare(currentVersion, "2022.00.0003", StringComparison.Ordinal) < 0)
            {
                DbDefinition def = new DbDefinition(db);
                def.AddColumnBoolIfNotExists("Bankkonten", "IstHauptkonto", false);
            }
        }

        private static void Update004(Database db, string currentVersion)
        {
            if (String.Compare(currentVersion, "2022.00.0004", StringComparison.Ordinal) < 0)
            {
                // All Grafik reports are deleted before the Vermögensbericht report is added.
                string sql = "DELETE FROM Reports WHERE Reportgruppe='Grafik'";
                db.Execute(sql, CommandType.Text);

                DbDefinition def = new DbDefinition(db);
                var beschreibung = 
                    "Dieser Report wird automatisch für den Vermögensbericht verwendet. " +
                    "Mit dem Vermögensbericht können Sie Ihre Wohnungseigentümer über die Rücklagen und das tatsächlich vorhandene Vermögen informieren.";
                sql = "INSERT INTO Reports (Bezeichnung, Reportgruppe, Beschreibung, Typ, IstSerienbrief, SerienbriefTyp, IstWinword) VALUES ('Vermögensbericht', 'Auswertungen', '" + beschreibung + "', 2,  0, 0, 0)";
                // The value returned by def.Execute for this insert is used as the report's Id in
                // the ReportFiles row, and the ReportFiles result is written back as
                // LastReportfileId, so the three statements must run in this order.
                var reportid = def.Execute(sql);
                sql = "INSERT INTO ReportFiles (ReportId, Bezeichnung, IstSystemReport) "
                    + $"VALUES ({reportid}, 'Vermögensbericht', -1)";
                var reportfileid = def.Execute(sql);
                sql = $"UPDATE Reports SET LastReportfileId = {reportfileid} WHERE Id={reportid}";
                def.Execute(sql);
            }
        }

        private static void Update005(Database db, string currentVersion)
        {
            if (String.Compare(currentVersion, "2022.00.0005", StringComparison.Ordinal) < 0)
            {
                CreateGebäudeVermögen(db);
            }
        }

        private static void Update006(Database db, string currentVersion)
        {
            if (String.Compare(currentVersion, "2022.00.0006", StringComparison.Ordinal) < 0)
            {
                CreateBeschlüsse(new DbDefinition(db));
            }
        }

        /// <summary>
        /// Creates Gebäudevermögen with a relation from GebäudeId to the Id of table Gebäuden; the
        /// whole step, relation included, is skipped when the table already exists.
        /// </summary>
        private static void CreateGebäudeVermögen(Database db)
        {
            var def = new DbDefinition(db);
            if (!def.TableExists("Gebäudevermögen"))
            {
                var sql = $"CREATE TABLE Gebäudevermögen ({Environment.NewLine}" +
                          $"    Id Identity(1,1),{Environment.NewLine}" +
                          $"    GebäudeId long NOT NULL,{Environment.NewLine}" +
                          $"    Typ int NOT NULL default 1,{Environment.NewLine}" +
                          $"    Bezeichnung Text(255) NOT NULL,{Environment.NewLine}" +
                          $"    Betrag DOUBLE NOT NULL,{Environment.NewLine}" +
                          $"    Datum date NOT NULL,{Environment.NewLine}" +
                          $"    Bemerkung Text(255) NULL,{Environment.NewLine}" +
                          $"    Constraint PK_Gebäudevermögen Primary Key (Id))";
                def.Database.Execute(sql, CommandType.Text);
                def.AddRelation("Gebäudevermögen", "GebäudeId", "Gebäuden", "Id", "FK_GebäudevermögenGebäuden", true);
            }
        }

        /// <summary>
        /// Uses the DbDefinition built by the caller and is skipped when Beschlüsse exists;
        /// Kurzbeschreibung is required, while the date, place and court columns are nullable.
        /// </summary>
        private static void CreateBeschlüsse(DbDefinition def)
        {
            if (!def.TableExists("Beschlüsse"))
            {
                var sql = $"CREATE TABLE Beschlüsse ({Environment.NewLine}" +
                          $"    Id Identity(1,1),{Environment.NewLine}" +
                          $"    GebäudeId long NOT NULL,{Environment.NewLine}" +
                          $"    Nummer int NOT NULL default 1,{Environment.NewLine}" +
                          $"    TypNr int NOT NULL default 1,{Environment.NewLine}" +
                          $"    ZustandNr int NOT NULL default 1,{Environment.NewLine}" +
                          $"    Tagungsordnungspunkt int NULL,{Environment.NewLine}" +
                          $"    Kurzbeschreibung Text(255) NOT NULL,{Environment.NewLine}" +
                          $"    Ort Text(255) NULL,{Environment.NewLine}" +
                          $"    Worlaut MEMO NULL,{Environment.NewLine}" +
                          $"    Bemerkung MEMO NULL,{Environment.NewLine}" +
                          $"    Verwalter Text(255) NULL,{Environment.NewLine}" +
                          $"    Gerichtsort Text(255) NULL,{Environment.NewLine}" +
                          $"    Aktenzeichen Text(255) NULL,{Environment.NewLine}" +
                          $"    Parteien Text(255) NULL,{Environment.NewLine}" +
                          $"    Datum date NULL,{Environment.NewLine}" +
                          $"    UrteilVom date NULL,{Environment.NewLine}" +
                          $"    ZugestelltAm date NULL,{Environment.NewLine}" +
                          $"    EintragungAm date NULL,{Environment.NewLine}" +
                          $"    Constraint PK_Beschlüsse Primary Key (Id))";
                def.Database.Execute(sql, CommandType.Text);
                def.AddRelation("Beschlüsse", "GebäudeId", "Gebäuden", "Id", "FK_BeschlüsseGebäuden", true);
            }
        }

        private static void Update007(Database db, string currentVersion)
        {
            if (String.Compare(currentVersion, "2022.00.0007", StringComparison.Ordinal) < 0)
            {
                DbDefinition def = new DbDefinition(db);
                var beschreibung =
                    "Mit Hilfe der Beschluss-Sammlung können sich Wohnungseigentümer und deren Rechtsnachfolger bei Bedarf schnell einen Überblick über die Beschlusslage einer WEG verschaffen.";
                var sql = "INSERT INTO Reports (Bezeichnung, Reportgruppe, Beschreibung, Typ, IstSerienbrief, SerienbriefTyp, IstWinword) VALUES ('Beschluss-Sammlung', 'Auswertungen', '" + beschreibung + "', 2,  0, 0, 0)";
                // Follows the same three-statement pattern as Update004: the report Id links the
                // file row, and the file Id is stored back on the report.
                var reportid = def.Execute(sql);
                sql = "INSERT INTO ReportFiles (ReportId, Bezeichnung, IstSystemReport) "
                    + $"VALUES ({reportid}, 'BeschlussSammlung', -1)";
                var reportfileid = def.Execute(sql);
                sql = $"UPDATE Reports SET LastReportfileId = {reportfileid} WHERE Id={reportid}";
                def.Execute(sql);
            }
        }

        private static void Update008(Database db, string currentVersion)
        {
            if (String.Compare(currentVersion, "2022.00.0008", StringComparison.Ordinal) < 0)
            {
                DbDefinition def = new DbDefinition(db);
                var beschreibung =
                    "Wenn Sie die Homebanking-Schnittstelle zu DDBAC benutzen, dann gibt Ihnen dieser Bericht eine Übersicht über die ausgeführten Überweisungen und Lastschriften. " +
                    "Diesem Bericht können Sie auch entnehmen, ob die Aufträge erfolgreich übermittelt wurden, oder ob ein Fehler aufgetreten ist.";
                // Changes only the description of the report whose Bezeichnung is 'Homebanking
                // Auftragsübersicht'; nothing is updated when no such report exists.
                var sql =
                    $"UPDATE Reports SET Reports.Beschreibung = '{beschreibung}' WHERE(((Reports.Bezeichnung) = 'Homebanking Auftragsübersicht'));";
                def.Execute(sql);
            }
        }

        private static void Update009(Database db, string currentVersion)
        {
            if (String.Compare(currentVersion, "2022.00.0009", StringComparison.Ordinal) < 0)
            {
                DbDefinition def = new DbDefinition(db);
                def.AddColumnBoolIfNotExists("Umlagekonten", "Vermögensbericht", true);
                // Sets every row True after the column is added, including rows that existed
                // before; this UPDATE runs whenever the step runs, not only when the column was
                // new.
                var sql = "UPDATE Umlagekonten SET Umlagekonten.Vermögensbericht = True";
                def.Execute(sql);
            }
        }

        /// <summary>
        /// Sets seven Adressen text columns to Text(60), running within Update002 without checking
        /// the current column sizes.
        /// </summary>
        private static void UpdateAdressen(Database db)
        {
            var sql = "ALTER TABLE Adressen ALTER COLUMN Firma Text(60)";
            db.Execute(sql, CommandType.Text);
            sql = "ALTER TABLE Adressen ALTER COLUMN Vorname Text(60)";
            db.Execute(sql, CommandType.Text);
            sql = "ALTER TABLE Adressen ALTER COLUMN Nachname Text(60)";
            db.Execute(sql, CommandType.Text);
            sql = "ALTER TABLE Adressen ALTER COLUMN Strasse1 Text(60)";
            db.Execute(sql, CommandType.Text);
            sql = "ALTER TABLE Adressen ALTER COLUMN Ort1 Text(60)";
            db.Execute(sql, CommandType.Text);
            sql = "ALTER TABLE Adressen ALTER COLUMN Strasse2 Text(60)";
            db.Execute(sql, CommandType.Text);
            sql = "ALTER TABLE Adressen ALTER COLUMN Ort2 Text(60)";
            db.Execute(sql, CommandType.Text);
        }

        private static void UpdateGesamtKosten(Database db)
        {
            // Copies Betrag into Gesamtbetrag when Gesamtbetrag is null or smaller in absolute
            // value: Betrag -50 with Gesamtbetrag 20 becomes -50, while Gesamtbetrag 100 with
            // Betrag 50 is kept.
            var sql = "UPDATE Buchungen SET Gesamtbetrag = Betrag WHERE (((Abs([Gesamtbetrag]))<Abs([Betrag]))) OR (((Buchungen.Gesamtbetrag) Is Null))";
            db.Execute(sql, CommandType.Text);
        }
    }
}
