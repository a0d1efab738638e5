/*
 * Migrates the database schema and its data step by step to version 2023.00.0010, using
 * Access-style SQL (SELECT INTO, iif, #date# literals) through Database and DbDefinition. Update
 * checks the stored version against that target and, inside one transaction, calls ten numbered
 * steps in a fixed order. Each step runs only while the stored version is below its own number, so
 * a database at 2023.00.0004 skips steps 1 to 4 and runs 5 to 10. Several helpers copy a table
 * into a …Tmp table, recreate the table, refill it from the copy and then drop the copy. On any
 * exception the transaction is rolled back and the exception is rethrown.
 */
using System;
using System.Data;

namespace Lib.DB.Update
{
    public class Updater2023 
    {
        /// <summary>
        /// Runs every pending step and then stores the new version number, all in one transaction,
        /// so a failure leaves neither partial changes nor a raised version.
        /// </summary>
        public static bool Update(Database db, string currentVersion)
        {
            // Ordinal comparison is enough because every version string is zero-padded to the same
            // width. For example, "2023.00.0009" sorts before "2023.00.0010" because '0' < '1' at
            // the tenth character. String.Compare treats null as less than any string, so a null
            // version runs every step.
            if (String.Compare(currentVersion, "2023.00.0010", StringComparison.Ordinal) < 0)
            {
                db.BeginTransaction();
                try
                {
                    // One DbDefinition is shared by all steps, so each step sees the schema
                    // changes made by the steps before it.
                    DbDefinition def = new DbDefinition(db);
                    // The calls must stay in ascending order. Later steps assume earlier schema
                    // changes, for example Update010 writes to the Zähler.Art column that
                    // Update001 creates.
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

                    // The version row is updated only after all ten steps succeed and before
                    // Commit, so a rollback also keeps the old number.
                    db.Execute("Update System set Versionsnummer = '2023.00.0010'", CommandType.Text);
                    db.Commit();
                }
                catch (Exception)
                {
                    // Rethrowing after the rollback lets the caller see the original failure, and
                    // the stored version stays unchanged.
                    db.Rollback();
                    throw;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the meter tables. The order matters: CreateZähler saves the old rows in
        /// ZählerTmp, both Fill methods read ZählerTmp, and FillZählerstände matches rows through
        /// Zähler.AltId. ZählerTmp and AltId can therefore be dropped only after both fills have
        /// run.
        /// </summary>
        private static void Update001(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2023.00.0001", StringComparison.Ordinal) < 0)
            {
                CreateZähler(def);
                CreateZählerstände(def);
                FillZähler(def.Database);
                FillZählerstände(def.Database);
                def.DropTableIfExists("ZählerTmp");
                def.DropColumnIfExists("Zähler", "AltId");
            }
        }

        private static void Update002(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2023.00.0002", StringComparison.Ordinal) < 0)
            {
                def.AddColumnBoolIfNotExists("SYSTEM", "MBankVomGebäude", false);
            }
        }

        /// <summary>
        /// Rebuilds Steuerkategorien with new Ids and remaps the references from Umlagekonten.
        /// </summary>
        private static void Update003(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2023.00.0003", StringComparison.Ordinal) < 0)
            {
                UpdateSteuerkategorien(def);
            }
        }

        private static void Update004(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2023.00.0004", StringComparison.Ordinal) < 0)
            {
                ZählerberichteHinzufügen(def);
            }
        }

        private static void Update005(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2023.00.0005", StringComparison.Ordinal) < 0)
            {
                PersonenzahlenZuWohnungen(def);
            }
        }

        /// <summary>
        /// Moves the booking targets of Buchungsregeln into a separate distribution table.
        /// </summary>
        private static void Update006(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2023.00.0006", StringComparison.Ordinal) < 0)
            {
                UpdateBuchungsregeln(def);
            }
        }

        private static void Update007(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2023.00.0007", StringComparison.Ordinal) < 0)
            {
                def.AddColumnBoolIfNotExists("Gebäuden", "Deaktiviert", false);
            }
        }

        private static void Update008(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2023.00.0008", StringComparison.Ordinal) < 0)
            {
                def.AddColumnBoolIfNotExists("Umlagekonten", "AusnahmeEigentümer", false);
            }
        }

        /// <summary>
        /// Create, then fill, then drop: the old owner balances must still exist while
        /// FillRücklagenBestände reads them.
        /// </summary>
        private static void Update009(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2023.00.0009", StringComparison.Ordinal) < 0)
            {
                CreateRücklagenBestände(def);
                FillRücklagenBestände(def);
                EigentümerBeständeLöschen(def);
            }
        }

        private static void Update010(DbDefinition def, string currentVersion)
        {
            if (String.Compare(currentVersion, "2023.00.0010", StringComparison.Ordinal) < 0)
            {
                // Sets Art to 2 on every meter whose allocation key has Verbrauchsart 5. The join
                // restricts the update to meters that have a matching Umlageschlüssel row.
                string expr = "UPDATE Umlageschlüssel INNER JOIN Zähler ON Umlageschlüssel.Id = Zähler.UmlageschlüsselId " +
                              "SET Zähler.Art = 2 WHERE(((Umlageschlüssel.Verbrauchsart) = 5))";
                def.Database.Execute(expr, CommandType.Text);
            }
        }

        private static void CreateRücklagenBestände(DbDefinition def)
        {
            string tab_neu = "RücklagenBestände";

            // The unique index allows at most one balance per flat, building account and date.
            // FillRücklagenBestände relies on this by copying only one owner's row per such
            // combination.
            string expr = "CREATE TABLE " + tab_neu + " (" + Environment.NewLine +
                          "    Id Identity(1,1)," + Environment.NewLine +
                          "    GebäudeId long NOT NULL," + Environment.NewLine +
                          "    WohnungId long NOT NULL," + Environment.NewLine +
                          "    GebäudekontoId long NOT NULL," + Environment.NewLine +
                          "    BestandAm DATE NOT NULL," + Environment.NewLine +
                          "    BestandIst DOUBLE NOT NULL," + Environment.NewLine +
                          "    BestandSoll DOUBLE NOT NULL," + Environment.NewLine +
                          "    Constraint PK_RücklagenBestände Primary Key (Id)," + Environment.NewLine +
                          "    Constraint Idx_RücklagenBeständeUniq UNIQUE (WohnungId, GebäudekontoId, BestandAm))";
            def.Database.Execute(expr, CommandType.Text);
            def.AddRelation(tab_neu, "GebäudeId", "Gebäuden", "Id", "FK_RücklagenBeständeGebäuden", true);
            def.AddRelation(tab_neu, "WohnungId", "Wohnungen", "Id", "FK_RücklagenBeständeWohnungen", true);
            def.AddRelation(tab_neu, "GebäudekontoId", "Gebäudekonten", "Id", "FK_RücklagenBeständeGebäudekonten", true);
        }

        private static void FillRücklagenBestände(DbDefinition def)
        {
            // The inner query groups owner balances by building, flat, account and date and keeps
            // the latest owner start date (Max of Eigentümer.Von). The outer join then picks the
            // balance row of the owner whose Von equals that maximum. Example: flat 7 has owners
            // starting 2015 and 2020, and both have a balance for account 3 on 2022-12-31; only
            // the row of the 2020 owner is copied.
            string expr =
                    "INSERT INTO RücklagenBestände ( GebäudeId, WohnungId, GebäudekontoId, BestandAm, BestandIst, BestandSoll) " +
                    "Select EigentümerBestände.GebäudeId, xxx.WohnungId, " +
                    "xxx.GebäudekontoId, xxx.BestandAm, EigentümerBestände.BestandIst, EigentümerBestände.BestandSoll " +
                    "from ( " +
                    "SELECT EigentümerBestände.GebäudeId, Eigentümer.WohnungId, EigentümerBestände.GebäudekontoId, " +
                    "EigentümerBestände.BestandAm, Max(Eigentümer.Von) AS MaxvonVon " +
                    "FROM Eigentümer INNER JOIN EigentümerBestände ON Eigentümer.Id = EigentümerBestände.EigentümerId " +
                    "GROUP BY EigentümerBestände.GebäudeId, Eigentümer.WohnungId, EigentümerBestände.GebäudekontoId, " +
                    "EigentümerBestände.BestandAm " +
                    ") As xxx INNER JOIN(Eigentümer INNER JOIN EigentümerBestände ON Eigentümer.Id = EigentümerBestände.EigentümerId) " +
                    "ON(xxx.MaxvonVon = Eigentümer.Von) AND(xxx.BestandAm = EigentümerBestände.BestandAm) " +
                    "AND(xxx.GebäudekontoId = EigentümerBestände.GebäudekontoId) AND(xxx.WohnungId = Eigentümer.WohnungId)";

            def.Database.Execute(expr, CommandType.Text);
        }

        private static void EigentümerBeständeLöschen(DbDefinition def)
        {
            string tab = "EigentümerBestände";
            // Relations are removed first so that the table can be dropped.
            def.DropRelations(tab);
            def.DropTableIfExists(tab);
        }

        /// <summary>
        /// Create Tabelle Zähler
        /// </summary>
        private static void CreateZähler(DbDefinition def)
        {
            string tab_neu = "Zähler";

            // Relations that point at or from Zähler are dropped before the table is copied and
            // deleted, so the drop is not blocked.
            def.DropRelations(tab_neu);

            // Alte Tabelle sichern
            string expr = "SELECT * INTO ZählerTmp FROM Zähler";
            def.Database.Execute(expr, CommandType.Text);
            def.DropTableIfExists(tab_neu);

            // Neue Tabelle
            expr =
                "CREATE TABLE Zähler (" + Environment.NewLine +
                "    Id Identity(1,1)," + Environment.NewLine +
                "    GebäudeId long," + Environment.NewLine +
                "    WohnungId long," + Environment.NewLine +
                "    UmlageschlüsselId long not null," + Environment.NewLine +
                "    Art long NOT NULL default 0," + Environment.NewLine +
                "    Nummer Text(50) NULL," + Environment.NewLine +
                "    Bezeichnung Text(50) not null," + Environment.NewLine +
                "    Montageort Text(50) NULL," + Environment.NewLine +
                "    Einbaudatum date NULL," + Environment.NewLine +
                "    Anfangsstand double NOT NULL default 0," + Environment.NewLine +
                "    Umrechnungsfaktor double NOT NULL default 1," + Environment.NewLine +
                "    EichfristAblauf Date NULL," + Environment.NewLine +
                "    InaktivAb Date NULL," + Environment.NewLine +
                "    Bemerkung Text(255) NULL," + Environment.NewLine +
                "    AltId long," + Environment.NewLine +
                "    Constraint PK_Zähler Primary Key (Id))";

            def.Database.Execute(expr, CommandType.Text);
            def.AddRelation("Zähler", "GebäudeId", "Gebäuden", "Id", "FK_ZählerGebäuden", true);
            def.AddRelation("Zähler", "WohnungId", "Wohnungen", "Id", "FK_ZählerWohnungen", true);
            def.AddRelation("Zähler", "UmlageschlüsselId", "Umlageschlüssel", "Id", "FK_ZählerUmlageschlüssel", false);
        }

        /// <summary>
        /// Create Tabelle Zählerstände
        /// </summary>
        private static void CreateZählerstände(DbDefinition def)
        {
            string expr =
                "CREATE TABLE Zählerstände (" + Environment.NewLine +
                "    Id Identity(1,1)," + Environment.NewLine +
                "    ZählerId long," + Environment.NewLine +
                "    Stichtag date NOT NULL," + Environment.NewLine +
                "    Ablesedatum date NULL," + Environment.NewLine +
                "    Stand double NOT NULL," + Environment.NewLine +
                "    Resettet yesno default false," + Environment.NewLine +
                "    Bemerkung Text(255) NULL," + Environment.NewLine +
                "    Constraint Idx_ZählerständeStichtag UNIQUE (ZählerId, Stichtag)," + Environment.NewLine +
                "    Constraint PK_Zählerstände Primary Key (Id))";

            def.Database.Execute(expr, CommandType.Text);
            def.AddRelation("Zählerstände", "ZählerId", "Zähler", "Id", "FK_ZählerständeZähler", true);
        }

        /// <summary>
        /// Tabelle Zähler mit Daten füllen
        /// </summary>
        private static void FillZähler(Database db)
        {
            // Copies tenant meters whose key Id is at most 16 as Art 1, taking the old Alt reading
            // as the start value and Uf as the conversion factor. InaktivAb is left null for
            // tenancies ending on or after 12/31/3000; otherwise it is the day after Bis. Example:
            // Bis 2022-06-30 gives InaktivAb 2022-07-01. Old rows whose MieterId matches no Mieter
            // row are dropped by the inner join.
            string expr =
                   "INSERT INTO Zähler ( GebäudeId, WohnungId, UmlageschlüsselId, Bezeichnung, Anfangsstand, Umrechnungsfaktor, EichfristAblauf, AltId, Art, Einbaudatum, InaktivAb) " +
                   "SELECT Mieter.GebäudeId, Mieter.WohnungId, ZählerTmp.UmlageschlüsselId, ZählerTmp.Bezeichnung, ZählerTmp.Alt, ZählerTmp.Uf, " +
                   "ZählerTmp.EichfristAblauf, ZählerTmp.Id, 1, Mieter.Von, iif(Mieter.Bis>=#12/31/3000#, null, (Mieter.Bis + 1)) " +
                   "FROM ZählerTmp INNER JOIN Mieter ON ZählerTmp.MieterId = Mieter.Id " +
                   "WHERE ZählerTmp.UmlageschlüsselId <= 16";
            db.Execute(expr, CommandType.Text);
            // Copies building meters, meaning rows without a tenant but with a building, as Art 1.
            // Rows with neither a tenant nor a building match none of the three inserts.
            expr =
                   "INSERT INTO Zähler(GebäudeId, UmlageschlüsselId, Bezeichnung, Anfangsstand, Umrechnungsfaktor, EichfristAblauf, AltId, Art) " +
                   "SELECT ZählerTmp.GebäudeId, ZählerTmp.UmlageschlüsselId, ZählerTmp.Bezeichnung, ZählerTmp.Alt, ZählerTmp.Uf, " +
                   "ZählerTmp.EichfristAblauf, ZählerTmp.Id, 1 " +
                   "FROM ZählerTmp " +
                   "WHERE(((ZählerTmp.MieterId)Is Null) AND((ZählerTmp.GebäudeId)Is Not Null));";
            db.Execute(expr, CommandType.Text);
            // Copies tenant meters whose key Id is above 16 as Art 2. Anfangsstand and
            // Umrechnungsfaktor are omitted, so they take the column defaults 0 and 1.
            expr =
                  "INSERT INTO Zähler ( GebäudeId, WohnungId, UmlageschlüsselId, Bezeichnung, AltId, Art, Einbaudatum, InaktivAb ) " +
                  "SELECT Mieter.GebäudeId, Mieter.WohnungId, ZählerTmp.UmlageschlüsselId, ZählerTmp.Bezeichnung, ZählerTmp.Id, 2, Mieter.Von, iif(Mieter.Bis>=#12/31/3000#, null, (Mieter.Bis + 1)) " +
                  "FROM ZählerTmp INNER JOIN Mieter ON ZählerTmp.MieterId = Mieter.Id " +
                  "WHERE ZählerTmp.UmlageschlüsselId > 16";
            db.Execute(expr, CommandType.Text);
        }

        /// <summary>
        /// Tabelle Zählerstände mit Daten füllen
        /// </summary>
        private static void FillZählerstände(Database db)
        {
            // The key date is the building's PeriodeBisNk clamped into the tenancy. It becomes Bis
            // if the tenancy ends earlier and Von if it starts later. Example: Von 2021-03-01, Bis
            // 2021-09-30, PeriodeBisNk 2021-12-31 gives 2021-09-30. For keys above 16 the stored
            // value is the consumption (Neu − Alt) × Uf. Example: Neu 150, Alt 100, Uf 2 gives
            // 100.
            string expr =
                   "INSERT INTO Zählerstände ( ZählerId, Stichtag, Stand ) " +
                   "SELECT Zähler.Id, iif(Mieter.Bis < Gebäuden.PeriodeBisNk, Mieter.Bis, iif(Mieter.Von > Gebäuden.PeriodeBisNk, Mieter.Von, Gebäuden.PeriodeBisNk)) as xxx," +
                   " ([Neu]-[Alt])*[Uf] AS stand" +
                   " FROM(Gebäuden INNER JOIN Mieter ON Gebäuden.Id = Mieter.GebäudeId) INNER JOIN(ZählerTmp INNER JOIN Zähler ON ZählerTmp.Id = Zähler.AltId) " +
                   "ON Mieter.Id = ZählerTmp.MieterId WHERE ZählerTmp.UmlageschlüsselId > 16";
            db.Execute(expr, CommandType.Text);
            // For tenant meters with a key Id of at most 16, the raw Neu reading is stored on the
            // same clamped date, because those meters already carry Alt as their Anfangsstand.
            expr =
                  "INSERT INTO Zählerstände ( ZählerId, Stichtag, Stand ) " +
                  "SELECT Zähler.Id, iif(Mieter.Bis < Gebäuden.PeriodeBisNk, Mieter.Bis, iif(Mieter.Von > Gebäuden.PeriodeBisNk, Mieter.Von, Gebäuden.PeriodeBisNk)) as xxx," +
                  " ZählerTmp.Neu FROM(Gebäuden INNER JOIN Mieter ON Gebäuden.Id = Mieter.GebäudeId) INNER JOIN(ZählerTmp INNER JOIN Zähler ON ZählerTmp.Id = Zähler.AltId) " +
                  "ON Mieter.Id = ZählerTmp.MieterId WHERE ZählerTmp.UmlageschlüsselId <= 16";
            db.Execute(expr, CommandType.Text);
            // Building meters have no tenancy, so their Neu reading is stored on the building's
            // PeriodeBisNk.
            expr =
                  "INSERT INTO Zählerstände ( ZählerId, Stichtag, Stand ) " +
                  "SELECT Zähler.Id, Gebäuden.PeriodeBisNk, ZählerTmp.Neu FROM Gebäuden INNER JOIN(ZählerTmp INNER JOIN Zähler ON ZählerTmp.Id = Zähler.AltId) " +
                  "ON Gebäuden.Id = ZählerTmp.GebäudeId WHERE(((ZählerTmp.MieterId)Is Null));";
            db.Execute(expr, CommandType.Text);
        }

        private static void UpdateBuchungsregeln(DbDefinition def)
        {
            string tab = "Buchungsregeln";
            // Relations are dropped so that the three target columns can be removed at the end.
            def.DropRelations(tab);

            // Rules without any target are deleted, so each remaining rule yields a distribution
            // row with at least one target.
            string expr = "DELETE * FROM Buchungsregeln WHERE MieterId Is Null AND EigentümerId Is Null AND UmlagekontoId Is Null";
            def.Database.Execute(expr, CommandType.Text);

            expr =
                "CREATE TABLE BuchungsregelVerteilungen (" + Environment.NewLine +
                "    Id Identity(1,1)," + Environment.NewLine +
                "    BuchungsregelId long NOT NULL," + Environment.NewLine +
                "    MieterId long," + Environment.NewLine +
                "    EigentümerId long," + Environment.NewLine +
                "    UmlagekontoId long," + Environment.NewLine +
                "    Betrag double," + Environment.NewLine +
                "    Constraint PK_Buchungsregeln Primary Key (Id))";
            def.Database.Execute(expr, CommandType.Text);
            def.AddRelation("BuchungsregelVerteilungen", "BuchungsregelId", "Buchungsregeln", "Id", "FK_BuchungsregelVerteilungenBuchungsregeln", true);
            def.AddRelation("BuchungsregelVerteilungen", "MieterId", "Mieter", "Id", "FK_BuchungsregelverteilungenMieter", true);
            def.AddRelation("BuchungsregelVerteilungen", "EigentümerId", "Eigentümer", "Id", "FK_BuchungsregelverteilungenEigentümer", true);
            def.AddRelation("BuchungsregelVerteilungen", "UmlagekontoId", "Umlagekonten", "Id", "FK_BuchungsregelverteilungenUmlagekonten", true);

            // Each rule gets exactly one distribution row with its former targets, and Betrag is
            // left null. This must run before the columns are dropped below.
            expr =
                "INSERT INTO BuchungsregelVerteilungen (BuchungsregelId, MieterId, EigentümerId, UmlagekontoId ) " +
                "SELECT Id, MieterId, EigentümerId, UmlagekontoId FROM Buchungsregeln ";
            def.Database.Execute(expr, CommandType.Text);
            def.DropColumnIfExists(tab, "MieterId");
            def.DropColumnIfExists(tab, "EigentümerId");
            def.DropColumnIfExists(tab, "UmlagekontoId");
            // MitSplit starts as false for all existing rules, which matches the single
            // distribution row each rule now has.
            def.AddColumnBool(tab, "MitSplit", false);
        }

        private static void UpdateSteuerkategorien(DbDefinition def)
        {
            string tab = "Steuerkategorien";
            // The foreign key is dropped so that Steuerkategorien can be dropped and recreated
            // with new Ids.
            def.DropRelation("Umlagekonten", "FK_UmlagekontenSteuerkategorien");

            string expr = "SELECT * INTO SteuerkategorienTmp FROM Steuerkategorien";
            def.Database.Execute(expr, CommandType.Text);

            def.DropTable(tab);
            expr =
                "CREATE TABLE Steuerkategorien (" + Environment.NewLine +
                "    Id Identity(1,1)," + Environment.NewLine +
                "    Bezeichnung Text(50) NOT NULL," + Environment.NewLine +
                "    AltId Long," + Environment.NewLine +
                "    Constraint Idx_SteuerkategorienBezeichnung UNIQUE (Bezeichnung)," + Environment.NewLine +
                "    Constraint PK_Steuerkategorien Primary Key (Id))";
            // Bezeichnung is unique in the new table, so duplicate names in the old data would
            // violate the index during the copy below.
            def.Database.Execute(expr, CommandType.Text);

            // AltId keeps each old Id so that references can be translated. Example: the old Id 4
            // may become new Id 1 with AltId 4.
            expr = "INSERT INTO Steuerkategorien ( Bezeichnung, AltId ) SELECT Bezeichnung, Id  FROM SteuerkategorienTmp";
            def.Database.Execute(expr, CommandType.Text);

            // Rewrites each account's SteuerkategorieId from an old Id to the new Id through
            // AltId. In the example, accounts pointing at 4 now point at 1. Values that match no
            // AltId are left unchanged.
            expr =
                "UPDATE Umlagekonten INNER JOIN Steuerkategorien ON Umlagekonten.SteuerkategorieId = Steuerkategorien.AltId " +
                "SET Umlagekonten.SteuerkategorieId = [Steuerkategorien].[Id];";
            def.Database.Execute(expr, CommandType.Text);

            // The relation is restored only after the remap, so every referenced Id is then a new
            // one.
            def.AddRelation("Umlagekonten", "SteuerkategorieId", "Steuerkategorien", "Id", "FK_UmlagekontenSteuerkategorien", false);
            def.DropTableIfExists("SteuerkategorienTmp");
            def.DropColumnIfExists(tab, "AltId");
        }

        private static void PersonenzahlenZuWohnungen(DbDefinition def)
        {
            string tab = "Personenzahlen";
            def.DropRelations(tab);

            // Umkopieren in neue Tabelle
            string expr = "SELECT * INTO PersonenzahlenTmp FROM Personenzahlen";
            def.Database.Execute(expr, CommandType.Text);
            expr = "DELETE * FROM PersonenzahlenTmp";
            def.Database.Execute(expr, CommandType.Text);
            // Each tenant's person counts are copied with their start date raised to the tenancy
            // start where it was earlier. Example: Ab 2019-01-01 with Von 2020-05-01 becomes
            // 2020-05-01.
            expr = "INSERT INTO PersonenzahlenTmp (MieterId, Personen, Ab) SELECT Mieter.Id,  Personenzahlen.Personen, iif(Personenzahlen.Ab < Mieter.Von, Mieter.Von, Personenzahlen.Ab) " +
                   "FROM Mieter INNER JOIN Personenzahlen ON Mieter.Id = Personenzahlen.MieterId";
            def.Database.Execute(expr, CommandType.Text);

            // Neue Tabelle für Personenzahlen
            def.DropTable(tab);
            expr =
                "CREATE TABLE Personenzahlen (" + Environment.NewLine +
                "    Id Identity(1,1)," + Environment.NewLine +
                "    WohnungId long NOT NULL," + Environment.NewLine +
                "    Personen double not null," + Environment.NewLine +
                "    Ab Date NOT NULL," + Environment.NewLine +
                "    Constraint Idx_Personenzahlen UNIQUE (WohnungId, Ab)," + Environment.NewLine +
                "    Constraint PK_Personenzahlen Primary Key (Id))";
            def.Database.Execute(expr, CommandType.Text);
            def.AddRelation("Personenzahlen", "WohnungId", "Wohnungen", "Id", "FK_PersonenzahlenWohnung", true);
            // Personenzahl und Datum Im "Tmp" aktualisieren
            expr = "INSERT INTO PersonenzahlenTmp (MieterId, Ab, Personen) SELECT Id, Von, 1 FROM Mieter";
            def.Database.Execute(expr, CommandType.Text);
            // Counts are moved from tenants to flats by grouping per flat and date and taking the
            // largest value, which satisfies the unique index on (WohnungId, Ab). Example: a
            // stored count of 3 at move-in and the default 1 on the same day give 3. A stored 0 at
            // move-in becomes 1.
            expr = "INSERT INTO Personenzahlen (WohnungId, Ab, Personen) " +
                   "SELECT Wohnungen.Id, PersonenzahlenTmp.Ab, Max(PersonenzahlenTmp.Personen) AS MaxvonPersonen " +
                   "FROM(Wohnungen INNER JOIN Mieter ON Wohnungen.Id = Mieter.WohnungId) INNER JOIN PersonenzahlenTmp ON Mieter.Id = PersonenzahlenTmp.MieterId " +
                   "GROUP BY Wohnungen.Id, PersonenzahlenTmp.Ab";
            def.Database.Execute(expr, CommandType.Text);
            def.DropTableIfExists("PersonenzahlenTmp");
        }

        private static void ZählerberichteHinzufügen(DbDefinition def)
        {
            // The report named 'Verbrauchsdaten' is removed before the two new reports are added.
            string expr = "DELETE FROM Reports WHERE Bezeichnung='Verbrauchsdaten'";
            def.Database.Execute(expr, CommandType.Text);
            string beschreibung = "Mit diesem Bericht können Sie die Zähler- und Verbrauchsdaten einer Wohnung oder eines Vertrags in Tabellenform ausdrucken. Hierbei wird zwischen Heizungs- und Wasser-/Strom-Verbräuchen unterschieden.";
            expr = "INSERT INTO Reports (Bezeichnung, Reportgruppe, Beschreibung, Typ, IstSerienbrief, SerienbriefTyp, IstWinword) " +
                   "VALUES ('Zählerdaten', 'Auswertungen', '" + beschreibung + "', 2,  0, 0, 0)";
            // The value returned by def.Execute is used as the Id of the inserted report row.
            // ReportFiles needs that Id, so the report must be inserted first.
            int reportId = def.Execute(expr);
            expr = "INSERT INTO ReportFiles (ReportId, Bezeichnung, IstSystemReport) " +
                   "VALUES (" + reportId + ", 'Zählerdaten', -1)";
            int reportfileId = def.Execute(expr);
            // Links the report to its newly created file. This is possible only after both inserts
            // have produced their Ids.
            expr = "UPDATE Reports SET LastReportfileId = " + reportfileId + " WHERE Id=" + reportId;
            def.Execute(expr);

            // The second report follows the same three steps: insert the report, insert its file,
            // then link the file back to the report.
            beschreibung = "Mit diesem Bericht können Sie die Kostenumlagen aus einer Wohnung oder zu einem Vertrag in Tabellenform ausdrucken.";
            expr = "INSERT INTO Reports (Bezeichnung, Reportgruppe, Beschreibung, Typ, IstSerienbrief, SerienbriefTyp, IstWinword) " +
                   "VALUES ('Kostenumlagen', 'Auswertungen', '" + beschreibung + "', 2,  0, 0, 0)";
            reportId = def.Execute(expr);
            expr = "INSERT INTO ReportFiles (ReportId, Bezeichnung, IstSystemReport) " +
                   "VALUES (" + reportId + ", 'Kostenumlagen', -1)";
            reportfileId = def.Execute(expr);
            expr = "UPDATE Reports SET LastReportfileId = " + reportfileId + " WHERE Id=" + reportId;
            def.Execute(expr);
        }
    }
}
