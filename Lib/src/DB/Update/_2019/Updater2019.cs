/*
 * Brings a database from any version below 2019.00.0010 up to that version. Before each stage it
 * checks the version string passed in, and after the stage it writes the reached number into
 * System.Versionsnummer. Stages 0001 to 0006 patch the old tables in one transaction, 0007
 * rebuilds the schema, and 0008 to 0010 adjust reports, fuels and relations. The rebuild copies
 * old tables into Tmp tables, drops the old relations and queries, creates the new tables and
 * relations, and fills them by joining old text keys (StringId, AltId, Bezeichnung) to new
 * identity Ids, after which UpdateHelper2019 derives building settings. A second transaction then
 * drops the old tables and helper columns.
 */
using System;
using System.Collections.Generic;

namespace Lib.DB.Update._2019
{
    /// <summary>
    /// Holds no state. Every member is static and works only through the Database passed in or a
    /// DbDefinition built around it. Update is the entry point for the versioned steps, and
    /// AdresseCreateNewFields and NeueReportsErstellen are public as well.
    /// </summary>
    public class Updater2019
    {
        /// <summary>
        /// Applies every pending 2019 schema step to db and writes the reached version into
        /// System.Versionsnummer after each stage. Versions are compared as ordinal strings, which
        /// only orders correctly because every version has the same fixed-width "yyyy.nn.nnnn"
        /// form. Any failure rolls back the current stage and rethrows. Stages committed before the
        /// failure keep their version number, so the next run resumes from there.
        /// </summary>
        public static bool Update(Database db, string currentVersion)
        {
            // Nur bis einschließlich Version 2019.00.0006
            if (string.Compare(currentVersion, "2019.00.0006", StringComparison.Ordinal) < 0)
            {
                // Steps 001 to 006 share one transaction, so the version jumps straight to 0006 or
                // stays unchanged. Each step re-checks currentVersion itself, so a database
                // already past one of these steps skips only that step.
                db.BeginTransaction();

                // BeginTransaction sits outside the try, so the catch and its Rollback cover only
                // the work done after the transaction has opened.
                try
                {
                    // Each step receives the version read before the run, not a value updated
                    // along the way, and checks it for itself. For example, with currentVersion
                    // '2019.00.0003', Update001 to Update003 find the value not below their own
                    // version and return, while Update004 to Update006 run, because '2019.00.0003'
                    // sorts before '2019.00.0004'.
                    Update001(db, currentVersion);
                    Update002(db, currentVersion);
                    Update003(db, currentVersion);
                    // Update004 adds IstGelöscht to Eigentümer before stage 0007 copies that table
                    // with SELECT * INTO, which copies every column. That is how the new column
                    // reaches EigentümerTmp.
                    Update004(db, currentVersion);
                    // Update005 and Update006 only delete rows from old tables. Their deletions
                    // become permanent with the commit below, together with version 0006, or are
                    // undone together with it.
                    Update005(db, currentVersion);
                    // Update006 uses the same version in its own check as the condition of this
                    // block, so every database that enters the block runs it.
                    Update006(db, currentVersion);

                    // The version is written inside the same transaction as the steps, so a
                    // rollback also undoes the version change.
                    db.Execute("Update System set Versionsnummer = '2019.00.0006'", System.Data.CommandType.Text);
                    // Commit is reached only when all six steps and the version write succeed. An
                    // exception from any one of them skips the commit and lands in the catch.
                    db.Commit();
                }
                catch (Exception)
                {
                    // Rollback runs before the rethrow, so the Database is not left inside an open
                    // transaction when the exception leaves Update.
                    db.Rollback();
                    // A throw without an operand rethrows the caught exception with its original
                    // stack trace, so the caller learns which step failed. Update never reports a
                    // failure through its return value.
                    throw;
                }
            }

            // Normales Update ohne Transaktion
            if (string.Compare(currentVersion, "2019.00.0007", StringComparison.Ordinal) < 0)
            {
                // Update007 opens and commits its own transactions, so it is not wrapped here. The
                // version is written only after both of its stages have committed.
                Update007(db);
                // The version write follows Update007 as a separate statement and is not wrapped
                // in a transaction. If Update007 throws, this line is not reached, and the stored
                // version stays below 0007.
                db.Execute("Update System set Versionsnummer = '2019.00.0007'", System.Data.CommandType.Text);
            }

            // All later checks still compare the original currentVersion. A database at
            // '2019.00.0006' therefore runs the 0007, 0008, 0009 and 0010 blocks in this one call,
            // each after the previous block has finished.
            if (string.Compare(currentVersion, "2019.00.0008", StringComparison.Ordinal) < 0)
            {
                // Stage 0008 gets its own transaction. A failure here rolls back only this stage
                // and leaves the earlier stages and their version numbers in place.
                db.BeginTransaction();

                try
                {
                    // Update008 deletes by Reports.Bezeichnung, a column that exists only in the
                    // table that Update007 creates, so it must run after 0007.
                    Update008(db);

                    // The version write belongs to the same transaction as Update008, so the
                    // stored number and the deletions either both persist or both roll back.
                    db.Execute("Update System set Versionsnummer = '2019.00.0008'", System.Data.CommandType.Text);
                    db.Commit();
                }
                catch (Exception)
                {
                    db.Rollback();
                    throw;
                }
            }

            if (string.Compare(currentVersion, "2019.00.0009", StringComparison.Ordinal) < 0)
            {
                db.BeginTransaction();

                try
                {
                    // Update009 inserts into Verbrauchseinheiten and Brennstoffe and rebuilds
                    // relations on Gebäudekonten, so the 0007 schema must already exist.
                    Update009(db);

                    db.Execute("Update System set Versionsnummer = '2019.00.0009'", System.Data.CommandType.Text);
                    db.Commit();
                }
                catch (Exception)
                {
                    db.Rollback();
                    throw;
                }
            }

            if (string.Compare(currentVersion, "2019.00.0010", StringComparison.Ordinal) < 0)
            {
                db.BeginTransaction();

                try
                {
                    // Update010 touches a relation on Wohnungsverbräuche, a table that
                    // CreateRelations already joined to Umlageschlüssel.
                    Update010(db);

                    db.Execute("Update System set Versionsnummer = '2019.00.0010'", System.Data.CommandType.Text);
                    db.Commit();
                }
                catch (Exception)
                {
                    db.Rollback();
                    throw;
                }
            }

            // Every path that completes ends here with true. Any failure leaves the method as an
            // exception, so a caller never receives false.
            return true;
        }

        /// <summary>
        /// currentVersion comes from the caller and is not read again from the System table, so the
        /// decision rests on the value stored before Update began.
        /// </summary>
        private static void Update001(Database db, string currentVersion)
        {
            // Runs only for databases below 0001. The inserts use the old Reports and ReportFiles
            // columns (repId, ReportBez, repFileID), which exist only until CreateReports in
            // Update007 copies the table and recreates it.
            if (string.Compare(currentVersion, "2019.00.0001", StringComparison.Ordinal) < 0)
            {
                NeueReportsErstellen(db);
            }
        }

        private static void Update002(Database db, string currentVersion)
        {
            // FillAdressen later reads these columns from AdressenTmp, which is a copy of
            // Adressen. They must exist before Update007, or that insert fails.
            if (string.Compare(currentVersion, "2019.00.0002", StringComparison.Ordinal) < 0)
            {
                AdresseCreateNewFields(db);
            }
        }

        private static void Update003(Database db, string currentVersion)
        {
            if (string.Compare(currentVersion, "2019.00.0003", StringComparison.Ordinal) < 0)
            {
                // Uses the old column layout of Reports, for the same reason as
                // NeueReportsErstellen. Id '4' follows the ids '1' to '3' that Update001 inserts.
                string sql = @"INSERT INTO Reports (repId, ReportBez, ReportTyp, ReportFile, ReportGruppe, ReportBeschreibung) VALUES ('4', 'Kontrolliste', 2, 'Kontrolliste', 'Datenschutz', 'Datenschutz-Kontrolliste beim Löschen.')";
                // The report row uses ReportTyp 2 and the group 'Datenschutz', the same values as
                // the 'Auskunft' report from NeueReportsErstellen. FillReports later copies
                // ReportBez into the new Bezeichnung column, which carries a UNIQUE index.
                db.Execute(sql, System.Data.CommandType.Text);

                // The file row names its report by text in the Report column. FillReportFiles
                // joins that text to the migrated Reports.Bezeichnung, which comes from ReportBez,
                // so 'Kontrolliste' has to be written the same in both inserts. SystemReport true
                // becomes IstSystemReport in the new table.
                sql = @"INSERT INTO ReportFiles (repFileID, Report, ReportFile, SystemReport) VALUES ('4', 'Kontrolliste', 'Kontrolliste', true)";
                db.Execute(sql, System.Data.CommandType.Text);
            }
        }

        /// <summary>
        /// Removes four reports by their display name. A name that matches no row deletes nothing
        /// and raises no error.
        /// </summary>
        private static void Update008(Database db)
        {
            // Update008 runs after stage 0007, so Bezeichnung already holds the name copied from
            // the old ReportBez column. Each literal must match the stored name, including the §
            // sign and the parentheses.
            string sql = "DELETE FROM Reports WHERE Bezeichnung = 'Heizkostenabrechnung (Prozentuale Aufteilung)'";
            db.Execute(sql, System.Data.CommandType.Text);

            sql = "DELETE FROM Reports WHERE Bezeichnung = 'Heizkostenabrechnung nach §9 HKV'";
            db.Execute(sql, System.Data.CommandType.Text);

            sql = "DELETE FROM Reports WHERE Bezeichnung = 'Heizkostenabrechnung nach §9 HKV (Fernwärme)'";
            db.Execute(sql, System.Data.CommandType.Text);

            // 'Inventur' is removed here as a report name. The old query qryInventur was already
            // dropped in stage 0007 together with the other names from GetQueries.
            sql = "DELETE FROM Reports WHERE Bezeichnung = 'Inventur'";
            db.Execute(sql, System.Data.CommandType.Text);
        }

        /// <summary>
        /// Drops and re-adds the Wohnungsverbräuche to Umlageschlüssel relation, now with the
        /// trailing true flag that CreateRelations did not pass for it. The drop has to come first,
        /// because a relation with the same name cannot be added twice.
        /// </summary>
        private static void Update010(Database db)
        {
            // Update010 builds its own DbDefinition around db after Update has begun the
            // transaction for stage 0010 on that same db.
            DbDefinition def = new DbDefinition(db);
            def.DropRelation("Wohnungsverbräuche", "FK_WohnungsverbräucheUmlageschlüssel");
            def.AddRelation("Wohnungsverbräuche", "UmlageschlüsselId", "Umlageschlüssel", "Id", "FK_WohnungsverbräucheUmlageschlüssel", true);
        }

        /// <summary>
        /// Adds the IstVorrat flag to Brennstoffe and registers district heating with its own unit.
        /// The unit row with Id 5 must be inserted before fuel 12, which refers to it, because the
        /// Brennstoffe to Verbrauchseinheiten relation checks the reference.
        /// </summary>
        private static void Update009(Database db)
        {
            // One DbDefinition serves the column change and both relation changes. The inserts go
            // through def.Database, which is the db passed in.
            DbDefinition def = new DbDefinition(db);
            // The column defaults to false. The next statement then sets it to true for the fixed
            // fuel ids listed, and fuels 3 and 4 stay false.
            def.AddColumnBoolIfNotExists("Brennstoffe", "IstVorrat", false);
            db.Execute("UPDATE Brennstoffe SET IstVorrat = True WHERE Id in (1,2,5,6,7,8,9,10,11)", System.Data.CommandType.Text);
            // Verbrauchseinheiten.Id is a plain Long key, not an identity column, so the id is
            // written out. The value 5 follows the units 1 to 4 seeded by
            // CreateVerbrauchseinheiten. UpdateHelper2019 never picks this unit or fuel 12,
            // because it assigns only fuel ids 2, 3, 10 and 11.
            def.Database.Execute("Insert into Verbrauchseinheiten (Id, Bezeichnung) values (5, 'kWh')", System.Data.CommandType.Text);
            // The Bezeichnung value contains a trailing space, and code that compares this name
            // has to match it exactly.
            def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert, IstVorrat) values (12, 5, 'Fernwärme ', 1, False)", System.Data.CommandType.Text);

            // The two Gebäudekonten relations are dropped and added again with the trailing true
            // flag. Dropping first avoids a name clash with the relations that CreateRelations
            // created.
            def.DropRelation("Buchungen", "FK_BuchungenGebäudekonten");
            // The constraint names must equal the ones given in CreateRelations, including the
            // lowercase p in FK_OffenepostenGebäudekonten, because DropRelation receives the
            // relation by this name.
            def.DropRelation("OffenePosten", "FK_OffenepostenGebäudekonten");

            // Both relations are added only after both drops. GebäudekontoId stays nullable in
            // Buchungen and OffenePosten, so rows without a building account still pass the new
            // relations.
            def.AddRelation("Buchungen", "GebäudekontoId", "Gebäudekonten", "Id", "FK_BuchungenGebäudekonten", true);
            def.AddRelation("OffenePosten", "GebäudekontoId", "Gebäudekonten", "Id", "FK_OffenepostenGebäudekonten", true);
        }

        private static void Update004(Database db, string currentVersion)
        {
            if (string.Compare(currentVersion, "2019.00.0004", StringComparison.Ordinal) < 0)
            {
                // Both columns default to false, so every existing owner and tenancy starts as not
                // deleted. Stage 0007 then copies that value into the new Eigentümer and Mieter
                // tables.
                DbDefinition def = new DbDefinition(db);
                // FillMieter and FillEigentümer copy IstGelöscht from [Wohnung - Mieter] and
                // EigentümerTmp. Both old tables therefore need the column before Update007 runs.
                def.AddColumnBoolIfNotExists("Eigentümer", "IstGelöscht", false);
                // The brackets are needed because the table name contains spaces and a hyphen.
                // FillMieter reads the same table under this bracketed name.
                def.AddColumnBoolIfNotExists("[Wohnung - Mieter]", "IstGelöscht", false);
            }
        }

        private static void Update005(Database db, string currentVersion)
        {
            if (string.Compare(currentVersion, "2019.00.0005", StringComparison.Ordinal) < 0)
            {
                // Infos.Inhalt is NOT NULL in the new schema, so empty custom-info rows are
                // removed here before FillInfos runs.
                string sql = "DELETE * FROM [Sonstig - Benutzerdefinfo] WHERE Inhalt Is Null";
                // DELETE * is the Jet form of DELETE. The rows are removed from the old table
                // itself, and because this stage commits together with version 0006, a later stage
                // that fails does not bring them back.
                db.Execute(sql, System.Data.CommandType.Text);
            }
        }

        private static void Update006(Database db, string currentVersion)
        {
            if (string.Compare(currentVersion, "2019.00.0006", StringComparison.Ordinal) < 0)
            {
                // Zero rows do not count toward the sums in FillWohnungsverbräuche, whose HAVING
                // clause keeps only totals above 0.
                string sql = "DELETE * FROM [Wohnung - Verbrauchsdaten - Zeitabhängig] WHERE Verbrauch = 0";
                // Negative values are kept and still count. For example, readings 5 and -5 for one
                // apartment and key sum to 0, and FillWohnungsverbräuche then drops that group
                // through its HAVING clause.
                db.Execute(sql, System.Data.CommandType.Text);
            }
        }

        /// <summary>
        /// Adds the data-protection date and memo fields and the supplier flag to the old Adressen
        /// table. The IfNotExists calls make a repeated run harmless.
        /// </summary>
        public static void AdresseCreateNewFields(Database db)
        {
            // t names the old Adressen table. CreateAdressen later copies it into AdressenTmp with
            // SELECT * INTO, so the seven columns added here reach FillAdressen under the same
            // names.
            DbDefinition def = new DbDefinition(db);
            string t = "Adressen";

            def.AddColumnDateIfNotExists(t, "EinwilligungGedrucktAm");
            def.AddColumnDateIfNotExists(t, "EinwilligungUnterschriebenAm");
            def.AddColumnDateIfNotExists(t, "VerschwiegenheitGedrucktAm");
            def.AddColumnDateIfNotExists(t, "VerschwiegenheitUnterschriebenAm");
            def.AddColumnDateIfNotExists(t, "AuskunftErteiltAm");
            // Einschränkungen is a Memo column, unlike the Date columns above, so it can hold
            // longer text than a Text column. FillAdressen copies it into the Memo column of the
            // same name in the new table.
            def.AddColumnMemoIfNotExists(t, "Einschränkungen");
            // IstLieferant starts as false for every existing address and is carried over to
            // Adressen.IstLieferant by FillAdressen.
            def.AddColumnBoolIfNotExists(t, "IstLieferant", false);
        }

        /// <summary>
        /// Seeds the three data-protection reports and their files in the old Reports and
        /// ReportFiles layout. The files are linked to their reports through the report name
        /// ('Auskunft' and so on), so each name has to match in both inserts.
        /// </summary>
        public static void NeueReportsErstellen(Database db)
        {
            // FillReports later stores ReportFile of each Reports row ('Auskunft' and so on) as
            // LastReportfile. UpdateReports matches that value against ReportFiles.Bezeichnung,
            // which FillReportFiles takes from the ReportFile column of the inserts below. Keeping
            // the three texts equal therefore also links each report to its last file. ReportTyp
            // is 2 for 'Auskunft' and 3 for the two other reports.
            string sql = @"INSERT INTO Reports (repId, ReportBez, ReportTyp, ReportFile, ReportGruppe, ReportBeschreibung) VALUES ('1', 'Auskunft', 2, 'Auskunft', 'Datenschutz', 'Datenschutz-Auskunft.')";
            db.Execute(sql, System.Data.CommandType.Text);

            sql = @"INSERT INTO Reports (repId, ReportBez, ReportTyp, ReportFile, ReportGruppe, ReportBeschreibung) VALUES ('2', 'Einwilligung', 3, 'Einwilligung', 'Datenschutz', 'Datenschutz-Einwilligung.')";
            db.Execute(sql, System.Data.CommandType.Text);

            sql = @"INSERT INTO Reports (repId, ReportBez, ReportTyp, ReportFile, ReportGruppe, ReportBeschreibung) VALUES ('3', 'Verschwiegenheit', 3, 'Verschwiegenheit', 'Datenschutz', 'Datenschutz-Verschwiegenheit.')";
            db.Execute(sql, System.Data.CommandType.Text);


            // ReportFiles.Bezeichnung carries a UNIQUE index in the new layout, so each ReportFile
            // value written here has to differ from every other file name in the old table.
            sql = @"INSERT INTO ReportFiles (repFileID, Report, ReportFile, SystemReport) VALUES ('1', 'Auskunft', 'Auskunft', true)";
            db.Execute(sql, System.Data.CommandType.Text);

            sql = @"INSERT INTO ReportFiles (repFileID, Report, ReportFile, SystemReport) VALUES ('2', 'Einwilligung', 'Einwilligung', true)";
            db.Execute(sql, System.Data.CommandType.Text);

            sql = @"INSERT INTO ReportFiles (repFileID, Report, ReportFile, SystemReport) VALUES ('3', 'Verschwiegenheit', 'Verschwiegenheit', true)";
            db.Execute(sql, System.Data.CommandType.Text);
        }

        /// <summary>
        /// Rebuilds the whole schema in two transactions. The first creates and fills the new
        /// tables, and the second removes the old tables and the helper columns. If the second
        /// fails, the first stays committed.
        /// </summary>
        private static void Update007(Database db)
        {
            // def is created once and serves both stages below. It is built before either
            // BeginTransaction, and its calls go through the same Database object that holds the
            // transactions.
            DbDefinition def = new DbDefinition(db);

            // The order in this block matters. Relations and queries are removed first so the old
            // tables can be copied, dropped and recreated. The new relations are created before
            // the fill, so every insert is checked against them and parent tables must be filled
            // first. UpdateHelper2019 still needs the StringId and AltId columns, which are only
            // dropped in the second stage. UmlageschlüsselTmp exists only between a committed first
            // stage and a committed second stage, so a rerun after a failed second stage skips the first.
            if (!def.TableExists("UmlageschlüsselTmp"))
            {
                // The transaction opens before the first schema change, so everything from the
                // relation drop to UpdateHelper2019 lies between this call and Commit.
                db.BeginTransaction();

                try
                {
                    // Remove all relations
                    def.DropAllRelations();

                    //DropAllQueries
                    DropQueries(def);

                    // Create Tables
                    CreateTables(def);

                    // Add all Relations
                    CreateRelations(def);

                    // Fill tables
                    FillTables(def);

                    // Perform all necessary changes and calculations of inherited fields
                    UpdateHelper2019 helper = new UpdateHelper2019(db);
                    // The UpdateHelper2019 constructor reads Gebäuden, the old Gebäude table,
                    // UmlagekontenTmp and the global Umlageschlüssel rows after FillTables and
                    // inside the same transaction, so it sees the rows just written. DoWork then
                    // sets BrennstoffId, BrennstoffRestbestand and WwVerteilungTyp for each
                    // building and may insert heat-meter rows into Zähler.
                    helper.DoWork();

                    // Commit makes the new tables and UmlageschlüsselTmp permanent. From then on,
                    // the TableExists check above skips this stage on a later call until the
                    // second stage drops that table.
                    db.Commit();
                }
                catch
                {
                    // A bare catch intercepts exceptions of any type. After Rollback, throw passes
                    // the original exception on to Update, which then skips its 0007 version
                    // write.
                    db.Rollback();
                    throw;
                }
            }

            // The old tables are dropped only after the data has been copied and committed. A
            // failure here therefore leaves the migrated data in place and only rolls back the
            // clean-up.
            try
            {
                // Delete all tables
                db.BeginTransaction();
                DropTables(def);

                // Delete obsolete fields
                DeleteFields(def);
                // DropTables and DeleteFields commit together. Either all removals of this stage
                // persist, or after a failure none of them do.
                db.Commit();
            }
            catch
            {
                db.Rollback();
                // The rethrow keeps Update from writing version 0007, so the stored version stays
                // below it after a failure in this stage.
                throw;
            }
        }

        /// <summary>
        /// Creates the new tables. Tables that existed in the old layout (Steuerkategorien,
        /// Umlageschlüssel, Eigentümer, Umlagekonten, Adressen, Bankkonten, Buchungen,
        /// OffenePosten, Rechnungen, Reports, ReportFiles, Wohnungskosten) are first copied into a
        /// ...Tmp table, then dropped and recreated under the same name. The Fill methods read from
        /// those Tmp copies.
        /// </summary>
        private static void CreateTables(DbDefinition def)
        {
            // The CREATE TABLE statements here carry no foreign keys, so the order among tables
            // that are only created does not matter. It does matter for the methods that copy an
            // old table into a Tmp table and recreate it under the old name, because their old
            // table must still exist when they run.
            CreateAnreden(def);
            CreateEtagen(def);
            CreateObjekttypen(def);
            CreateZahlungsarten(def);
            CreateZahlungsweisen(def);
            CreateMwstTypen(def);
            CreateKostentypen(def);

            CreateMwst(def);
            // CreateSteuerkategorien has no TableExists guard, unlike the lookups above, and moves
            // the old Steuerkategorien aside every time it is called.
            CreateSteuerkategorien(def);

            CreateVerbrauchseinheiten(def);
            CreateBrennstoffe(def);
            // The old building table is named Gebäude, so Gebäuden is created next to it without a
            // Tmp copy. The old table stays readable for FillGebäuden, FillBankkonten and
            // UpdateHelper2019 until DropTables removes it.
            CreateGebäuden(def);

            CreateUmlageschlüssel(def);
            CreateWohnungen(def);

            // New tenants go into Mieter while the old rows stay in [Wohnung - Mieter], so no Tmp
            // copy is needed, unlike for Eigentümer on the next line.
            CreateMieter(def);
            CreateEigentümer(def);

            // Umlagekonten keeps its old name, so it is first moved aside into UmlagekontenTmp.
            // FillUmlagekonten and UpdateHelper2019 both read that copy.
            CreateUmlagekonten(def);

            CreateAdressen(def);
            CreateBankkonten(def);

            CreateBuchungen(def);
            CreateOffenePosten(def);
            CreateRechnungen(def);

            CreateReports(def);
            CreateReportFiles(def);

            // SepaMandate is created without a guard. The old data sits in SepaMandates, a
            // different name, which FillSepaMandate reads and DropTables removes.
            CreateSepaMandate(def);

            CreateInfos(def);
            CreateDokumente(def);

            CreatePersonenzahlen(def);
            // Zähler is unguarded as well. Tenant meters come from FillZähler, and building heat
            // meters from UpdateHelper2019, both after the relations exist.
            CreateZähler(def);

            CreateWohnungskosten(def);
            CreateWohnungsverbräuche(def);

            CreateMieterAdressen(def);
            CreateEigentümerAdressen(def);

            // The old building-account table is spelled Gebaudekonten without the umlaut, so
            // Gebäudekonten is a separate new table and needs no Tmp copy.
            CreateGebäudeKonten(def);
            CreateKautionen(def);

            CreateMieterhöhungen(def);

            // Kontoauszüge, Kontoauszugpositionen and Buchungsregeln are guarded, so a database
            // that already has them keeps them as they are, and the Fill methods then add the
            // migrated rows to those tables.
            CreateKontoauszug(def);
            CreateKontoauszugpositionen(def);

            CreateBuchungsregeln(def);
        }

        private static void CreateAnreden(DbDefinition def)
        {
            // Creating a table only when it is missing lets this method run against a database
            // that already has it. The StringId column keeps the old key so later joins can map
            // old references to the new identity Id. It is dropped in DeleteFields.
            if (!def.TableExists("Anreden"))
            {
                // {0} is replaced with Environment.NewLine, which only breaks the statement into
                // lines. Identity(1,1) starts at 1 and steps by 1, so the first salutation that
                // FillAnreden inserts gets Id 1.
                string sql = string.Format(
                    @"CREATE TABLE Anreden ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    Bezeichnung Text(50) NOT NULL,{0}" +
                    @"    StringId Text(36),{0}" +
                    @"    Constraint PK_Anreden Primary Key (Id),{0}" +
                    @"    Constraint Idx_AnredenBezeichnung UNIQUE (Bezeichnung))",
                    Environment.NewLine);
                def.Database.Execute(sql, System.Data.CommandType.Text);
            }
        }

        private static void CreateEtagen(DbDefinition def)
        {
            if (!def.TableExists("Etagen"))
            {
                string sql = string.Format(
                    @"CREATE TABLE Etagen ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    Bezeichnung Text(33) NOT NULL,{0}" +
                    @"    StringId Text(36),{0}" +
                    @"    Constraint Idx_EtagenBezeichnung UNIQUE (Bezeichnung),{0}" +
                    @"    Constraint PK_Etagen Primary Key (Id))",
                    Environment.NewLine);
                def.Database.Execute(sql, System.Data.CommandType.Text);
            }
        }

        private static void CreateObjekttypen(DbDefinition def)
        {
            if (!def.TableExists("Objekttypen"))
            {
                // The IstWohnung default of true applies only when an insert leaves the column
                // out. FillObjekttypen writes the old value explicitly.
                string sql = string.Format(
                    @"CREATE TABLE Objekttypen ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    Bezeichnung Text(40) NOT NULL,{0}" +
                    @"    IstWohnung yesno default true,{0}" +
                    @"    StringId Text(36),{0}" +
                    @"    Constraint Idx_ObjekttypenBezeichnung UNIQUE (Bezeichnung),{0}" +
                    @"    Constraint PK_Objekttypen Primary Key (Id))",
                    Environment.NewLine);
                def.Database.Execute(sql, System.Data.CommandType.Text);
            }
        }

        private static void CreateZahlungsarten(DbDefinition def)
        {
            if (!def.TableExists("Zahlungsarten"))
            {
                // The ids are fixed rather than identity values. FillMieter and FillEigentümer use
                // 6 ('Sonstig') and 1 ('Monatlich') as fallbacks, and other rows join on
                // Bezeichnung, so neither the ids nor the names may change.
                string sql = string.Format(
                    @"CREATE TABLE Zahlungsarten ({0}" +
                    @"    Id Long,{0}" +
                    @"    Bezeichnung Text(20) NOT NULL,{0}" +
                    @"    Constraint Idx_ZahlungsartenBezeichnung UNIQUE (Bezeichnung),{0}" +
                    @"    Constraint PK_Zahlungsarten Primary Key (Id))",
                    Environment.NewLine);
                def.Database.Execute(sql, System.Data.CommandType.Text);

                def.Database.Execute("Insert into Zahlungsarten (Id, Bezeichnung) values (1, 'Bar')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Zahlungsarten (Id, Bezeichnung) values (2, 'Dauerauftrag')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Zahlungsarten (Id, Bezeichnung) values (3, 'Lastschrift')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Zahlungsarten (Id, Bezeichnung) values (4, 'Überweisung')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Zahlungsarten (Id, Bezeichnung) values (5, 'Scheck')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Zahlungsarten (Id, Bezeichnung) values (6, 'Sonstig')", System.Data.CommandType.Text);
            }
        }

        private static void CreateZahlungsweisen(DbDefinition def)
        {
            if (!def.TableExists("Zahlungsweisen"))
            {
                // The ids are fixed, as in Zahlungsarten. FillMieter and FillEigentümer match the
                // old payment-frequency text against Bezeichnung and fall back to Id 1
                // ('Monatlich'). For example, a text such as 'Wöchentlich', which has no row here,
                // ends up as 1.
                string sql = string.Format(
                    @"CREATE TABLE Zahlungsweisen ({0}" +
                    @"    Id Long,{0}" +
                    @"    Bezeichnung Text(20) NOT NULL,{0}" +
                    @"    Constraint Idx_ZahlungsweisenBezeichnung UNIQUE (Bezeichnung),{0}" +
                    @"    Constraint PK_Zahlungsweisen Primary Key (Id))",
                    Environment.NewLine);
                def.Database.Execute(sql, System.Data.CommandType.Text);

                def.Database.Execute("Insert into Zahlungsweisen (Id, Bezeichnung) values (1, 'Monatlich')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Zahlungsweisen (Id, Bezeichnung) values (2, 'Vierteljährlich')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Zahlungsweisen (Id, Bezeichnung) values (3, 'Halbjährlich')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Zahlungsweisen (Id, Bezeichnung) values (4, 'Jährlich')", System.Data.CommandType.Text);
            }
        }

        private static void CreateMwstTypen(DbDefinition def)
        {
            if (!def.TableExists("MwstTypen"))
            {
                // The MwstTypen ids are fixed values, not identity ones. Mwst.MwstTypId and
                // Umlagekonten.MwstTypId point to them through relations added in CreateRelations,
                // and FillUmlagekonten resolves the old MwStTyp through StringId.
                string sql = string.Format(
                    @"CREATE TABLE MwstTypen ({0}" +
                    @"    Id Long,{0}" +
                    @"    Bezeichnung Text(50) NOT NULL,{0}" +
                    @"    StringId Text(36),{0}" +
                    @"    Constraint Idx_MwstTypenBezeichnung UNIQUE (Bezeichnung),{0}" +
                    @"    Constraint PK_MwstTypen Primary Key (Id))",
                    Environment.NewLine);
                def.Database.Execute(sql, System.Data.CommandType.Text);

                // FillMwst joins the old [MwSt-Sätze].TaxType to these StringId values, so each
                // StringId must match the old value exactly, character for character.
                def.Database.Execute("Insert into MwstTypen (Id, Bezeichnung, StringId) values (1, 'keine MwSt', '31710F92-E0F7-4f59-813C-ECAADB152CE8')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into MwstTypen (Id, Bezeichnung, StringId) values (2, 'reduzierter MwSt-Satz', '3BA5B63F-AE7F-4b53-AD72-579AA1CE89DD')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into MwstTypen (Id, Bezeichnung, StringId) values (3, 'voller MwSt-Satz', 'BAF01A13-B0C1-47b5-928D-AC2B9B4DD5B6')", System.Data.CommandType.Text);
            }
        }

        private static void CreateKostentypen(DbDefinition def)
        {
            if (!def.TableExists("Kostentypen"))
            {
                 string sql = string.Format(
                    @"CREATE TABLE Kostentypen ({0}" +
                    @"    Id Long,{0}" +
                    @"    Bezeichnung Text(50) NOT NULL,{0}" +
                    @"    Constraint Idx_KostentypenBezeichnung UNIQUE (Bezeichnung),{0}" +
                    @"    Constraint PK_Kostentypen Primary Key (Id))",
                    Environment.NewLine);
                def.Database.Execute(sql, System.Data.CommandType.Text);

                // The old wkTyp values are joined directly to these ids in FillWohnungskosten.
                // That explains the gaps: 0 to 3 for rent costs, then 10 and 11. Rows with any
                // other wkTyp are not copied.
                def.Database.Execute("Insert into KostenTypen (Id, Bezeichnung) values (0, 'Miete')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into KostenTypen (Id, Bezeichnung) values (1, 'Nebenkosten')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into KostenTypen (Id, Bezeichnung) values (2, 'Heizkosten')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into KostenTypen (Id, Bezeichnung) values (3, 'Garage')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into KostenTypen (Id, Bezeichnung) values (10, 'Hausgeld')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into KostenTypen (Id, Bezeichnung) values (11, 'Rücklage')", System.Data.CommandType.Text);
            }
        }

        private static void CreateMwst(DbDefinition def)
        {
            if (!def.TableExists("Mwst"))
            {
                // Von and Bis are NOT NULL, and FillMwst copies validFrom and validUntil without a
                // fallback, so every old rate needs both dates for the insert to succeed.
                string sql = string.Format(
                    @"CREATE TABLE Mwst ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    MwstTypId Long NOT NULL,{0}" +
                    @"    Prozent DOUBLE NOT NULL,{0}" +
                    @"    Von DATE NOT NULL,{0}" +
                    @"    Bis DATE NOT NULL,{0}" +
                    @"    Constraint PK_Mwst Primary Key (Id))",
                    Environment.NewLine);
                def.Database.Execute(sql, System.Data.CommandType.Text);
            }
        }

        /// <summary>
        /// Always runs, and it needs the old Steuerkategorien table to exist.
        /// </summary>
        private static void CreateSteuerkategorien(DbDefinition def)
        {
            // Alte Steuerkategorien retten
            string sql = "SELECT * INTO SteuerkategorienTmp FROM Steuerkategorien";
            // The copy keeps KatNr and Kategorie, which the grouped insert below reads once the
            // original table is gone.
            def.Database.Execute(sql, System.Data.CommandType.Text);
            // Dropping the table frees its name for the new one. The relations that used
            // Steuerkategorien were already removed by DropAllRelations.
            def.DropTableIfExists("Steuerkategorien");

            // Id is a plain Long, not an identity column, so each new category keeps its old KatNr
            // as its Id.
            sql = string.Format(
                    @"CREATE TABLE Steuerkategorien ({0}" +
                    @"    Id Long,{0}" +
                    @"    Bezeichnung Text(50) NOT NULL,{0}" +
                    @"    StringId Text(36),{0}" +
                    @"    Constraint Idx_SteuerkategorienBezeichnung UNIQUE (Bezeichnung),{0}" +
                    @"    Constraint PK_Steuerkategorien Primary Key (Id))",
                    Environment.NewLine);
            def.Database.Execute(sql, System.Data.CommandType.Text);

            // Es gibt Kategorien mit gleichlautenden Bezeichnungen; in diesem Fall das Minimum der Kategorien verwenden
            sql = "INSERT INTO Steuerkategorien ( Id, Bezeichnung, StringId ) SELECT Min(KatNr), Kategorie, Min(KatNr) FROM SteuerkategorienTmp GROUP BY Kategorie";
            // For example, categories (KatNr 4, 'Porto') and (KatNr 9, 'Porto') become one row
            // with Id 4 and StringId 4. Accounts whose SteuerKat held 9 then find no StringId in
            // FillUmlagekonten and get a null SteuerkategorieId.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateVerbrauchseinheiten(DbDefinition def)
        {
            if (!def.TableExists("Verbrauchseinheiten"))
            {
                // The ids are given explicitly. Update009 later adds Id 5, so the seed stops at 4.
                string sql = string.Format(
                    @"CREATE TABLE Verbrauchseinheiten ({0}" +
                    @"    Id long,{0}" +
                    @"    Bezeichnung Text(20) NOT NULL,{0}" +
                    @"    Constraint PK_Verbrauchseinheiten Primary Key (Id))",
                    Environment.NewLine);
                def.Database.Execute(sql, System.Data.CommandType.Text);

                def.Database.Execute("Insert into Verbrauchseinheiten (Id, Bezeichnung) values (1, 'l')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Verbrauchseinheiten (Id, Bezeichnung) values (2, 'kg')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Verbrauchseinheiten (Id, Bezeichnung) values (3, 'm³')", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Verbrauchseinheiten (Id, Bezeichnung) values (4, 'SRm')", System.Data.CommandType.Text);
            }
        }

        private static void CreateBrennstoffe(DbDefinition def)
        {
            if (!def.TableExists("Brennstoffe"))
            {
                // The seed rows below use VerbrauchseinheitId values 1 to 4.
                // CreateVerbrauchseinheiten runs before this method, so those units exist by the
                // time CreateRelations adds FK_BrennstoffeVerbrauchseinheiten.
                string sql = string.Format(
                    @"CREATE TABLE Brennstoffe ({0}" +
                    @"    Id long,{0}" +
                    @"    VerbrauchseinheitId long NOT NULL,{0}" +
                    @"    Bezeichnung Text(50) NOT NULL,{0}" +
                    @"    Heizwert double NOT NULL,{0}" +
                    @"    Constraint PK_Brennstoffe Primary Key (Id))",
                    Environment.NewLine);
                def.Database.Execute(sql, System.Data.CommandType.Text);
                // Ids 1 to 11 are fixed. Update009 later flags a subset of them as IstVorrat by
                // id, and adds Id 12, so these numbers must not change.
                def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert) values (1, 1, 'Leichtes Heizöl EL', 10)", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert) values (2, 1, 'Schweres Heizöl', 10.9)", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert) values (3, 3, 'Erdgas H', 10)", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert) values (4, 3, 'Erdgas L', 9)", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert) values (5, 2, 'Flüssiggas', 13)", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert) values (6, 2, 'Koks', 8)", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert) values (7, 2, 'Braunkohle', 5.5)", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert) values (8, 2, 'Steinkohle', 8)", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert) values (9, 2, 'Holz (lufttrocken)', 4.1)", System.Data.CommandType.Text);
                def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert) values (10, 2, 'Holzpellets', 5)", System.Data.CommandType.Text);
                // Id 11 is the fuel that UpdateHelper2019 picks for units containing 'hack'. Its
                // unit is Id 4.
                def.Database.Execute("Insert into Brennstoffe (Id, VerbrauchseinheitId, Bezeichnung, Heizwert) values (11, 4, 'Holzhackschnitzel', 650)", System.Data.CommandType.Text);
            }
        }

        private static void CreateGebäuden(DbDefinition def)
        {
            if (!def.TableExists("Gebäuden"))
            {
                // AltId keeps the old numeric Gebäude.Id. FillGebäudekonten joins on it, and it is
                // dropped in DeleteFields.
                string sql = string.Format(
                    @"CREATE TABLE Gebäuden ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    BrennstoffId long NULL,{0}" +
                    @"    Nummer Text(10) NULL,{0}" +
                    @"    Bezeichnung Text(40) NOT NULL,{0}" +
                    @"    Strasse Text(50) NULL,{0}" +
                    @"    Plz Text(10) NULL,{0}" +
                    @"    Ort Text(40) NULL,{0}" +
                    @"    Baujahr int NULL default 1900,{0}" +
                    @"    DiffAbrZeiträume yesno default false,{0}" +
                    @"    PeriodeVonNk DATE NULL,{0}" +
                    @"    PeriodeBisNk DATE NULL,{0}" +
                    @"    PeriodeVonHk DATE NULL,{0}" +
                    @"    PeriodeBisHk DATE NULL,{0}" +
                    @"    PeriodeVonNkVorjahr DATE NULL,{0}" +
                    @"    PeriodeBisNkVorjahr DATE NULL,{0}" +
                    @"    PeriodeVonHkVorjahr DATE NULL,{0}" +
                    @"    PeriodeBisHkVorjahr DATE NULL,{0}" +
                    @"    HeizkostenabrechnungSelber yesno default true,{0}" +
                    @"    WwAufbereitungIstZentral yesno default true,{0}" +
                    @"    WwVerteilungTyp int not null default 0,{0}" +
                    @"    BrennstoffRestbestand double NOT NULL default 0,{0}" +
                    @"    Heizwert double NOT NULL default 0,{0}" +
                    @"    Brauchwassertemperatur double NOT NULL default 60,{0}" +
                    @"    Brauchwasser int NOT NULL default 0,{0}" +
                    @"    Notiz MEMO NULL,{0}" +
                    @"    StringId Text(36),{0}" +
                    @"    AltId long,{0}" +
                    @"    Constraint PK_Gebäuden Primary Key (Id))",
                    Environment.NewLine);
                // FillGebäuden leaves BrennstoffId, BrennstoffRestbestand and WwVerteilungTyp out
                // of its insert, so they start as null, 0 and 0. UpdateHelper2019.DoWork then sets
                // BrennstoffId and WwVerteilungTyp for every building, and BrennstoffRestbestand
                // only where account 4500 exists.
                def.Database.Execute(sql, System.Data.CommandType.Text);
            }
        }

        private static void CreateUmlageschlüssel(DbDefinition def)
        {
            // Alte Umlageschlüssel retten
            string sql = "SELECT * INTO UmlageschlüsselTmp FROM Umlageschlüssel";
            // UmlageschlüsselTmp keeps usID, gebID, Schlüssel and the flag columns for
            // FillUmlageschlüssel.
            def.Database.Execute(sql, System.Data.CommandType.Text);
            def.DropTableIfExists("Umlageschlüssel");

            // The 16 fixed system keys are inserted first by FillUmlageschlüssel, on the freshly
            // created table.
            sql = string.Format(
                    @"CREATE TABLE Umlageschlüssel ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    GebäudeId long NULL,{0}" +
                    @"    Bezeichnung Text(30) NOT NULL,{0}" +
                    @"    IstStandard yesno default false,{0}" +
                    @"    IstSystem yesno default false,{0}" +
                    @"    IstZeitabhängig yesno default false,{0}" +
                    @"    Verbrauchsart int NOT NULL default 1,{0}" +
                    @"    StringId Text(36),{0}" +
                    @"    Constraint PK_Umlageschlüssel Primary Key (Id))",
                    Environment.NewLine);
            // GebäudeId is nullable. Keys without a building are the global ones, among them the
            // 16 fixed system keys, and UpdateHelper2019 loads them by GebäudeId Is Null.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateWohnungen(DbDefinition def)
        {
            // If Wohnungen already exists it is kept, and FillWohnungen adds the migrated
            // apartments to it.
            if (!def.TableExists("Wohnungen"))
            {
                string sql = string.Format(
                    @"CREATE TABLE Wohnungen ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    GebäudeId long NOT NULL,{0}" +
                    @"    ObjekttypId long NULL,{0}" +
                    @"    EtageId long NULL,{0}" +
                    @"    Nummer Text(10) NULL,{0}" +
                    @"    Bezeichnung Text(40) NULL,{0}" +
                    @"    Strasse Text(50) NULL,{0}" +
                    @"    Plz Text(10) NULL,{0}" +
                    @"    Ort Text(40) NULL,{0}" +
                    @"    AnzahlZimmer double NOT NULL default 1,{0}" +
                    @"    Fläche double NOT NULL default 0,{0}" +
                    @"    FlächeBeheizt double NOT NULL default 0,{0}" +
                    @"    UmbauterRaum double NOT NULL default 0,{0}" +
                    @"    Miteigentumsanteil double NOT NULL default 0,{0}" +
                    @"    AnzahlWasserzähler int NOT NULL default 0,{0}" +
                    @"    AnzahlHkvZähler int NOT NULL default 0,{0}" +
                    @"    MeterPreis double NOT NULL default 0,{0}" +
                    @"    Aufzug yesno default false,{0}" +
                    @"    Notiz MEMO NULL,{0}" +
                    @"    StringId Text(36),{0}" +
                    @"    Constraint PK_Wohnungen Primary Key (Id))",
                    Environment.NewLine);
                // The numeric columns are NOT NULL with defaults, yet FillWohnungen still wraps
                // each old value in iif, because an explicit null in an INSERT is stored as null
                // rather than replaced by the default.
                def.Database.Execute(sql, System.Data.CommandType.Text);
            }
        }

        private static void CreateMieter(DbDefinition def)
        {
            if (!def.TableExists("Mieter"))
            {
                // BankkontoStringId holds the old bkID until UpdateBankkontenId has resolved it to
                // BankkontoId.
                string sql = string.Format(
                    @"CREATE TABLE Mieter ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    GebäudeId long NOT NULL,{0}" +
                    @"    WohnungId long NOT NULL,{0}" +
                    @"    BankkontoId long NULL,{0}" +
                    @"    ZahlungsartId long NOT NULL,{0}" +
                    @"    ZahlungsweiseId long NOT NULL,{0}" +
                    @"    Nummer Text(10) NULL,{0}" +
                    @"    Von date NULL,{0}" +
                    @"    Bis date NULL,{0}" +
                    @"    IstLeerstand yesno default false,{0}" +
                    @"    IstUmsatzsteuer yesno default false,{0}" +
                    @"    Zahlungsmonat int NOT NULL default 1,{0}" +
                    @"    Zahlungstag int NOT NULL default 1,{0}" +
                    @"    IstMahnwesen yesno default false,{0}" +
                    @"    Umlageausfallwagnis double NULL,{0}" +
                    @"    IstGelöscht yesno default false,{0}" +
                    @"    StringId Text(36),{0}" +
                    @"    BankkontoStringId Text(36),{0}" +
                    @"    Constraint PK_Mieter Primary Key (Id))",
                    Environment.NewLine);
                // GebäudeId and WohnungId are NOT NULL. FillMieter takes both from the joined
                // Wohnungen row, so only tenants of migrated apartments can be inserted.
                def.Database.Execute(sql, System.Data.CommandType.Text);
            }
        }

        private static void CreateEigentümer(DbDefinition def)
        {
            // Alte Eigentümer retten
            string sql = "SELECT * INTO EigentümerTmp FROM Eigentümer";
            // Unlike Mieter, the owners table keeps its old name, so its rows are moved aside
            // before the old table is dropped and recreated.
            def.Database.Execute(sql, System.Data.CommandType.Text);
            def.DropTableIfExists("Eigentümer");

            sql = string.Format(
                 @"CREATE TABLE Eigentümer ({0}" +
                 @"    Id Identity(1,1),{0}" +
                 @"    GebäudeId long NOT NULL,{0}" +
                 @"    WohnungId long NOT NULL,{0}" +
                 @"    BankkontoId long NULL,{0}" +
                 @"    ZahlungsartId long NOT NULL,{0}" +
                 @"    ZahlungsweiseId long NOT NULL,{0}" +
                 @"    Nummer Text(10) NULL,{0}" +
                 @"    Von date NULL,{0}" +
                 @"    Bis date NULL,{0}" +
                 @"    IstUmsatzsteuer yesno default false,{0}" +
                 @"    IstMahnwesen yesno default false,{0}" +
                 @"    MieterBerücksichtigen yesno default true,{0}" +
                 @"    Zahlungsmonat int NOT NULL default 1,{0}" +
                 @"    Zahlungstag int NOT NULL default 1,{0}" +
                 @"    IstGelöscht yesno default false,{0}" +
                 @"    StringId Text(36),{0}" +
                 @"    BankkontoStringId Text(36),{0}" +
                 @"    Constraint PK_Eigentümer Primary Key (Id))",
                 Environment.NewLine);
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateUmlagekonten(DbDefinition def)
        {
            // Alte Umlagekonten retten
            string sql = "SELECT * INTO UmlagekontenTmp FROM Umlagekonten";
            // UmlagekontenTmp is read twice later: by FillUmlagekonten and by the UpdateHelper2019
            // constructor, which looks up accounts 4500 and 4598 for each building.
            def.Database.Execute(sql, System.Data.CommandType.Text);
            def.DropTableIfExists("Umlagekonten");

            sql = string.Format(
                    @"CREATE TABLE Umlagekonten ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    GebäudeId long NULL,{0}" +
                    @"    UmlageschlüsselId1 long NULL,{0}" +
                    @"    UmlageschlüsselId2 long NULL,{0}" +
                    @"    MwstTypId long NULL,{0}" +
                    @"    SteuerkategorieId long NULL,{0}" +
                    @"    Nummer Text(10) NULL,{0}" +
                    @"    Bezeichnung Text(40) NULL,{0}" +
                    @"    Standardbuchungstext Text(50) NULL,{0}" +
                    @"    Umlagefähig yesno default true,{0}" +
                    @"    Umlageprozent int NOT NULL default 0,{0}" +
                    @"    Umlageprozent1 int NOT NULL default 0,{0}" +
                    @"    Umlageprozent2 int NOT NULL default 0,{0}" +
                    @"    IstUnterkonto yesno default false,{0}" +
                    @"    IstRücklage yesno default false,{0}" +
                    @"    IstNebenkosten yesno default false,{0}" +
                    @"    IstHaushaltsnaheDienstleistungen yesno default false,{0}" +
                    @"    IstWegEinnahme yesno default false,{0}" +
                    @"    SaldoVorjahr double NOT NULL default 0,{0}" +
                    @"    WpAktJahr double NOT NULL default 0,{0}" +
                    @"    WpVorjahr double NOT NULL default 0,{0}" +
                    @"    StringId Text(36),{0}" +
                    @"    Constraint PK_Umlagekonten Primary Key (Id))",
                    Environment.NewLine);
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateAdressen(DbDefinition def)
        {
            // Alte Adressen retten
            string sql = "SELECT * INTO AdressenTmp FROM Adressen";
            // SELECT * INTO copies every column of the old table, including the seven that
            // AdresseCreateNewFields added. FillAdressen reads them from AdressenTmp.
            def.Database.Execute(sql, System.Data.CommandType.Text);
            def.DropTableIfExists("Adressen");

            sql = string.Format(
                    @"CREATE TABLE Adressen ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    AnredeId long null,{0}" +
                    @"    AnredeFrei Text(255),{0}" +
                    @"    BriefanredeFrei Text(255),{0}" +
                    @"    FreieAnredenBearbeiten yesno default false,{0}" +
                    @"    Firma Text(50),{0}" +
                    @"    Vorname Text(50),{0}" +
                    @"    Nachname Text(50),{0}" +
                    @"    Strasse1 Text(50),{0}" +
                    @"    Plz1 Text(10),{0}" +
                    @"    Ort1 Text(50),{0}" +
                    @"    Telefon1 Text(31),{0}" +
                    @"    TelefonGeschäftlich1 Text(31),{0}" +
                    @"    Mobil1 Text(31),{0}" +
                    @"    Telefax1 Text(51),{0}" +
                    @"    Email1 Text(100),{0}" +
                    @"    EmailGeschäftlich1 Text(100),{0}" +
                    @"    Web1 Text(255),{0}" +
                    @"    Strasse2 Text(50),{0}" +
                    @"    Plz2 Text(10),{0}" +
                    @"    Ort2 Text(50),{0}" +
                    @"    Telefon2 Text(31),{0}" +
                    @"    TelefonGeschäftlich2 Text(31),{0}" +
                    @"    Mobil2 Text(31),{0}" +
                    @"    Telefax2 Text(51),{0}" +
                    @"    Email2 Text(100),{0}" +
                    @"    EmailGeschäftlich2 Text(100),{0}" +
                    @"    Web2 Text(255),{0}" +
                    @"    EinwilligungGedrucktAm date NULL,{0}" +
                    @"    EinwilligungUnterschriebenAm date NULL,{0}" +
                    @"    VerschwiegenheitGedrucktAm date NULL,{0}" +
                    @"    VerschwiegenheitUnterschriebenAm date NULL,{0}" +
                    @"    AuskunftErteiltAm date NULL,{0}" +
                    @"    Einschränkungen MEMO NULL,{0}" +
                    @"    IstLieferant yesno default false,{0}" +
                    @"    Notiz MEMO NULL,{0}" +
                    @"    StringId Text(36),{0}" +
                    @"    Constraint PK_Adressen Primary Key (Id))",
                    Environment.NewLine);
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateBankkonten(DbDefinition def)
        {
            // Alte Bankkonten retten
            string sql = "SELECT * INTO BankkontenTmp FROM BankKonten";
            // BankkontenTmp keeps the old bkID, the numeric Id and bkParentID. FillBankkonten
            // stores bkID as StringId and Id as AltId for the later joins.
            def.Database.Execute(sql, System.Data.CommandType.Text);
            def.DropTableIfExists("BankKonten");

            sql = string.Format(
                    @"CREATE TABLE Bankkonten ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    AdresseId long NULL,{0}" +
                    @"    Blz Text(10) NULL,{0}" +
                    @"    Kontonummer Text(10) NULL,{0}" +
                    @"    Bic Text(11) NULL,{0}" +
                    @"    Iban Text(34) NULL,{0}" +
                    @"    Institut Text(50) NULL,{0}" +
                    @"    Kontoinhaber Text(50) NULL,{0}" +
                    @"    Onlinebanking yesno default false,{0}" +
                    @"    Benutzerkennung Text(255),{0}" +
                    @"    Saldo double default 0,{0}" +
                    @"    GläubigerId Text(18) NULL,{0}" +
                    @"    SepacoreTyp int NOT NULL default 0,{0}" +
                    @"    IstVerwalterBankkonto yesno default false,{0}" +
                    @"    Sammelimport yesno default false,{0}" +
                    @"    StringId Text(36),{0}" +
                    @"    AltId long,{0}" +
                    @"    Constraint PK_Bankkonten Primary Key (Id))",
                    Environment.NewLine);
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateBuchungen(DbDefinition def)
        {
            // Alte Buchungen retten
            string sql = "SELECT * INTO BuchungenTmp FROM Buchungen";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            def.DropTableIfExists("Buchungen");

            sql = string.Format(
                    @"CREATE TABLE Buchungen ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    GebäudeId long NOT NULL,{0}" +
                    @"    MieterId long NULL,{0}" +
                    @"    EigentümerId long NULL,{0}" +
                    @"    UmlagekontoId long NULL,{0}" +
                    @"    BankkontoId long NULL,{0}" +
                    @"    GebäudekontoId long NULL,{0}" +
                    @"    StornoId long NULL,{0}" +
                    @"    Buchungsdatum DATE NOT NULL,{0}" +
                    @"    Erfassungsdatum DATE NOT NULL,{0}" +
                    @"    Betrag DOUBLE NOT NULL,{0}" +
                    @"    Gesamtbetrag DOUBLE NULL,{0}" +
                    @"    Menge DOUBLE NOT NULL,{0}" +
                    @"    Buchungstext Text(60) NULL,{0}" +
                    @"    Buchungstyp INT NOT NULL,{0}" +
                    @"    Einnahmeart INT NULL,{0}" +
                    @"    Beleg Text(10) NULL,{0}" +
                    @"    IstForderung yesno default false,{0}" +
                    @"    HndType INT NOT NULL,{0}" +
                    @"    HndValue DOUBLE NULL,{0}" +
                    @"    StringId Text(36),{0}" +
                    @"    StornoStringId Text(36),{0}" +
                    @"    Constraint PK_Buchungen Primary Key (Id))",
                    Environment.NewLine);
            // StornoId stays null on insert. StornoStringId holds the old buStornoID until the
            // self-join in FillBuchungen resolves it.
            def.Database.Execute(sql, System.Data.CommandType.Text);

        }

        private static void CreateOffenePosten(DbDefinition def)
        {
            // Alte Offene Posten retten
            string sql = "SELECT * INTO OffenePostenTmp FROM OffenePosten";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            def.DropTableIfExists("OffenePosten");

            sql = string.Format(
                    @"CREATE TABLE OffenePosten ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    GebäudeId long NOT NULL,{0}" +
                    @"    MieterId long NULL,{0}" +
                    @"    EigentümerId long NULL,{0}" +
                    @"    GebäudekontoId long NULL,{0}" +
                    @"    Betrag DOUBLE NOT NULL,{0}" +
                    @"    Monat Text(7) NOT NULL,{0}" +
                    @"    Einnahmeart INT NULL,{0}" +
                    @"    FälligAm DATE NOT NULL,{0}" +
                    @"    Mahnstufe int NOT NULL,{0}" +
                    @"    Mahndatum DATE NOT NULL,{0}" +
                    @"    LastMahndatum DATE NOT NULL,{0}" +
                    @"    ImZahlungsverkehrSelektiert yesno default false,{0}" +
                    @"    Constraint PK_OffenePosten Primary Key (Id))",
                    Environment.NewLine);
            // Mahndatum and LastMahndatum are NOT NULL, so FillOffenePosten writes 2000-01-01 when
            // the old date is missing. A migrated row with that date may therefore have had no
            // date in the old table.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateRechnungen(DbDefinition def)
        {
            // Alte Rechnungen retten
            string sql = "SELECT * INTO RechnungenTmp FROM Rechnungen";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            def.DropTableIfExists("Rechnungen");

            sql = string.Format(
                    @"CREATE TABLE Rechnungen ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    GebäudeId long NOT NULL,{0}" +
                    @"    UmlagekontoId long NULL,{0}" +
                    @"    ImZahlungsverkehrSelektiert yesno default false,{0}" +
                    @"    Betrag DOUBLE NOT NULL,{0}" +
                    @"    Empfänger Text(50) NULL,{0}" +
                    @"    Verwendungszweck1 Text(50) NULL,{0}" +
                    @"    Verwendungszweck2 Text(50) NULL,{0}" +
                    @"    Institut Text(50) NULL,{0}" +
                    @"    Blz Text(50) NULL,{0}" +
                    @"    Kontonummer Text(50) NULL,{0}" +
                    @"    Bic Text(11) NULL,{0}" +
                    @"    Iban Text(34) NULL,{0}" +
                    @"    FälligAm DATE NOT NULL,{0}" +
                    @"    Buchungstext Text(50) NULL,{0}" +
                    @"    Menge Double NOT NULL default 0,{0}" +
                    @"    Lieferant Text(50) NULL,{0}" +
                    @"    Beleg Text(10) NULL,{0}" +
                    @"    HndType Int NOT NULL default 0,{0}" +
                    @"    HndValue Double NULL,{0}" +
                    @"    Constraint PK_Rechnungen Primary Key (Id))",
                    Environment.NewLine);
            // FälligAm is NOT NULL, and FillRechnungen writes 2000-01-01 for a missing due date.
            // Menge and HndType get 0 in the same way.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateReports(DbDefinition def)
        {
            // Alte Reportdaten retten
            string sql = "SELECT * INTO ReportsTmp FROM Reports";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            def.DropTableIfExists("Reports");

            sql = string.Format(
                    @"CREATE TABLE Reports ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    LastReportfileId Long NULL,{0}" +
                    @"    Bezeichnung Text(60) NOT NULL,{0}" +
                    @"    Reportgruppe Text(20),{0}" +
                    @"    Beschreibung Memo,{0}" +
                    @"    Typ int NOT NULL,{0}" +
                    @"    IstSerienbrief yesno default false,{0}" +
                    @"    SerienbriefTyp int NOT NULL,{0}" +
                    @"    IstWinword yesno default false,{0}" +
                    @"    LastReportfile Text(255),{0}" +
                    @"    Constraint Idx_ReportsBezeichnung UNIQUE (Bezeichnung), {0}" +
                    @"    Constraint PK_Reports Primary Key (Id))",
                    Environment.NewLine);
            // Typ and SerienbriefTyp are NOT NULL, which is why FillReports skips old rows whose
            // ReportTyp or Serienbrieftyp is null. LastReportfile holds the old file name only
            // until UpdateReports turns it into LastReportfileId.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateReportFiles(DbDefinition def)
        {
            // Alte ReportFiles retten
            string sql = "SELECT * INTO ReportFilesTmp FROM ReportFiles";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            def.DropTableIfExists("ReportFiles");

            sql = string.Format(
                    @"CREATE TABLE ReportFiles ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    ReportId Long NOT NULL,{0}" +
                    @"    Bezeichnung Text(255) NOT NULL,{0}" +
                    @"    IstSystemReport yesno default false,{0}" +
                    @"    Constraint Idx_ReportFilesBezeichnung UNIQUE (Bezeichnung), {0}" +
                    @"    Constraint PK_ReportFiles Primary Key (Id))",
                    Environment.NewLine);
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateSepaMandate(DbDefinition def)
        {
            string sql = string.Format(
                    @"CREATE TABLE SepaMandate ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    BankkontoId long NULL,{0}" +
                    @"    Referenznummer Text(35) NULL,{0}" +
                    @"    Status Int not null,{0}" +
                    @"    PrenotificationTime int NOT NULL,{0}" +
                    @"    Strasse Text(50) NULL,{0}" +
                    @"    Plz Text(10) NULL,{0}" +
                    @"    Ort Text(56) NULL,{0}" +
                    @"    Kontoinhaber Text(101) NULL,{0}" +
                    @"    Iban Text(34) NULL,{0}" +
                    @"    Bic Text(11) NULL,{0}" +
                    @"    GläubigerId Text(35) NULL,{0}" +
                    @"    GläubigerName Text(101) NULL,{0}" +
                    @"    GläubigerStrasse Text(50) NULL,{0}" +
                    @"    GläubigerPlz Text(10) NULL,{0}" +
                    @"    GläubigerOrt Text(56) NULL,{0}" +
                    @"    Von DATE NULL,{0}" +
                    @"    Bis DATE NULL,{0}" +
                    @"    FirstUsageDate DATE NULL,{0}" +
                    @"    LastUsageDate DATE NULL,{0}" +
                    @"    SignatureDate DATE NULL,{0}" +
                    @"    PrintDate DATE NULL,{0}" +
                    @"    IstMigriert yesno default false,{0}" +
                    @"    Kommentar memo,{0}" +
                    @"    Constraint PK_SepaMandate Primary Key (Id))",
                    Environment.NewLine);
            // Status and PrenotificationTime are NOT NULL, so FillSepaMandate stores 0 wherever
            // the old value is null.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateInfos(DbDefinition def)
        {
            string sql = string.Format(
                    @"CREATE TABLE Infokategorien ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    Bezeichnung Text(36) NOT NULL,{0}" +
                    @"    Typ Int not null,{0}" +
                    @"    StringId Text(36),{0}" +
                    @"    Constraint Idx_Infokategorien UNIQUE (Bezeichnung, Typ),{0}" +
                    @"    Constraint PK_Infokategorien Primary Key (Id))",
                    Environment.NewLine);
            // The UNIQUE index on (Bezeichnung, Typ) is why FillInfos groups the old info fields
            // by exactly these two columns.
            def.Database.Execute(sql, System.Data.CommandType.Text);

            sql = string.Format(
                    @"CREATE TABLE Infos ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    InfokategorieId Long NOT NULL,{0}" +
                    @"    AdresseId Long NULL,{0}" +
                    @"    GebäudeId Long NULL,{0}" +
                    @"    WohnungId Long NULL,{0}" +
                    @"    Inhalt Text(100) NOT NULL,{0}" +
                    @"    Constraint PK_Infos Primary Key (Id))",
                    Environment.NewLine);
            // An info row may point to an address, a building or an apartment. All three keys are
            // nullable, and FillInfos sets whichever its LEFT JOINs resolve.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateDokumente(DbDefinition def)
        {
            string sql = string.Format(
                    @"CREATE TABLE Dokumente ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    AdresseId Long NULL,{0}" +
                    @"    GebäudeId Long NULL,{0}" +
                    @"    WohnungId Long NULL,{0}" +
                    @"    Bezeichnung Text(100) NOT NULL,{0}" +
                    @"    Pfad Text(255) NOT NULL,{0}" +
                    @"    Kategorie Text(50) NULL,{0}" +
                    @"    Constraint PK_Dokumente Primary Key (Id))",
                    Environment.NewLine);
            // Each document belongs to one of three owner kinds. FillDokumente fills one of the
            // three keys per insert and leaves the other two null.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreatePersonenzahlen(DbDefinition def)
        {
            string sql = string.Format(
                    @"CREATE TABLE Personenzahlen ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    MieterId long NOT NULL,{0}" +
                    @"    Personen double not null,{0}" +
                    @"    Ab Date NOT NULL,{0}" +
                    @"    Constraint PK_Personenzahlen Primary Key (Id))",
                    Environment.NewLine);
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateZähler(DbDefinition def)
        {
            string sql = string.Format(
                 @"CREATE TABLE Zähler ({0}" +
                 @"    Id Identity(1,1),{0}" +
                 @"    MieterId long,{0}" +
                 @"    GebäudeId long,{0}" +
                 @"    UmlageschlüsselId long not null,{0}" +
                 @"    Bezeichnung Text(30) not null,{0}" +
                 @"    Alt double NOT NULL,{0}" +
                 @"    Neu double NOT NULL,{0}" +
                 @"    Uf double NOT NULL default 1,{0}" +
                 @"    EichfristAblauf Date NULL,{0}" +
                 @"    Constraint PK_Zähler Primary Key (Id))",
                 Environment.NewLine);
            // MieterId and GebäudeId are both nullable: FillZähler sets only MieterId, and
            // UpdateHelper2019 sets only GebäudeId. Uf defaults to 1, yet FillZähler writes 0 for
            // a null old UF, while UpdateHelper2019 passes 1 explicitly.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateWohnungskosten(DbDefinition def)
        {
            // Alte Wohnungskosten retten
            string sql = "SELECT * INTO WohnungskostenTmp FROM Wohnungskosten";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            def.DropTableIfExists("Wohnungskosten");

            sql = string.Format(
                @"CREATE TABLE Wohnungskosten ({0}" +
                @"    Id Identity(1,1),{0}" +
                @"    WohnungId long NOT NULL,{0}" +
                @"    GebäudekontoId long NULL,{0}" +
                @"    KostentypId long not null,{0}" +
                @"    ReportfileId long null,{0}" +
                @"    Betrag double not null,{0}" +
                @"    GültigAb date NOT NULL,{0}" +
                @"    DatumSchreiben date NULL,{0}" +
                @"    DatumZustimmung date NULL,{0}" +
                @"    Mieterhöhungstext MEMO NULL,{0}" +
                @"    Constraint PK_Wohnungskosten Primary Key (Id))",
                Environment.NewLine);
            // KostentypId is NOT NULL, which matches the INNER JOIN on Kostentypen in
            // FillWohnungskosten. GebäudekontoId and ReportfileId are optional and come from LEFT
            // JOINs.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateWohnungsverbräuche(DbDefinition def)
        {
            // The primary key spans UmlageschlüsselId, so each apartment can hold only one total
            // per key. FillWohnungsverbräuche groups by exactly these two columns to match that.
            string sql = string.Format(
                 @"CREATE TABLE Wohnungsverbräuche ({0}" +
                 @"    WohnungId long NOT NULL,{0}" +
                 @"    UmlageschlüsselId long NULL,{0}" +
                 @"    Betrag double not null,{0}" +
                 @"    Constraint PK_Wohnungsverbräuche Primary Key (WohnungId, UmlageschlüsselId))",
                 Environment.NewLine);
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateMieterAdressen(DbDefinition def)
        {
            string sql = string.Format(
                 @"CREATE TABLE MieterAdressen ({0}" +
                 @"    Id Identity(1,1),{0}" +
                 @"    MieterId long NOT NULL,{0}" +
                 @"    AdresseId long NOT NULL,{0}" +
                 @"    Constraint Idx_MieterAdressen UNIQUE (MieterId, AdresseId), {0}" +
                 @"    Constraint PK_MieterAdressen Primary Key (Id))",
                 Environment.NewLine);
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateEigentümerAdressen(DbDefinition def)
        {
            string sql = string.Format(
                 @"CREATE TABLE EigentümerAdressen ({0}" +
                 @"    Id Identity(1,1),{0}" +
                 @"    EigentümerId long NOT NULL,{0}" +
                 @"    AdresseId long NOT NULL,{0}" +
                 @"    Constraint Idx_EigentümerAdressen UNIQUE (EigentümerId, AdresseId), {0}" +
                 @"    Constraint PK_EigentümerAdressen Primary Key (Id))",
                 Environment.NewLine);
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateGebäudeKonten(DbDefinition def)
        {
            // Typ defaults to 0, and AltId keeps the old Gebaudekonten.Id. FillBuchungen,
            // FillOffenePosten and FillWohnungskosten join on AltId, so it must stay until
            // DeleteFields.
            string sql = string.Format(
                 @"CREATE TABLE Gebäudekonten ({0}" +
                 @"    Id Identity(1,1),{0}" +
                 @"    GebäudeId Long NOT NULL,{0}" +
                 @"    BankkontoId Long NOT NULL,{0}" +
                 @"    Typ int NOT NULL DEFAULT 0,{0}" +
                 @"    Bezeichnung Text(50) NOT NULL,{0}" +
                 @"    IstHauptkonto yesno default false,{0}" +
                 @"    AltId Long,{0}" +
                 @"    Constraint PK_Gebäudekonten Primary Key (Id))",
                 Environment.NewLine);
            // BankkontoId is NOT NULL, so FillGebäudekonten uses an INNER JOIN on Bankkonten and
            // never inserts a building account without a bank account.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateKautionen(DbDefinition def)
        {
            string sql = string.Format(
                @"CREATE TABLE Kautionen ({0}" +
                @"    Id Identity(1,1),{0}" +
                @"    MieterId Long NOT NULL,{0}" +
                @"    Datum date NOT NULL,{0}" +
                @"    Betrag double NOT NULL default 0,{0}" +
                @"    Bemerkung Text(255) NULL,{0}" +
                @"    Constraint PK_Kautionen Primary Key (Id))",
                Environment.NewLine);
            // Datum is NOT NULL, which is why FillKautionen skips deposits without kauDatum.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateMieterhöhungen(DbDefinition def)
        {
            string sql = string.Format(
                @"CREATE TABLE Mieterhöhungen ({0}" +
                @"    Id Identity(1,1),{0}" +
                @"    MieterId Long NOT NULL,{0}" +
                @"    MieteAlt double NOT NULL,{0}" +
                @"    MieteNeu double NOT NULL,{0}" +
                @"    DatumAb date NOT NULL,{0}" +
                @"    Zustimmungsdatum date NOT NULL,{0}" +
                @"    DatumSchreiben date NOT NULL,{0}" +
                @"    Beschreibung MEMO NULL,{0}" +
                @"    Constraint PK_Mieterhöhungen Primary Key (Id))",
                Environment.NewLine);
            // All three dates are NOT NULL, so FillMieterhöhungen writes 2000-01-01 wherever the
            // old report has no date.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void CreateKontoauszug(DbDefinition def)
        {
            if (!def.TableExists("Kontoauszüge"))
            {
                string sql = string.Format(
                    @"CREATE TABLE Kontoauszüge ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    Bic Text(11),{0}" +
                    @"    Iban Text(34),{0}" +
                    @"    Datum date NOT NULL,{0}" +
                    @"    Von date NOT NULL,{0}" +
                    @"    Bis date NOT NULL,{0}" +
                    @"    KontostandAlt double,{0}" +
                    @"    KontostandNeu double,{0}" +
                    @"    AnzahlGesamt int not null,{0}" +
                    @"    AnzahlGebucht int not null,{0}" +
                    @"    IstNeu yesno default false,{0}" +
                    @"    StringId Text(36),{0}" +
                    @"    Constraint PK_Kontoauszüge Primary Key (Id))",
                    Environment.NewLine);
                def.Database.Execute(sql, System.Data.CommandType.Text);
            }
        }

        private static void CreateKontoauszugpositionen(DbDefinition def)
        {
            if (!def.TableExists("Kontoauszugpositionen"))
            {
            string sql = string.Format(
                    @"CREATE TABLE Kontoauszugpositionen ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    KontoauszugId long not null,{0}" +
                    @"    Buchungsdatum date NOT NULL,{0}" +
                    @"    Zahlungsdatum date NOT NULL,{0}" +
                    @"    Bic Text(11),{0}" +
                    @"    Iban Text(34),{0}" +
                    @"    Inhaber Text(54),{0}" +
                    @"    Betrag double NOT NULL default 0,{0}" +
                    @"    Verwendungszweck Text(255),{0}" +
                    @"    Gebucht yesno default false,{0}" +
                    @"    BusinessCode long NOT NULL,{0}" +
                    @"    BusinessText Text(27),{0}" +
                    @"    Constraint PK_Kontoauszugpositionen Primary Key (Id))",
                    Environment.NewLine);
            def.Database.Execute(sql, System.Data.CommandType.Text);
            }
        }

        private static void CreateBuchungsregeln(DbDefinition def)
        {
            if (!def.TableExists("Buchungsregeln"))
            {
                string sql = string.Format(
                    @"CREATE TABLE Buchungsregeln ({0}" +
                    @"    Id Identity(1,1),{0}" +
                    @"    GebäudeId long NOT NULL,{0}" +
                    @"    MieterId long,{0}" +
                    @"    EigentümerId long,{0}" +
                    @"    UmlagekontoId long,{0}" +
                    @"    Bezeichnung Text(50) NOT NULL,{0}" +
                    @"    Iban Text(34),{0}" +
                    @"    IbanRelevanz int,{0}" +
                    @"    Bic Text(11),{0}" +
                    @"    BicRelevanz int,{0}" +
                    @"    Inhaber Text(54),{0}" +
                    @"    InhaberRelevanz int,{0}" +
                    @"    Betreff Text(255),{0}" +
                    @"    BetreffRelevanz int,{0}" +
                    @"    Betrag double,{0}" +
                    @"    BetragRelevanz int,{0}" +
                    @"    Constraint PK_Buchungsregeln Primary Key (Id))",
                    Environment.NewLine);
                def.Database.Execute(sql, System.Data.CommandType.Text);
            }
        }

        private static void DropQueries(DbDefinition def)
        {
            // WP_Eigentümerliste serves as the marker for the old query set. If it is missing, the
            // queries are taken as already removed and the whole list is skipped.
            if (def.QueryExists("WP_Eigentümerliste"))
            {
                // The marker query WP_Eigentümerliste is the last entry of GetQueries, so it is
                // dropped only after every other name has been tried.
                foreach(string queryName in GetQueries())
                {
                    // Each query is dropped on its own, and errors are swallowed. One missing or
                    // failing query therefore does not stop the others or the migration.
                    try
                    {
                        def.DropQuery(queryName);
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        /// <summary>
        /// Names of all queries of the old layout. They refer to old tables and columns, so they
        /// have to go before those tables are dropped or recreated.
        /// </summary>
        private static List<string> GetQueries()
        {
            // Order matters only for the last entry, the marker that DropQueries checks. Names are
            // passed exactly as written, with their umlauts and mixed case.
            return new List<string>
            {
                "2005_AdressStatus",
                "2005_AdressStatusHelper",
                "2005_Bank",
                "2005_Bank_Sorted",
                "2005_BankGebäude",
                "2005_BankHelp",
                "2005_BankHelp_Sorted",
                "2005_BankStandard",
                "2005_BankStandard_Sorted",
                "2005_EigentümeradressenAktuell",
                "2005_JA_Eigentümer",
                "2005_JA_Mieter",
                "2005_Kontoname",
                "2005_Mahndaten",
                "2005_MahndatenEigentümer",
                "2005_MahndatenMieter",
                "2005_Mahnliste",
                "2005_MahnungFelder",
                "2005_MahnungVariablen",
                "2005_MieteradressenAktuell",
                "2005_TAX_MieteinnahmenGarage",
                "2005_TAX_MieteinnahmenGesamt",
                "2005_TAX_MieteinnahmenNKHK",
                "2005_TAX_MieteinnahmenSonstig",
                "2005_TAX_MieteinnahmenWohnung",
                "2005_VerwalterBank",
                "2005_VerwalterBank1",
                "2005AdrEigentümerObjekte",
                "2005AdrMieterObjekte",
                "2005AdrObjekte",
                "2005EigentümerName",
                "2005EigentümerName1",
                "2005GebStatistik",
                "2005MieterName",
                "2005MieterName1",
                "2005PocketEigentümer",
                "2005PocketMieter",
                "2005ZV",
                "2005ZVEigentümer",
                "2005ZVMieter",
                "2014_Bank",
                "2014_Bank_Sorted",
                "2014ZV",
                "2014ZVEigentümer",
                "2014ZVMieter",
                "HNDabrechnungEig",
                "LL_2005Eigentümer",
                "LL_2005EigentümerAktuell",
                "LL_2005GarageAktuell",
                "LL_2005GaragenErhöhung",
                "LL_2005HausgeldAktuell",
                "LL_2005HausgeldErhöhung",
                "LL_2005HKAktuell",
                "LL_2005HKErhöhung",
                "LL_2005KostenAktuell",
                "LL_2005KostenErhöhung",
                "LL_2005MieteAktuell",
                "LL_2005MieteErhöhung",
                "LL_2005Mieter",
                "LL_2005MieterAktuell",
                "LL_2005Mieterhöhungsbericht",
                "LL_2005Mieterhöhungsbericht1",
                "LL_2005MieterImAbrZeitraum",
                "LL_2005NKAktuell",
                "LL_2005NKErhöhung",
                "LL_2005OPListe",
                "LL_2005RücklageAktuell",
                "LL_2005RücklageErhöhung",
                "LL_2014MieterAktuell",
                "LL_AbrEigentümerDetails",
                "LL_AbrMieterDetails",
                "LL_AbrMieterDetails1",
                "LL_AbrMieterDetailsErgebnis",
                "LL_AbrWEGDetails",
                "LL_AbrWEGDetails1",
                "LL_Adressen",
                "LL_Adressen_Temp",
                "LL_AdressenDetails",
                "LL_AGGrafik",
                "LL_AktMieter",
                "LL_AllgemeinVariablen",
                "LL_Ausgaben",
                "LL_Bankbuchungen",
                "LL_Bankdaten",
                "LL_BankingUebersicht",
                "LL_BWA",
                "LL_BWAVariablen",
                "LL_DTAG",
                "LL_DTAG1",
                "LL_DTAL",
                "LL_DTAL1",
                "LL_DTAZettel",
                "LL_EAbr",
                "LL_Eigentümerliste",
                "LL_Eigentümerliste1",
                "LL_Eigentümerliste2",
                "LL_EigentümerlisteGesamt",
                "LL_Einnahmen",
                "LL_Einnahmen_Union",
                "LL_Einnahmen1",
                "LL_Einnahmen2",
                "LL_EinzelWP",
                "LL_Gabr",
                "LL_GAbr1",
                "LL_Gabr2",
                "LL_GAbr3",
                "LL_GAbr4",
                "LL_GAbrHilfe",
                "LL_GAbrXXX",
                "LL_Gebäude",
                "LL_Gebäude_2",
                "LL_GebäudeDetails",
                "LL_GebäudeKnr",
                "LL_GebäudeKnr1",
                "LL_GebäudeKnr2",
                "LL_GebäudeMitDatum",
                "LL_GebäudeUnr",
                "LL_Grafik",
                "LL_GrafikDetails",
                "LL_HK9",
                "LL_HK9_",
                "LL_HK9_2009",
                "LL_HK9_2009_",
                "LL_HK9_Quadratmeter",
                "LL_HK9_Quadratmeter_",
                "LL_HK9_WohnflacheBrennwertheizkessel",
                "LL_HK9_WohnflacheBrennwertheizkessel_",
                "LL_HK9_WohnflacheFernwarme",
                "LL_HK9_WohnflacheFernwarme_",
                "LL_HK9Brennwerthzkessel",
                "LL_HK9Brennwerthzkessel_",
                "LL_HK9Fern",
                "LL_HK9Fern_",
                "LL_HK9Fern_2009",
                "LL_HK9Fern_2009_",
                "LL_HK9Warmwasserwmzähler",
                "LL_HK9Warmwasserwmzähler_",
                "LL_HKGrafik",
                "LL_HKJournal",
                "LL_HKProz",
                "LL_HKProz2",
                "LL_HND",
                "LL_HND_Eig",
                "LL_HNDabrechnung_eigentümerliste",
                "LL_HNDabrechnung_mieterliste",
                "LL_HNDvariables",
                "LL_HNDvariables_Eig",
                "LL_ISTADetails",
                "LL_ISTADetails1",
                "LL_ISTADetails2",
                "LL_ISTADetailsView",
                "LL_ISTAVariablen",
                "LL_ISTAVariablen1",
                "LL_ISTAVerbrauchsdaten",
                "LL_Kautionsliste",
                "LL_KautionsVariablen",
                "LL_Lastschriften",
                "LL_Lastschriften1",
                "LL_LastschriftenÖ",
                "LL_LastschriftenÖ1",
                "LL_Mahnadressen",
                "LL_Mahnliste",
                "LL_Mahnung",
                "LL_MieteFord",
                "LL_MieteGesamt",
                "LL_MieteGesamt2",
                "LL_MieteGesamt3",
                "LL_MieteGesamtAlles",
                "LL_Mieter",
                "LL_Mieterliste",
                "LL_MieterlisteGesamt",
                "LL_MieteZahl",
                "LL_MTGrafik",
                "LL_NKGrafik",
                "LL_OPGrafik",
                "LL_R1Grafik",
                "LL_R2",
                "LL_R2Grafik",
                "LL_RenterBalanceControl",
                "LL_RenterBalanceControl_Costs",
                "LL_RenterBalanceControl_HauptMieter",
                "LL_RenterBalanceControl_OP",
                "LL_SBGrafik",
                "LL_SepaInvalidAccounts",
                "LL_SepaInvalidAccountsForMandate",
                "LL_SepaMandates",
                "LL_SepaMandatesListe",
                "LL_SepaPrenotificationLite",
                "LL_Serienbrief",
                "LL_Überweisungen",
                "LL_ÜberweisungenÖ",
                "LL_ÜberweisungenS",
                "LL_Umlagekonten",
                "LL_VDGrafik",
                "LL_Verbrauchsauswertung",
                "LL_Verbrauchsdaten",
                "LL_WEGAbr",
                "LL_WEGAbrHilfe",
                "LL_Wirtschaftsplan",
                "LL_WohnungDetails",
                "LL_Wohnungsliste",
                "LL_WP_Eigentümer",
                "LL_WP_Eigentümer_Details",
                "LL_WPGrafik",
                "qryAbrechnung_Eigentümer",
                "qryAbrechnung_Eigentümer_1",
                "qryAbrechnung_Mieter",
                "qryAbrechnung_Mieter_1",
                "qryAbrechnung_WEG",
                "qryAbrechnung_WEG_1",
                "qryAbrechnung_WEG_1_Additional",
                "qryAbrechnung_WEG_1_Union",
                "qryAdresseDetail",
                "qryAdressen",
                "qryAdressenGebäude",
                "qryAdressenSortiert",
                "qryAdressenWohnungen",
                "qryAdressenWohnungen1",
                "qryAdressenWohnungen2",
                "qryAdressenWohnungen3",
                "qryAdressenZusatzinfo",
                "qryAdreßliste",
                "qryAdresssuche",
                "qryAktion",
                "qryAktion1",
                "qryAktuellerEigentümer",
                "qryAktuellerMieter",
                "qryAusgabenJournal",
                "qryAutoMiete",
                "qryAutoRücklagen",
                "qryBaujahr",
                "qryBuchenAJournal",
                "qryBuchenAJournal1",
                "qryBuchenAJournalAlle",
                "qryBuchenAJournalAlleStorno",
                "qryBuchenAJournalStorno",
                "qryBuchenAKonto",
                "qryBuchenAKonto1",
                "qryBuchenAutoEigentümerZV",
                "qryBuchenAutoMieterZV",
                "qryBuchenEJournalE",
                "qryBuchenEJournalE1",
                "qryBuchenEJournalEStorno",
                "qryBuchenEJournalM",
                "qryBuchenEJournalM1",
                "qryBuchenEJournalMStorno",
                "qryBuchenESKonto",
                "qryBuchenESKonto1",
                "qryBuchenESKonto1MieterAutoBuchungen",
                "qryBuchenESKonto2",
                "qryBuchenESKontoMieterAutobuchungen",
                "qryBuchenESWohnungE",
                "qryBuchenESWohnungE1",
                "qryBuchenESWohnungM",
                "qryBuchenESWohnungM1",
                "qryBuchenGebäude",
                "qryBuchenGebäude1",
                "qryBuchenSJournalE",
                "qryBuchenSJournalE1",
                "qryBuchenSJournalEStorno",
                "qryBuchenSJournalM",
                "qryBuchenSJournalM1",
                "qryBuchenSJournalMStorno",
                "qryBuchungen_BWA",
                "qryBuchungen_Extern",
                "qryBWA",
                "qryDTAZettel",
                "qryEDaten",
                "qryEigentümerKonten",
                "qryEigentümerliste",
                "qryEigZeitraum",
                "qryEinnahmenJournal",
                "qryEinnahmenJournal1",
                "qryEinnahmenJournal2",
                "qryEnrExtern",
                "qryGebAlle",
                "qryGebAlleNeu",
                "qryGebäude",
                "qryGebäudeEigentümer",
                "qryGebäudeEigentümer1",
                "qryGebäudeEigentümerAlle",
                "qryGebäudeEigentümerAlle1",
                "qryGebäudeEigentümerFrmFüll",
                "qryGebäudeEigentümerSaldo",
                "qryGebäudeInfoK",
                "qryGebäudeInfoK1",
                "qryGebäudeInfosAnlegen",
                "qryGebäudeInfoW",
                "qryGebäudeInfoW1",
                "qryGebäudeKonten",
                "qryGebäudeKontenFrmFüll",
                "qryGebäudeKontenliste",
                "qryGebäudeKontenliste1",
                "qryGebäudeliste",
                "qryGebäudeReportKonten",
                "qryGebäudeUmlageschlüssel",
                "qryGebäudeUmlageschlüssel1",
                "qryGebäudeZusatzinfo",
                "qryGebEig",
                "qryGebEigNeu",
                "qryGebMiet",
                "qryGebMietNeu",
                "qryGebReportKartei",
                "qryGnrExtern",
                "qryGrafikAusgaben",
                "qryGrafikAusgaben1",
                "qryGrafikAusgaben2",
                "qryGrafikAusgaben3",
                "qryGrafikAusgaben4",
                "qryGrafikHeizkosten",
                "qryGrafikHeizkostenF",
                "qryGrafikHeizkostenF0Z",
                "qryGrafikHeizkostenFGnr",
                "qryGrafikHeizkostenFZ",
                "qryGrafikHeizkostenFZ0",
                "qryGrafikHeizkostenZ",
                "qryGrafikHeizkostenZGnr",
                "qryGrafikMiete",
                "qryGrafikMieteF",
                "qryGrafikMieteF0Z",
                "qryGrafikMieteFGnr",
                "qryGrafikMieteFZ",
                "qryGrafikMieteFZ0",
                "qryGrafikMieteZ",
                "qryGrafikMieteZGnr",
                "qryGrafikNebenkosten",
                "qryGrafikNebenkostenF",
                "qryGrafikNebenkostenF0Z",
                "qryGrafikNebenkostenFGnr",
                "qryGrafikNebenkostenFZ",
                "qryGrafikNebenkostenFZ0",
                "qryGrafikNebenkostenZ",
                "qryGrafikNebenkostenZGnr",
                "qryGrafikOP",
                "qryGrafikOPE",
                "qryGrafikOPE0M",
                "qryGrafikOPEM",
                "qryGrafikOPEM0",
                "qryGrafikOPM",
                "qryGrafikOPSummiertEGnr",
                "qryGrafikOPSummiertFälligEGnr",
                "qryGrafikOPSummiertFälligMGnr",
                "qryGrafikOPSummiertMGnr",
                "qryGrafikRücklage1",
                "qryGrafikRücklage1F",
                "qryGrafikRücklage1F0Z",
                "qryGrafikRücklage1FGnr",
                "qryGrafikRücklage1FZ",
                "qryGrafikRücklage1FZ0",
                "qryGrafikRücklage1Z",
                "qryGrafikRücklage1ZGnr",
                "qryGrafikRücklage2",
                "qryGrafikRücklage2F",
                "qryGrafikRücklage2F0Z",
                "qryGrafikRücklage2FGnr",
                "qryGrafikRücklage2FZ",
                "qryGrafikRücklage2FZ0",
                "qryGrafikRücklage2Z",
                "qryGrafikRücklage2ZGnr",
                "qryGrafikSonderbuchungen",
                "qryGrafikSonderbuchungenE",
                "qryGrafikSonderbuchungenE0N0R",
                "qryGrafikSonderbuchungenE0NR",
                "qryGrafikSonderbuchungenE0NR0",
                "qryGrafikSonderbuchungenEGnr",
                "qryGrafikSonderbuchungenEN0R",
                "qryGrafikSonderbuchungenEN0R0",
                "qryGrafikSonderbuchungenENR",
                "qryGrafikSonderbuchungenENR0",
                "qryGrafikSonderbuchungenN",
                "qryGrafikSonderbuchungenNGnr",
                "qryGrafikSonderbuchungenR",
                "qryGrafikSonderbuchungenRGnr",
                "qryGrafikVerbrauchsdatenGebäude",
                "qryGrafikVerbrauchsdatenMieter",
                "qryGrafikWirtschaftsplan",
                "qryHeizabr0",
                "qryHeizabr1",
                "qryHeizabr3",
                "qryHKVs",
                "qryImportKonten1",
                "qryInventur",
                "qryMahnen",
                "qryMahnenEigentümer",
                "qryMahnenEigentümerOP",
                "qryMahnenMieter",
                "qryMahnenMieterOP",
                "qryMahnenOP",
                "qryMahnenX",
                "qryMahnenXOP",
                "qryMDaten",
                "qryMieteinnahmen",
                "qryMieterhöhung",
                "qryMieterhöhungAnzeige",
                "qryMieterhöhungsschreiben",
                "qryMieterhöhungsschreiben_1",
                "qryMieterKonten",
                "qryMieterListe",
                "qryMieterlisteISTA",
                "qryMieterlisteLeerstand",
                "qryMietersalden",
                "qryMietwerte",
                "qryMietZeitraum",
                "qryMinBuchDatum",
                "qryMinMaxBuchdatum",
                "qryMnrExtern",
                "qryNKBuchungen",
                "qryNKEinnahmen",
                "qryOPEigentümer",
                "qryOPFällig",
                "qryOPFälligSummiert",
                "qryOPGesamt",
                "qryOPGesamt1",
                "qryOPGesamt2",
                "qryOPGesamtSummiert",
                "qryOPGesamtVESR",
                "qryOPMieter",
                "qryOPZahlungEigentümer",
                "qryOPZahlungMieter",
                "qryPersonenAbsteigend",
                "qryREinnahmen",
                "qryReportEigentümer",
                "qryReportMieter",
                "qryReportWohnungsliste",
                "qryRücklage2",
                "qryRücklageIBuchungen",
                "qrySaldenUpdate",
                "qrySerienbrief",
                "qrySs",
                "qrySZs",
                "qryTreeViewMieter",
                "qryUKontenSchlüssel",
                "qryVerbrauchESWohnungM",
                "qryVerbrauchGebäude",
                "qryVerbrauchH",
                "qryVerbrauchH1",
                "qryVerbrauchKonto",
                "qryVerbrauchKonto1",
                "qryVerbrauchMieter",
                "qryVerbrauchMieterHK",
                "qryVerbrauchMieterSZ",
                "qryVerbrauchMieterSZnicht",
                "qryVerbrauchMieterWS",
                "qryVerbrauchS",
                "qryVerbrauchS1",
                "qryVerbrauchsart",
                "qryVerbrauchWS",
                "qryVerbrauchWS1",
                "qryVerwalter",
                "qryWMK",
                "qryWnrExtern",
                "qryWohnung",
                "qryWohnungEigentümer",
                "qryWohnungEigentümer1",
                "qryWohnungEigentümerAlle",
                "qryWohnungEigentümerAlle1",
                "qryWohnungEigentümerBank",
                "qryWohnungEIgentümerBank1",
                "qryWohnungEigentümerSaldo",
                "qryWohnungKosten",
                "qryWohnungKosten1",
                "qryWohnungMieter",
                "qryWohnungMieter1",
                "qryWohnungMieterAktuell",
                "qryWohnungMieterAlle",
                "qryWohnungMieterAlle1",
                "qryWohnungMieterBank",
                "qryWohnungMieterBank1",
                "qryWohnungMieterPersonen",
                "qryWohnungMieterPersonenWechsel",
                "qryWohnungMieterSaldo",
                "qryWohnungMietwerte",
                "qryWohnungSZs",
                "qryWohnungSZs1",
                "qryWohnungZusatzinfo",
                "qryWP",
                "qryWP1",
                "qryZahlungsart",
                "qryZahlungsverkehrDTA",
                "qryZahlungsverkehrDTAGutschrift",
                "qryZahlungsverkehrDTALastschrift",
                "qryZahlungsverkehrGebäude",
                "qryZahlungsweise",
                "qryZukäufe",
                "qryZVDDruckG",
                "qryZVDDruckGE",
                "qryZVDDruckGM",
                "qryZVDDruckGx",
                "qryZVDDruckL",
                "qryZVDDruckLE",
                "qryZVDDruckLM",
                "qryZVDDruckLx",
                "qryZVDGebäudeFE",
                "qryZVDGebäudeFE1",
                "qryZVDGebäudeFM",
                "qryZVDGebäudeFM1",
                "qryZVDGebäudeFx",
                "qryZVDGebäudeFx1",
                "qryZVDGebäudeVE",
                "qryZVDGebäudeVE1",
                "qryZVDGebäudeVM",
                "qryZVDGebäudeVM1",
                "qryZVDGebäudeVx",
                "qryZVDGebäudeVx1",
                "qryZVLDruck",
                "qryZVLDruckFE",
                "qryZVLDruckFM",
                "qryZVLDruckFx",
                "qryZVLGebäudeFE",
                "qryZVLGebäudeFE1",
                "qryZVLGebäudeFM",
                "qryZVLGebäudeFM1",
                "qryZVLGebäudeFx",
                "qryZVLGebäudeFx1",
                "qryZVLPersonen",
                "qryZVLPersonenEigentümer",
                "qryZVLPersonenMieter",
                "qryZVÜDruck",
                "qryZVÜDruckFE",
                "qryZVÜDruckFM",
                "qryZVÜDruckFVx",
                "qryZVÜDruckVE",
                "qryZVÜDruckVM",
                "qryZVÜGebäudeFE",
                "qryZVÜGebäudeFE1",
                "qryZVÜGebäudeFM",
                "qryZVÜGebäudeFM1",
                "qryZVÜGebäudeFx",
                "qryZVÜGebäudeFx1",
                "qryZVÜGebäudeFxVESR",
                "qryZVÜGebäudeVE",
                "qryZVÜGebäudeVE1",
                "qryZVÜGebäudeVM",
                "qryZVÜGebäudeVM1",
                "qryZVÜGebäudeVx",
                "qryZVÜGebäudeVx1",
                "WohnungPersonenZahlenMieterReport",
                "WP_Eigentümer_Details",
                "WP_Eigentümerliste"
            };
        }

        private static void CreateRelations(DbDefinition def)
        {
            // Relations are added while the new tables are still empty. From then on, every fill
            // insert is checked against them.
            def.AddRelation("Brennstoffe", "VerbrauchseinheitId", "Verbrauchseinheiten", "Id", "FK_BrennstoffeVerbrauchseinheiten");

            // Gebäuden.BrennstoffId is nullable and stays null through FillGebäuden, so this
            // relation accepts the new buildings until UpdateHelper2019 sets one of the ids 2, 3,
            // 10 or 11, all of which are seeded in Brennstoffe.
            def.AddRelation("Gebäuden", "BrennstoffId", "Brennstoffe", "Id", "FK_GebäudenBrennstoffe");
            // Buchungsregeln points to Gebäuden, Mieter, Eigentümer and Umlagekonten, which is why
            // FillBuchungsregeln runs last in FillTables.
            def.AddRelation("Buchungsregeln", "GebäudeId", "Gebäuden", "Id", "FK_BuchungsregelnGebäuden", true);
            def.AddRelation("Buchungsregeln", "MieterId", "Mieter", "Id", "FK_BuchungsregelnMieter", true);
            def.AddRelation("Buchungsregeln", "EigentümerId", "Eigentümer", "Id", "FK_BuchungsregelnEigentümer", true);
            def.AddRelation("Buchungsregeln", "UmlagekontoId", "Umlagekonten", "Id", "FK_BuchungsregelnUmlagekonten", true);
            def.AddRelation("Eigentümer", "ZahlungsweiseId", "Zahlungsweisen", "Id", "FK_EigentümerZahlungsweisen");
            def.AddRelation("Eigentümer", "ZahlungsartId", "Zahlungsarten", "Id", "FK_EigentümerZahlungsarten");
            def.AddRelation("Eigentümer", "WohnungId", "Wohnungen", "Id", "FK_EigentümerWohnungen", true);
            def.AddRelation("Eigentümer", "GebäudeId", "Gebäuden", "Id", "FK_EigentümerGebäuden", true);
            def.AddRelation("Mieter", "ZahlungsweiseId", "Zahlungsweisen", "Id", "FK_MieterZahlungsweisen");
            def.AddRelation("Mieter", "ZahlungsartId", "Zahlungsarten", "Id", "FK_MieterZahlungsarten");
            def.AddRelation("Mieter", "WohnungId", "Wohnungen", "Id", "FK_MieterWohnungen", true);
            def.AddRelation("Mieter", "GebäudeId", "Gebäuden", "Id", "FK_MieterGebäuden", true);
            // AnredeId is nullable, so addresses whose salutation was merged away or is missing
            // pass this relation with null.
            def.AddRelation("Adressen", "AnredeId", "Anreden", "Id", "FK_AdressenAnreden");
            // Bankkonten.AdresseId stays null for the building accounts and ownerless accounts
            // that FillBankkonten inserts without an address.
            def.AddRelation("Bankkonten", "AdresseId", "Adressen", "Id", "FK_BankkontenAdressen", true);
            def.AddRelation("EigentümerAdressen", "AdresseId", "Adressen", "Id", "FK_EigentümeradressenAdressen");
            def.AddRelation("MieterAdressen", "AdresseId", "Adressen", "Id", "FK_MieteradressenAdressen");
            def.AddRelation("Buchungen", "UmlagekontoId", "Umlagekonten", "Id", "FK_BuchungenUmlagekonten", true);
            // Buchungen refers to itself through StornoId. FillBuchungen therefore inserts first
            // and sets StornoId in a second pass.
            def.AddRelation("Buchungen", "GebäudekontoId", "Gebäudekonten", "Id", "FK_BuchungenGebäudekonten");
            def.AddRelation("Buchungen", "StornoId", "Buchungen", "Id", "FK_BuchungenBuchungen", true);
            // FillKontoauszugpositionen runs after FillKontoauszüge because each position needs
            // the Id of an existing statement.
            def.AddRelation("Kontoauszugpositionen", "KontoauszugId", "Kontoauszüge", "Id", "FK_KontoauszugpositionenKontoauszüge", true);
            def.AddRelation("Mwst", "MwstTypId", "MwstTypen", "Id", "FK_MwstMwsttypen");
            def.AddRelation("OffenePosten", "GebäudekontoId", "Gebäudekonten", "Id", "FK_OffenepostenGebäudekonten");
            def.AddRelation("Rechnungen", "UmlagekontoId", "Umlagekonten", "Id", "FK_RechnungenUmlagekonten", true);
            // ReportFiles.ReportId is NOT NULL and points to Reports, so FillReportFiles has to
            // run after FillReports.
            def.AddRelation("ReportFiles", "ReportId", "Reports", "Id", "FK_ReportfilesReports", true);
            def.AddRelation("Umlagekonten", "UmlageschlüsselId1", "Umlageschlüssel", "Id", "FK_UmlagekontenUmlageschlüssel1");
            def.AddRelation("Umlagekonten", "UmlageschlüsselId2", "Umlageschlüssel", "Id", "FK_UmlagekontenUmlageschlüssel2");
            // This relation is created without the trailing argument. Update010 later replaces it
            // under the same name.
            def.AddRelation("Wohnungsverbräuche", "UmlageschlüsselId", "Umlageschlüssel", "Id", "FK_WohnungsverbräucheUmlageschlüssel");
            def.AddRelation("Umlagekonten", "MwstTypId", "MwstTypen", "Id", "FK_UmlagekontenMwsttypen");
            def.AddRelation("Umlagekonten", "SteuerkategorieId", "Steuerkategorien", "Id", "FK_UmlagekontenSteuerkategorien");
            def.AddRelation("Wohnungen", "ObjekttypId", "Objekttypen", "Id", "FK_WohnungenObjekttypen");
            def.AddRelation("Wohnungen", "EtageId", "Etagen", "Id", "FK_WohnungenEtagen");
            // Zähler.UmlageschlüsselId is NOT NULL and checked here. The fixed 'Wärmezähler' key
            // has Verbrauchsart 10 and no building, so UpdateHelper2019 always finds a global key
            // of that kind for its heat-meter rows.
            def.AddRelation("Zähler", "UmlageschlüsselId", "Umlageschlüssel", "Id", "FK_ZählerUmlageschlüssel");
            def.AddRelation("Wohnungskosten", "KostentypId", "Kostentypen", "Id", "FK_WohnungskostenKostentypen");
            def.AddRelation("Wohnungskosten", "ReportfileId", "Reportfiles", "Id", "FK_WohnungskostenReportfiles");
            def.AddRelation("Wohnungskosten", "GebäudekontoId", "Gebäudekonten", "Id", "FK_WohnungskostenGebäudekonten", true);
            def.AddRelation("Infos", "InfokategorieId", "Infokategorien", "Id", "FK_InfosInfokategorien", true);
            def.AddRelation("Infos", "AdresseId", "Adressen", "Id", "FK_InfosAdressen", true);
            def.AddRelation("Infos", "GebäudeId", "Gebäuden", "Id", "FK_InfosGebäuden", true);
            def.AddRelation("Infos", "WohnungId", "Wohnungen", "Id", "FK_InfosWohnungen", true);
            def.AddRelation("Dokumente", "AdresseId", "Adressen", "Id", "FK_DokumenteAdressen", true);
            def.AddRelation("Dokumente", "GebäudeId", "Gebäuden", "Id", "FK_DokumenteGebäuden", true);
            def.AddRelation("Dokumente", "WohnungId", "Wohnungen", "Id", "FK_DokumenteWohnungen", true);
            def.AddRelation("Wohnungskosten", "WohnungId", "Wohnungen", "Id", "FK_WohnungskostenWohnungen", true);
            def.AddRelation("Wohnungsverbräuche", "WohnungId", "Wohnungen", "Id", "FK_WohnungsverbräucheWohnungen", true);
            def.AddRelation("Personenzahlen", "MieterId", "Mieter", "Id", "FK_PersonenzahlenMieter", true);
            def.AddRelation("Zähler", "MieterId", "Mieter", "Id", "FK_ZählerMieter", true);
            def.AddRelation("MieterAdressen", "MieterId", "Mieter", "Id", "FK_MieteradressenMieter", true);
            def.AddRelation("Mieterhöhungen", "MieterId", "Mieter", "Id", "FK_MieterhöhungenMieter", true);
            def.AddRelation("Kautionen", "MieterId", "Mieter", "Id", "FK_KautionenMieter", true);
            def.AddRelation("Buchungen", "MieterId", "Mieter", "Id", "FK_BuchungenMieter", true);
            def.AddRelation("OffenePosten", "MieterId", "Mieter", "Id", "FK_OffenepostenMieter", true);
            def.AddRelation("EigentümerAdressen", "EigentümerId", "Eigentümer", "Id", "FK_EigentümeradressenEigentümer", true);
            def.AddRelation("Buchungen", "EigentümerId", "Eigentümer", "Id", "FK_BuchungenEigentümer", true);
            def.AddRelation("OffenePosten", "EigentümerId", "Eigentümer", "Id", "FK_OffenepostenEigentümer", true);
            def.AddRelation("Wohnungen", "GebäudeId", "Gebäuden", "Id", "FK_WohnungenGebäuden", true);
            def.AddRelation("Umlagekonten", "GebäudeId", "Gebäuden", "Id", "FK_UmlagekontenGebäuden", true);
            def.AddRelation("Umlageschlüssel", "GebäudeId", "Gebäuden", "Id", "FK_UmlageschlüsselGebäuden", true);
            def.AddRelation("Rechnungen", "GebäudeId", "Gebäuden", "Id", "FK_RechnungenGebäuden", true);
            def.AddRelation("OffenePosten", "GebäudeId", "Gebäuden", "Id", "FK_OffenepostenGebäuden", true);
            def.AddRelation("Gebäudekonten", "GebäudeId", "Gebäuden", "Id", "FK_GebäudekontenGebäuden", true);
            def.AddRelation("Buchungen", "GebäudeId", "Gebäuden", "Id", "FK_BuchungenGebäuden", true);
            def.AddRelation("Zähler", "GebäudeId", "Gebäuden", "Id", "FK_ZählerGebäuden", true);
            def.AddRelation("SepaMandate", "BankkontoId", "Bankkonten", "Id", "FK_SepamandateBankkonten", true);
            // Mieter.BankkontoId is null at insert time and set later by UpdateBankkontenId, so
            // this relation only ever sees ids that exist in Bankkonten.
            def.AddRelation("Mieter", "BankkontoId", "Bankkonten", "Id", "FK_MieterBankkonten");
            def.AddRelation("Buchungen", "BankkontoId", "Bankkonten", "Id", "FK_BuchungenBankkonten");
            def.AddRelation("Eigentümer", "BankkontoId", "Bankkonten", "Id", "FK_EigentümerBankkonten");
            def.AddRelation("Gebäudekonten", "BankkontoId", "Bankkonten", "Id", "FK_GebäudekontenBankkonten");
        }

        private static void FillTables(DbDefinition def)
        {
            // The order follows the relations. Lookup tables come first, then buildings, keys,
            // apartments, tenants and owners, accounts, bank accounts, and finally the rows that
            // point to them. Joins run on StringId, AltId or Bezeichnung of tables filled earlier,
            // so moving a call ahead of the table it joins to silently drops rows through INNER
            // JOINs.
            Database db = def.Database;
            // FillAnreden, FillEtagen and FillObjekttypen take the Database directly and fill the
            // lookups that later joins resolve through StringId.
            FillAnreden(db);
            FillEtagen(db);
            FillObjekttypen(db);
            // FillMwst joins the old rates to the three MwstTypen rows seeded in CreateMwstTypen,
            // which must exist before this call.
            FillMwst(db);
            // FillGebäuden comes before every fill that joins on Gebäuden.StringId or
            // Gebäuden.AltId.
            FillGebäuden(def);
            FillUmlageschlüssel(def);
            // FillWohnungen precedes FillMieter and FillEigentümer, which take GebäudeId and
            // WohnungId from the joined Wohnungen rows.
            FillWohnungen(def);
            FillMieter(def);
            FillEigentümer(def);
            // FillUmlagekonten follows FillUmlageschlüssel because it resolves Umlageschlüssel1
            // and Umlageschlüssel2 through Umlageschlüssel.StringId.
            FillUmlagekonten(def);
            // FillAdressen precedes FillBankkonten, whose first insert joins bank accounts to
            // Adressen.StringId.
            FillAdressen(def);
            // FillBankkonten has to precede UpdateBankkontenId, FillGebäudekonten, FillBuchungen
            // and FillSepaMandate, which look up its StringId or AltId.
            FillBankkonten(def);
            // Has to run after FillBankkonten and before DeleteFields, which removes
            // BankkontoStringId and Bankkonten.StringId.
            UpdateBankkontenId(db);
            FillMieterAdressen(db);
            FillEigentümerAdressen(db);
            // FillGebäudekonten needs Bankkonten.AltId and Gebäuden.AltId. It must precede
            // FillBuchungen, FillOffenePosten and FillWohnungskosten, which join on
            // Gebäudekonten.AltId.
            FillGebäudekonten(def);
            FillKautionen(def);
            FillMieterhöhungen(def);
            // FillBuchungen comes after tenants, owners, accounts, bank accounts and building
            // accounts, because it resolves all of them in one statement.
            FillBuchungen(def);
            FillOffenePosten(def);
            FillRechnungen(def);
            FillReports(def);
            FillReportFiles(def);
            // Has to run after FillReports and FillReportFiles, because it matches LastReportfile
            // against ReportFiles.Bezeichnung.
            UpdateReports(def);
            // FillSepaMandate resolves BankId through Bankkonten.StringId, which DeleteFields
            // removes only in the second stage.
            FillSepaMandate(def);
            // FillInfos reads rows from which Update005 has already removed the entries with a
            // null Inhalt.
            FillInfos(def);
            FillDokumente(def);
            FillPersonenzahlen(def);
            // FillZähler needs both the migrated keys and the migrated tenants.
            FillZähler(def);
            FillWohnungskosten(def);
            // FillWohnungsverbräuche reads the old time-dependent consumption, from which
            // Update006 removed the rows with Verbrauch 0.
            FillWohnungsverbräuche(def);
            FillKontoauszüge(db);
            FillKontoauszugpositionen(db);
            FillBuchungsregeln(db);
        }

        private static void FillAnreden(Database db)
        {
            // Old salutations with the same text are merged into one row, because of the UNIQUE
            // index on Bezeichnung. StringId keeps the smallest old salId. Addresses that pointed
            // to another salId of the same text end up with no AnredeId.
            string sql = "INSERT INTO Anreden ( Bezeichnung, StringId ) SELECT salText, Min(salId) FROM [Sonstig - Anrede] GROUP BY salText";
            db.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillEtagen(Database db)
        {
            // Merges duplicate floor names in the same way as FillAnreden. Apartments whose Etage
            // held a non-minimal etaId get no EtageId.
            string sql = "INSERT INTO Etagen ( Bezeichnung, StringId ) " +
                       " SELECT etaEtage, Min(etaId) FROM [Sonstig - Etage] GROUP BY etaEtage";
            db.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillObjekttypen(Database db)
        {
            // Rows without a name are skipped because Bezeichnung is NOT NULL.
            string sql = "INSERT INTO Objekttypen ( Bezeichnung, IstWohnung, StringId ) " +
                       " SELECT otObjekttyp, IstWohnung, otId FROM [Sonstig - Objekttyp] WHERE otObjekttyp is not null";
            db.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillMwst(Database db)
        {
            // The INNER JOIN keeps only rates whose TaxType matches one of the three seeded
            // MwstTypen. A null rate is stored as 0, because Prozent is NOT NULL.
            string sql = "INSERT INTO Mwst ( MwstTypId, Prozent, Von, Bis )" +
                         " SELECT MwstTypen.Id, iif([MwSt-Sätze].MwSt is null, 0, [MwSt-Sätze].MwSt), [MwSt-Sätze].validFrom, [MwSt-Sätze].validUntil" +
                         " FROM [MwSt-Sätze] INNER JOIN MwstTypen ON [MwSt-Sätze].TaxType = MwstTypen.StringId";
            db.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillGebäuden(DbDefinition def)
        {
            // Rows are inserted in ascending old Id order, so the new identity Ids follow the old
            // order. A null Baujahr becomes 1900. Heizkostenabrechnung = 2 maps to false, and any
            // other value, including null, maps to true.
            string sql = @"INSERT INTO Gebäuden ( StringId, Nummer, Bezeichnung, Strasse, Plz, Ort, Baujahr, DiffAbrZeiträume, PeriodeVonNk, PeriodeBisNk, PeriodeVonHk, PeriodeBisHk, PeriodeVonNkVorjahr, PeriodeBisNkVorjahr, PeriodeVonHkVorjahr, PeriodeBisHkVorjahr, HeizkostenabrechnungSelber, Heizwert, Brauchwassertemperatur,  Brauchwasser, Notiz, AltId ) " +
                            "SELECT GebID, GnrExtern, Bezeichnung, Strasse, Plz, Ort, iif(Baujahr Is Null, 1900, Baujahr), DiffAbrZeiträume, AZvon, AZbis, AZ2von, AZ2bis, AZvonVorjahr, AZbisVorjahr, AZ2vonVorjahr, AZ2bisVorjahr,iif(Heizkostenabrechnung=2, false, true), iif(Heizwert Is Null, 0, Heizwert), iif(Brauchwassertemperatur Is Null, 0, Brauchwassertemperatur), iif(Brauchwasser Is Null, 0, Brauchwasser), Notiz, Id FROM Gebäude ORDER BY Id";
            // Null values of Heizwert, Brauchwassertemperatur and Brauchwasser become 0. For
            // Brauchwassertemperatur this replaces the column default of 60. UpdateHelper2019
            // later reads Heizkostenabrechnung again from the old Gebäude table, where 2 maps to
            // distribution type 0.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillUmlageschlüssel(DbDefinition def)
        {
            string sql;

            // First for the regular keys

            string basicInsert = "INSERT INTO Umlageschlüssel(StringId, Bezeichnung, IstStandard, IstZeitabhängig, IstSystem, Verbrauchsart) ";
            // The fixed system keys are inserted first, into the empty table, so they take the
            // lowest identity Ids. In the flag columns, -1 is the Jet value for true.
            sql = basicInsert + "Values('916dce14-30a7-46f0-b9a1-338e2824301f','<Keiner>', -1, 0, -1, 7)";
            // <Keiner> is the first row in the empty table, so it gets identity Id 1, and
            // 'Wasserverbrauch (Warm)' gets Id 16. IstStandard and IstSystem are -1 for all 16
            // keys, and IstZeitabhängig is -1 exactly for those with Verbrauchsart 6 or 8.
            def.Database.Execute(sql, System.Data.CommandType.Text);
            sql = basicInsert + "Values('6de27718-098a-4396-a588-afaf02a8f668','Anzahl Wasserzähler', -1, -1, -1, 6)";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            sql = basicInsert + "Values('8213ca1d-3e0f-4b4d-8692-ad2a566c98c7','Anzahl Wohnungen', -1, -1, -1, 6)";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            sql = basicInsert + "Values('25d48881-3f97-4e34-8b9b-6cc37265f66a','Aufzugsnutzer', -1, -1, -1, 6)";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            sql = basicInsert + "Values('a3f38d5d-f12c-482d-b043-512755abd00f','beheizte Fläche', -1, -1, -1, 6)";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            sql = basicInsert + "Values('c771e5dd-9364-42c1-bd1c-f8174e277b02','Heizkosten-Verbrauchseinheiten', -1, 0, -1, 1)";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            sql = basicInsert + "Values('064eff4b-a366-4bf6-9993-0d3dc91bce0f','Heizkosten-Verbrauchszähler', -1, -1, -1, 6)";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            sql = basicInsert + "Values('7d5f3c0d-9c1d-453e-8f07-b24cb5edd697','Miteigentumsanteil', -1, -1, -1, 6)";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            sql = basicInsert + "Values('c3fc126b-fe55-4fc9-bd15-c7ea99bac3a1','Personentage', -1, -1, -1, 8)";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            sql = basicInsert + "Values('3c8d2faa-22a8-4956-b6c2-ecf43ea084f6','qm Wohnfläche', -1, -1, -1, 6)";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            sql = basicInsert + "Values('1ec1c0ac-bb89-4ab1-afd6-f057d36dac6b','Stromverbrauch', -1, 0, -1, 4)";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            sql = basicInsert + "Values('e4df098e-3817-4fff-bf82-81d331db8ed8','umbauter Raum', -1, -1, -1, 6)";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            // 'Wärmezähler' is the only fixed key with Verbrauchsart 10, the kind that
            // UpdateHelper2019 looks up for its heat-meter rows.
            sql = basicInsert + "Values('9F65322C-23FA-46e0-AD79-F6668F3C7129','Wärmezähler', -1, 0, -1, 10)";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            sql = basicInsert + "Values('47ddf7f8-cb85-4f82-9bc1-7d6ff3290b53','Wasserverbrauch (Gesamt)', -1, 0, -1, 9)";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            sql = basicInsert + "Values('2dcf71a7-5711-4e37-9a16-9ff639551c1f','Wasserverbrauch (Kalt)', -1, 0, -1, 3)";
            def.Database.Execute(sql, System.Data.CommandType.Text);
            sql = basicInsert + "Values('4a690ee4-5b0a-4c39-8316-e087b69bea44','Wasserverbrauch (Warm)', -1, 0, -1, 2)";
            def.Database.Execute(sql, System.Data.CommandType.Text);

            // Copies the building and user keys. Old rows whose usID is one of the fixed keys are
            // left out, so each system key exists only once. The LEFT JOIN keeps keys with no
            // building, and their GebäudeId stays null. A null Verbrauchsart becomes 1.
            sql = "INSERT INTO Umlageschlüssel ( StringId, GebäudeId, Bezeichnung, IstStandard, IstZeitabhängig, IstSystem, Verbrauchsart ) " +
                "SELECT UmlageschlüsselTmp.usID, Gebäuden.Id, UmlageschlüsselTmp.Schlüssel, UmlageschlüsselTmp.Standard, UmlageschlüsselTmp.zeitabhängig, UmlageschlüsselTmp.Systemstandard, iif(UmlageschlüsselTmp.Verbrauchsart Is Null, 1, UmlageschlüsselTmp.Verbrauchsart) " +
                "FROM UmlageschlüsselTmp LEFT JOIN Gebäuden ON UmlageschlüsselTmp.gebID = Gebäuden.StringId " +
                "WHERE UmlageschlüsselTmp.usID not in (" + KonstanteUmlageschlüsseln() + ") ORDER BY UmlageschlüsselTmp.Standard, UmlageschlüsselTmp.Schlüssel";
            // ORDER BY Standard, then Schlüssel, sets the identity order of the copied keys, which
            // start after the 16 fixed ones at Id 17.
            def.Database.Execute(sql, System.Data.CommandType.Text);

            // Renames the old key name to the one used by the fixed key inserted above. FillZähler
            // applies the same rename to meter names.
            sql = "UPDATE Umlageschlüssel SET Bezeichnung = 'Wärmezähler' WHERE Bezeichnung = 'Warmwasserwärmemengenzähler'";
            // The rename runs after the copy, so copied keys of any building that carry the old
            // name are renamed too. Umlageschlüssel has no UNIQUE index on Bezeichnung, so the
            // rename cannot collide with the fixed key.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        /// <summary>
        /// Returns the quoted StringIds of the 16 fixed keys for the NOT IN clause in
        /// FillUmlageschlüssel. It must list exactly the values inserted there.
        /// </summary>
        private static string KonstanteUmlageschlüsseln()
        {
            // Every entry except the last ends with a comma, so the result fits directly between
            // the parentheses of NOT IN.
            return "'916dce14-30a7-46f0-b9a1-338e2824301f'," +
                "'6de27718-098a-4396-a588-afaf02a8f668'," +
                "'8213ca1d-3e0f-4b4d-8692-ad2a566c98c7'," +
                "'25d48881-3f97-4e34-8b9b-6cc37265f66a'," +
                "'a3f38d5d-f12c-482d-b043-512755abd00f'," +
                "'c771e5dd-9364-42c1-bd1c-f8174e277b02'," +
                "'064eff4b-a366-4bf6-9993-0d3dc91bce0f'," +
                "'7d5f3c0d-9c1d-453e-8f07-b24cb5edd697'," +
                "'c3fc126b-fe55-4fc9-bd15-c7ea99bac3a1'," +
                "'3c8d2faa-22a8-4956-b6c2-ecf43ea084f6'," +
                "'1ec1c0ac-bb89-4ab1-afd6-f057d36dac6b'," +
                "'e4df098e-3817-4fff-bf82-81d331db8ed8'," +
                "'9F65322C-23FA-46e0-AD79-F6668F3C7129'," +
                "'47ddf7f8-cb85-4f82-9bc1-7d6ff3290b53'," +
                "'2dcf71a7-5711-4e37-9a16-9ff639551c1f'," +
                "'4a690ee4-5b0a-4c39-8316-e087b69bea44'";
        }

        private static void FillWohnungen(DbDefinition def)
        {
            // Apartments whose GebID matches no building are dropped by the INNER JOIN. Object
            // type and floor stay null when they do not match. Null numeric fields become 0,
            // because the new columns are NOT NULL.
            string sql = "INSERT INTO Wohnungen ( GebäudeId, ObjekttypId, EtageId, Nummer, Bezeichnung, Strasse, Plz, " +
                         " Ort, AnzahlZimmer, Fläche, FlächeBeheizt, UmbauterRaum, Miteigentumsanteil, AnzahlWasserZähler, AnzahlHkvZähler, MeterPreis, Aufzug, Notiz, StringId ) " +
                         " SELECT Gebäuden.Id, Objekttypen.Id, Etagen.Id, Wohnung.WnrExtern, Wohnung.Bezeichnung, Wohnung.Strasse, Wohnung.Plz, " +
                         " Wohnung.Ort, iif(Wohnung.Zimmer Is Null, 0, Wohnung.Zimmer), iif(Wohnung.Fläche Is Null, 0, Wohnung.Fläche), " +
                         " iif(Wohnung.Beheizt Is Null, 0, Wohnung.Beheizt), iif(Wohnung.umbauterRaum Is Null, 0, Wohnung.umbauterRaum), " +
                         " iif(Wohnung.Miteigentumsanteil Is Null, 0, Wohnung.Miteigentumsanteil), iif(Wohnung.Wasserzähler Is Null, 0, Wohnung.Wasserzähler), iif(Wohnung.HKVzähler Is Null, 0, Wohnung.HKVzähler), " +
                         " iif(Wohnung.qmPreisMS Is Null, 0, Wohnung.qmPreisMS), Wohnung.Aufzug, Wohnung.Notiz, Wohnung.WngID " +
                         " FROM ((Wohnung INNER JOIN Gebäuden ON Wohnung.GebID = Gebäuden.StringId)" +
                         " LEFT JOIN Objekttypen ON Wohnung.Objekttyp = Objekttypen.StringId)" +
                         " LEFT JOIN Etagen ON Wohnung.Etage = Etagen.StringId";
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillMieter(DbDefinition def)
        {
            // Payment method and frequency are matched by their text. An unknown or null text
            // falls back to Id 6 ('Sonstig') and Id 1 ('Monatlich'). A null payment month or day
            // is stored as 0, not as the column default of 1. GebäudeId is taken from the
            // apartment.
            string sql = "INSERT INTO Mieter ( GebäudeId, WohnungId, Nummer, Von, Bis, IstLeerstand, IstUmsatzsteuer, " +
                         " ZahlungsartId, ZahlungsweiseId, Zahlungsmonat, Zahlungstag, IstMahnwesen, Umlageausfallwagnis, IstGelöscht, StringId, BankkontoStringId ) " +
                         " SELECT Wohnungen.GebäudeId, Wohnungen.Id, [Wohnung - Mieter].MnrExtern, [Wohnung - Mieter].MZvon, [Wohnung - Mieter].MZbis, [Wohnung - Mieter].Leerstand, [Wohnung - Mieter].MUst, " +
                         " iif(Zahlungsarten.Id Is Null, 6, Zahlungsarten.Id), iif(Zahlungsweisen.Id Is Null, 1, Zahlungsweisen.Id), iif([Wohnung - Mieter].MZahlungsmonat Is Null, 0, [Wohnung - Mieter].MZahlungsmonat), iif([Wohnung - Mieter].MZahlungstag Is Null, 0, [Wohnung - Mieter].MZahlungstag), [Wohnung - Mieter].MMahnung, Umlageausfallwagnis, IstGelöscht, [Wohnung - Mieter].mID, [Wohnung - Mieter].bkID " +
                         " FROM(([Wohnung - Mieter] INNER JOIN Wohnungen ON [Wohnung - Mieter].WngID = Wohnungen.StringId) LEFT JOIN Zahlungsarten ON[Wohnung - Mieter].MZahlungsart = Zahlungsarten.Bezeichnung) LEFT JOIN Zahlungsweisen ON[Wohnung - Mieter].MZahlungsweise = Zahlungsweisen.Bezeichnung";
            // The INNER JOIN on Wohnungen drops tenants whose apartment was not migrated. The
            // unqualified Umlageausfallwagnis and IstGelöscht come from [Wohnung - Mieter], the
            // only joined table that has these columns.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillEigentümer(DbDefinition def)
        {
            // Same mapping as FillMieter, but read from EigentümerTmp.
            string sql = "INSERT INTO Eigentümer (GebäudeId, WohnungId, Nummer, Von, Bis, IstUmsatzsteuer, IstMahnwesen, MieterBerücksichtigen, ZahlungsartId, ZahlungsweiseId, Zahlungsmonat, Zahlungstag, IstGelöscht, StringId, BankkontoStringId)" +
                            "SELECT Wohnungen.GebäudeId, Wohnungen.Id, EigentümerTmp.EnrExtern, EigentümerTmp.EZvon, EigentümerTmp.EZbis, EigentümerTmp.EUst, EigentümerTmp.EMahnung, EigentümerTmp.Mieter_Beruecksichtigen, iif(Zahlungsarten.Id Is Null, 6, Zahlungsarten.Id), iif(Zahlungsweisen.Id Is Null, 1, Zahlungsweisen.Id), iif(EigentümerTmp.EZahlungsmonat Is Null, 0, EigentümerTmp.EZahlungsmonat), iif(EigentümerTmp.EZahlungstag Is Null, 0, EigentümerTmp.EZahlungstag), EigentümerTmp.IstGelöscht, EigentümerTmp.eID, EigentümerTmp.bkID " +
                            "FROM((EigentümerTmp INNER JOIN Wohnungen ON EigentümerTmp.WngID = Wohnungen.StringId) LEFT JOIN Zahlungsweisen ON EigentümerTmp.EZahlungsweise = Zahlungsweisen.Bezeichnung) LEFT JOIN Zahlungsarten ON EigentümerTmp.EZahlungsart = Zahlungsarten.Bezeichnung";
            // EigentümerTmp has IstGelöscht because Update004 added the column to Eigentümer
            // before the copy. As with tenants, owners of apartments that were not migrated are
            // dropped by the INNER JOIN.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        /// <summary>
        /// Accounts without a building are inserted first and sorted by number, so they get the
        /// lowest identity Ids. A set Oberkonto marks the row as a sub-account. Key, VAT type and
        /// tax category are LEFT JOINs, so an unresolved reference leaves the field null instead of
        /// dropping the account.
        /// </summary>
        private static void FillUmlagekonten(DbDefinition def)
        {
            // First unit defined acounts
            string sql = "INSERT INTO Umlagekonten (UmlageschlüsselId1, UmlageschlüsselId2, MwstTypId, SteuerkategorieId, IstUnterkonto, Nummer, Bezeichnung, Standardbuchungstext, Umlagefähig, UmlageProzent, Umlageprozent1, Umlageprozent2, IstRücklage, IstNebenkosten, IstHaushaltsnaheDienstleistungen, IstWegEinnahme, SaldoVorjahr, WPAktJahr, WPVorjahr, StringId ) " +
                        "SELECT Umlageschlüssel.Id, Umlageschlüssel_1.Id, MwstTypen.Id, Steuerkategorien.Id, iif(UmlagekontenTmp.Oberkonto Is Null, false, true), UmlagekontenTmp.UnrExtern, UmlagekontenTmp.Kontenbezeichnung, UmlagekontenTmp.Standardbuchungstext, UmlagekontenTmp.Umlagefähig, iif(UmlagekontenTmp.UmlageProzent Is Null, 0, UmlagekontenTmp.UmlageProzent), iif(UmlagekontenTmp.UmlageschlüsselProzent1 Is Null, 0, UmlagekontenTmp.UmlageschlüsselProzent1), iif(UmlagekontenTmp.UmlageschlüsselProzent2 Is Null, 0, UmlagekontenTmp.UmlageschlüsselProzent2), UmlagekontenTmp.RücklageZwo, UmlagekontenTmp.ZeitraumNK, UmlagekontenTmp.HDL_KZ, UmlagekontenTmp.WEGEinnahme, iif(UmlagekontenTmp.SaldoVorjahr Is Null, 0, UmlagekontenTmp.SaldoVorjahr), iif(UmlagekontenTmp.WPAktJahr Is Null, 0, UmlagekontenTmp.WPAktJahr), iif(UmlagekontenTmp.WPVorjahr Is Null, 0, UmlagekontenTmp.WPVorjahr), UmlagekontenTmp.ukID " +
                        "FROM (((UmlagekontenTmp LEFT JOIN Umlageschlüssel ON UmlagekontenTmp.Umlageschlüssel1 = Umlageschlüssel.StringId) LEFT JOIN Umlageschlüssel AS Umlageschlüssel_1 ON UmlagekontenTmp.Umlageschlüssel2 = Umlageschlüssel_1.StringId) LEFT JOIN MwstTypen ON UmlagekontenTmp.MwStTyp = MwstTypen.StringId) LEFT JOIN Steuerkategorien ON UmlagekontenTmp.SteuerKat = Steuerkategorien.StringId " +
                        "WHERE UmlagekontenTmp.GebID Is Null ORDER BY UmlagekontenTmp.UnrExtern";
            // GebäudeId is not in the column list, so these accounts get null there. The ORDER BY
            // on UnrExtern fixes their identity order.
            def.Database.Execute(sql, System.Data.CommandType.Text);

            // Now building accounts
            sql = "INSERT INTO Umlagekonten ( GebäudeId, UmlageschlüsselId1, UmlageschlüsselId2, MwstTypId, SteuerkategorieId, IstUnterkonto, Nummer, Bezeichnung, Standardbuchungstext, Umlagefähig, UmlageProzent, Umlageprozent1, Umlageprozent2, IstRücklage, IstNebenkosten, IstHaushaltsnaheDienstleistungen, IstWegEinnahme, SaldoVorjahr, WPAktJahr, WPVorjahr, StringId ) " +
                        "SELECT Gebäuden.Id, Umlageschlüssel.Id, Umlageschlüssel_1.Id, MwstTypen.Id, Steuerkategorien.Id, iif(UmlagekontenTmp.Oberkonto Is Null, false, true), UmlagekontenTmp.UnrExtern, UmlagekontenTmp.Kontenbezeichnung, UmlagekontenTmp.Standardbuchungstext, UmlagekontenTmp.Umlagefähig, iif(UmlagekontenTmp.UmlageProzent Is Null, 0, UmlagekontenTmp.UmlageProzent), iif(UmlagekontenTmp.UmlageschlüsselProzent1 Is Null, 0, UmlagekontenTmp.UmlageschlüsselProzent1), iif(UmlagekontenTmp.UmlageschlüsselProzent2 Is Null, 0, UmlagekontenTmp.UmlageschlüsselProzent2), UmlagekontenTmp.RücklageZwo, UmlagekontenTmp.ZeitraumNK, UmlagekontenTmp.HDL_KZ, UmlagekontenTmp.WEGEinnahme, iif(UmlagekontenTmp.SaldoVorjahr Is Null, 0, UmlagekontenTmp.SaldoVorjahr), iif(UmlagekontenTmp.WPAktJahr Is Null, 0, UmlagekontenTmp.WPAktJahr), iif(UmlagekontenTmp.WPVorjahr Is Null, 0, UmlagekontenTmp.WPVorjahr), UmlagekontenTmp.ukID " +
                        "FROM ((((UmlagekontenTmp INNER JOIN Gebäuden ON UmlagekontenTmp.GebID = Gebäuden.StringId) LEFT JOIN Umlageschlüssel ON UmlagekontenTmp.Umlageschlüssel1 = Umlageschlüssel.StringId) LEFT JOIN Umlageschlüssel AS Umlageschlüssel_1 ON UmlagekontenTmp.Umlageschlüssel2 = Umlageschlüssel_1.StringId) LEFT JOIN MwstTypen ON UmlagekontenTmp.MwStTyp = MwstTypen.StringId) LEFT JOIN Steuerkategorien ON UmlagekontenTmp.SteuerKat = Steuerkategorien.StringId " +
                        "ORDER BY Gebäuden.Id, UmlagekontenTmp.UnrExtern";
            // Accounts of a building that was not migrated are dropped by the INNER JOIN. The rest
            // are inserted grouped by new building Id and then by number.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillAdressen(DbDefinition def)
        {
            // Copies every old address with no filter. An unresolved salutation leaves AnredeId
            // null. The data-protection columns come from the fields added by
            // AdresseCreateNewFields.
            string sql = "INSERT INTO Adressen ( AnredeId, AnredeFrei, BriefanredeFrei, FreieAnredenBearbeiten, Firma, Vorname, Nachname, Strasse1, PLZ1, Ort1, Telefon1, TelefonGeschäftlich1, Mobil1, Telefax1, Email1, EmailGeschäftlich1, Web1, Strasse2, PLZ2, Ort2, Telefon2, TelefonGeschäftlich2, Mobil2, Telefax2, Email2, EmailGeschäftlich2, Web2, EinwilligungGedrucktAm, EinwilligungUnterschriebenAm, VerschwiegenheitGedrucktAm, VerschwiegenheitUnterschriebenAm, AuskunftErteiltAm, Einschränkungen, IstLieferant, Notiz, StringId ) " +
                         "SELECT Anreden.Id, AdressenTmp.AnredeFrei, AdressenTmp.BriefanredeFrei, AdressenTmp.UseFreieAnreden, AdressenTmp.Firma, AdressenTmp.Vorname, AdressenTmp.Name, AdressenTmp.Strasse1, AdressenTmp.PLZ1, AdressenTmp.Ort1, AdressenTmp.Telefon1, AdressenTmp.Telefon1geschaeftlich, AdressenTmp.Mobilfunk1, AdressenTmp.Telefax1, AdressenTmp.Email1, AdressenTmp.EMail1geschaeftlich, AdressenTmp.Web1, AdressenTmp.Strasse2, AdressenTmp.PLZ2, AdressenTmp.Ort2, AdressenTmp.Telefon2, AdressenTmp.Telefon2geschaeftlich, AdressenTmp.Mobilfunk2, AdressenTmp.Telefax2, AdressenTmp.Email2, AdressenTmp.EMail2geschaeftlich, AdressenTmp.Web2, EinwilligungGedrucktAm, EinwilligungUnterschriebenAm, VerschwiegenheitGedrucktAm, VerschwiegenheitUnterschriebenAm, AuskunftErteiltAm, Einschränkungen, IstLieferant, AdressenTmp.Notiz, AdressenTmp.AdrID " +
                         "FROM AdressenTmp LEFT JOIN Anreden ON AdressenTmp.salID = Anreden.StringId";
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillBankkonten(DbDefinition def)
        {
            // Bank accounts owned by an address are copied only when at least one of the listed
            // text fields is non-empty. Jet treats null <> '' as not true, so an account whose
            // fields are all null or empty is skipped. AltId keeps the old numeric Id for
            // FillGebäudekonten.
            string sql = "INSERT INTO Bankkonten ( AdresseId, Blz, Kontonummer, Bic, Iban, Institut, Kontoinhaber, onlinebanking, Benutzerkennung, Saldo, GläubigerId, SepacoreTyp, Sammelimport, IstVerwalterBankkonto, StringId, AltId ) " +
                         "SELECT Adressen.Id, BankkontenTmp.bkBLZ, BankkontenTmp.bkKonto, BankkontenTmp.Bic, BankkontenTmp.Iban, BankkontenTmp.bkBank, BankkontenTmp.bkInhaber, BankkontenTmp.onlinebanking, BankkontenTmp.onlinebankingid, BankkontenTmp.bkSaldo, BankkontenTmp.CreditorId, BankkontenTmp.SepacoreTyp, BankkontenTmp.Sammelimport, BankkontenTmp.IstVerwalterBankkonto, BankkontenTmp.bkID, BankkontenTmp.Id " +
                         "FROM BankkontenTmp INNER JOIN Adressen ON BankkontenTmp.bkParentID = Adressen.StringId " +
                         "WHERE bkBLZ <> ''  OR bkBank <> ''  OR bkKonto <> ''  OR bkInhaber <> ''  OR Bic <> ''  OR Iban <> ''";
            // For example, an account whose only filled field is Iban passes the filter. One whose
            // fields are all null or '' is left out, and tenants that pointed to it keep a null
            // BankkontoId.
            def.Database.Execute(sql, System.Data.CommandType.Text);

            // Bank accounts owned by a building are copied without an address, and without the
            // non-empty filter.
            sql = "INSERT INTO Bankkonten (Blz, Kontonummer, Bic, Iban, Institut, Kontoinhaber, onlinebanking, Benutzerkennung, Saldo, GläubigerId, SepacoreTyp, Sammelimport, IstVerwalterBankkonto, StringId, AltId ) " +
                "SELECT BankkontenTmp.bkBLZ, BankkontenTmp.bkKonto, BankkontenTmp.Bic, BankkontenTmp.Iban, BankkontenTmp.bkBank, BankkontenTmp.bkInhaber, BankkontenTmp.onlinebanking, BankkontenTmp.onlinebankingid, BankkontenTmp.bkSaldo, BankkontenTmp.CreditorId, BankkontenTmp.SepacoreTyp, BankkontenTmp.Sammelimport, BankkontenTmp.IstVerwalterBankkonto, BankkontenTmp.bkID, BankkontenTmp.Id " +
                "FROM (BankkontenTmp INNER JOIN Gebäude ON BankkontenTmp.bkParentID = Gebäude.GebID)";
            // The join uses the old Gebäude table, which still exists at this point. Its GebID
            // holds the same value that FillGebäuden copied into Gebäuden.StringId.
            def.Database.Execute(sql, System.Data.CommandType.Text);

            // Bank accounts with no owner at all are copied as well.
            sql = "INSERT INTO Bankkonten (Blz, Kontonummer, Bic, Iban, Institut, Kontoinhaber, onlinebanking, Benutzerkennung, Saldo, GläubigerId, SepacoreTyp, Sammelimport, IstVerwalterBankkonto, StringId, AltId ) " +
                "SELECT BankkontenTmp.bkBLZ, BankkontenTmp.bkKonto, BankkontenTmp.Bic, BankkontenTmp.Iban, BankkontenTmp.bkBank, BankkontenTmp.bkInhaber, BankkontenTmp.onlinebanking, BankkontenTmp.onlinebankingid, BankkontenTmp.bkSaldo, BankkontenTmp.CreditorId, BankkontenTmp.SepacoreTyp, BankkontenTmp.Sammelimport, BankkontenTmp.IstVerwalterBankkonto, BankkontenTmp.bkID, BankkontenTmp.Id " +
                "FROM BankkontenTmp WHERE bkParentID is NULL";
            // An account whose bkParentID matches neither an address nor an old building is not
            // copied by any of the three inserts.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void UpdateBankkontenId(Database db)
        {
            // Resolves the old bank-account key to the new identity Id. Tenants and owners whose
            // account was not copied keep a null BankkontoId.
            string sql = "UPDATE Mieter INNER JOIN Bankkonten ON Mieter.BankkontoStringId = Bankkonten.StringId SET Mieter.BankkontoId = [Bankkonten].[Id]";
            // Jet accepts UPDATE with an INNER JOIN. Each tenant takes the Id of the Bankkonten
            // row whose StringId equals its BankkontoStringId.
            db.Execute(sql, System.Data.CommandType.Text);

            sql = "UPDATE Eigentümer INNER JOIN Bankkonten ON Eigentümer.BankkontoStringId = Bankkonten.StringId SET Eigentümer.BankkontoId = [Bankkonten].[Id]";
            // Owners are resolved the same way from Eigentümer.BankkontoStringId.
            db.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillMieterAdressen(Database db)
        {
            // Grouping removes duplicate tenant and address pairs, which the UNIQUE index would
            // reject. ORDER BY min(alID) inserts the pairs in their old list order, so identity
            // Ids follow that order.
            string sql = "INSERT INTO MieterAdressen ( MieterId, AdresseId ) " +
                        "SELECT Mieter.Id, Adressen.Id FROM(Mieter INNER JOIN ANRList ON Mieter.StringId = ANRList.mID) INNER JOIN Adressen ON ANRList.AdrID = Adressen.StringId GROUP BY Mieter.Id, Adressen.Id ORDER BY min(alID)";
            // For example, tenant T linked to address A under alID 7 and 12 yields one pair, which
            // is sorted among the others by 7.
            db.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillEigentümerAdressen(Database db)
        {
            // DISTINCT removes duplicate pairs because of the UNIQUE (EigentümerId, AdresseId)
            // index. Unlike FillMieterAdressen, the old order is not kept.
            string sql = "INSERT INTO EigentümerAdressen ( EigentümerId, AdresseId ) " +
                         "SELECT DISTINCT Eigentümer.Id, Adressen.Id " +
                         "FROM (Eigentümer INNER JOIN ANRList ON Eigentümer.StringId = ANRList.eID) INNER JOIN Adressen ON ANRList.AdrID = Adressen.StringId ";
            db.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillGebäudekonten(DbDefinition def)
        {
            // Joined through the AltId columns of Bankkonten and Gebäuden. A building account
            // whose bank account was skipped in FillBankkonten is not copied.
            string sql = "INSERT INTO Gebäudekonten ( GebäudeId, BankkontoId, Bezeichnung, Typ, IstHauptkonto, AltId ) " +
                         "SELECT Gebäuden.Id, Bankkonten.Id, Gebaudekonten.Bezeichnung, Gebaudekonten.Typ, Gebaudekonten.Hauptkonto, Gebaudekonten.Id " +
                         "FROM (Gebaudekonten INNER JOIN Bankkonten ON Gebaudekonten.BankkontoId = Bankkonten.AltId) INNER JOIN Gebäuden ON Gebaudekonten.GebaudeId = Gebäuden.AltId";
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillKautionen(DbDefinition def)
        {
            // betrag, mieter, datum, bemerkung
            string sql = "INSERT INTO Kautionen ( Betrag, MieterId, Datum, Bemerkung ) SELECT Kautionsdaten.kauBetrag, Mieter.Id, Kautionsdaten.kauDatum, Kautionsdaten.kauBemerkung FROM Kautionsdaten INNER JOIN Mieter ON Kautionsdaten.mID = Mieter.StringId WHERE Kautionsdaten.kauBetrag Is Not Null AND kauDatum is Not Null";
            // Deposits need both an amount and a date because Betrag and Datum are NOT NULL.
            // Deposits of tenants that were not migrated are dropped by the INNER JOIN.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillMieterhöhungen(DbDefinition def)
        {
            // Mieter, MieteAlt, MieteNeu, DatumAb, Zustimmungsdatum, DatumSchreiben, Beschreibung
            string sql = "INSERT INTO Mieterhöhungen ( MieterId, MieteAlt, MieteNeu, DatumAb, Zustimmungsdatum, DatumSchreiben, Beschreibung ) " +
                        "SELECT Mieter.Id, iif(Mieterhöhungsreport.MieteAlt Is Null, 0, Mieterhöhungsreport.MieteAlt), iif(Mieterhöhungsreport.MieteNeu Is Null, 0, Mieterhöhungsreport.MieteNeu), " +
                        " iif(Mieterhöhungsreport.Erhöhungsdatum is Null, #2000-01-01#, Mieterhöhungsreport.Erhöhungsdatum), iif(Mieterhöhungsreport.Zustimmungsdatum is Null,  #2000-01-01#, Mieterhöhungsreport.Zustimmungsdatum), iif(Mieterhöhungsreport.DatumSchreiben is Null,  #2000-01-01#, Mieterhöhungsreport.DatumSchreiben), Mieterhöhungsreport.Mieterhöhungstext " +
                        "FROM Mieterhöhungsreport INNER JOIN Mieter ON Mieterhöhungsreport.mID = Mieter.StringId";
            // Null rents become 0 and null dates become 2000-01-01, because every one of these
            // columns is NOT NULL. Increases of tenants that were not migrated are dropped.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillBuchungen(DbDefinition def)
        {
            // Gebaude, Mieter, Eigentümer, Umlagekonten, Bankkonten, Buchungsdatum, Erfassungsdatum, Betrag, Gesamtbetrag, Menge, Buchungstext, Buchungstyp, Einnahmeart, Beleg, IstForderung, HndType, HndValue, StringId, StornoStringId

            // Insert of all valid bookings
            string sql = "INSERT INTO Buchungen ( GebäudeId, MieterId, EigentümerId, UmlagekontoId, BankkontoId, GebäudekontoId, Buchungsdatum, Erfassungsdatum, Betrag, Gesamtbetrag, " +
                        " Menge, Buchungstext, Buchungstyp, Einnahmeart, Beleg, IstForderung, HndType, HndValue, StringId, StornoStringId )" +
                        " SELECT Gebäuden.Id, Mieter.Id, Eigentümer.Id, Umlagekonten.Id, Bankkonten.Id, Gebäudekonten.ID, BuchungenTmp.buBuchdatum, BuchungenTmp.buErfassungsdatum, BuchungenTmp.buBetrag, BuchungenTmp.buGesamtBetrag, BuchungenTmp.buEinheiten, " +
                        " BuchungenTmp.buText, iif(BuchungenTmp.buTyp is null, 0, BuchungenTmp.buTyp), BuchungenTmp.buEinnahmeart, BuchungenTmp.buBeleg, iif(BuchungenTmp.buArt = 0, true, false), BuchungenTmp.buHNDtype, BuchungenTmp.buHNDvalue, BuchungenTmp.buID, BuchungenTmp.buStornoID " +
                        " FROM (((((BuchungenTmp INNER JOIN Gebäuden ON BuchungenTmp.gebID = Gebäuden.StringId) " +
                        " LEFT JOIN Mieter ON BuchungenTmp.buKonto = Mieter.StringId) " +
                        " LEFT JOIN Eigentümer ON BuchungenTmp.buKonto = Eigentümer.StringId) " +
                        " LEFT JOIN Umlagekonten ON BuchungenTmp.buKonto = Umlagekonten.StringId) " +
                        " LEFT JOIN Bankkonten ON BuchungenTmp.buBank = Bankkonten.StringId) " +
                        " LEFT JOIN Gebäudekonten ON BuchungenTmp.GebaudekontoId = Gebäudekonten.AltId" +
                        " WHERE (((BuchungenTmp.buBetrag) Is Not Null) AND ((BuchungenTmp.buBuchdatum) Is Not Null) AND ((BuchungenTmp.buErfassungsdatum) Is Not Null))";
            // buKonto is matched against tenants, owners and accounts at once, and only the table
            // that holds that StringId yields a non-null id. IstForderung is true only where buArt
            // equals 0: a null buArt makes the comparison not true, so iif takes false. A null
            // buTyp becomes 0.
            def.Database.Execute(sql, System.Data.CommandType.Text);

            // Update of the StornoId fields
            sql = "UPDATE Buchungen INNER JOIN Buchungen AS Buchungen_1 ON Buchungen.StornoStringId = Buchungen_1.StringId SET Buchungen.StornoId = [Buchungen_1].[Id]";
            // For example, booking B has a StornoStringId equal to the old buID of booking A. The
            // self-join finds A by StringId and writes A's new Id into B.StornoId.
            def.Database.Execute(sql, System.Data.CommandType.Text);

            // Delete all invalid Stroni bookings
            sql = "DELETE FROM Buchungen WHERE(((Buchungen.StornoStringId)Is Not Null) AND((Buchungen.StornoId)Is Null))";
            // A booking whose partner was not migrated, for example because the partner had no
            // booking date, keeps a StornoStringId but no StornoId, and is removed here.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillOffenePosten(DbDefinition def)
        {
            // Gebaeude, Mieter, Eigentümer, Gebäudekonto, Betrag, Monat, Einnahmeart, FälligAm, Mahnstufe, Mahndatum, LastMahndatum, ImZahlungsverkehrSelektiert
            string sql = "INSERT INTO OffenePosten ( GebäudeId, MieterId, EigentümerId, GebäudekontoId, Betrag, Monat, Einnahmeart, FälligAm, Mahnstufe, Mahndatum, LastMahndatum, ImZahlungsverkehrSelektiert ) " +
                        " SELECT Gebäuden.Id, Mieter.Id, Eigentümer.Id, Gebäudekonten.Id, OffenePostenTmp.opBetrag, OffenePostenTmp.opMonat, OffenePostenTmp.opArt, iif(OffenePostenTmp.opFälligdatum Is Null, #2000-01-01#, OffenePostenTmp.opFälligdatum), iif(OffenePostenTmp.opMahnstufe Is Null, 0, OffenePostenTmp.opMahnstufe), iif(OffenePostenTmp.opMahndatum Is Null, #2000-01-01#, OffenePostenTmp.opMahndatum), iif(OffenePostenTmp.opLastMahndatum Is Null, #2000-01-01#, OffenePostenTmp.opLastMahndatum), OffenePostenTmp.opZV " +
                        " FROM (((OffenePostenTmp INNER JOIN Gebäuden ON OffenePostenTmp.GebID = Gebäuden.StringId) " +
                        " LEFT JOIN Mieter ON OffenePostenTmp.opKonto = Mieter.StringId) " +
                        " LEFT JOIN Eigentümer ON OffenePostenTmp.opKonto = Eigentümer.StringId) " +
                        " LEFT JOIN Gebäudekonten ON OffenePostenTmp.GebaudekontoId = Gebäudekonten.AltId WHERE OffenePostenTmp.opBetrag Is Not Null";
            // Open items need an amount because Betrag is NOT NULL. A null Mahnstufe becomes 0,
            // and null due or dunning dates become 2000-01-01. opKonto is resolved against tenants
            // and owners alike.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillRechnungen(DbDefinition def)
        {
            // Gebaeude, Umlagekonten, ImZahlungsverkehrSelektiert, Betrag, Empfänger, Verwendungszweck1, Verwendungszweck2, Institut, Blz, Kontonummer, Bic, Iban, FälligAm, Buchungstext, Menge, Lieferant, Beleg, HndType, HndValue
            string sql = "INSERT INTO Rechnungen ( GebäudeId, UmlagekontoId, ImZahlungsverkehrSelektiert, Betrag, Empfänger, Verwendungszweck1, Verwendungszweck2, Institut, Blz, Kontonummer, Bic, Iban, FälligAm, Buchungstext, Menge, Lieferant, Beleg, HNDtype, HNDvalue ) " +
                        "SELECT Gebäuden.Id, Umlagekonten.Id, RechnungenTmp.rgZV, RechnungenTmp.rgBetrag, RechnungenTmp.rgEmpfänger, RechnungenTmp.rgVerwendungszweck1, RechnungenTmp.rgVerwendungszweck2, RechnungenTmp.rgBank, RechnungenTmp.rgBLZ, RechnungenTmp.rgKontoNr, RechnungenTmp.rgBic, RechnungenTmp.rgIban, iif(RechnungenTmp.rgFällig Is Null, #2000-01-01#, RechnungenTmp.rgFällig), RechnungenTmp.rgBuchungstext, iif(RechnungenTmp.rgMenge Is Null, 0, RechnungenTmp.rgMenge), RechnungenTmp.rgLieferant, RechnungenTmp.rgBeleg, iif(RechnungenTmp.HNDtype Is Null, 0, RechnungenTmp.HNDtype), RechnungenTmp.HNDvalue FROM (RechnungenTmp INNER JOIN Gebäuden ON RechnungenTmp.GebID = Gebäuden.StringId) LEFT JOIN Umlagekonten ON RechnungenTmp.rgUmlagekonto = Umlagekonten.StringId";
            // Invoices of buildings that were not migrated are dropped. An unresolved
            // rgUmlagekonto leaves UmlagekontoId null, and a null Menge or HNDtype becomes 0.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillReports(DbDefinition def)
        {
            // Bezeichnung, LastReportfile, Typ, ReportGruppe, IstSerienbrief, Beschreibung, Serienbrieftyp, IstWinword
            string sql = "INSERT INTO Reports ( Bezeichnung, LastReportfile, Typ, ReportGruppe, IstSerienbrief, Beschreibung, Serienbrieftyp, IstWinword ) " +
                         "SELECT ReportsTmp.ReportBez, ReportsTmp.ReportFile, ReportsTmp.ReportTyp, ReportsTmp.ReportGruppe, ReportsTmp.Serienbriefliste, ReportsTmp.ReportBeschreibung, ReportsTmp.Serienbrieftyp, ReportsTmp.WordFlg " +
                         "FROM ReportsTmp WHERE ReportsTmp.ReportBez Is Not Null and ReportsTmp.Serienbrieftyp is Not Null and ReportsTmp.ReportTyp is Not Null";
            // ReportBez, Serienbrieftyp and ReportTyp must be set because Bezeichnung,
            // SerienbriefTyp and Typ are NOT NULL. ReportFile is stored in LastReportfile for
            // UpdateReports.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillReportFiles(DbDefinition def)
        {
            // Files are linked to reports by name, so a file whose report was skipped in
            // FillReports is lost.
            string sql = "INSERT INTO ReportFiles ( Bezeichnung, ReportId, IstSystemReport ) SELECT ReportFilesTmp.ReportFile, Reports.Id, ReportFilesTmp.SystemReport FROM ReportFilesTmp INNER JOIN Reports ON ReportFilesTmp.Report = Reports.Bezeichnung ";
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void UpdateReports(DbDefinition def)
        {
            // Reports whose last file name matches no ReportFiles row keep a null
            // LastReportfileId. The name column itself is dropped in DeleteFields.
            string sql = "UPDATE Reports INNER JOIN ReportFiles ON Reports.LastReportfile = ReportFiles.Bezeichnung SET Reports.LastReportfileId = [ReportFiles].[Id]";
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillSepaMandate(DbDefinition def)
        {
            // BankkontoId, Referenznummer, Status, PrenotificationTime, Strasse, Plz, Ort, Kontoinhaber, Iban, Bic,
            // GläubigerId, GläubigerName, GläubigerStrasse, GläubigerPlz, GläubigerOrt, Von, Bis, FirstUsageDate,
            // LastUsageDate, SignatureDate, PrintDate, IstMigriert, Kommentar
            string sql = "INSERT INTO SepaMandate ( BankkontoId, Referenznummer, Status, PrenotificationTime, Strasse, Plz, Ort, " +
                         " Kontoinhaber, Iban, Bic, GläubigerId, GläubigerName, GläubigerStrasse, GläubigerPlz, GläubigerOrt, " +
                         " Von, Bis, FirstUsageDate, LastUsageDate, SignatureDate, PrintDate, IstMigriert, Kommentar ) " +
                         " SELECT Bankkonten.Id, SepaMandates.ReferenceNumber, iif(SepaMandates.State is Null, 0, SepaMandates.State), iif(SepaMandates.PrenotificationTime is Null, 0, SepaMandates.PrenotificationTime), SepaMandates.AccountHolderStreet, SepaMandates.AccountHolderZipcode, SepaMandates.AccountHolderCity, " +
                         " SepaMandates.AccountHolder, SepaMandates.Iban, SepaMandates.Bic, SepaMandates.CreditorId, SepaMandates.CreditorName, SepaMandates.CreditorStreet, SepaMandates.CreditorZipcode, SepaMandates.CreditorCity, " +
                         " SepaMandates.ValidFromDate, SepaMandates.ValidToDate, SepaMandates.FirstUsageDate, SepaMandates.LastUsageDate, SepaMandates.SignatureDate, SepaMandates.PrintDate, SepaMandates.IsMigrated, SepaMandates.Comment " +
                         " FROM SepaMandates LEFT JOIN Bankkonten ON SepaMandates.BankId = Bankkonten.StringId";
            // The LEFT JOIN keeps mandates whose BankId matches no migrated bank account, and
            // their BankkontoId is null. A null State or PrenotificationTime becomes 0, because
            // both target columns are NOT NULL.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillInfos(DbDefinition def)
        {
            // Bezeichnung, Typ, StringId
            string sql = "INSERT INTO Infokategorien ( Bezeichnung, Typ, StringId ) SELECT Bezeichnung, Typ, Max(aiID) FROM [Sonstig - Benutzerdefinfo-Felder]  GROUP BY Bezeichnung, Typ";
            // For example, two fields named 'Hinweis' with the same Typ and aiID 3 and 8 become
            // one category with StringId 8. Infos that pointed to 3 then find no category and are
            // dropped by the INNER JOIN below.
            def.Database.Execute(sql, System.Data.CommandType.Text);

            // InfokategorieId, Inhalt, Adressen, Wohnungen, Gebäuden
            sql = "INSERT INTO Infos ( InfokategorieId, Inhalt, AdresseId, WohnungId, GebäudeId ) " +
                  "SELECT Infokategorien.Id, [Sonstig - Benutzerdefinfo].Inhalt, Adressen.Id, Wohnungen.Id, Gebäuden.Id " +
                  "FROM((([Sonstig - Benutzerdefinfo] LEFT JOIN Adressen ON[Sonstig - Benutzerdefinfo].adrID = Adressen.StringId) LEFT JOIN Gebäuden ON[Sonstig - Benutzerdefinfo].gebID = Gebäuden.StringId) LEFT JOIN Wohnungen ON[Sonstig - Benutzerdefinfo].wngID = Wohnungen.StringId) INNER JOIN Infokategorien ON[Sonstig - Benutzerdefinfo].aiID = Infokategorien.StringId " +
                  "WHERE [Sonstig - Benutzerdefinfo].Inhalt is Not Null";
            // Only the category join is INNER. An info row whose address, building and apartment
            // all fail to match is still inserted, with all three keys null.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillDokumente(DbDefinition def)
        {
            // Building
            string sql = "INSERT INTO Dokumente ( GebäudeId, Bezeichnung, Pfad, Kategorie ) SELECT Gebäuden.Id, Documents.DocName, Documents.DocPath, Documents.DocCat FROM Documents INNER JOIN Gebäuden ON Documents.ForeignID = Gebäuden.StringId WHERE(((Documents.DocName) <> '') AND((Documents.DocPath) <> ''))";
            // A comparison of null with '' is not true, so documents with a null name or path are
            // skipped just like empty ones. Each of the three inserts covers one owner kind.
            def.Database.Execute(sql, System.Data.CommandType.Text);

            // Address
            sql = "INSERT INTO Dokumente ( AdresseId, Bezeichnung, Pfad, Kategorie ) SELECT Adressen.Id, Documents.DocName, Documents.DocPath, Documents.DocCat FROM Documents INNER JOIN Adressen ON Documents.ForeignID = Adressen.StringId WHERE(((Documents.DocName) <> '') AND((Documents.DocPath) <> ''))";
            def.Database.Execute(sql, System.Data.CommandType.Text);

            // Property
            sql = "INSERT INTO Dokumente ( WohnungId, Bezeichnung, Pfad, Kategorie) SELECT Wohnungen.Id, Documents.DocName, Documents.DocPath, Documents.DocCat FROM Documents INNER JOIN Wohnungen ON Documents.ForeignID = Wohnungen.StringId WHERE(((Documents.DocName) <> '') AND((Documents.DocPath) <> ''))";
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillPersonenzahlen(DbDefinition def)
        {
            // Mieter, Personen, Ab
            string sql = "INSERT INTO Personenzahlen ( MieterId, Personen, Ab ) SELECT Mieter.Id, iif([Wohnung - Personenzahlen].Personenzahl Is Null, 0 ,[Wohnung - Personenzahlen].Personenzahl), [Wohnung - Personenzahlen].Ab FROM[Wohnung - Personenzahlen] INNER JOIN Mieter ON[Wohnung - Personenzahlen].mID = Mieter.StringId WHERE Ab Is Not Null";
            // Ab is NOT NULL, so entries without a start date are skipped, and a null Personenzahl
            // becomes 0. Counts of tenants that were not migrated are dropped.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillZähler(DbDefinition def)
        {
            // Mieter, Umlagekonten, Bezeichnung, Alt, Neu, Uf, EichfristAblauf
            string sql = "INSERT INTO Zähler ( MieterId, UmlageschlüsselId, Bezeichnung, Alt, Neu, Uf, EichfristAblauf ) SELECT Mieter.Id, Umlageschlüssel.Id, [Wohnung - Verbrauchsdaten].Zähler, iif([Wohnung - Verbrauchsdaten].Alt is null, 0, [Wohnung - Verbrauchsdaten].Alt), iif([Wohnung - Verbrauchsdaten].Neu is null, 0, [Wohnung - Verbrauchsdaten].Neu), iif([Wohnung - Verbrauchsdaten].UF is null, 0, [Wohnung - Verbrauchsdaten].UF), [Wohnung - Verbrauchsdaten].EichfristAblauf FROM([Wohnung - Verbrauchsdaten] INNER JOIN Umlageschlüssel ON [Wohnung - Verbrauchsdaten].usID = Umlageschlüssel.StringId) INNER JOIN Mieter ON[Wohnung - Verbrauchsdaten].mID = Mieter.StringId";
            // A meter needs a migrated key and a migrated tenant. GebäudeId stays null here,
            // because building meters come only from UpdateHelper2019.
            def.Database.Execute(sql, System.Data.CommandType.Text);

            // Uses the same rename as FillUmlageschlüssel.
            sql = "UPDATE Zähler set Bezeichnung = 'Wärmezähler' WHERE Bezeichnung = 'Warmwasserwärmemengenzähler'";
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillWohnungskosten(DbDefinition def)
        {
            // Wohnung, Gebäudekonto, Kostentypen, Reportfile, Betrag, GültigAb, Mieterhöhungstext, DatumSchreiben, DatumZustimmung
            string sql = "INSERT INTO Wohnungskosten ( WohnungId, GebäudekontoId, KostentypId, ReportfileId, Betrag, GültigAb, Mieterhöhungstext, DatumSchreiben, DatumZustimmung ) " +
                         " SELECT Wohnungen.Id, Gebäudekonten.Id, Kostentypen.Id, ReportFiles.Id, iif(WohnungskostenTmp.wkBetrag is null, 0, WohnungskostenTmp.wkBetrag), WohnungskostenTmp.wkDatumAb, WohnungskostenTmp.wkMieterhöhungsparameter, WohnungskostenTmp.wkDatumSchreiben, WohnungskostenTmp.wkDatumZustimmung " +
                         " FROM (((WohnungskostenTmp INNER JOIN Wohnungen ON WohnungskostenTmp.WngID = Wohnungen.StringId) " +
                         " INNER JOIN Kostentypen ON WohnungskostenTmp.wkTyp = Kostentypen.Id) " +
                         " LEFT JOIN Gebäudekonten ON WohnungskostenTmp.GebaudekontoId = Gebäudekonten.AltId)" +
                         " LEFT JOIN ReportFiles ON WohnungskostenTmp.wkMieterhöhungsreport = ReportFiles.Bezeichnung";
            // A null wkBetrag becomes 0. wkMieterhöhungsreport is matched by name to
            // ReportFiles.Bezeichnung, so a report name without a migrated file leaves
            // ReportfileId null.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillWohnungsverbräuche(DbDefinition def)
        {
            // Wohnung, Umlageschlüssel, sum(Verbrauch)
            string sql = "INSERT INTO Wohnungsverbräuche ( WohnungId, UmlageschlüsselId, Betrag ) " +
                   "SELECT Wohnungen.Id, Umlageschlüssel.Id, Sum([Wohnung - Verbrauchsdaten - Zeitabhängig].Verbrauch) AS SummevonVerbrauch " +
                   "FROM([Wohnung - Verbrauchsdaten - Zeitabhängig] INNER JOIN Umlageschlüssel ON[Wohnung - Verbrauchsdaten - Zeitabhängig].usID = Umlageschlüssel.StringId) INNER JOIN Wohnungen ON[Wohnung - Verbrauchsdaten - Zeitabhängig].wngID = Wohnungen.StringId " +
                   "GROUP BY Wohnungen.Id, Umlageschlüssel.Id " +
                   "HAVING (((Sum([Wohnung - Verbrauchsdaten - Zeitabhängig].Verbrauch)) > 0))";
            // For example, consumption values 12.5 and 7.5 for one apartment and key give one row
            // with Betrag 20. A group that sums to 0 or less gets no row.
            def.Database.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillKontoauszüge(Database db)
        {
            // The statement date is the day after the period end. For example, a DateHigh of
            // 2019-03-31 gives a Datum of 2019-04-01. The total count treats null as 0, so 3
            // unprocessed and a null processed count give 3. StringId keeps the old Id for
            // FillKontoauszugpositionen.
            string sql = "INSERT INTO Kontoauszüge ( StringId, Von, Bis, Datum, AnzahlGesamt, AnzahlGebucht, KontostandAlt, KontostandNeu, Bic, Iban )" +
                        "SELECT Id, DateLow, DateHigh, DateAdd('d', 1, DateHigh), iif(NotProcessed is Null, 0, NotProcessed) + iif(Processed is Null, 0, Processed), iif(Processed is Null, 0, Processed), OldBalance, NewBalance, Bic, Iban FROM Account";
            db.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillKontoauszugpositionen(Database db)
        {
            // Positions are linked to their statement through the old AccountId. A null amount
            // becomes 0.
            string sql = "INSERT INTO Kontoauszugpositionen (KontoauszugId, Buchungsdatum, Zahlungsdatum, Iban, Bic, Inhaber, Betrag, Verwendungszweck, Gebucht, BusinessCode, BusinessText) " +
                        "SELECT Kontoauszüge.Id, AccountStatement.EntryDate, AccountStatement.ValidityDate, AccountStatement.ContraAccount, AccountStatement.Bank, AccountStatement.CustomerName, iif(AccountStatement.Amount Is Null, 0, AccountStatement.Amount), AccountStatement.Purpose, AccountStatement.Processed, AccountStatement.BusinessCode, AccountStatement.BusinessText " +
                        "FROM AccountStatement INNER JOIN Kontoauszüge ON AccountStatement.AccountId = Kontoauszüge.StringId";
            // Positions whose AccountId matches no migrated statement are dropped. Processed is
            // copied into Gebucht as it is.
            db.Execute(sql, System.Data.CommandType.Text);
        }

        private static void FillBuchungsregeln(Database db)
        {
            // BookingAccountId may refer to a tenant, an owner or an allocation account, so all
            // three are LEFT JOINed. Rules without a matching building are dropped.
            string sql = "INSERT INTO Buchungsregeln(GebäudeId, MieterId, EigentümerId, UmlagekontoId, Bezeichnung, Iban, IbanRelevanz, Bic, BicRelevanz, Inhaber, InhaberRelevanz, Betreff, BetreffRelevanz, Betrag, BetragRelevanz) " +
                        "SELECT Gebäuden.Id, Mieter.Id, Eigentümer.Id, Umlagekonten.Id, AccountStatementBookingRules.Description, AccountStatementBookingRules.ContraAccount, AccountStatementBookingRules.ContraAccountRelevance, AccountStatementBookingRules.Bank, AccountStatementBookingRules.BankRelevance, AccountStatementBookingRules.CustomerName, AccountStatementBookingRules.CustomerNameRelevance, AccountStatementBookingRules.Purpose, AccountStatementBookingRules.PurposeRelevance, AccountStatementBookingRules.Amount, AccountStatementBookingRules.AmountRelevance " +
                        "FROM(((AccountStatementBookingRules INNER JOIN Gebäuden ON AccountStatementBookingRules.GebId = Gebäuden.StringId) LEFT JOIN Mieter ON AccountStatementBookingRules.BookingAccountId = Mieter.StringId) LEFT JOIN Eigentümer ON AccountStatementBookingRules.BookingAccountId = Eigentümer.StringId) LEFT JOIN Umlagekonten ON AccountStatementBookingRules.BookingAccountId = Umlagekonten.StringId";
            db.Execute(sql, System.Data.CommandType.Text);
        }

        private static void DropTables(DbDefinition def)
        {
            // Wirtschaftsplan is the marker of the old layout and is dropped last. If the loop
            // fails before the end, the marker stays and a later run still enters this block. Each
            // drop checks for its table, so tables already gone are skipped.
            if (def.TableExists("Wirtschaftsplan"))
            {
                // DropAllRelations removed the relations at the start of stage 0007, so these
                // drops can run in any order, except for the marker at the end.
                def.DropTableIfExists("Abrechnungsdaten");
                def.DropTableIfExists("BLOBs");
                def.DropTableIfExists("Buchungen_BWA");
                def.DropTableIfExists("Buchungen_TAX");
                def.DropTableIfExists("BWA");
                def.DropTableIfExists("Documents");
                def.DropTableIfExists("GrafikDetails");
                def.DropTableIfExists("Grafik");
                def.DropTableIfExists("Heizkostenabrechnung");
                def.DropTableIfExists("HNDabrechnung");
                def.DropTableIfExists("IS24");
                def.DropTableIfExists("ISTAGeraete");
                def.DropTableIfExists("ISTAIC400");
                def.DropTableIfExists("ISTAIC500");
                def.DropTableIfExists("ISTAIC600");
                def.DropTableIfExists("ISTAIC622");
                def.DropTableIfExists("ISTAIC801");
                def.DropTableIfExists("ISTAIC802");
                def.DropTableIfExists("ISTAIC803");
                def.DropTableIfExists("ISTAIC805");
                def.DropTableIfExists("ISTAIC900");
                def.DropTableIfExists("ISTALog");
                def.DropTableIfExists("ISTAVertraege");
                def.DropTableIfExists("LL_HomeBanking");
                def.DropTableIfExists("LL_ISTADetailsRep");
                def.DropTableIfExists("LL_Zahlungsverkehr");
                def.DropTableIfExists("ReportsAutoFieldsVars");
                def.DropTableIfExists("SepaInvalidAccounts");
                def.DropTableIfExists("SepaInvalidAccountsForMandate");
                def.DropTableIfExists("SepaPrenotificationLite");
                def.DropTableIfExists("Syncronize");
                def.DropTableIfExists("TaxTypeDescription");
                def.DropTableIfExists("tmpHeizkosten");
                // From here on, the list removes the Tmp copies and the old source tables that the
                // Fill methods and UpdateHelper2019 read, including UmlageschlüsselTmp.
                def.DropTableIfExists("AdressenTmp");
                def.DropTableIfExists("Account");
                def.DropTableIfExists("AccountStatement");
                def.DropTableIfExists("AccountStatementBookingRules");
                def.DropTableIfExists("BankkontenTmp");
                def.DropTableIfExists("EigentümerTmp");
                // Gebäude is dropped only now, after FillBankkonten and UpdateHelper2019 have read
                // it in the first stage.
                def.DropTableIfExists("Gebäude");
                def.DropTableIfExists("ANRList");
                def.DropTableIfExists("Gebaudekonten");
                def.DropTableIfExists("Kautionsdaten");
                def.DropTableIfExists("Mieterhöhungsreport");
                def.DropTableIfExists("MwSt-Sätze");
                def.DropTableIfExists("BuchungenTmp");
                def.DropTableIfExists("OffenePostenTmp");
                def.DropTableIfExists("R2Report");
                def.DropTableIfExists("RechnungenTmp");
                def.DropTableIfExists("ReportsTmp");
                def.DropTableIfExists("ReportFilesTmp");
                def.DropTableIfExists("SepaMandates");
                def.DropTableIfExists("Serienbrief");
                def.DropTableIfExists("Sonstig - Anrede");
                def.DropTableIfExists("Sonstig - Briefanrede");
                def.DropTableIfExists("Sonstig - Benutzerdefinfo");
                def.DropTableIfExists("Sonstig - Benutzerdefinfo-Felder");
                def.DropTableIfExists("Sonstig - Etage");
                def.DropTableIfExists("Sonstig - Objekttyp");
                def.DropTableIfExists("SteuerkategorienTmp");
                def.DropTableIfExists("UmlagekontenTmp");
                def.DropTableIfExists("UmlageschlüsselTmp");
                def.DropTableIfExists("Wohnung");
                def.DropTableIfExists("Wohnung - Mieter");
                def.DropTableIfExists("Wohnung - Personenzahlen - Mieter");
                def.DropTableIfExists("Wohnung - Personenzahlen");
                def.DropTableIfExists("Wohnung - Verbrauchsdaten");
                def.DropTableIfExists("Wohnung - Verbrauchsdaten - Zeitabhängig");
                def.DropTableIfExists("WohnungskostenTmp");
                def.DropTableIfExists("ISTAAbrDetail");
                def.DropTableIfExists("ISTAAbrechnung");
                def.DropTableIfExists("ISTAIC100");
                def.DropTableIfExists("ISTAKeys");
                def.DropTableIfExists("Buchungen_Intern");

                def.DropTableIfExists("Wirtschaftsplan");
            }
        }

        /// <summary>
        /// Removes the old-key helper columns once all joins and UpdateHelper2019 have used them.
        /// Every drop checks for its column, so columns already gone are skipped.
        /// </summary>
        private static void DeleteFields(DbDefinition def)
        {
            // The relations created in stage 0007 use Id columns, never these helper columns, so
            // dropping the helper columns leaves every relation in place.
            def.DropColumnIfExists("Anreden", "StringId");
            def.DropColumnIfExists("Adressen", "StringId");
            def.DropColumnIfExists("Gebäudekonten", "AltId");
            def.DropColumnIfExists("MwstTypen", "StringId");
            def.DropColumnIfExists("Steuerkategorien", "StringId");
            def.DropColumnIfExists("Etagen", "StringId");
            def.DropColumnIfExists("Objekttypen", "StringId");
            def.DropColumnIfExists("Infos", "StringId");
            def.DropColumnIfExists("Infokategorien", "StringId");
            def.DropColumnIfExists("Umlageschlüssel", "StringId");
            def.DropColumnIfExists("Kontoauszüge", "StringId");
            def.DropColumnIfExists("Mieter", "StringId");
            // BankkontoStringId is no longer needed once UpdateBankkontenId has written
            // BankkontoId.
            def.DropColumnIfExists("Mieter", "BankkontoStringId");
            def.DropColumnIfExists("Eigentümer", "StringId");
            def.DropColumnIfExists("Eigentümer", "BankkontoStringId");
            def.DropColumnIfExists("Bankkonten", "StringId");
            def.DropColumnIfExists("Bankkonten", "AltId");
            def.DropColumnIfExists("Buchungen", "StringId");
            def.DropColumnIfExists("Buchungen", "StornoStringId");
            def.DropColumnIfExists("Umlagekonten", "StringId");
            def.DropColumnIfExists("Wohnungen", "StringId");
            // Gebäuden.StringId and AltId are dropped only here, after FillTables joined on them
            // and UpdateHelper2019 matched buildings by StringId.
            def.DropColumnIfExists("Gebäuden", "StringId");
            def.DropColumnIfExists("Gebäuden", "AltId");
            def.DropColumnIfExists("Reports", "LastReportfile");
        }
    }
}
