/*
 * Brings a database from an older 2015 version up to '2015.00.0007' by running numbered steps in
 * order. Update compares the caller's version string ordinally with each step's number and runs
 * every step at or above it, so each step may rely on the ones before it. Every step opens its own
 * transaction on the shared Database, applies its SQL, writes the next version number into System,
 * then commits, or rolls back and rethrows. A failure therefore leaves earlier steps committed,
 * and the stored version names the step that failed.
 */
using System;
using System.Data;
using Lib.Extensions;

namespace Lib.DB.Update
{
    public class Updater2015
    {
        /// <summary>
        /// Database that every step except UpdateToVersion0006 works on; the caller supplies it,
        /// and this class never disposes it.
        /// </summary>
        private readonly Database _database;
        public Updater2015(Database database)
        {
            _database = database;
        }

        /// <summary>
        /// version is the stored version before updating, and each test uses &lt;=, so a step runs
        /// when its own number is equal or higher. For example, '2015.00.0003' skips 0001 and 0002,
        /// then runs 0003 through 0006 and ends at '2015.00.0007'. The argument is not re-read
        /// between steps. Ordinal comparison orders these strings correctly because they all share
        /// the same zero-padded width.
        /// </summary>
        public void Update(string version)
        {
            if(string.Compare(version,"2015.00.0001",StringComparison.Ordinal) <= 0)
                UpdateToVersion0001();
            if (string.Compare(version, "2015.00.0002", StringComparison.Ordinal) <= 0)
                UpdateToVersion0002();
            if (string.Compare(version, "2015.00.0003", StringComparison.Ordinal) <= 0)
                UpdateToVersion0003();
            if (string.Compare(version, "2015.00.0004", StringComparison.Ordinal) <= 0)
                UpdateToVersion0004();
            if (string.Compare(version, "2015.00.0005", StringComparison.Ordinal) <= 0)
                UpdateToVersion0005();
            // The last step receives the database as an argument and works on that argument, not
            // on the field.
            if (string.Compare(version, "2015.00.0006", StringComparison.Ordinal) <= 0)
                UpdateToVersion0006(_database);
        }

        public void UpdateToVersion0001()
        {
            // Everything up to Commit shares one transaction, so the report changes and the
            // version write below either all persist or none do.
            _database.BeginTransaction();
            try
            {
                // Renames one report by its fixed repID. The DELETEs that follow remove
                // ReportFiles and Reports rows by fixed id; a row that is already gone simply
                // matches nothing.
                var sql = "UPDATE Reports SET ReportBez = 'Anschreiben Nebenkostenabrechnung' WHERE repID = '145678b1-2ea3-4d7b-a13c-67a45dbdb144'";
                _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM ReportFiles WHERE repFileID = 'a127e30d-6d4b-4698-8b40-a471bf346dc9'";
                 _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM Reports WHERE repID = 'a8390754-11a2-4d20-bf2f-e0d532c3e798'";
                _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM ReportFiles WHERE repFileID = 'a127e30d-6d4b-4698-8b40-a471bf346dc9'";
                 _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM Reports WHERE repID = 'dbf06d37-d63d-4102-a1d4-61d7eab0d8ab'";
                _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM ReportFiles WHERE repFileID = 'a5a2003b-c89b-4fde-a05c-00c0151cc7fc'";
                 _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM Reports WHERE repID = '7ca0c01f-b1b8-4987-8610-4484c9ce0858'";
                _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM ReportFiles WHERE repFileID = '344886dd-ec31-468f-b701-7ffee848c86c'";
                 _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM Reports WHERE repID = '3c739210-1182-4ba5-8811-17d30e581415'";
                _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM ReportFiles WHERE repFileID = '708fc583-9249-4da7-a176-09fac192e579'";
                 _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM ReportFiles WHERE repFileID = 'b51b3d99-75ec-4535-bbf0-2a8f74392e69'";
                _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM Reports WHERE repID = 'a174eae0-c367-403a-8246-a7ee8eb628b1'";
                _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM ReportFiles WHERE repFileID = 'f72c1020-c926-45b0-9c68-9376ec38ad0b'";
                _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM ReportFiles WHERE repFileID = 'be29c58a-2f2a-4466-b273-eda692133947'";
                _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM Reports WHERE repID = '1b31c008-940a-4bd9-a2f8-2e41beb9a973'";
                _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM ReportFiles WHERE repFileID = 'bef34999-a459-4776-9b5e-d0441f80352a'";
                _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM ReportFiles WHERE repFileID = '851318de-2da5-47bc-a5ee-5f46029bbeef'";
                _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM ReportFiles WHERE repFileID = 'a63b06b4-ac3c-48d6-a567-3250c598ca68'";
                _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM ReportFiles WHERE repFileID = 'ba12f362-33ea-4da7-ba89-51df5b5587dd'";
                _database.Execute(sql, CommandType.Text);
 
                sql = "DELETE FROM Reports WHERE repID = 'c9e76e5b-13a8-4ca4-b067-fa21de9a905e'";
                _database.Execute(sql, CommandType.Text);

                // Versionsnummer anpassen
                sql = "Update System set Versionsnummer = '2015.00.0002'";
                // The stored value becomes the number of the next step, which Update's <= test
                // selects on the following call.
                _database.Execute(sql, CommandType.Text);

                _database.Commit();
            }
            catch (Exception)
            {
                // Undoes the partial step before rethrowing, so the caller sees the original
                // exception and the stored version stays at this step's number.
                _database.Rollback();
                throw;
            }
        }
        
        /// <summary>
        /// Changes only the default of the two Zahlungsart columns; a column default applies to
        /// rows inserted afterwards, and existing values are left as they are.
        /// </summary>
        public void UpdateToVersion0002()
        {
            _database.BeginTransaction();
            try
            {
                // Änderung der Tabelle Eigentümer
                var sql = "ALTER TABLE Eigentümer ALTER COLUMN EZahlungsart SET DEFAULT 'Sonstig'";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE [Wohnung - Mieter] ALTER COLUMN MZahlungsart SET DEFAULT 'Sonstig'";
                _database.Execute(sql, CommandType.Text);

                // Versionsnummer anpassen
                sql = "Update System set Versionsnummer = '2015.00.0003'";
                _database.Execute(sql, CommandType.Text);

                _database.Commit();
            }
            catch (Exception)
            {
                _database.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Steps 0003 and 0004 only advance the stored version, here to '2015.00.0004'; Update
        /// calls both with the parameter's default.
        /// </summary>
        public void UpdateToVersion0003(bool sqlServerVersion = false)
        {
            _database.BeginTransaction();
            try
            {
                // Versionsnummer anpassen
                var sql = "Update System set Versionsnummer = '2015.00.0004'";
                _database.Execute(sql, CommandType.Text);
                _database.Commit();
            }
            catch (Exception)
            {
                _database.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Advances the stored version to '2015.00.0005' and makes no other change.
        /// </summary>
        public void UpdateToVersion0004(bool sqlServerVersion = false)
        {
            _database.BeginTransaction();
            try
            {
                // Versionsnummer anpassen
                var sql = "Update System set Versionsnummer = '2015.00.0005'";
                _database.Execute(sql, CommandType.Text);
                _database.Commit();
            }
            catch (Exception)
            {
                _database.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Sets the declared length of each listed text column with TEXT(n). All statements share
        /// one transaction, so any failing ALTER triggers Rollback and a rethrow before
        /// '2015.00.0006' is written.
        /// </summary>
        public void UpdateToVersion0005()
        {
            _database.BeginTransaction();
            try
            {
                var sql = "ALTER TABLE Adressen ALTER COLUMN Strasse1 TEXT(50)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE Adressen ALTER COLUMN Strasse2 TEXT(50)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE Adressen ALTER COLUMN Ort1 TEXT(50)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE Adressen ALTER COLUMN Ort2 TEXT(50)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE [Sonstig - Anrede] ALTER COLUMN salText TEXT(50)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE [Sonstig - Briefanrede] ALTER COLUMN sal2Text TEXT(100)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE Gebäude ALTER COLUMN Bezeichnung TEXT(40)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE Gebäude ALTER COLUMN Strasse TEXT(50)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE Gebäude ALTER COLUMN Ort TEXT(40)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE Wohnung ALTER COLUMN Bezeichnung TEXT(40)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE Wohnung ALTER COLUMN Strasse TEXT(50)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE Wohnung ALTER COLUMN Ort TEXT(40)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE [Sonstig - Etage] ALTER COLUMN etaEtage TEXT(33)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE [Sonstig - Objekttyp] ALTER COLUMN otObjekttyp TEXT(40)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE SepaMandates ALTER COLUMN AccountHolderStreet TEXT(50)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE SepaMandates ALTER COLUMN AccountHolderCity TEXT(56)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE SepaMandates ALTER COLUMN AccountHolder TEXT(101)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE SepaMandates ALTER COLUMN CreditorId TEXT(35)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE SepaMandates ALTER COLUMN CreditorName TEXT(101)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE SepaMandates ALTER COLUMN CreditorStreet TEXT(50)";
                _database.Execute(sql, CommandType.Text);
                sql = "ALTER TABLE SepaMandates ALTER COLUMN CreditorCity TEXT(56)";
                _database.Execute(sql, CommandType.Text);

                // Versionsnummer anpassen
                sql = "Update System set Versionsnummer = '2015.00.0006'";
                _database.Execute(sql, CommandType.Text);

                _database.Commit();
            }
            catch (Exception)
            {
                _database.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Works on the database passed in; Update passes the same instance the class holds.
        /// CreateTableOptionen runs inside this transaction, so a failure there also rolls back.
        /// </summary>
        public void UpdateToVersion0006(Database db)
        {
            db.BeginTransaction();
            try
            {
                CreateTableOptionen(db);

                // '2015.00.0007' is the highest version this class writes.
                db.Execute("Update System set Versionsnummer = '2015.00.0007'", CommandType.Text);

                db.Commit();
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
        }

        private void CreateTableOptionen(Database db)
        {
            // The TableExists guard stops a rerun from recreating Optionen or inserting a second
            // row with the same Key_, which the primary key would reject.
            var dbDef = new DbDefinition(db);
            if (!dbDef.TableExists("Optionen"))
            {
                // Environment.NewLine only lays out the statement text. Key_ is the primary key,
                // and both columns are NOT NULL text of length 255.
                var sql = $"{Environment.NewLine}CREATE TABLE [Optionen] {Environment.NewLine}({Environment.NewLine}  Key_ Text (255) NOT NULL PRIMARY KEY, {Environment.NewLine}  Value_ Text (255) NOT NULL{Environment.NewLine})";
                db.Execute(sql, CommandType.Text);

                // Seeds the single initial option, and only in the same run that creates the
                // table.
                sql = "Insert into Optionen (key_,value_) values ('Einzelabrechnung_AnlageDrucken', 'True')";
                db.Execute(sql, CommandType.Text);
            }
        }
    }
}
