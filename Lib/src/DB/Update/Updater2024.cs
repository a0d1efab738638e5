/*
 * Brings an Access-style database (MEMO, yesno, IIf, ALIKE) from any stored version below
 * 2024.00.0020 up to that version by running the numbered steps Update001 to Update020 in order.
 * Update is the only public entry point. Each step compares the caller's version string with its
 * own number and does nothing if the database is already at or past it. All steps share one
 * DbDefinition and run in three transactions, and each transaction ends with a version stamp in
 * the System table, so a failure rolls back only the open batch. Steps depend on one another: some
 * create tables that later steps relate to, and Update020 drops columns that Update006 and
 * Update007 still read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Lib.Model;

namespace Lib.DB.Update
{
    /// <summary>
    /// Has only static members; every step is private and is reached only through Update.
    /// </summary>
    public class Updater2024
    {
        /// <summary>
        /// Runs each step whose number is above currentVersion. Versions are compared ordinally,
        /// one character at a time, which orders them correctly only while they keep the
        /// zero-padded layout: "2024.00.0009" sorts before "2024.00.0010" because at the first
        /// differing character '0' is less than '1'. An exception from any step is logged, the open
        /// transaction is rolled back and the exception is rethrown. Batches committed earlier stay
        /// in place.
        /// </summary>
        public static bool Update(Database db, string currentVersion)
        {
            var needsRestart = false;

            // At 2024.00.0020 or above, nothing runs and no transaction is opened.
            if (String.Compare(currentVersion, "2024.00.0020", StringComparison.Ordinal) < 0)
            {
                // First batch: steps 001 to 013 run inside this transaction.
                db.BeginTransaction();
                try
                {
                    // Every step goes through this one DbDefinition built on db, across all three
                    // transactions.
                    var def = new DbDefinition(db);
                    // The call order matters. Update005 recreates Brennstoffe before Update007
                    // relates to it. Update007 creates Abrechnungsperioden before Update009
                    // relates to it. Update010 creates Buchungsvorlagen before Update011 links
                    // Rechnungen to it.
                    Update001(def, currentVersion);
                    Update002(def, currentVersion);
                    Update003(def, currentVersion);
                    Update004(def, currentVersion);
                    Update005(def, currentVersion);
                    Update006(def, currentVersion);
                    Update007(def, currentVersion);
                    Update008(def, currentVersion);
                    Update009(def, currentVersion);
                    Update010(def, currentVersion);
                    Update011(def, currentVersion);
                    Update012(def, currentVersion);
                    Update013(def, currentVersion);
                    // This stamp is written only when the database was below 0013. Because each
                    // committed batch carries its own stamp, a run that fails in a later batch
                    // leaves the stamp of the last committed batch, and the next run starts from
                    // there.
                    if (String.Compare(currentVersion, "2024.00.0013", StringComparison.Ordinal) < 0)
                    {
                        db.Execute("Update System set Versionsnummer = '2024.00.0013'", CommandType.Text);
                    }
                    db.Commit();

                    db.BeginTransaction();
                    Update014(def, currentVersion);
                    if (String.Compare(currentVersion, "2024.00.0014", StringComparison.Ordinal) < 0)
                    {
                        db.Execute("Update System set Versionsnummer = '2024.00.0014'", CommandType.Text);
                    }
                    // Update014 commits its data fill and opens a new transaction for its ALTER.
                    // This Commit closes that new transaction; the one begun at the start of the
                    // batch was already committed inside Update014.
                    db.Commit();

                    db.BeginTransaction();
                    Update015(def, currentVersion);
                    Update016(def, currentVersion);
                    Update017(def, currentVersion);
                    Update018(def, currentVersion);
                    Update019(def, currentVersion);
                    Update020(def, currentVersion);
                    // Written without a check because the outer guard already ensures the stored
                    // version is below 0020. Trace for "2024.00.0013": steps 001 to 013 skip and
                    // write no stamp, 014 runs and stamps 0014, then 015 to 020 run and this stamp
                    // follows.
                    db.Execute("Update System set Versionsnummer = '2024.00.0020'", CommandType.Text);
                    db.Commit();
                }
                catch (Exception e)
                {
                    // Only the batch open at that moment is rolled back. If Update014 fails after
                    // its internal commit, the filled Bis values remain; a rerun then finds no
                    // null Bis, and its UPDATE changes nothing.
                    Logger.Log(e.ToString());
                    db.Rollback();
                    throw;
                }
            }
            return needsRestart;
        }

        /// <summary>
        /// Creates the Termine table. Update013 and Update014 then widen Details and make Bis
        /// required, so these three steps must keep this order.
        /// </summary>
        private static void Update012(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0012", StringComparison.Ordinal) < 0)
            {
                CreateTabelleTermine(def);
            }
        }

        private static void Update013(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0013", StringComparison.Ordinal) < 0)
            {
                // Details starts as Text(255) in CreateTabelleTermine and is widened to MEMO here.
                // Ganztägig is added in the same step because Update014 reads it.
                var sql = "ALTER TABLE Termine ALTER COLUMN Details MEMO";
                def.Database.Execute(sql, CommandType.Text);
                def.AddColumnBoolIfNotExists("Termine","Ganztägig",false);
            }
        }

        private static void Update014(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0014", StringComparison.Ordinal) < 0)
            {
                // Fills every null Bis. All-day entries get one day after Von; all others get Von
                // itself. For example, an all-day entry starting on day D gets Bis D+1. Rows that
                // already have Bis are left alone, so running the statement again changes nothing.
                var sql = "UPDATE Termine SET Termine.Bis = IIf(Ganztägig,DateAdd('d',1,Von),Von) WHERE(((Termine.Bis)Is Null)); ";
                def.Database.Execute(sql, CommandType.Text);

                // The filled values are committed before the column becomes NOT NULL, and a new
                // transaction is opened for the ALTER. Update's next Commit closes that new
                // transaction.
                def.Database.Commit();
                def.Database.BeginTransaction();
                
                // This succeeds only because the UPDATE above left no null Bis.
                sql = "ALTER TABLE Termine ALTER COLUMN Bis DATE NOT NULL";
                def.Database.Execute(sql, CommandType.Text);
            }
        }
        
        private static void Update015(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0015", StringComparison.Ordinal) < 0)
            {
                // Redefines Bezeichnung of DokumentKategorien, the table Update002 creates, as
                // required Text(50).
                var sql = "ALTER TABLE DokumentKategorien ALTER COLUMN Bezeichnung Text(50) NOT NULL";
                def.Database.Execute(sql, CommandType.Text);
            }
        }
        
        private static void Update016(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0016", StringComparison.Ordinal) < 0)
            {
                def.AddColumnTextIfNotExists("Adressen","Steuernummer",50);
            }
        }

        private static void Update017(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0017", StringComparison.Ordinal) < 0)
            {
                // Adds the same integer column, EinnahmeartSonderumlage, to both Buchungen and
                // OffenePosten.
                def.AddColumnIntIfNotExists("Buchungen","EinnahmeartSonderumlage", false);
                def.AddColumnIntIfNotExists("OffenePosten","EinnahmeartSonderumlage", false);
            }
        }
        
        private static void Update018(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0018", StringComparison.Ordinal) < 0)
            {
               SonderumlagenUmZweckErweitern(def);
            }
        }

        private static void Update019(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0019", StringComparison.Ordinal) < 0)
            {
               GebäudeRelationsRaus(def);
            }
        }

        private static void Update020(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0020", StringComparison.Ordinal) < 0)
            {
                NichtNotwendigeSpaltenEntfernen(def);
                BuchungenStornosOptimieren(def);
            }
        }

        /// <summary>
        /// Removes columns from Umlagekonten and Gebäuden. Update006 still reads
        /// Umlagekonten.Restbestand and the Gebäuden period columns, and Update007 reads the period
        /// columns through GetGebäuden and UpdateAktiv. This step must therefore keep running after
        /// both.
        /// </summary>
        private static void NichtNotwendigeSpaltenEntfernen(DbDefinition def)
        {
           def.DropColumnIfExists("Umlagekonten","IstHaushaltsnaheDienstleistungen");
           def.DropColumnIfExists("Umlagekonten","Restbestand");

           def.DropColumnIfExists("Gebäuden", "PeriodeVonNk");
           def.DropColumnIfExists("Gebäuden", "PeriodeBisNk");
           def.DropColumnIfExists("Gebäuden", "PeriodeVonHk");
           def.DropColumnIfExists("Gebäuden", "PeriodeBisHk");
           def.DropColumnIfExists("Gebäuden", "PeriodeVonNkVorjahr");
           def.DropColumnIfExists("Gebäuden", "PeriodeBisNkVorjahr");
           def.DropColumnIfExists("Gebäuden", "PeriodeVonHkVorjahr");
           def.DropColumnIfExists("Gebäuden", "PeriodeBisHkVorjahr");
        }

        /// <summary>
        /// Replaces the StornoId link between bookings with a Storniert flag. The self relation of
        /// Buchungen and the index are dropped first. The flag column is then added and the index
        /// rebuilt on UmlagekontoId and Buchungstext, all before any row changes.
        /// </summary>
        private static void BuchungenStornosOptimieren(DbDefinition def)
        {
            var table = "Buchungen";
            def.DropRelation(table, "FK_BuchungenBuchungen");
            def.DropIndex(table, "IND_UmlageUndText");
            def.AddColumnBoolIfNotExists("Buchungen","Storniert", false);
            var sql = "CREATE INDEX IND_UmlageUndText ON Buchungen(UmlagekontoId, Buchungstext)";
            def.Database.Execute(sql, CommandType.Text);
            
            // ALIKE uses ANSI wildcards, so 'STORNO%' matches any text starting with STORNO. The
            // rows deleted here also carry a StornoId; deleting them first keeps the next
            // statement from flagging them.
            sql = "DELETE * FROM Buchungen WHERE Buchungstext ALIKE 'STORNO%' AND StornoId IS NOT NULL";
            def.Database.Execute(sql, CommandType.Text);
            
            // Flags every remaining row that still has a StornoId. This must run while that column
            // still exists.
            sql = "UPDATE Buchungen SET Storniert = True WHERE StornoId Is Not Null";
            def.Database.Execute(sql, CommandType.Text);
            
            // Dropped last because both statements above read it.
            def.DropColumn(table, "StornoId");
        }

        /// <summary>
        /// Each relation is dropped before its GebäudeId column, because a column still used by a
        /// relation cannot be removed.
        /// </summary>
        private static void GebäudeRelationsRaus(DbDefinition def)
        {
            def.DropRelation("Eigentümer", "FK_EigentümerGebäuden");
            def.DropColumnIfExists("Eigentümer","GebäudeId");
            def.DropRelation("Mieter", "FK_MieterGebäuden");
            def.DropColumnIfExists("Mieter","GebäudeId");
            def.DropRelation("RücklagenBestände", "FK_RücklagenBeständeGebäuden");
            def.DropColumnIfExists("RücklagenBestände","GebäudeId");
        }

        /// <summary>
        /// Creates Buchungsziele, seeds it with fixed Ids 1 and 2, and links Buchungen and
        /// OffenePosten to it through a new BuchungszielId column. The table exists before
        /// AddRelation runs, so both relations have a target. Bezeichnung is unique, so seeding the
        /// same name twice would fail.
        /// </summary>
        private static void SonderumlagenUmZweckErweitern(DbDefinition def)
        {
            var sql = $"CREATE TABLE Buchungsziele ({Environment.NewLine}" +
                      $"    Id Identity(1,1),{Environment.NewLine}" +
                      $"    Bezeichnung Text(50) NOT NULL,{Environment.NewLine}" +
                      $"    Constraint PK_Buchungsziele Primary Key (Id),{Environment.NewLine}" +
                      $"    Constraint Idx_BuchungszielBezeichnung UNIQUE (Bezeichnung))";
            def.Database.Execute(sql, CommandType.Text);
            
            sql = "INSERT INTO Buchungsziele (Id, Bezeichnung ) Values(1, 'Bewirtschaftungskosten')";
            def.Database.Execute(sql, CommandType.Text);
            sql = "INSERT INTO Buchungsziele (Id, Bezeichnung ) Values(2, 'Dachsanierung')";
            def.Database.Execute(sql, CommandType.Text);
            
            def.AddColumnIntIfNotExists("Buchungen","BuchungszielId", false);
            def.AddColumnIntIfNotExists("OffenePosten","BuchungszielId", false);
            def.AddRelation("Buchungen","BuchungszielId","Buchungsziele","Id","FK_BuchungenBuchungsziele",false);
            def.AddRelation("OffenePosten","BuchungszielId","Buchungsziele","Id","FK_OffenePostenBuchungsziele",false);

        }

        /// <summary>
        /// Creates Termine with an optional building and an optional flat reference. Details is
        /// Text(255) and Bis is nullable here; Update013 and Update014 change both.
        /// </summary>
        private static void CreateTabelleTermine(DbDefinition def)
        {
            var sql = $"CREATE TABLE Termine ({Environment.NewLine}" +
                      $"    Id Identity(1,1),{Environment.NewLine}" +
                      $"    GebäudeId long NULL,{Environment.NewLine}" +
                      $"    WohnungId long NULL,{Environment.NewLine}" +
                      $"    Art int NOT NULL default 0,{Environment.NewLine}" +
                      $"    Betreff Text(100) NOT NULL,{Environment.NewLine}" +
                      $"    Von DATE NOT NULL,{Environment.NewLine}" +
                      $"    Bis DATE NULL,{Environment.NewLine}" +
                      $"    Details Text(255) NULL,{Environment.NewLine}" +
                      $"    IstPrio yesno default false,{Environment.NewLine}" +
                      $"    Ort Text(100) NULL,{Environment.NewLine}" +
                      $"    ErledigtAm DATE NULL,{Environment.NewLine}" +
                      $"    Constraint PK_Termine Primary Key (Id))";
            def.Database.Execute(sql, CommandType.Text);
            def.AddRelation("Termine", "GebäudeId", "Gebäuden", "Id","FK_TermineGebäuden",true);
            def.AddRelation("Termine", "WohnungId", "Wohnungen", "Id","FK_TermineWohnungen",true);
        }

        private static void Update011(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0011", StringComparison.Ordinal) < 0)
            {
                // This step uses AddColumnInt rather than an IfNotExists variant, so it relies on
                // its version guard to run only once. The relation needs Buchungsvorlagen, which
                // Update010 creates.
                def.AddColumnInt("Rechnungen","BuchungsvorlageId",false);
                def.AddRelation("Rechnungen","BuchungsvorlageId","Buchungsvorlagen","Id","FK_RechnungenBuchungsvorlagen",false);
                
            }
        }

        private static void Update010(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0010", StringComparison.Ordinal) < 0)
            {
                CreateBuchungsvorlagen(def);
            }
        }

        /// <summary>
        /// Creates Buchungsvorlagen and then BuchungsvorlageVerteilungen, adding each table's
        /// relations right after it. A template name is unique per building through (Bezeichnung,
        /// GebäudeId), so the same name may appear under different buildings. Each distribution row
        /// belongs to exactly one template and one Umlagekonto.
        /// </summary>
        private static void CreateBuchungsvorlagen(DbDefinition def)
        {
            var sql = $"CREATE TABLE Buchungsvorlagen ({Environment.NewLine}" +
                      $"    Id Identity(1,1),{Environment.NewLine}" +
                      $"    GebäudeId long NOT NULL,{Environment.NewLine}" +
                      $"    BankkontoId long NOT NULL,{Environment.NewLine}" +
                      $"    Bezeichnung Text(50) NOT NULL,{Environment.NewLine}" +
                      $"    Betrag DOUBLE NOT NULL,{Environment.NewLine}" +
                      $"    Buchungstext Text(60) NULL,{Environment.NewLine}" +
                      $"    Beleg Text(30) NULL,{Environment.NewLine}" +
                      $"    Constraint Idx_Buchungsvorlagen UNIQUE (Bezeichnung, GebäudeId),{Environment.NewLine}" +
                      $"    Constraint PK_Buchungsvorlagen Primary Key (Id))";
            def.Database.Execute(sql, CommandType.Text);
            def.AddRelation("Buchungsvorlagen", "GebäudeId", "Gebäuden", "Id", "FK_BuchungsvorlagenGebäuden", true);
            def.AddRelation("Buchungsvorlagen", "BankkontoId", "Bankkonten", "Id", "FK_BuchungsvorlagenBankkonten", false);
            
            sql = $"CREATE TABLE BuchungsvorlageVerteilungen ({Environment.NewLine}" +
                  $"    Id Identity(1,1),{Environment.NewLine}" +
                  $"    BuchungsvorlageId long NOT NULL,{Environment.NewLine}" +
                  $"    UmlagekontoId long NOT NULL,{Environment.NewLine}" +
                  $"    Betrag DOUBLE NOT NULL,{Environment.NewLine}" +
                  $"    Menge DOUBLE NOT NULL,{Environment.NewLine}" +
                  $"    Constraint PK_BuchungsvorlageVerteilungen Primary Key (Id))";
            // Created after Buchungsvorlagen because its first relation targets that table.
            def.Database.Execute(sql, CommandType.Text);
            def.AddRelation("BuchungsvorlageVerteilungen", "BuchungsvorlageId", "Buchungsvorlagen", "Id", "FK_BuchungsvorlageVerteilungenBuchungsvorlagen", true);
            def.AddRelation("BuchungsvorlageVerteilungen", "UmlagekontoId", "Umlagekonten", "Id", "FK_BuchungsvorlageVerteilungenUmlagekonten", false);
        }

        private static void Update009(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0009", StringComparison.Ordinal) < 0)
            {
                CreatePeriodekosten(def);
            }
        }

        /// <summary>
        /// Creates Periodenverbrauch, which holds heating and hot-water consumption per
        /// Abrechnungsperiode and Wohnung. The unique key allows one row per period and flat, and
        /// the first relation needs Abrechnungsperioden from Update007.
        /// </summary>
        private static void CreatePeriodekosten(DbDefinition def)
        {
            var sql = $"CREATE TABLE Periodenverbrauch ({Environment.NewLine}" +
                      $"    Id Identity(1,1),{Environment.NewLine}" +
                      $"    AbrechnungsperiodeId long NOT NULL,{Environment.NewLine}" +
                      $"    WohnungId long NOT NULL,{Environment.NewLine}" +
                      $"    VerbrauchHeizung double NOT NULL,{Environment.NewLine}" +
                      $"    VerbrauchWarmwasser double NOT NULL,{Environment.NewLine}" +
                      $"    Constraint Idx_Periodenverbrauch UNIQUE (AbrechnungsperiodeId, WohnungId),{Environment.NewLine}" +
                      $"    Constraint PK_Periodenverbrauch Primary Key (Id))";
            def.Database.Execute(sql, CommandType.Text);
            def.AddRelation("Periodenverbrauch", "AbrechnungsperiodeId", "Abrechnungsperioden", "Id", "FK_PeriodenverbrauchAbrechnungsperioden", true);
            def.AddRelation("Periodenverbrauch", "WohnungId", "Wohnungen", "Id", "FK_PeriodenverbrauchWohnungen", true);
        }

        private static void Update008(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0008", StringComparison.Ordinal) < 0)
            {
                AbrechnungsinfoReportHinzufügen(def);
            }
        }
        
        /// <summary>
        /// Registers a report in three dependent statements. It inserts into Reports, then inserts
        /// a ReportFiles row pointing back to that report, then stores the file's id in
        /// Reports.LastReportfileId. The value def.Execute returns is used as the new row's id, so
        /// the order cannot change. -1 is the Access value for true.
        /// </summary>
        private static void AbrechnungsinfoReportHinzufügen(DbDefinition def)
        {
            var beschreibung = "Mit diesem Bericht können Sie die Abrechnungsinformationen " +
                               " ausdrucken. ";
            var sql = "INSERT INTO Reports " +
                      "(Bezeichnung, Reportgruppe, Beschreibung, Typ, " +
                      "IstSerienbrief, SerienbriefTyp, IstWinword) " +
                      $"VALUES ('Abrechnungsinformation', 'Auswertungen', '{beschreibung}', 2, " +
                      " 0, 0, 0)";
            var reportId = def.Execute(sql);
            
            sql = "INSERT INTO ReportFiles (ReportId, Bezeichnung, IstSystemReport) " +
                  $"VALUES ({reportId}, 'Abrechnungsinformation', -1)";
            var fileId = def.Execute(sql);

            sql = $"UPDATE Reports SET LastReportfileId = {fileId} WHERE Id={reportId}";
            def.Execute(sql);
        }

        private static void Update007(DbDefinition def, string currentVersion)
        {
            
            if (String.Compare(currentVersion, "2024.00.0007", StringComparison.Ordinal) < 0)
            {
                // AbrechnungsperiodenErstellen must come first, for two reasons: UpdateAktiv marks
                // the rows it inserts, and Abrechnungsinfos is related to Abrechnungsperioden.
                AbrechnungsperiodenErstellen(def);
                UpdateAktiv(def);
                CreateTableAbrechnungsinformationen(def);
            }
        }

        /// <summary>
        /// Creates three tables. Emissionsarten gets three fixed units. Abrechnungsinfos allows at
        /// most one row per period through its unique AbrechnungsperiodeId. Energieträger holds one
        /// share per info and fuel. The relations are added only after all three tables exist, and
        /// the fuel relation needs Brennstoffe from Update005.
        /// </summary>
        private static void CreateTableAbrechnungsinformationen(DbDefinition def)
        {
            var sql = $"CREATE TABLE Emissionsarten ({Environment.NewLine}" +
                      $"    Id Identity(1,1),{Environment.NewLine}" +
                      $"    Bezeichnung Text(30) NOT NULL,{Environment.NewLine}" +
                      $"    Constraint Idx_Emissionsarten UNIQUE (Bezeichnung),{Environment.NewLine}" +
                      $"    Constraint PK_Emissionsarten Primary Key (Id))";
            def.Database.Execute(sql, CommandType.Text);

            sql = "INSERT INTO Emissionsarten (Id, Bezeichnung) VALUES (1, 'kg/kWh')";
            def.Database.Execute(sql, CommandType.Text);

            sql = "INSERT INTO Emissionsarten (Id, Bezeichnung) VALUES (2, 't/MWh')";
            def.Database.Execute(sql, CommandType.Text);

            sql = "INSERT INTO Emissionsarten (Id, Bezeichnung) VALUES (3, 'kg/gesamt')";
            def.Database.Execute(sql, CommandType.Text);
            
            sql = $"CREATE TABLE Abrechnungsinfos ({Environment.NewLine}" +
                      $"    Id Identity(1,1),{Environment.NewLine}" +
                      $"    AbrechnungsperiodeId long NOT NULL,{Environment.NewLine}" +
                      $"    EmissionsartId long NOT NULL,{Environment.NewLine}" +
                      $"    Emission double NOT NULL,{Environment.NewLine}" +
                      $"    Primärenergiefaktor double NOT NULL,{Environment.NewLine}" +
                      $"    Klimafaktor double NOT NULL,{Environment.NewLine}" +
                      $"    Constraint Idx_Abrechnungsinformationen UNIQUE (AbrechnungsperiodeId),{Environment.NewLine}" +
                      $"    Constraint PK_Abrechnungsinformationen Primary Key (Id))";
            def.Database.Execute(sql, CommandType.Text);
            
            sql = $"CREATE TABLE Energieträger ({Environment.NewLine}" +
                      $"    Id Identity(1,1),{Environment.NewLine}" +
                      $"    AbrechnungsinfoId long NOT NULL,{Environment.NewLine}" +
                      $"    BrennstoffId long NOT NULL,{Environment.NewLine}" +
                      $"    Anteil double NOT NULL,{Environment.NewLine}" +
                      $"    Constraint Idx_Energieträger UNIQUE (AbrechnungsinfoId, BrennstoffId),{Environment.NewLine}" +
                      $"    Constraint PK_Energieträger Primary Key (Id))";
            def.Database.Execute(sql, CommandType.Text);
            
            def.AddRelation("Abrechnungsinfos", "AbrechnungsperiodeId", "Abrechnungsperioden", "Id", "FK_AbrechnungsinfosAbrechnungsperioden", true);
            def.AddRelation("Abrechnungsinfos", "EmissionsartId", "Emissionsarten", "Id", "FK_AbrechnungsinfosEmissionsarten", false);
            def.AddRelation("Energieträger", "AbrechnungsinfoId", "Abrechnungsinfos", "Id", "FK_EnergieträgerAbrechnungsinfos", true);
            def.AddRelation("Energieträger", "BrennstoffId", "Brennstoffe", "Id", "FK_EnergieträgerBrennstoffe", false);

        }

        private static void Update001(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0001", StringComparison.Ordinal) < 0)
            {
                ReCreateZahlungsarten(def);
            }
        }

        private static void Update002(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0002", StringComparison.Ordinal) < 0)
            {
                CreateDokumentKategorien(def);
            }
        }

        private static void Update003(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0003", StringComparison.Ordinal) < 0)
            {
                def.DropTableIfExists("Zensus");
                def.DropColumnIfExists("Objekttypen","InZensusBerücksichtigen");
            }
        }

        private static void Update004(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0004", StringComparison.Ordinal) < 0)
            {
                def.AddColumnTextIfNotExists("Wohnungskosten","Bemerkung", 255);
                def.SetTextColumnLength("Buchungen", "Beleg", 30);
            }
        }

        private static void Update005(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0005", StringComparison.Ordinal) < 0)
            {
                ReCreateBrennstoffe(def);
            }
        }

        /// <summary>
        /// Creates DokumentKategorien with five seeded categories, links Dokumente to it through a
        /// new DokumentKategorieId, and fills that id from the old text column Kategorie. For
        /// example, a document with Kategorie 'Mahnwesen' gets id 4 in the first pass. A document
        /// whose name matches no seed gets no id at first; its name is then added as a category,
        /// and the second pass fills its id. Documents with a null Kategorie stay unlinked.
        /// </summary>
        private static void CreateDokumentKategorien(DbDefinition def)
        {
            var table = "DokumentKategorien";
            var sql = $"CREATE TABLE {table} ({Environment.NewLine}" +
                      $"    Id Identity(1,1),{Environment.NewLine}" +
                      $"    Bezeichnung Text(50) NOT NULL,{Environment.NewLine}" +
                      $"    IstSystem yesno default false,{Environment.NewLine}" +
                      $"    Constraint Idx_DokumentKategorienBezeichnung UNIQUE (Bezeichnung),{Environment.NewLine}" +
                      $"    Constraint PK_DokumentKategorien Primary Key (Id))";
            def.Execute(sql);
            
            // The seeds use fixed Ids 1 to 5 and -1, the Access value for true, in IstSystem.
            def.Execute("Insert into DokumentKategorien (Id, Bezeichnung, IstSystem) values (1, 'Abrechnung', -1)");
            def.Execute("Insert into DokumentKategorien (Id, Bezeichnung, IstSystem) values (2, 'HK-Abrechnung', -1)");
            def.Execute("Insert into DokumentKategorien (Id, Bezeichnung, IstSystem) values (3, 'Wirtschaftsplan', -1)");
            def.Execute("Insert into DokumentKategorien (Id, Bezeichnung, IstSystem) values (4, 'Mahnwesen', -1)");
            def.Execute("Insert into DokumentKategorien (Id, Bezeichnung, IstSystem) values (5, 'Sonstige', -1)");
            
            def.AddColumnInt("Dokumente", "DokumentKategorieId", false);
            def.AddRelation("Dokumente", "DokumentKategorieId", table, "Id", "FK_DokumenteDokumentKategorien", false);
            
            sql = "UPDATE Dokumente INNER JOIN DokumentKategorien ON Dokumente.Kategorie = " +
                  "DokumentKategorien.Bezeichnung SET Dokumente.DokumentKategorieId = [DokumentKategorien].[Id];";
            def.Execute(sql);
            
            // Die Nicht übereinstimmenden in Eine Tabelle bekommen
            sql = "INSERT INTO DokumentKategorien ( Bezeichnung ) SELECT Dokumente.Kategorie " +
                  "FROM Dokumente WHERE Dokumente.DokumentKategorieId Is Null and Dokumente.Kategorie is not Null " +
                  "GROUP BY Dokumente.Kategorie";
            // GROUP BY yields each unmatched name once, which the UNIQUE constraint on Bezeichnung
            // requires.
            def.Execute(sql);

            // Und nochmal die ID aktualisieren
            sql = "UPDATE Dokumente INNER JOIN DokumentKategorien ON Dokumente.Kategorie = " +
                  "DokumentKategorien.Bezeichnung SET Dokumente.DokumentKategorieId = [DokumentKategorien].[Id] " +
                  "WHERE Dokumente.DokumentKategorieId Is Null ";
            // The Is Null filter leaves the ids set by the first pass unchanged.
            def.Execute(sql);
        }

        /// <summary>
        /// Drops both relations touching Brennstoffe first, because a table still in a relation
        /// cannot be dropped. It then recreates Verbrauchseinheiten and Brennstoffe with fixed
        /// seeded Ids and restores the relations only after all rows exist. Each Brennstoffe row
        /// refers to one of the five unit Ids seeded before it; Erdgas H, for example, uses 3.
        /// </summary>
        private static void ReCreateBrennstoffe(DbDefinition def)
        {
            // Umrelationieren
            def.DropRelation("Brennstoffe", "FK_BrennstoffeVerbrauchseinheiten");
            def.DropRelation("Umlagekonten", "FK_UmlagekontenBrennstoffe");
            
            // Tabellen droppen
            def.DropTableIfExists("Brennstoffe");
            def.DropTableIfExists("Verbrauchseinheiten");
            
            // Verbrauchseinheiten erstellen
            var sql = $"CREATE TABLE Verbrauchseinheiten ({Environment.NewLine}" +
                  $"    Id Identity(1,1),{Environment.NewLine}" +
                  $"    Bezeichnung Text(20) NOT NULL,{Environment.NewLine}" +
                  $"    IstSystem yesno default false,{Environment.NewLine}" +
                  $"    Constraint PK_Verbrauchseinheiten Primary Key (Id))";
            def.Database.Execute(sql, CommandType.Text);
            def.Database.Execute("Insert into Verbrauchseinheiten (Id, Bezeichnung, IstSystem) values (1, 'l', -1)", CommandType.Text);
            def.Database.Execute("Insert into Verbrauchseinheiten (Id, Bezeichnung, IstSystem) values (2, 'kg', -1)", CommandType.Text);
            def.Database.Execute("Insert into Verbrauchseinheiten (Id, Bezeichnung, IstSystem) values (3, 'm³', -1)", CommandType.Text);
            def.Database.Execute("Insert into Verbrauchseinheiten (Id, Bezeichnung, IstSystem) values (4, 'SRm', -1)", CommandType.Text);
            def.Database.Execute("Insert into Verbrauchseinheiten (Id, Bezeichnung, IstSystem) values (5, 'kWh', -1)", CommandType.Text);
            
            // Brennstoff neu erstellen
            sql = $"CREATE TABLE Brennstoffe ({Environment.NewLine}" +
                  $"    Id Identity(1,1),{Environment.NewLine}" +
                  $"    VerbrauchseinheitId long NOT NULL,{Environment.NewLine}" +
                  $"    Bezeichnung Text(50) NOT NULL,{Environment.NewLine}" +
                  $"    Heizwert double NOT NULL,{Environment.NewLine}" +
                  $"    IstVorrat yesno default false,{Environment.NewLine}" +
                  $"    IstSystem yesno default false,{Environment.NewLine}" +
                  $"    Constraint PK_Brennstoffe Primary Key (Id))";
            def.Database.Execute(sql, CommandType.Text);
            def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert, IstVorrat, IstSystem) values (1, 1, 'Leichtes Heizöl EL', 10, -1, -1)", CommandType.Text);
            def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert, IstVorrat, IstSystem) values (2, 1, 'Schweres Heizöl', 10.9, -1, -1)", CommandType.Text);
            def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert, IstVorrat, IstSystem) values (3, 3, 'Erdgas H', 10, 0, -1)", CommandType.Text);
            def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert, IstVorrat, IstSystem) values (4, 3, 'Erdgas L', 9, 0, -1)", CommandType.Text);
            def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert, IstVorrat, IstSystem) values (5, 2, 'Flüssiggas', 13, -1, -1)", CommandType.Text);
            def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert, IstVorrat, IstSystem) values (6, 2, 'Koks', 8, -1, -1)", CommandType.Text);
            def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert, IstVorrat, IstSystem) values (7, 2, 'Braunkohle', 5.5, -1, -1)", CommandType.Text);
            def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert, IstVorrat, IstSystem) values (8, 2, 'Steinkohle', 8, -1, -1)", CommandType.Text);
            def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert, IstVorrat, IstSystem) values (9, 2, 'Holz (lufttrocken)', 4.1, -1, -1)", CommandType.Text);
            def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert, IstVorrat, IstSystem) values (10, 2, 'Holzpellets', 5, -1, -1)", CommandType.Text);
            def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert, IstVorrat, IstSystem) values (11, 4, 'Holzhackschnitzel', 650, -1, -1)", CommandType.Text);
            def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert, IstVorrat, IstSystem) values (12, 5, 'Fernwärme ', 1, False, -1)", CommandType.Text);
            
            // Und die Relationierung neu machen
            def.AddRelation("Brennstoffe", "VerbrauchseinheitId", "Verbrauchseinheiten", "Id", "FK_BrennstoffeVerbrauchseinheiten", false);
            def.AddRelation("Umlagekonten", "BrennstoffId", "Brennstoffe", "Id", "FK_UmlagekontenBrennstoffe", false);
        }

        /// <summary>
        /// Recreates Zahlungsarten in numbered steps, and the order matters. The table cannot be
        /// dropped while Eigentümer and Mieter relate to it, and the relations are added back only
        /// after the six seeded rows exist.
        /// </summary>
        private static void ReCreateZahlungsarten(DbDefinition def)
        {
            var table = "Zahlungsarten";
            
            // 1. Alle Relationen raus 
            def.DropRelation("Eigentümer", "FK_EigentümerZahlungsarten");
            def.DropRelation("Mieter", "FK_MieterZahlungsarten");
            
            // 2. Alle Zahlungsarten löschen
            def.DropTableIfExists("Zahlungsarten");
            
            // 3. Zahlungsart in Eigentümer und Mietern auf Null
            def.UpdateIntFieldToNullable("Eigentümer","ZahlungsartId");
            def.UpdateIntFieldToNullable("Mieter","ZahlungsartId");
            
            // 4. Neu anlegen mit Id, Bezeichnung, IstSystem
            var sql = $"CREATE TABLE {table} ({Environment.NewLine}" +
                  $"    Id Identity(1,1),{Environment.NewLine}" +
                  $"    Bezeichnung Text(30) NOT NULL,{Environment.NewLine}" +
                  $"    IstSystem yesno default false,{Environment.NewLine}" +
                  $"    Constraint Idx_ZahlungsartenBezeichnung UNIQUE (Bezeichnung),{Environment.NewLine}" +
                  $"    Constraint PK_Zahlungsarten Primary Key (Id))";
            def.Database.Execute(sql, CommandType.Text);
            def.Database.Execute("Insert into Zahlungsarten (Id, Bezeichnung, IstSystem) values (1, 'Bar', 0)", CommandType.Text);
            def.Database.Execute("Insert into Zahlungsarten (Id, Bezeichnung, IstSystem) values (2, 'Dauerauftrag', 0)", CommandType.Text);
            def.Database.Execute("Insert into Zahlungsarten (Id, Bezeichnung, IstSystem) values (3, 'Lastschrift', -1)", CommandType.Text);
            def.Database.Execute("Insert into Zahlungsarten (Id, Bezeichnung, IstSystem) values (4, 'Überweisung', -1)", CommandType.Text);
            def.Database.Execute("Insert into Zahlungsarten (Id, Bezeichnung, IstSystem) values (5, 'Scheck', 0)", CommandType.Text);
            def.Database.Execute("Insert into Zahlungsarten (Id, Bezeichnung, IstSystem) values (6, 'Sonstig', 0)", CommandType.Text);

            // 5. Eigentümer und Mieter auf Zahlungsarten relationieren
            def.AddRelation("Eigentümer","ZahlungsartId","Zahlungsarten","Id","FK_EigentümerZahlungsarten",false);
            def.AddRelation("Mieter","ZahlungsartId","Zahlungsarten","Id","FK_MieterZahlungsarten",false);
        }

        private static void Update006(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2024.00.0006", StringComparison.Ordinal) < 0)
            {
                UmlagekontoEndbeständeHinzufügen(def);
            }
        }

        /// <summary>
        /// Writes balance rows into UmlagekontoBestände from data that Update020 later removes:
        /// StornoId, Umlagekonten.Restbestand and the Gebäuden period columns. It must therefore
        /// run before that step.
        /// </summary>
        private static void UmlagekontoEndbeständeHinzufügen(DbDefinition def)
        {
            // EB-Buchungen hinzufügen
            var sql = "INSERT INTO UmlagekontoBestände " +
                      "( UmlagekontoId, Datum, Bestand ) SELECT Buchungen.UmlagekontoId, Buchungen.Buchungsdatum, Sum(-[Menge]) " +
                      "FROM Buchungen LEFT JOIN UmlagekontoBestände ON" +
                      "(Buchungen.Buchungsdatum = UmlagekontoBestände.Datum) AND(Buchungen.UmlagekontoId = UmlagekontoBestände.UmlagekontoId) " +
                      "WHERE Buchungen.StornoId Is Null AND Buchungen.IstForderung = False AND Buchungen.Beleg = 'SALDO' " +
                      "AND Buchungen.UmlagekontoId Is Not Null AND Buchungen.Buchungstext = 'Saldenübertrag' " +
                      "AND UmlagekontoBestände.Id Is Null " +
                      "GROUP BY Buchungen.UmlagekontoId, Buchungen.Buchungsdatum";
            def.Database.Execute(sql, CommandType.Text);
            
            // EB-Struktur hinzufügen
            sql = "INSERT INTO UmlagekontoBestände ( UmlagekontoId, Datum, Bestand ) " +
                  "SELECT Abfrage.Id, Abfrage.Bis, Abfrage.Restbestand " +
                  "FROM ( SELECT Umlagekonten.Id, Umlagekonten.Restbestand, Gebäuden.DiffAbrZeiträume, " +
                  "Gebäuden.PeriodeVonNk, Gebäuden.PeriodeBisNk, Gebäuden.PeriodeVonHk, Gebäuden.PeriodeBisHk, " +
                  "Umlagekonten.IstNebenkosten, iif(Gebäuden.DiffAbrZeiträume, Gebäuden.PeriodeBisHk, Gebäuden.PeriodeBisNk) as BisHk, " +
                  "iif(Umlagekonten.IstNebenkosten, Gebäuden.PeriodeBisNk, BisHk) as Bis FROM Gebäuden INNER JOIN Umlagekonten " +
                  "ON Gebäuden.Id = Umlagekonten.GebäudeId WHERE(((Umlagekonten.Restbestand)Is Not Null)) " +
                  ") as Abfrage LEFT JOIN UmlagekontoBestände ON(Abfrage.Bis = UmlagekontoBestände.Datum) " +
                  "AND(Abfrage.Id = UmlagekontoBestände.UmlagekontoId) WHERE(((UmlagekontoBestände.Id)Is Null))";
            def.Database.Execute(sql, CommandType.Text);
        }

        /// <summary>
        /// Creates Abrechnungsperioden and fills it for every building. The periods are worked out
        /// in C# from Gebäude objects, not in SQL.
        /// </summary>
        private static void AbrechnungsperiodenErstellen(DbDefinition def)
        {
            CreateTableAbrechnungsperioden(def);

            var gebäude = Gebäude.GetGebäuden(def.Database);

            foreach (var g in gebäude)
            {
                GebäudeÜbernehmen(g, def);
            }

        }

        /// <summary>
        /// The unique key (GebäudeId, Von, IstHeizung) lets Nk and Hk periods with the same dates
        /// coexist, because they differ in IstHeizung. IstAktiv starts false and is set later by
        /// UpdateAktiv.
        /// </summary>
        private static void CreateTableAbrechnungsperioden(DbDefinition def)
        {
            var sql = $"CREATE TABLE Abrechnungsperioden ({Environment.NewLine}" +
                      $"    Id Identity(1,1),{Environment.NewLine}" +
                      $"    GebäudeId long NOT NULL,{Environment.NewLine}" +
                      $"    Bezeichnung Text(50) NOT NULL,{Environment.NewLine}" +
                      $"    Von DATE NOT NULL,{Environment.NewLine}" +
                      $"    Bis DATE NOT NULL,{Environment.NewLine}" +
                      $"    IstHeizung yesno default false,{Environment.NewLine}" +
                      $"    IstAktiv yesno default false,{Environment.NewLine}" +
                      $"    Jahresabschluss yesno default false,{Environment.NewLine}" +
                      $"    Bemerkung MEMO NULL,{Environment.NewLine}" +
                      $"    Constraint Idx_Abrechnungsperioden UNIQUE (GebäudeId, Von, IstHeizung),{Environment.NewLine}" +
                      $"    Constraint PK_Abrechnungsperioden Primary Key (Id))";
            def.Database.Execute(sql, CommandType.Text);
            def.AddRelation("Abrechnungsperioden", "GebäudeId", "Gebäuden", "Id", "FK_AbrechnungsperiodenGebäuden", true);
        }

        /// <summary>
        /// Inserts each derived period as a parameterised row; IstAktiv and Jahresabschluss keep
        /// their defaults. DbType.Int32 fits GebäudeId because Access long is a 32-bit integer.
        /// </summary>
        private static void GebäudeÜbernehmen(Gebäude gebäude, DbDefinition def)
        {
            var perioden = GetAbrechnungsperioden(gebäude);
            
            foreach (var abrechnungsperiode in perioden)
            {
                var sql =
                    "INSERT INTO Abrechnungsperioden (GebäudeId, Bezeichnung, Von, Bis, IstHeizung) " +
                    "VALUES (@GebäudeId, @Bezeichnung, @Von, @Bis, @IstHeizung)";
                var pars = new []
                {
                    def.Database.GetParameter("@GebäudeId", DbType.Int32, gebäude.Id),
                    def.Database.GetParameter("@Bezeichnung", DbType.String, abrechnungsperiode.DefaultBezeichnung),
                    def.Database.GetParameter("@Von",DbType.DateTime, abrechnungsperiode.Von),
                    def.Database.GetParameter("@Bis", DbType.DateTime, abrechnungsperiode.Bis),
                    def.Database.GetParameter("@IstHeizung", DbType.Boolean, abrechnungsperiode.IstHeizung)
                };
                def.Database.Execute(sql, CommandType.Text, pars);
            }
        }
        
        /// <summary>
        /// Marks as active each period whose range contains the building's current start date, once
        /// for Nk periods and once for Hk periods. The current period was inserted with Von equal
        /// to that start, so it matches. Where PeriodeVonHk is null in the table, the comparison is
        /// never true and no Hk period is marked, even though GetGebäuden used the Nk dates in
        /// memory.
        /// </summary>
        private static void UpdateAktiv(DbDefinition def)
        {
            var sql = 
                "UPDATE Gebäuden INNER JOIN Abrechnungsperioden ON Gebäuden.Id = Abrechnungsperioden.GebäudeId " +
                "SET Abrechnungsperioden.IstAktiv = true " +
                "WHERE Gebäuden.PeriodeVonNk >= Abrechnungsperioden.Von And Gebäuden.PeriodeVonNk <= Abrechnungsperioden.Bis And Abrechnungsperioden.IstHeizung = false";
            def.Database.Execute(sql, CommandType.Text);
            sql = 
                "UPDATE Gebäuden INNER JOIN Abrechnungsperioden ON Gebäuden.Id = Abrechnungsperioden.GebäudeId " +
                "SET Abrechnungsperioden.IstAktiv = true " +
                "WHERE Gebäuden.PeriodeVonHk >= Abrechnungsperioden.Von And Gebäuden.PeriodeVonHk <= Abrechnungsperioden.Bis And Abrechnungsperioden.IstHeizung = true";
            def.Database.Execute(sql, CommandType.Text);
        }

        /// <summary>
        /// Builds the Nk periods first, then the Hk periods, for one building. The previous period
        /// is replaced with Hk dates only when both Hk Vorjahr dates are present; otherwise the Nk
        /// previous period is reused for the Hk check.
        /// </summary>
        private static List<Abrechnungsperiode> GetAbrechnungsperioden(Gebäude gebäude)
        {
            // Nebenkosten
            var periode = new Periode(gebäude.PeriodeVonNk, gebäude.PeriodeBisNk);
            var vorperiode = new Periode(gebäude.PeriodeVonNkVorjahr, gebäude.PeriodeBisNkVorjahr);

            var perioden = GetAbrechnungsperioden(gebäude.Id, periode, vorperiode, false);

            // Heizkosten
            periode = new Periode(gebäude.PeriodeVonHk, gebäude.PeriodeBisHk);
            if (gebäude.PeriodeVonHkVorjahr != null && gebäude.PeriodeBisHkVorjahr != null)
            {
                vorperiode = new Periode(gebäude.PeriodeVonHkVorjahr.Value, gebäude.PeriodeBisHkVorjahr.Value);
            }
            perioden.AddRange(GetAbrechnungsperioden(gebäude.Id, periode, vorperiode, true));
            
            return perioden;
        }

        /// <summary>
        /// Always returns the current period, and adds the previous one only if it ends exactly one
        /// day before the current one starts. For example, a current period from day D and a
        /// previous one ending on D−1 give two entries; a gap or an overlap gives one. A null
        /// Vorjahr date becomes the fixed fallback date in GetGebäuden, which passes this check
        /// only if the current period starts the day after it.
        /// </summary>
        private static List<Abrechnungsperiode> GetAbrechnungsperioden(int gebäudeId, Periode periode, Periode vorperiode, bool istHeizung)
        {
            var perioden = new List<Abrechnungsperiode>
            {
                GetAbrechnungsperiode(gebäudeId, periode, istHeizung)
            };

            if (vorperiode.Bis.AddDays(1) == periode.Von)
            {
                perioden.Add(GetAbrechnungsperiode(gebäudeId, vorperiode, istHeizung));
            }
            
            return perioden;
        }
        
        /// <summary>
        /// Copies the building, dates and heating flag into a new Abrechnungsperiode. Bezeichnung
        /// is then assigned from DefaultBezeichnung, after those fields are set.
        /// </summary>
        private static Abrechnungsperiode GetAbrechnungsperiode(int gebäudeId, Periode periode, bool istHeizung)
        {
            var abrechnungsperiode = new Abrechnungsperiode()
            {
                GebäudeId = gebäudeId,
                Von = periode.Von,
                Bis = periode.Bis,
                IstHeizung = istHeizung
            };
            abrechnungsperiode.Bezeichnung = abrechnungsperiode.DefaultBezeichnung;
            return abrechnungsperiode;
        }
        
        /// <summary>
        /// In-memory copy of one Gebäuden row's period dates, filled by GetGebäuden. The Nk dates
        /// and Nk Vorjahr dates are never null here; the Hk Vorjahr dates may be.
        /// </summary>
        private class Gebäude
        {
            public int Id { get; set; }
            public DateTime PeriodeVonNk { get; set; }
            public DateTime PeriodeBisNk { get; set; }
            public DateTime PeriodeVonHk { get; set; }
            public DateTime PeriodeBisHk { get; set; }
            public DateTime PeriodeVonNkVorjahr { get; set; }
            public DateTime PeriodeBisNkVorjahr { get; set; }
            public DateTime? PeriodeVonHkVorjahr { get; set; }
            public DateTime? PeriodeBisHkVorjahr { get; set; }
            
            /// <summary>
            /// Reads every building. Values are taken by position, so i must advance in the same
            /// order as the SELECT list; the last read uses i without incrementing, at the ninth
            /// column. Null Nk dates become the fixed fallback date, and null Hk Vorjahr dates stay
            /// null.
            /// </summary>
            public static List<Gebäude> GetGebäuden(Database database)
            {
                var gebäude = new List<Gebäude>();
                var sql = "SELECT Id, PeriodeVonNk, PeriodeBisNk, PeriodeVonHk, PeriodeBisHk, " +
                          " PeriodeVonNkVorjahr, PeriodeBisNkVorjahr, PeriodeVonHkVorjahr, PeriodeBisHkVorjahr FROM Gebäuden";
                var tabelle = database.GetDataTable(sql, CommandType.Text);
                foreach (DataRow row in tabelle.Rows)
                {
                    var i = 0;
                    var g = new Gebäude()
                    {
                        Id = DbTools.GetInt(row[i++]),
                        PeriodeVonNk = DbTools.GetDateTimeNullable(row[i++]) ?? new DateTime(1900,1,1),
                        PeriodeBisNk = DbTools.GetDateTimeNullable(row[i++]) ?? new DateTime(1900,1,1)
                    };
                    // The Hk dates fall back to the Nk values just read. That is why they are
                    // assigned after the initializer, once PeriodeVonNk and PeriodeBisNk hold
                    // their values.
                    g.PeriodeVonHk = DbTools.GetDateTimeNullable(row[i++]) ?? g.PeriodeVonNk;
                    g.PeriodeBisHk = DbTools.GetDateTimeNullable(row[i++]) ?? g.PeriodeBisNk;
                    g.PeriodeVonNkVorjahr = DbTools.GetDateTimeNullable(row[i++]) ?? new DateTime(1900,1,1);
                    g.PeriodeBisNkVorjahr = DbTools.GetDateTimeNullable(row[i++]) ?? new DateTime(1900,1,1);
                    g.PeriodeVonHkVorjahr = DbTools.GetDateTimeNullable(row[i++]);
                    g.PeriodeBisHkVorjahr = DbTools.GetDateTimeNullable(row[i]);
                    gebäude.Add(g);
                }

                return gebäude;
            }
        }

        /// <summary>
        /// One booking row: its building, date, text and amount.
        /// </summary>
        public class Buchung
        {
            public int GebäudeId { get; set; }
            public DateTime Buchungsdatum { get; set; }
            public string Buchungstext { get; set; }
            public double Betrag { get; set; }
            
            /// <summary>
            /// Loads bookings with Beleg 'SALDO', IstForderung false and no StornoId, and keeps
            /// only the relevant ones. It then collapses them to one entry per building and booking
            /// date, for example three relevant bookings of one building on one date become one
            /// entry. The grouped entries carry only GebäudeId and Buchungsdatum; Buchungstext and
            /// Betrag keep their defaults.
            /// </summary>
            public static List<Buchung> GetBuchungen(Database database)
            {
                var buchungen = new List<Buchung>();
                var sql = "SELECT GebäudeId, Buchungsdatum, Buchungstext, Betrag FROM Buchungen " +
                          "WHERE Beleg = 'SALDO' AND IstForderung = False AND StornoId is NULL";
                var tabelle = database.GetDataTable(sql, CommandType.Text);
                foreach (DataRow row in tabelle.Rows)
                {
                    var i = 0;
                    var b = new Buchung()
                    {
                        GebäudeId = DbTools.GetInt(row[i++]),
                        Buchungsdatum = DbTools.GetDateTime(row[i++]),
                        Buchungstext = DbTools.GetString(row[i++]),
                        Betrag = DbTools.GetDouble(row[i])
                    };
                    buchungen.Add(b);
                }
                
                // Nur Buchungen, die per programm an bestehende gekoppelt sind. Oder nicht abgeschlossene Objekte.
                buchungen = GetRelevanteBuchungen(buchungen);
                
                // Doppelte Buchungen weg
                buchungen = buchungen.GroupBy(x => new { x.GebäudeId, x.Buchungsdatum })
                    .Select(g => new Buchung
                    {
                        GebäudeId = g.Key.GebäudeId,
                        Buchungsdatum = g.Key.Buchungsdatum
                    }).ToList();

                return buchungen;
            }
        }

        /// <summary>
        /// Keeps every booking whose text differs from the check string. The comparison is exact,
        /// so the two trailing spaces count. A booking with exactly that text is kept only if some
        /// booking in the list is dated one day earlier with the opposite amount, within 0.0001.
        /// For example, 250.00 on day D is kept if −250.00 exists on D−1, since |250 + (−250)| = 0.
        /// </summary>
        private static List<Buchung> GetRelevanteBuchungen(List<Buchung> buchungen)
        {
            var relevanteBuchungen = new List<Buchung>();
            foreach (var buchung in buchungen)
            {
                const string prüfung = "Autom.Anfangsbestand  ";
                if (buchung.Buchungstext != prüfung || 
                    buchungen.Exists(x => x.Buchungsdatum == buchung.Buchungsdatum.AddDays(-1) &&
                                          Math.Abs(buchung.Betrag + x.Betrag) < 0.0001))
                {
                    relevanteBuchungen.Add(buchung);
                }
            }

            return relevanteBuchungen;
        }
    }
}
