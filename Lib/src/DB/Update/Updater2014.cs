/*
 * Brings a database's schema and report catalog forward through a chain of 2014 update steps.
 * Update compares the caller's version string against each step's threshold. For each step it
 * selects, it opens a transaction on the given Database, executes that step's SQL, writes the next
 * version into System.Versionsnummer and commits. A failing step is rolled back and its exception
 * rethrown, so later steps are not attempted and the stored version stays at the last committed
 * step. Two steps are handed to private helpers that add bank-account columns and write the
 * version only when told to.
 */
namespace Lib.DB.Update {
    using System;
    using System.Data;

    /// <summary>
    /// Holds no state; all work goes through the static methods, and the Database instance passed
    /// in carries the connection and the current transaction between the calls.
    /// </summary>
    internal class Updater2014 {

        #region Members

        #endregion

        #region Construction

        #endregion

        #region Methods

        /// <summary>
        /// Steps are tested in ascending order against the unchanged version argument. Because
        /// every threshold is larger than the one before, once one step is selected all later steps
        /// run as well. Example: version "2014.00.0005" skips the first four checks, since ordinal
        /// comparison finds it greater than "2014.00.0001" through "2014.00.0004". It then runs the
        /// SepaFlag step and every step from 0007 to 0014, ending with Versionsnummer
        /// '2014.00.0015'. A version greater than "2014.00.0014" changes nothing.
        /// </summary>
        public static void Update(Database database, string version) {
            // Ordinal string comparison orders versions correctly only because every number has
            // the same fixed-width, zero-padded form. For example, "2014.00.0009" sorts before
            // "2014.00.0010" character by character.
            if (string.Compare(version, "2014.00.0001", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();
                try {
                    // This first step contains only the version stamp, so the stored version
                    // advances from 0001 to 0002 with no schema change.
                    string strSQL = "Update System set Versionsnummer = '2014.00.0002'";
                    database.Execute(strSQL, CommandType.Text);
                    database.Commit();
                }
                catch (Exception exp) {
                    // Rolling back before rethrowing leaves no transaction open on the Database,
                    // and the caller sees the original exception with its stack intact.
                    database.Rollback();
                    throw;
                }
            }

            if (string.Compare(version, "2014.00.0002", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();
                try {
                    // Adds a type-2 report in group 'Auswertungen' whose row links both of its
                    // variable fields on 'WngID'. The matching ReportFiles row below uses the same
                    // name as this row's reportbez and reportfile.
                    string strSQL = @"insert into reports (repid, reportbez, reporttyp, reportfile, ReportQry, ReportGruppe, ReportBeschreibung, ReportAusführbar, ReportVariablenQry, WISO_Hide, Hide_S, Only_S, WordFlg, ReportVariablen1Link, ReportVariablen2Link, Serienbrieftyp, Serienbriefliste) values ('5DF67E7D-CEC6-41DD-9FC7-861710C6F7E1', 'Einzelwirtschaftsplan Gesamt', 2, 'Einzelwirtschaftsplan Gesamt', 'LL_WP_Eigentümer_Details', 'Auswertungen', 'Einzelwirtschaftsplan mit Rucklagekonten ohne Kategorien für die aktuellen Eigentümer eines Gebäudes', 0, 'LL_WP_Eigentümer', 0, 0, 0, 0, 'WngID', 'WngID', 1, 0)";
                    database.Execute(strSQL, CommandType.Text);

                    // Each Reports entry in this class is paired with a ReportFiles entry whose
                    // Report and ReportFile repeat the report's name. The pair is written inside
                    // one transaction, so a failure never leaves one without the other.
                    strSQL = @"insert into reportfiles (repfileid, report, reportfile, hide_s, only_s, SystemReport) values ('C98C3B66-6273-402F-88A2-3C03310C2819', 'Einzelwirtschaftsplan Gesamt', 'Einzelwirtschaftsplan Gesamt', 0, 0, -1)";
                    database.Execute(strSQL, CommandType.Text);

                    // The version is stamped after the content changes and inside the same
                    // transaction, so it is committed or rolled back together with them.
                    strSQL = "Update System set Versionsnummer = '2014.00.0003'";
                    database.Execute(strSQL, CommandType.Text);
                    database.Commit();
                }
                catch (Exception) {
                    database.Rollback();
                    throw;
                }
            }
            // Delegates to a helper that opens its own transaction. Passing true makes it write
            // version 0004 and rethrow on failure, which stops the chain just as an inline step
            // would.
            if (string.Compare(version, "2014.00.0003", StringComparison.Ordinal) <= 0) {
                UpdateTabelleBankkontenBicIban(database, true);
            }
            // Adds Rechnungen columns sized 11 and 34 characters, the same widths the helper above
            // gives Bic and Iban in BankKonten.
            if (string.Compare(version, "2014.00.0004", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();
                try {
                    string strSQL = "alter table [Rechnungen] ADD COLUMN [rgBic] Text(11)";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "alter table [Rechnungen] ADD COLUMN [rgIban] Text(34)";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "Update System set Versionsnummer = '2014.00.0005'";
                    database.Execute(strSQL, CommandType.Text);
                    database.Commit();
                }
                catch (Exception exp) {
                    database.Rollback();
                    throw;
                }
            }
            // The helper stamps '2014.00.0006' and no step has that threshold. A database left at
            // 0006 is therefore picked up by the next check, which tests for 0007 or lower.
            if (string.Compare(version, "2014.00.0005", StringComparison.Ordinal) <= 0) {
                UpdateTabelleBankkontenSepaFlag(database, true);
            }
            #region Update2014.00.0007

            if (string.Compare(version, "2014.00.0007", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();
                try {
                    // Creates a table with an Id column and bank-detail columns plus a Type and a
                    // free-text Hinweistext. The type-2 report inserted next is bound to this
                    // table's data through its ReportQry.
                    string strSQL = "CREATE TABLE [SepaInvalidAccounts] ( Id nvarchar(36) NOT NULL, Bank Text(50), Inhaber Text(50), Blz Text(50), Konto Text(50), Bic Text(50), Iban Text(50), Type Integer, Hinweistext Text )";
                    database.Execute(strSQL, CommandType.Text);

                    // ReportVariablen1Link is inserted as Null while ReportVariablen2Link is an
                    // empty string, and AbfragenOK is -1. Unlike the earlier report, this row
                    // names the file without umlauts in ReportFile.
                    strSQL = "Insert into Reports (repId, ReportBez, ReportTyp, ReportFile, ReportQry, ReportUnterQry, ReportQry1Link, ReportQry2Link, ReportUnterQryFeldBez, ReportUnterQryInhalt, ReportGruppe, ReportBeschreibung, [ReportAusführbar], ReportVariablenQry, WISO_Hide, Hide_S, Only_S, WordFlg, ReportVariablen1Link, ReportVariablen2Link, AbfragenOK, Serienbrieftyp, Serienbriefliste) VALUES ('364DAC7A-B48F-4A02-B206-E581A472352F', 'Unvollständige Bankverbindungen', 2, 'Unvollstandige Bankverbindungen', 'LL_SepaInvalidAccounts', '', '', '', '', '', 'Auswertungen', 'Dieser Bericht wird automatisch für die Unvollständige Bankverbindungen verwendet.', 0, 'LL_AllgemeinVariablen', 0, 0, 0, 0, Null , '', -1, 0, 0)";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Insert into ReportFiles (repFileID, Report, ReportFile, Hide_S, Only_S, SystemReport) VALUES ('7A2A7B99-E9C6-4812-B5B0-672E1A0FCFDD', 'Unvollständige Bankverbindungen', 'Unvollstandige Bankverbindungen', 0, 0, -1)";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Update System set Versionsnummer = '2014.00.0008'";
                    database.Execute(strSQL, CommandType.Text);
                    database.Commit();
                }
                catch (Exception exp) {
                    database.Rollback();
                    throw;
                }
            }

            #endregion
            #region Update2014.00.0008

            // Registers six type-3 entries in group 'Textvorlagen', all bound to 'LL_Serienbrief'
            // with Serienbrieftyp 2. Each is followed by its ReportFiles row, and all twelve
            // inserts commit or roll back as one unit.
            if (string.Compare(version, "2014.00.0008", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();
                try {
                    // ReportAusführbar is -1 for these entries, where the report entries added by
                    // the earlier steps use 0. ReportVariablenQry is Null rather than a query
                    // name.
                    string strSQL = "Insert into Reports (repId, ReportBez, ReportTyp, ReportFile, ReportQry, ReportUnterQry, ReportQry1Link, ReportQry2Link, ReportUnterQryFeldBez, ReportUnterQryInhalt, ReportGruppe, ReportBeschreibung, [ReportAusführbar], ReportVariablenQry, WISO_Hide, Hide_S, Only_S, WordFlg, ReportVariablen1Link, ReportVariablen2Link, AbfragenOK, Serienbrieftyp, Serienbriefliste) VALUES ('01ADDCEA-4E29-498A-8536-037DFADF5FCD', 'Anschreiben Mietminderung widerspruch des Vermieters', 3, 'Anschreiben Mietminderung widerspruch des Vermieters', 'LL_Serienbrief', '', '', '', '', '', 'Textvorlagen', 'Anschreiben Mietminderung widerspruch des Vermieters', -1, Null , 0, 0, 0, 0, Null , '', 0, 2, 0)";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "Insert into ReportFiles (repFileID, Report, ReportFile, Hide_S, Only_S, SystemReport) VALUES ('C5B31EBD-BF5F-49D8-8B7B-F1E8079B6B14', 'Anschreiben Mietminderung widerspruch des Vermieters', 'Anschreiben Mietminderung widerspruch des Vermieters', 0, 0, -1)";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Insert into Reports (repId, ReportBez, ReportTyp, ReportFile, ReportQry, ReportUnterQry, ReportQry1Link, ReportQry2Link, ReportUnterQryFeldBez, ReportUnterQryInhalt, ReportGruppe, ReportBeschreibung, [ReportAusführbar], ReportVariablenQry, WISO_Hide, Hide_S, Only_S, WordFlg, ReportVariablen1Link, ReportVariablen2Link, AbfragenOK, Serienbrieftyp, Serienbriefliste) VALUES ('AE9AD007-41E7-4C22-BECC-9D4F9A428DA0', 'Erste Mietmahnung mit Lastschriftverfahren', 3, 'Erste Mietmahnung mit Lastschriftverfahren', 'LL_Serienbrief', '', '', '', '', '', 'Textvorlagen', 'Erste Mietmahnung mit Lastschriftverfahren', -1, Null , 0, 0, 0, 0, Null , '', 0, 2, 0)";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "Insert into ReportFiles (repFileID, Report, ReportFile, Hide_S, Only_S, SystemReport) VALUES ('91948F5D-9B4D-43AF-BA5F-EF9272158C37', 'Erste Mietmahnung mit Lastschriftverfahren', 'Erste Mietmahnung mit Lastschriftverfahren', 0, 0, -1)";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Insert into Reports (repId, ReportBez, ReportTyp, ReportFile, ReportQry, ReportUnterQry, ReportQry1Link, ReportQry2Link, ReportUnterQryFeldBez, ReportUnterQryInhalt, ReportGruppe, ReportBeschreibung, [ReportAusführbar], ReportVariablenQry, WISO_Hide, Hide_S, Only_S, WordFlg, ReportVariablen1Link, ReportVariablen2Link, AbfragenOK, Serienbrieftyp, Serienbriefliste) VALUES ('8328D6C4-248B-484B-8BF4-CA15855287C1', 'Erste Mietmahnung ohne Lastschriftverfahren', 3, 'Erste Mietmahnung ohne Lastschriftverfahren', 'LL_Serienbrief', '', '', '', '', '', 'Textvorlagen', 'Erste Mietmahnung ohne Lastschriftverfahren', -1, Null , 0, 0, 0, 0, Null , '', 0, 2, 0)";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "Insert into ReportFiles (repFileID, Report, ReportFile, Hide_S, Only_S, SystemReport) VALUES ('FE2E31AC-8ED0-491F-B090-4AF9F0CF0CBE', 'Erste Mietmahnung ohne Lastschriftverfahren', 'Erste Mietmahnung ohne Lastschriftverfahren', 0, 0, -1)";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Insert into Reports (repId, ReportBez, ReportTyp, ReportFile, ReportQry, ReportUnterQry, ReportQry1Link, ReportQry2Link, ReportUnterQryFeldBez, ReportUnterQryInhalt, ReportGruppe, ReportBeschreibung, [ReportAusführbar], ReportVariablenQry, WISO_Hide, Hide_S, Only_S, WordFlg, ReportVariablen1Link, ReportVariablen2Link, AbfragenOK, Serienbrieftyp, Serienbriefliste) VALUES ('089D8C99-1122-4F1C-BCBD-CB2A65141321', 'Zweite Meitmahnung mit Kündigungsandrohung', 3, 'Zweite Meitmahnung mit Kündigungsandrohung', 'LL_Serienbrief', '', '', '', '', '', 'Textvorlagen', 'Zweite Meitmahnung mit Kündigungsandrohung', -1, Null , 0, 0, 0, 0, Null , '', 0, 2, 0)";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "Insert into ReportFiles (repFileID, Report, ReportFile, Hide_S, Only_S, SystemReport) VALUES ('09DF6D4F-DA23-465F-968D-B19EA303D710', 'Zweite Meitmahnung mit Kündigungsandrohung', 'Zweite Meitmahnung mit Kündigungsandrohung', 0, 0, -1)";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Insert into Reports (repId, ReportBez, ReportTyp, ReportFile, ReportQry, ReportUnterQry, ReportQry1Link, ReportQry2Link, ReportUnterQryFeldBez, ReportUnterQryInhalt, ReportGruppe, ReportBeschreibung, [ReportAusführbar], ReportVariablenQry, WISO_Hide, Hide_S, Only_S, WordFlg, ReportVariablen1Link, ReportVariablen2Link, AbfragenOK, Serienbrieftyp, Serienbriefliste) VALUES ('4BFCF29C-E3ED-4C64-A3F9-01D541E98231', 'Fristlose Kündigung wegen ständigen Mietrückstands', 3, 'Fristlose Kündigung wegen ständigen Mietrückstands', 'LL_Serienbrief', '', '', '', '', '', 'Textvorlagen', 'Fristlose Kündigung wegen ständigen Mietrückstands', -1, Null , 0, 0, 0, 0, Null , '', 0, 2, 0)";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "Insert into ReportFiles (repFileID, Report, ReportFile, Hide_S, Only_S, SystemReport) VALUES ('D8561948-E807-4ADB-8A4B-C30DE66C4256', 'Fristlose Kündigung wegen ständigen Mietrückstands', 'Fristlose Kündigung wegen ständigen Mietrückstands', 0, 0, -1)";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Insert into Reports (repId, ReportBez, ReportTyp, ReportFile, ReportQry, ReportUnterQry, ReportQry1Link, ReportQry2Link, ReportUnterQryFeldBez, ReportUnterQryInhalt, ReportGruppe, ReportBeschreibung, [ReportAusführbar], ReportVariablenQry, WISO_Hide, Hide_S, Only_S, WordFlg, ReportVariablen1Link, ReportVariablen2Link, AbfragenOK, Serienbrieftyp, Serienbriefliste) VALUES ('320AC8ED-B034-4E61-98EE-E56BFCB86764', 'Kündigung wegen Verstosses gegen Hausordnung', 3, 'Kündigung wegen Verstosses gegen Hausordnung', 'LL_Serienbrief', '', '', '', '', '', 'Textvorlagen', 'Kündigung wegen Verstosses gegen Hausordnung', -1, Null , 0, 0, 0, 0, Null , '', 0, 2, 0)";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "Insert into ReportFiles (repFileID, Report, ReportFile, Hide_S, Only_S, SystemReport) VALUES ('BA65535C-1144-4B51-9008-427237BD27B9', 'Kündigung wegen Verstosses gegen Hausordnung', 'Kündigung wegen Verstosses gegen Hausordnung', 0, 0, -1)";
                    database.Execute(strSQL, CommandType.Text);

                    // The stamp moves the database to 0009, which the next check selects at once
                    // in the same run.
                    strSQL = "Update System set Versionsnummer = '2014.00.0009'";
                    database.Execute(strSQL, CommandType.Text);
                    database.Commit();
                }
                catch (Exception exp) {
                    database.Rollback();
                    throw;
                }
            }
            #endregion

            #region Update2014.00.0009

            // Deletes four report/file pairs by fixed ID, removing each ReportFiles row before its
            // Reports row. A DELETE whose WHERE matches nothing affects zero rows, so an ID that
            // is already absent does not fail the step.
            if (string.Compare(version, "2014.00.0009", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();
                try {

                    string strSQL = "Delete from ReportFiles where repFileID='d61b3ea7-a1fe-4eb9-a486-2bef59f7936b'";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Delete from Reports where repId='e94fb821-4a1f-4116-bedd-4cd7443f3fab'";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Delete from ReportFiles where repFileID='4378bfad-2de0-408a-8c28-799f5b574aa6'";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Delete from Reports where repId='7e4ace96-2a8a-4157-b606-89816a646de2'";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Delete from ReportFiles where repFileID='090b1dd4-4531-4970-a9d2-847b11d86118'";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Delete from Reports where repId='5cb60990-6f1f-4ac8-a7ab-66f384ff2683'";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Delete from ReportFiles where repFileID='82cbec2f-c62d-4dfa-b6fb-cd9e5c324fe7'";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Delete from Reports where repId='23351330-c8f3-4d5a-af46-aaab359126eb'";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Update System set Versionsnummer = '2014.00.0010'";
                    database.Execute(strSQL, CommandType.Text);
                    database.Commit();
                }
                catch (Exception exp) {
                    database.Rollback();
                    throw;
                }
            }


            #endregion
            #region Update2014.00.0010

            if (string.Compare(version, "2014.00.0010", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();
                try {
                    // Creates the mandate table. ReferenceNumber is NOT NULL UNIQUE, so the
                    // database itself rejects two mandates with the same reference. Column widths
                    // follow the same limits used elsewhere in this class: Iban 34, Bic 11,
                    // CreditorId 18.
                    string strSQL = "CREATE TABLE SepaMandates (Id TEXT(36) NOT NULL,AddressId TEXT(36) WITH COMPRESSION,BankId TEXT(36) WITH COMPRESSION,ReferenceNumber TEXT(35) WITH COMPRESSION NOT NULL UNIQUE,IsMigrated YESNO,PrintDate DATETIME,SignatureDate DATETIME,ValidFromDate DATETIME,ValidToDate DATETIME,State BYTE,PrenotificationTime BYTE,Comment TEXT,AccountHolderStreet TEXT(31) WITH COMPRESSION,AccountHolderZipcode TEXT(10) WITH COMPRESSION,AccountHolderCity TEXT(30) WITH COMPRESSION,AccountHolder TEXT(50) WITH COMPRESSION,Iban TEXT(34) WITH COMPRESSION,Bic TEXT(11) WITH COMPRESSION,CreditorId TEXT(18) WITH COMPRESSION,CreditorName TEXT(50) WITH COMPRESSION,CreditorStreet TEXT(31) WITH COMPRESSION,CreditorZipcode TEXT(10) WITH COMPRESSION,CreditorCity TEXT(30) WITH COMPRESSION,FirstUsageDate DATETIME,LastUsageDate DATETIME);";
                    database.Execute(strSQL, CommandType.Text);

                    // The new column starts empty for existing rows. The UPDATE that follows sets
                    // it to an empty string so that no existing account is left with Null.
                    strSQL = "ALTER TABLE BankKonten ADD COLUMN CreditorId TEXT(18) WITH COMPRESSION";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "UPDATE BankKonten set CreditorId = ''";
                    database.Execute(strSQL, CommandType.Text);

                    // Each new BankKonten period column is added and then filled with 1 for every
                    // existing row, because ADD COLUMN alone leaves existing rows without a value.
                    strSQL = "ALTER TABLE BankKonten ADD COLUMN SubmissionPeriod INTEGER";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "UPDATE BankKonten set SubmissionPeriod = 1";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "ALTER TABLE BankKonten ADD COLUMN PresentationPeriod INTEGER";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "UPDATE BankKonten set PresentationPeriod = 1";
                    database.Execute(strSQL, CommandType.Text);

                    // Adds a single-precision counter column to System and seeds it with 1000 in
                    // the next statement. The value is written as a quoted literal into the
                    // numeric column.
                    strSQL = "ALTER TABLE SYSTEM ADD COLUMN SepaMandateReferenceNumberCounter SINGLE";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "UPDATE System SET SepaMandateReferenceNumberCounter = '1000'";
                    database.Execute(strSQL, CommandType.Text);

                    // Adds a yes/no column to System and sets it to true for the existing row.
                    strSQL = "ALTER TABLE SYSTEM ADD COLUMN ShowServicePack2UpdateInfo YESNO";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "UPDATE System SET ShowServicePack2UpdateInfo = true";
                    database.Execute(strSQL, CommandType.Text);

                    // Registers two reports in group 'SEPA': a type-3 entry bound to
                    // 'LL_SepaMandates' and a type-2 list bound to 'LL_SepaMandatesListe'. Each is
                    // then paired with its ReportFiles row.
                    strSQL = "insert into reports (repid, reportbez, reporttyp, reportfile, ReportQry, ReportGruppe, ReportBeschreibung, ReportAusführbar, WISO_Hide, Hide_S, Only_S, WordFlg, Serienbrieftyp, Serienbriefliste) values ('28AD5339-71AA-487C-8817-67A8DAD066C4', 'SEPA Mandat', 3, 'SEPA Mandat', 'LL_SepaMandates', 'SEPA', 'Dieser Bericht druckt für migrierte SPEA-Mandate ein vorausgefülltes Umstellungsmandat und für nicht-migrierte SEPA-Mandate ein vorausgefülltes Kombimandat.', 0, 0, 0, 0, 0, 0, 0)";
                    database.Execute(strSQL, CommandType.Text);

                    // The description contains \r\n escape sequences. Because this is a regular C#
                    // string literal, they reach the database as real line breaks.
                    strSQL = "insert into reports (repid, reportbez, reporttyp, reportfile, ReportQry, ReportGruppe, ReportBeschreibung, ReportAusführbar, WISO_Hide, Hide_S, Only_S, WordFlg, Serienbrieftyp, Serienbriefliste) values ('C66C3FC7-AD5D-401F-A885-CD2507BB6D60', 'SEPA Mandatsliste', 2, 'SEPA Mandatsliste', 'LL_SepaMandatesListe', 'SEPA', 'Alle SEPA-Mandate werden in einer übersichtlichen Liste ausgedruckt, so daß Sie einen schnellen Überblick über alle gespeicherten SEPA-Mandate haben.\r\n\r\nDieser Bericht kann direkt aus dem Report-Verwalter, oder aber aus dem Menü heraus ausgeführt werden.', 0, 0, 0, 0, 0, 0, 0)";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "insert into reportfiles (repfileid, report, reportfile, hide_s, only_s, SystemReport) values ('24B888E3-24AD-4320-B612-0B0BCD65C4E7', 'SEPA Mandat', 'SEPA Mandat', 0, 0, -1)";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "insert into reportfiles (repfileid, report, reportfile, hide_s, only_s, SystemReport) values ('B7DAB1B5-B208-4FDB-93A1-3806F1737B9B', 'SEPA Mandatsliste', 'SEPA Mandatsliste', 0, 0, -1)";
                    database.Execute(strSQL, CommandType.Text);

                    // Creates a second table keyed by a 36-character Id with two free-text
                    // columns. The type-2 report that follows reads it through
                    // 'LL_SepaInvalidAccountsForMandate'.
                    strSQL = @"CREATE TABLE [SepaInvalidAccountsForMandate] (Id TEXT(36) NOT NULL, Nutzungsverhaeltnis Text, Hinweistext Text)";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Insert into Reports (repId, ReportBez, ReportTyp, ReportFile, ReportQry, ReportUnterQry, ReportQry1Link, ReportQry2Link, ReportUnterQryFeldBez, ReportUnterQryInhalt, ReportGruppe, ReportBeschreibung, [ReportAusführbar], ReportVariablenQry, WISO_Hide, Hide_S, Only_S, WordFlg, ReportVariablen1Link, ReportVariablen2Link, AbfragenOK, Serienbrieftyp, Serienbriefliste) VALUES ('C2C57AB9-A059-4A68-A0EB-1B26834671FD', 'Unvollständige Nutzungsverhältnisse', 2, 'Unvollstandige Nutzungsverhaltnisse', 'LL_SepaInvalidAccountsForMandate', '', '', '', '', '', 'Auswertungen', 'Dieser Bericht wird automatisch für die nicht Migrationsmandatsfähigen Bankverbindungen verwendet.', 0, 'LL_AllgemeinVariablen', 0, 0, 0, 0, Null , '', -1, 0, 0)";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Insert into ReportFiles (repFileID, Report, ReportFile, Hide_S, Only_S, SystemReport) VALUES ('9436DD83-A200-46F3-8BFB-358B1B051BDE', 'Unvollständige Nutzungsverhältnisse', 'Unvollstandige Nutzungsverhaltnisse', 0, 0, -1)";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "UPDATE System SET Versionsnummer = '2014.00.0011'";
                    database.Execute(strSQL, CommandType.Text);

                    database.Commit();
                }
                catch (Exception exp) {
                    database.Rollback();
                    throw;
                }
            }

            #endregion
            #region Update2014.00.0011

            if (string.Compare(version, "2014.00.0011", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();
                try {
                    // Adds two System columns and gives each an explicit starting value: 0 for the
                    // single-precision one and false for the yes/no flag.
                    string strSQL = "ALTER TABLE SYSTEM ADD COLUMN PrenotificationZusatztage SINGLE";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "UPDATE System SET PrenotificationZusatztage = '0'";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "ALTER TABLE SYSTEM ADD COLUMN SEPAZahlungsverkehr YESNO";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "UPDATE System SET SEPAZahlungsverkehr = false";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "UPDATE System SET Versionsnummer = '2014.00.0012'";
                    database.Execute(strSQL, CommandType.Text);

                    database.Commit();
                }
                catch (Exception exp) {
                    database.Rollback();
                    throw;
                }
            }
            #endregion
            #region Update2014.00.0012

            if (string.Compare(version, "2014.00.0012", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();
                try {
                    // Creates a table with account-holder, amount, due-date and creditor columns,
                    // using the same widths as SepaMandates. A type-3 report in group 'SEPA' is
                    // then bound to it.
                    string strSQL = "CREATE TABLE [SepaPrenotificationLite] (Id TEXT(36) NOT NULL, AccountHolder TEXT(50), AccountHolderStreet TEXT(31), AccountHolderZipcode TEXT(10), AccountHolderCity TEXT(30), Amount Double, DauerPN YESNO, Faelligdatum DATETIME, Iban TEXT(34), Bic TEXT(11), Bankname TEXT(50), ReferenceNumber TEXT(35), CreditorId TEXT(18), CreditorName TEXT(50) WITH COMPRESSION, CreditorStreet TEXT(31) WITH COMPRESSION, CreditorZipcode TEXT(10) WITH COMPRESSION, CreditorCity TEXT(30) WITH COMPRESSION);";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL ="Insert into Reports (repid, reportbez, reporttyp, reportfile, ReportQry, ReportGruppe, ReportBeschreibung, ReportAusführbar, WISO_Hide, Hide_S, Only_S, WordFlg, Serienbrieftyp, Serienbriefliste) VALUES ('68DB5723-F92E-4A6B-9828-F888A9A40C16', 'SEPA Prenotification', 3, 'SEPA Prenotification', 'LL_SepaPrenotificationLite', 'SEPA', 'Dieser Bericht druckt SEPA Prenotifikationen.', 0, 0, 0, 0, 0, 0, 0)";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "Insert into ReportFiles (repFileID, Report, ReportFile, Hide_S, Only_S, SystemReport) VALUES ('CE8591AB-CCF5-4CF5-BA63-4BC3F231F840', 'SEPA Prenotification', 'SEPA Prenotification', 0, 0, -1)";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "UPDATE System SET Versionsnummer = '2014.00.0013'";
                    database.Execute(strSQL, CommandType.Text);

                    database.Commit();
                }
                catch (Exception exp) {
                    database.Rollback();
                    throw;
                }
            }

            #endregion
            #region Update2014.00.0013
            if (string.Compare(version, "2014.00.0013", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();
                try {
                    // Replaces four Serienbrief columns with wider ones of 11 and 34 characters.
                    // Each column is dropped and re-added without copying, so values held in these
                    // columns before the step are lost. The drops must precede the adds because
                    // the new columns reuse the same names.
                    string strSQL = "ALTER TABLE Serienbrief DROP COLUMN BLZ1";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "ALTER TABLE Serienbrief DROP COLUMN Kto1";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "ALTER TABLE Serienbrief DROP COLUMN BLZ2";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "ALTER TABLE Serienbrief DROP COLUMN Kto2";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "ALTER TABLE Serienbrief ADD BLZ1 NVARCHAR(11)";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "ALTER TABLE Serienbrief ADD Kto1 NVARCHAR(34)";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "ALTER TABLE Serienbrief ADD BLZ2 NVARCHAR(11)";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "ALTER TABLE Serienbrief ADD Kto2 NVARCHAR(34)";
                    database.Execute(strSQL, CommandType.Text);

                    // Rewrites the office contact fields in System to fixed sample values, but
                    // only in rows whose VBüro equals the literal in the WHERE clause. Rows with
                    // any other value are untouched.
                    strSQL = "UPDATE [SYSTEM] SET [VBüro] = 'Musterhausverwaltung', [VStrasse] = 'Musterweg 47', [VPLZ] = '04711', [VOrt] = 'Musterstadt', [VTelefon] = '(0800) 1234567', [VTelefax] = '(0800) 1234567', [VEMail] = 'mail@ihredomain.de', [VWeb] = 'www.ihredomain.de'WHERE [VBüro] = 'Lannetra-Tallatix GmbH & Co. KG'";
                    database.Execute(strSQL, CommandType.Text);

                    // Replaces the account holder with a sample name, but only for BankKonten rows
                    // whose bkInhaber equals the given literal.
                    strSQL = "UPDATE [BankKonten] SET [bkInhaber] = 'Hausverwaltung Mustermann' WHERE [bkInhaber] = 'Evvivia Software AG'";
                    database.Execute(strSQL, CommandType.Text);

                    strSQL = "UPDATE System SET Versionsnummer = '2014.00.0014'";
                    database.Execute(strSQL, CommandType.Text);

                    database.Commit();
                }
                catch (Exception exp) {
                    database.Rollback();
                    throw;
                }
            }
            #endregion
            #region Update2014.00.0014
            if (string.Compare(version, "2014.00.0014", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();
                try {
                    // Changes ContraAccount to NVARCHAR(34) while keeping its data. The values are
                    // copied into a temporary column, the old column is dropped and re-added under
                    // the same name, the values are copied back and the temporary column is
                    // dropped. Swapping any two of these steps would either lose the data or fail
                    // on a name that already exists.
                    string strSQL = "ALTER TABLE [AccountStatement] ADD COLUMN TMP_ContraAccount NVARCHAR(34)";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "UPDATE [AccountStatement] SET TMP_ContraAccount = ContraAccount";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "ALTER TABLE [AccountStatement] DROP COLUMN ContraAccount";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "ALTER TABLE [AccountStatement] ADD COLUMN ContraAccount NVARCHAR(34)";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "UPDATE [AccountStatement] SET ContraAccount = TMP_ContraAccount";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "ALTER TABLE [AccountStatement] DROP COLUMN TMP_ContraAccount";
                    database.Execute(strSQL, CommandType.Text);

                    // Applies the same copy, drop, re-add and copy-back sequence to the
                    // booking-rules table, inside the same transaction as the AccountStatement
                    // change.
                    strSQL = "ALTER TABLE [AccountStatementBookingRules] ADD COLUMN TMP_ContraAccount NVARCHAR(34)";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "UPDATE [AccountStatementBookingRules] SET TMP_ContraAccount = ContraAccount";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "ALTER TABLE [AccountStatementBookingRules] DROP COLUMN ContraAccount";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "ALTER TABLE [AccountStatementBookingRules] ADD COLUMN ContraAccount NVARCHAR(34)";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "UPDATE [AccountStatementBookingRules] SET ContraAccount = TMP_ContraAccount";
                    database.Execute(strSQL, CommandType.Text);
                    strSQL = "ALTER TABLE [AccountStatementBookingRules] DROP COLUMN TMP_ContraAccount";
                    database.Execute(strSQL, CommandType.Text);

                    // 0015 is the last version written here. Update runs no step for a database
                    // already past 0014.
                    strSQL = "UPDATE System SET Versionsnummer = '2014.00.0015'";
                    database.Execute(strSQL, CommandType.Text);
                    database.Commit();
                }
                catch (Exception exp) {
                    database.Rollback();
                    throw;
                }
            }
            #endregion
        }

        /// <summary>
        /// Adds Bic (11) and Iban (34) columns to BankKonten in its own transaction. With
        /// pUpdateVersion true, it also stamps '2014.00.0004' and rethrows any failure after
        /// rolling back. With false, it writes no version and a failure is rolled back and then
        /// swallowed, so the caller cannot tell whether the columns were added. Update calls it
        /// with true.
        /// </summary>
        private static void UpdateTabelleBankkontenBicIban(Database database, bool pUpdateVersion) {
            database.BeginTransaction();
            try {
                string strSQL = "alter table [BankKonten] ADD COLUMN [Bic] Text(11)";
                database.Execute(strSQL, CommandType.Text);
                strSQL = "alter table [BankKonten] ADD COLUMN [Iban] Text(34)";
                database.Execute(strSQL, CommandType.Text);

                if (pUpdateVersion) {
                    strSQL = "Update System set Versionsnummer = '2014.00.0004'";
                    database.Execute(strSQL, CommandType.Text);
                }

                database.Commit();
            }
            catch (Exception exp) {
                database.Rollback();
                // The exception escapes only when the version is being updated. Otherwise control
                // returns normally after the rollback.
                if (pUpdateVersion) {
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds a yes/no SepaFlag column with default false to both BankKonten and Rechnungen in
        /// one transaction, so neither table gets the column without the other. It follows the same
        /// pUpdateVersion rules as the Bic/Iban helper, stamping '2014.00.0006' when the flag is
        /// true.
        /// </summary>
        private static void UpdateTabelleBankkontenSepaFlag(Database database, bool pUpdateVersion) {
            database.BeginTransaction();
            try {
                string strSQL = "alter table [BankKonten] ADD COLUMN [SepaFlag] yesno DEFAULT false";
                database.Execute(strSQL, CommandType.Text);
                strSQL = "alter table [Rechnungen] ADD COLUMN [SepaFlag] yesno DEFAULT false";
                database.Execute(strSQL, CommandType.Text);

                if (pUpdateVersion) {
                    strSQL = "Update System set Versionsnummer = '2014.00.0006'";
                    database.Execute(strSQL, CommandType.Text);
                }

                database.Commit();
            }
            catch (Exception exp) {
                database.Rollback();
                // As in the other helper, the rollback always happens, but the failure reaches the
                // caller only when pUpdateVersion is true.
                if (pUpdateVersion) {
                    throw;
                }
            }
        }


        #endregion
    }
}
