/*
 * Applies 2021 steps 0001 to 0011 in one transaction when the current version sorts ordinally
 * before '2021.00.0011', then writes that version. Each step tests the same currentVersion against
 * its own number, so from '2021.00.0007' only steps 0008 to 0011 run. The steps create tables and
 * add columns, indexes and relations through DbDefinition. They also move Brennstoff data from
 * Gebäuden to Umlagekonten, rebuild SepaMandate rows against Eigentümer and Mieter, and add Mwst
 * rows. A failure anywhere rolls back every step and the version write and is rethrown; Update
 * returns false either way.
 */
using System.Data;

namespace Lib.DB.Update
{
    public class Updater2021
    {
        public static bool Update(Database db, string currentVersion)
        {
            // The outer gate uses the last step's number and decides only whether the transaction
            // is opened at all.
            if (string.CompareOrdinal(currentVersion, "2021.00.0011") < 0)
            {
                db.BeginTransaction();
                try
                {
                    // Order matters because later steps rely on earlier ones. For example,
                    // Update005 adds a column to EigentümerBestände, which Update003 creates.
                    Update001(db, currentVersion);
                    Update002(db, currentVersion);
                    Update003(db, currentVersion);
                    Update004(db, currentVersion);
                    Update005(db, currentVersion);
                    Update006(db, currentVersion);
                    Update007(db, currentVersion);
                    Update008(db, currentVersion);
                    Update009(db, currentVersion);
                    Update010(db, currentVersion);
                    Update011(db, currentVersion);
                    
                    db.Execute("Update System set Versionsnummer = '2021.00.0011'", CommandType.Text);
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
            if (string.CompareOrdinal(currentVersion, "2021.00.0001") < 0)
            {
                CreateExterneInhalte(new DbDefinition(db));
            }
        }

        private static void Update002(Database db, string currentVersion)
        {
            if (string.CompareOrdinal(currentVersion, "2021.00.0002") < 0)
            {
                EinzelabrechnungUmbenennen(db);
            }
        }

        public static void Update003(Database db, string currentVersion)
        {
            if (string.CompareOrdinal(currentVersion, "2021.00.0003") < 0)
            {
                CreateEigentümerBestände(db);
            }
        }

        public static void Update004(Database db, string currentVersion)
        {
            if (string.CompareOrdinal(currentVersion, "2021.00.0004") < 0)
            {
                var dbDefinition = new DbDefinition(db);
                // The column is added only when missing, so a rerun leaves an existing IstMuster
                // as it is.
                dbDefinition.AddColumnBoolIfNotExists("Gebäuden", "IstMuster", false);
            }
        }

        public static void Update005(Database db, string currentVersion)
        {
            if (string.CompareOrdinal(currentVersion, "2021.00.0005") < 0)
            {
                var dbDefinition = new DbDefinition(db);
                // EigentümerBestände has to exist by now; Update003, run just before, creates it
                // when missing.
                dbDefinition.AddColumnDoubleIfNotExists("EigentümerBestände", "BestandSollGesamt", true);
            }
        }

        public static void Update006(Database db, string currentVersion)
        {
            if (string.CompareOrdinal(currentVersion, "2021.00.0006") < 0)
            {
                CreateNewMwstSätze(db);
            }
        }

        public static void Update007(Database db, string currentVersion)
        {
            if (string.CompareOrdinal(currentVersion, "2021.00.0007") < 0)
            {
                // The columns and relations come first because SepamandateFüllen inserts into
                // MieterId and EigentümerId.
                SepamandateAnVerträgeBinden(db);
                SepamandateFüllen(db);
            }
        }

        public static void Update008(Database db, string currentVersion)
        {
            if (string.CompareOrdinal(currentVersion, "2021.00.0008") < 0)
            {
                var dbDefinition = new DbDefinition(db);
                // The Gebäuden relation is removed before GebäudenAnpassen drops that table's
                // Brennstoff columns. The copy step runs after UmlagekontenAnpassen adds the
                // target columns and before GebäudenAnpassen removes the source columns.
                dbDefinition.DropRelation("Gebäuden","FK_GebäudenBrennstoffe");
                BuchungenAnpassen(db);
                UmlagekontenAnpassen(db);
                RestbeständeVonGebäudeZuUmlagekonto(db);
                GebäudenAnpassen(db);
            }
        }

        public static void Update009(Database db, string currentVersion)
        {
            if (string.CompareOrdinal(currentVersion, "2021.00.0009") < 0)
            {
                var dbDefinition = new DbDefinition(db);
                dbDefinition.AddColumnText("Umlagekonten","Verbrauchseinheit",20);
                CreateTab_UmlageBestände(db);
            }
        }

        public static void Update010(Database db, string currentVersion)
        {
            if (string.CompareOrdinal(currentVersion, "2021.00.0010") < 0)
            {
                var dbDefinition = new DbDefinition(db);
                var tableName = "Bankkonten";
                dbDefinition.AddColumnBool(tableName, "BanktageManuell", false);
                dbDefinition.AddColumnInt(tableName, "BanktageMin", false);
                dbDefinition.AddColumnInt(tableName,"BanktageMax", false);
            }
        }

        public static void Update011(Database db, string currentVersion)
        {
            if (string.CompareOrdinal(currentVersion, "2021.00.0011") < 0)
            {
                // Moves every Buchungen row from HndType 4 to 5; rows already at 5 are untouched.
                var sql = "UPDATE Buchungen SET Buchungen.HndType = 5 WHERE Buchungen.HndType = 4";
                db.Execute(sql, CommandType.Text);
            }
        }
        
        /// <summary>
        /// Creates UmlagekontoBestände only when it is missing. The UNIQUE constraint allows at
        /// most one Bestand per UmlagekontoId and Datum, and the relation added afterwards ties
        /// UmlagekontoId to Umlagekonten.Id.
        /// </summary>
        private static void CreateTab_UmlageBestände(Database db)
        {
            var def = new DbDefinition(db);
            if (!def.TableExists("UmlagekontoBestände"))
            {
                string sql = $"CREATE TABLE UmlagekontoBestände ({System.Environment.NewLine}"
                             + "    Id Identity(1,1),"
                             + $"{System.Environment.NewLine}    UmlagekontoId long NOT NULL,{System.Environment.NewLine}    Datum date NOT NULL,"
                             + $"{System.Environment.NewLine}    Bestand double NOT NULL,"
                             + $"{System.Environment.NewLine}    Constraint PK_UmlagekontoBestände Primary Key (Id),"
                             + $"{System.Environment.NewLine}    Constraint Idx_UmlagekontoBestände UNIQUE (UmlagekontoId, Datum))";
                def.Database.Execute(sql, CommandType.Text);
 
                def.AddRelation("UmlagekontoBestände", "UmlagekontoId", "Umlagekonten", "Id", "FK_UmlagekontoBeständeUmlagekonten", true);
            }
        }
        
        private static void BuchungenAnpassen(Database db)
        {
            var dbDefinition = new DbDefinition(db);
            var tableName = "Buchungen";
            // Drops the two indexes created by Updater2020 step 0004 and replaces them with one
            // index on UmlagekontoId, Buchungstext and StornoId.
            dbDefinition.DropIndex(tableName, "IND_Buchungsdatum");
            dbDefinition.DropIndex(tableName, "IND_Buchungstext");

            string sql = "CREATE INDEX IND_UmlageUndText ON Buchungen(UmlagekontoId, Buchungstext, StornoId)";
            db.Execute(sql, CommandType.Text);
        }

        private static void GebäudenAnpassen(Database db)
        {
            var tableName = "Gebäuden";
            
            var dbDefinition = new DbDefinition(db);
            // Runs last in Update008, after RestbeständeVonGebäudeZuUmlagekonto has copied these
            // values to Umlagekonten.
            dbDefinition.DropColumn(tableName, "BrennstoffId");
            dbDefinition.DropColumn(tableName, "BrennstoffRestbestand");
        }

        private static void UmlagekontenAnpassen(Database db)
        {
            var defintion = new DbDefinition(db);
            var tableName = "Umlagekonten";
            // Adds the target columns for the copied Brennstoff data, an index on GebäudeId and
            // Nummer, and a relation from BrennstoffId to Brennstoffe.Id.
            defintion.AddColumnInt(tableName,"BrennstoffId", false);
            defintion.AddColumnBoolIfNotExists(tableName, "Lagerfähig", false);
            defintion.AddColumnDouble(tableName, "Restbestand", true);

            var sql = "CREATE INDEX IND_Nummer ON Umlagekonten(GebäudeId, Nummer)";
            db.Execute(sql, CommandType.Text);

            defintion.AddRelation(tableName,"BrennstoffId", "Brennstoffe", "Id", "FK_UmlagekontenBrennstoffe", false);
        }

        private static void RestbeständeVonGebäudeZuUmlagekonto(Database db)
        {
            // Copies BrennstoffId and BrennstoffRestbestand from each Gebäuden row to its
            // Umlagekonten rows with Nummer '4500' and marks those rows Lagerfähig. The inner join
            // on Gebäuden.Id = Umlagekonten.GebäudeId skips rows that have no matching Gebäuden
            // row.
            var sql = "UPDATE Gebäuden INNER JOIN Umlagekonten ON Gebäuden.Id = Umlagekonten.GebäudeId SET Umlagekonten.BrennstoffId = [Gebäuden].[BrennstoffId], Umlagekonten.Lagerfähig = True, Umlagekonten.Restbestand = [Gebäuden].[BrennstoffRestbestand] WHERE(((Umlagekonten.Nummer) = '4500'));";
            db.Execute(sql, CommandType.Text);

            // Marks every '4500' row Lagerfähig, including any the join above did not reach.
            sql = "UPDATE Umlagekonten SET Umlagekonten.Lagerfähig = True WHERE(((Umlagekonten.Nummer) = '4500'));";
            db.Execute(sql, CommandType.Text);
        }

        private static void SepamandateAnVerträgeBinden(Database db)
        {
            var dbDefinition = new DbDefinition(db);
            var tableName = "SepaMandate";
            dbDefinition.AddColumnIntIfNotExists(tableName, "MieterId", false);
            dbDefinition.AddColumnIntIfNotExists(tableName, "EigentümerId", false);
            dbDefinition.AddRelation(tableName, "MieterId", "Mieter", "Id", "FK_SepamandateMieter", true);
            dbDefinition.AddRelation(tableName, "EigentümerId", "Eigentümer", "Id", "FK_SepamandateEigentümer", true);
        }

        private static void SepamandateFüllen(Database db)
        {
            // Copies all mandates to SepaMandateTemp and empties SepaMandate, then refills it from
            // the copy, once through the Eigentümer path and once through the Mieter path.
            var sql = "SELECT * INTO SepaMandateTemp FROM SepaMandate";
            db.Execute(sql, CommandType.Text);

            sql = "DELETE * FROM SepaMandate";
            db.Execute(sql, CommandType.Text);

            // Each mandate is matched by Iban to Bankkonten, then through AdresseId to Adressen
            // and EigentümerAdressen; each match yields one row with EigentümerId set. The Id
            // column is not in the column list, so it is not copied.
            sql = "INSERT INTO SepaMandate(EigentümerId, BankkontoId, Referenznummer, Status, PrenotificationTime, Strasse, Plz, Ort, Kontoinhaber, Iban, Bic, GläubigerId, GläubigerName, GläubigerStrasse, GläubigerPlz, GläubigerOrt, Von, Bis, FirstUsageDate, LastUsageDate, SignatureDate, PrintDate, IstMigriert, Kommentar, Lastschrifttyp)" +
                  "SELECT Eigentümer.Id, SepaMandateTemp.BankkontoId, SepaMandateTemp.Referenznummer, SepaMandateTemp.Status, SepaMandateTemp.PrenotificationTime, SepaMandateTemp.Strasse, SepaMandateTemp.Plz, SepaMandateTemp.Ort, SepaMandateTemp.Kontoinhaber, SepaMandateTemp.Iban, SepaMandateTemp.Bic, SepaMandateTemp.GläubigerId, SepaMandateTemp.GläubigerName, SepaMandateTemp.GläubigerStrasse, SepaMandateTemp.GläubigerPlz, SepaMandateTemp.GläubigerOrt, SepaMandateTemp.Von, SepaMandateTemp.Bis, SepaMandateTemp.FirstUsageDate, SepaMandateTemp.LastUsageDate, SepaMandateTemp.SignatureDate, SepaMandateTemp.PrintDate, SepaMandateTemp.IstMigriert, SepaMandateTemp.Kommentar, SepaMandateTemp.Lastschrifttyp FROM Eigentümer INNER JOIN((Adressen INNER JOIN(Bankkonten INNER JOIN SepaMandateTemp ON Bankkonten.Iban = SepaMandateTemp.Iban) ON Adressen.Id = Bankkonten.AdresseId) INNER JOIN EigentümerAdressen ON Adressen.Id = EigentümerAdressen.AdresseId) ON Eigentümer.Id = EigentümerAdressen.EigentümerId";
            db.Execute(sql, CommandType.Text);

            // The same join runs through MieterAdressen and fills MieterId. A mandate that matches
            // no Eigentümer or Mieter is not reinserted, and one that matches several addresses,
            // or both queries, is inserted once per match.
            sql = "INSERT INTO SepaMandate(MieterId, BankkontoId, Referenznummer, Status, PrenotificationTime, Strasse, Plz, Ort, Kontoinhaber, Iban, Bic, GläubigerId, GläubigerName, GläubigerStrasse, GläubigerPlz, GläubigerOrt, Von, Bis, FirstUsageDate, LastUsageDate, SignatureDate, PrintDate, IstMigriert, Kommentar, Lastschrifttyp)" +
                  "SELECT Mieter.Id, SepaMandateTemp.BankkontoId, SepaMandateTemp.Referenznummer, SepaMandateTemp.Status, SepaMandateTemp.PrenotificationTime, SepaMandateTemp.Strasse, SepaMandateTemp.Plz, SepaMandateTemp.Ort, SepaMandateTemp.Kontoinhaber, SepaMandateTemp.Iban, SepaMandateTemp.Bic, SepaMandateTemp.GläubigerId, SepaMandateTemp.GläubigerName, SepaMandateTemp.GläubigerStrasse, SepaMandateTemp.GläubigerPlz, SepaMandateTemp.GläubigerOrt, SepaMandateTemp.Von, SepaMandateTemp.Bis, SepaMandateTemp.FirstUsageDate, SepaMandateTemp.LastUsageDate, SepaMandateTemp.SignatureDate, SepaMandateTemp.PrintDate, SepaMandateTemp.IstMigriert, SepaMandateTemp.Kommentar, SepaMandateTemp.Lastschrifttyp FROM Mieter INNER JOIN((Adressen INNER JOIN(Bankkonten INNER JOIN SepaMandateTemp ON Bankkonten.Iban = SepaMandateTemp.Iban) ON Adressen.Id = Bankkonten.AdresseId) INNER JOIN MieterAdressen ON Adressen.Id = MieterAdressen.AdresseId) ON Mieter.Id = MieterAdressen.MieterId";
            db.Execute(sql, CommandType.Text);

            var dbDefinition = new DbDefinition(db);
            // The copy is dropped only after both inserts have run, still inside the same
            // transaction.
            dbDefinition.DropTableIfExists("SepaMandateTemp");
        }

        private static void CreateNewMwstSätze(Database db)
        {
            // For MwstTypId 2 and 3, the row whose Bis equals the value in the WHERE clause gets a
            // new Bis. Each type then receives an interim row and a final row: type 2 with Prozent
            // 5 then 7, and type 3 with 16 then 19.
            var sql = "UPDATE Mwst SET Mwst.Bis = #6/30/2020# WHERE MwstTypId = 2 AND Bis = #12/31/3000#";
            db.Execute(sql, CommandType.Text);

            sql = "UPDATE Mwst SET Mwst.Bis = #6/30/2020# WHERE MwstTypId = 3 AND Bis = #12/31/3000#";
            db.Execute(sql, CommandType.Text);

            sql = "INSERT INTO Mwst ( MwstTypId, Von, Bis, Prozent ) VALUES (2, #7/1/2020#, #31/12/2020#, 5)";
            db.Execute(sql, CommandType.Text);

            sql = "INSERT INTO Mwst ( MwstTypId, Von, Bis, Prozent ) VALUES (3, #7/1/2020#, #31/12/2020#, 16)";
            db.Execute(sql, CommandType.Text);

            sql = "INSERT INTO Mwst ( MwstTypId, Von, Bis, Prozent ) VALUES (2, #1/1/2021#, #31/12/3000#, 7)";
            db.Execute(sql, CommandType.Text);

            sql = "INSERT INTO Mwst ( MwstTypId, Von, Bis, Prozent ) VALUES (3, #1/1/2021#, #31/12/3000#, 19)";
            db.Execute(sql, CommandType.Text);
        }

        private static void CreateEigentümerBestände(Database db)
        {
            var dbDefinition = new DbDefinition(db);
            // The table is created only when missing. EigentümerId is its only nullable reference,
            // and the UNIQUE constraint allows one row per EigentümerId, GebäudekontoId and
            // BestandAm.
            if (!dbDefinition.TableExists("EigentümerBestände"))
            {
                string sql = $"CREATE TABLE EigentümerBestände ({System.Environment.NewLine}"
                             + $"    Id Identity(1,1),"
                             + $"{System.Environment.NewLine}    GebäudeId long NOT NULL,"
                             + $"{System.Environment.NewLine}    EigentümerId long NULL,"
                             + $"{System.Environment.NewLine}    GebäudekontoId long NOT NULL,"
                             + $"{System.Environment.NewLine}    BestandAm DATE NOT NULL,"
                             + $"{System.Environment.NewLine}    BestandIst DOUBLE NOT NULL,"
                             + $"{System.Environment.NewLine}    BestandSoll DOUBLE NOT NULL,"
                             + $"{System.Environment.NewLine}    Constraint PK_EigentümerBestände Primary Key (Id),"
                             + $"{System.Environment.NewLine}    Constraint Idx_EigentümerBeständeUniq UNIQUE (EigentümerId, GebäudekontoId, BestandAm))";
                db.Execute(sql, CommandType.Text);

                // Relations to Eigentümer, Gebäudekonten and Gebäuden are added once the table
                // exists, followed by an index on GebäudeId.
                dbDefinition.AddRelation("EigentümerBestände", "EigentümerId", "Eigentümer", "Id", "FK_EigentümerBeständeEigentümer", true);
                dbDefinition.AddRelation("EigentümerBestände", "GebäudekontoId", "Gebäudekonten", "Id", "FK_EigentümerBeständeGebäudekonten", true);
                dbDefinition.AddRelation("EigentümerBestände", "GebäudeId", "Gebäuden", "Id", "FK_EigentümerBeständeGebäuden", true);

                sql = "CREATE INDEX IND_EigentümerBeständeGebäude ON EigentümerBestände(GebäudeId)";
                db.Execute(sql, CommandType.Text);
            }
        }

        /// <summary>
        /// Receives a DbDefinition instead of the Database and executes its SQL through
        /// def.Database.
        /// </summary>
        private static void CreateExterneInhalte(DbDefinition def)
        {
            // Guarded by TableExists, and the UNIQUE constraint lets each Bezeichnung appear at
            // most once.
            if (!def.TableExists("ExterneInhalte"))
            {

                var sql = $"CREATE TABLE ExterneInhalte ({System.Environment.NewLine}"
                          + $"    Id Identity(1,1),"
                          + $"{System.Environment.NewLine}    Bezeichnung Text(50) NOT NULL,"
                          + $"{System.Environment.NewLine}    Inhalt Text(255) NOT NULL,"
                          + $"{System.Environment.NewLine}    Constraint PK_ExterneInhalte Primary Key (Id),"
                          + $"{System.Environment.NewLine}    Constraint Idx_ExterneInhalteBezeichnung UNIQUE (Bezeichnung))";
                def.Database.Execute(sql, CommandType.Text);
            }
        }

        private static void EinzelabrechnungUmbenennen(Database db)
        {
            // Both updates match names exactly, and neither new name matches either WHERE clause.
            // A second run therefore changes nothing, and swapping the two statements gives the
            // same result.
            var sql = "UPDATE Reports SET Bezeichnung = 'Gesamt- und Einzelabrechnung' WHERE Bezeichnung = 'Einzelabrechnung'";
            db.Execute(sql, CommandType.Text);

            sql = "UPDATE Reports SET Bezeichnung = 'interne Kontrollabrechnung' WHERE Bezeichnung = 'Gesamtabrechnung'";
            db.Execute(sql, CommandType.Text);
        }
    }
}
