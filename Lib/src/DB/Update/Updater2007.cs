/*
 * Applies the 2007 schema changes as a chain of numbered steps. Each step runs when the starting
 * version passed in is at or below its threshold. Every step runs in its own transaction, makes
 * its changes, writes the next Versionsnummer into System and commits; on any exception it rolls
 * back and rethrows, which stops the remaining steps. Because `version` is the value read before
 * the call and never changes, a database at "2007.00.0000" runs every step in order, each building
 * on the tables and columns the previous ones created. The statements use Access-style SQL:
 * #month/day/year# date literals, COUNTER and MEMO.
 */
using System;
using System.Data;

namespace Lib.DB.Update {
    class Updater2007 {
        public static void Update(Database database, string version) {
            Logger.Log("DbUpdateManager.Update2007()");
            
            // The first step adds three nullable online-banking columns to BankKonten. Being
            // nullable, they need no values for existing rows.
            if (String.Compare(version, "2007.00.0000", StringComparison.Ordinal) <= 0) {
                //Bankkonten
                database.BeginTransaction();

                try {

                    string stmt =
                        "ALTER TABLE [BankKonten] " +
                        "ADD [onlinebanking] int NULL ," +
                        "[onlinebankingid] varchar (255) NULL ," +
                        "[onlinebankinginfo] varchar (255) NULL " +
                        "";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "Update System set Versionsnummer = '2007.00.0001'";
                    database.Execute(stmt, CommandType.Text);
                    database.Commit();
                }
                catch (Exception) {
                    // Undoes this step's changes, including its version bump, so the stored
                    // version still names this step and it can run again next time.
                    database.Rollback();
                    throw;
                }
            }

            if (String.Compare(version, "2007.00.0001", StringComparison.Ordinal) <= 0) {
                //MWST
                database.BeginTransaction();

                try {

                    // Step 0001 reworks the tax rates. It introduces tax types with fixed ids,
                    // tags the existing rates with them, copies the tags to Umlagekonten, replaces
                    // all rates with five fixed ones, and finally rekeys the rate table with fixed
                    // GUIDs.
                    string stmt =
                        "CREATE TABLE [TaxTypeDescription] ( " +
                        "[TaxTypeId] nchar (36) PRIMARY KEY, " +
                        "[TaxDescription] varchar (255) NOT NULL, " +
                        "[country] nvarchar (3) NOT NULL DEFAULT 'de')";
                    database.Execute(stmt, CommandType.Text);


                    // The three tax-type ids inserted here are hard-coded and are reused literally
                    // in the UPDATE and INSERT statements below. They must match exactly for the
                    // foreign keys to hold.
                    stmt = "INSERT INTO TaxTypeDescription (TaxTypeId, TaxDescription) " +
                           "VALUES ('31710F92-E0F7-4f59-813C-ECAADB152CE8', 'keine MwSt')";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "INSERT INTO TaxTypeDescription (TaxTypeId, TaxDescription) " +
                           "VALUES ('BAF01A13-B0C1-47b5-928D-AC2B9B4DD5B6', 'voller MwSt-Satz')";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "INSERT INTO TaxTypeDescription (TaxTypeId, TaxDescription) " +
                           "VALUES ('3BA5B63F-AE7F-4b53-AD72-579AA1CE89DD', 'reduzierter MwSt-Satz')";
                    database.Execute(stmt, CommandType.Text);

                    // Adds the validity range and the tax-type link to every existing rate. The
                    // defaults fill the new date columns for existing rows until the updates below
                    // set real values.
                    stmt = "ALTER TABLE [MwSt-Sätze] " +
                           "ADD validFrom date NOT NULL DEFAULT #01/01/1900#, " +
                           "validUntil date NOT NULL DEFAULT #12/31/2003#, " +
                           "TaxType nchar (36) NOT NULL, " +
                           "CONSTRAINT TaxType_fk FOREIGN KEY (TaxType) REFERENCES TaxTypeDescription(TaxTypeId)";
                    database.Execute(stmt, CommandType.Text);

                    // Classifies the old rates by value: 0 gets the no-tax type, and 7 and 7.5 get
                    // the reduced type, each valid from 1/1/1900 to 12/31/3000.
                    stmt =
                        "UPDATE [MwSt-Sätze] " +
                        "SET [MwSt-Sätze].TaxType = '31710F92-E0F7-4f59-813C-ECAADB152CE8', " +
                        "[MwSt-Sätze].validFrom = #1/1/1900#, [MwSt-Sätze].validUntil = #12/31/3000# " +
                        "WHERE ((([MwSt-Sätze].MwSt)=0))";
                    database.Execute(stmt, CommandType.Text);

                    stmt =
                        "UPDATE [MwSt-Sätze] " +
                        "SET [MwSt-Sätze].TaxType = '3BA5B63F-AE7F-4b53-AD72-579AA1CE89DD', " +
                        "[MwSt-Sätze].validFrom = #1/1/1900#, [MwSt-Sätze].validUntil = #12/31/3000# " +
                        "WHERE ((([MwSt-Sätze].MwSt)=7))";
                    database.Execute(stmt, CommandType.Text);

                    stmt =
                        "UPDATE [MwSt-Sätze] " +
                        "SET [MwSt-Sätze].TaxType = '3BA5B63F-AE7F-4b53-AD72-579AA1CE89DD', " +
                        "[MwSt-Sätze].validFrom = #1/1/1900#, [MwSt-Sätze].validUntil = #12/31/3000# " +
                        "WHERE ((([MwSt-Sätze].MwSt)=7.5))";
                    database.Execute(stmt, CommandType.Text);

                    // Every rate still without a type after the three updates above gets the
                    // full-rate type, ending on 03/31/1998. It therefore has to run after them.
                    stmt =
                        "UPDATE [MwSt-Sätze] " +
                        "SET [MwSt-Sätze].TaxType = 'BAF01A13-B0C1-47b5-928D-AC2B9B4DD5B6', " +
                        "[MwSt-Sätze].validFrom = #1/1/1900#, [MwSt-Sätze].validUntil = #03/31/1998# " +
                        "WHERE ((([MwSt-Sätze].TaxType) IS NULL))";
                    database.Execute(stmt, CommandType.Text);

                    //steuersaetz entlehnen
                    stmt = "ALTER TABLE [Umlagekonten] " +
                           "ADD MwStTyp nchar (36) NOT NULL, " +
                           "CONSTRAINT MwStTyp_fk FOREIGN KEY (MwStTyp) REFERENCES TaxTypeDescription(TaxTypeId);";
                    database.Execute(stmt, CommandType.Text);

                    // Copies each rate's tax type into Umlagekonten through the old MwStID link.
                    // This must happen before the rates are deleted and before Umlagekonten.MwStID
                    // is dropped, because the join depends on both.
                    stmt =
                        "UPDATE [MwSt-Sätze] INNER JOIN Umlagekonten " +
                        "ON [MwSt-Sätze].MwStID = Umlagekonten.MwStID " +
                        "SET Umlagekonten.MwStTyp = [MwSt-Sätze].[TaxType]";
                    database.Execute(stmt, CommandType.Text);

                    //einheitl Steuers
                    stmt = "DELETE FROM [MwSt-Sätze]";
                    database.Execute(stmt, CommandType.Text);

                    // Five fixed rates replace them. The full-rate type is split by date into 15
                    // up to 3/31/1998, 16 from 4/1/1998 to 12/31/2006, and 19 from 1/1/2007, so
                    // the rate that applies depends on the date.
                    stmt = "" +
                           "INSERT INTO [MwSt-Sätze] (MwSt, Sync, MwStID, validFrom, validUntil, TaxType) " +
                           "VALUES (0, 0, '121', #1/1/1900#, #12/31/3000#, '31710F92-E0F7-4f59-813C-ECAADB152CE8')";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "" +
                           "INSERT INTO [MwSt-Sätze] (MwSt, Sync, MwStID, validFrom, validUntil, TaxType) " +
                           "VALUES (7, 0, '122', #1/1/1900#, #12/31/3000#, '3BA5B63F-AE7F-4b53-AD72-579AA1CE89DD')";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "" +
                           "INSERT INTO [MwSt-Sätze] (MwSt, Sync, MwStID, validFrom, validUntil, TaxType) " +
                           "VALUES (15, 0, '123', #1/1/1900#, #03/31/1998#, 'BAF01A13-B0C1-47b5-928D-AC2B9B4DD5B6')";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "" +
                           "INSERT INTO [MwSt-Sätze] (MwSt, Sync, MwStID, validFrom, validUntil, TaxType) " +
                           "VALUES (16, 0, '124', #4/1/1998#, #12/31/2006#, 'BAF01A13-B0C1-47b5-928D-AC2B9B4DD5B6')";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "" +
                           "INSERT INTO [MwSt-Sätze] (MwSt, Sync, MwStID, validFrom, validUntil, TaxType) " +
                           "VALUES (19, 0, '125', #1/1/2007#, #12/31/3000#, 'BAF01A13-B0C1-47b5-928D-AC2B9B4DD5B6')";
                    database.Execute(stmt, CommandType.Text);

                    // The relation and the index on Umlagekonten.MwStID are dropped before the
                    // column itself, since a column that constraints still reference cannot be
                    // dropped.
                    stmt = "ALTER TABLE Umlagekonten " +
                           "DROP CONSTRAINT [MwSt-SätzeUmlagekonten], " +
                           "CONSTRAINT [MwStID]";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "ALTER TABLE [Umlagekonten] DROP [MwStID]";
                    database.Execute(stmt, CommandType.Text);

                    // Removes the old key and the old MwStID column of the rate table so that
                    // MwStID can be re-added as a 36-character id.
                    stmt = "ALTER TABLE [MwSt-Sätze] " +
                           "DROP CONSTRAINT [PrimaryKey], " +
                           "CONSTRAINT [MwStID], " +
                           "[MwStID]";
                    database.Execute(stmt, CommandType.Text);

                    // The temporary counter numbers the five rows so that each one can be given
                    // its own fixed GUID by the updates below, which select rows by TempID 1 to 5.
                    stmt = "ALTER TABLE [MwSt-Sätze] ADD [TempID] COUNTER NOT NULL";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "ALTER TABLE [MwSt-Sätze] ADD [MwStID] nchar(36)";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "UPDATE [MwSt-Sätze] SET [MwStID] = '4C5E540E-7584-437c-9D52-C74E2551044F' WHERE [TempID] = 1";
                    database.Execute(stmt, CommandType.Text);
                    stmt = "UPDATE [MwSt-Sätze] SET [MwStID] = '258207E4-E49E-496b-8E99-6BCA891EE2DB' WHERE [TempID] = 2";
                    database.Execute(stmt, CommandType.Text);
                    stmt = "UPDATE [MwSt-Sätze] SET [MwStID] = 'E9100E91-6BAA-489c-9B4D-BF30FE651F5C' WHERE [TempID] = 3";
                    database.Execute(stmt, CommandType.Text);
                    stmt = "UPDATE [MwSt-Sätze] SET [MwStID] = '750E77BD-2B35-4e88-AE64-72C6BE483918' WHERE [TempID] = 4";
                    database.Execute(stmt, CommandType.Text);
                    stmt = "UPDATE [MwSt-Sätze] SET [MwStID] = '2F76D755-1BD9-4b2c-8540-27DC4F8C7E0E' WHERE [TempID] = 5";
                    database.Execute(stmt, CommandType.Text);

                    // Made NOT NULL only after every row has received an id, then made the primary
                    // key. The helper counter column is dropped last.
                    stmt = "ALTER TABLE [MwSt-Sätze] ALTER COLUMN [MwStID] NCHAR(36) NOT NULL";
                    database.Execute(stmt, CommandType.Text);

                    stmt =
                        "ALTER TABLE [MwSt-Sätze] " +
                        "ADD PRIMARY KEY ([MwStID])";
                    database.Execute(stmt, CommandType.Text);

                    stmt =
                        "ALTER TABLE [MwSt-Sätze] " +
                        "DROP [TempID]";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "Update System set Versionsnummer = '2007.00.0002'";
                    database.Execute(stmt, CommandType.Text);
                    database.Commit();

                }
                catch (Exception) {
                    database.Rollback();
                    throw;
                }
            }


            if (String.Compare(version, "2007.00.0002", StringComparison.Ordinal) <= 0) {
                //BankTransactioncsv  
                database.BeginTransaction();

                try {

                    // Step 0002 creates the tables for imported bank statements: Account with an
                    // index on bank, account number and start date, and AccountStatement, whose
                    // rows are updated or deleted together with their Account.
                    string stmt =
                        "CREATE TABLE [Account] ( " +
                        "Id nvarchar(36) NOT NULL, " +
                        "BankId nvarchar (30) NOT NULL, " +
                        "AccountNo nvarchar (30) NOT NULL, " +
                        "DateLow datetime NOT NULL, " +
                        "DateHigh datetime NOT NULL, " +
                        "NotProcessed int NULL, " +
                        "Processed int NULL, " +
                        "OldBalance float NULL, " +
                        "NewBalance float NULL)";
                    database.Execute(stmt, CommandType.Text);


                    stmt = "ALTER TABLE Account ADD CONSTRAINT PK_Account PRIMARY KEY (ID)";
                    database.Execute(stmt, CommandType.Text);
                    
                    stmt = "CREATE INDEX INDEX1_Account ON Account(BankId, AccountNo, DateLow)";
                    database.Execute(stmt, CommandType.Text);


                    stmt =
                        "CREATE TABLE [AccountStatement] ( " +
                        "Id nvarchar(36) NOT NULL, " +
                        "AccountId nvarchar(36) NOT NULL, " +
                        "CONSTRAINT AccountId_fk FOREIGN KEY (AccountId) REFERENCES Account ON UPDATE CASCADE ON DELETE CASCADE, " +
                        "EntryDate datetime NOT NULL, " +
                        "ValidityDate datetime NOT NULL, " +
                        "ContraAccount nvarchar(30) NOT NULL, " +
                        "Bank nvarchar(30) NOT NULL, " +
                        "CustomerName nvarchar(54) NULL, " +
                        "Purpose nvarchar(255) NULL, " +
                        "BusinessCode int NOT NULL, " +
                        "BusinessText nvarchar(27) NULL, " +
                        "Amount float NULL, " +
                        "Charges float NULL, " +
                        "EquivalentAmount float NULL, " +
                        "OriginalAmount float NULL, " +
                        "Processed bit NULL)";
                    database.Execute(stmt, CommandType.Text);


                    stmt = "ALTER TABLE AccountStatement ADD CONSTRAINT PK_AccountStatement PRIMARY KEY (ID)";
                    database.Execute(stmt, CommandType.Text);


                    stmt = "Update System set Versionsnummer = '2007.00.0003'";
                    database.Execute(stmt, CommandType.Text);
                    database.Commit();
                }
                catch (Exception) {
                    database.Rollback();
                    throw;
                }
            }

            
            if (String.Compare(version, "2007.00.0003", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();

                try {

                    // Step 0003 adds a flag column to System and sets it to false, so that
                    // existing rows hold false rather than NULL.
                    var stmt =
                        "ALTER TABLE System ADD COLUMN sales_tax_flag BIT";
                    database.Execute(stmt, CommandType.Text);


                    stmt = "UPDATE System SET sales_tax_flag=false";
                    database.Execute(stmt, CommandType.Text);


                    stmt = "Update System set Versionsnummer = '2007.00.0004'";
                    database.Execute(stmt, CommandType.Text);
                    database.Commit();
                }
                catch (Exception) {
                    database.Rollback();
                    throw;
                }
            }

            
            if (String.Compare(version, "2007.00.0004", StringComparison.Ordinal) <= 0) {
                //Altbuchungen

                database.BeginTransaction();
                try {
                    // Step 0004 inserts one bank account row with a fixed id and placeholder bank
                    // code and account number.
                    var stmt =
                        "INSERT INTO Bankkonten (bkID, bkBLZ, bkBank, bkKonto, bkInhaber) " +
                        "VALUES ('6E042346-D54B-4169-93EB-502583BE526D', '99999999', 'Altbuchung', '99999', 'Bankkonto Umsatzsteuerumstellung')";
                    database.Execute(stmt, CommandType.Text);


                    stmt = "Update System set Versionsnummer = '2007.00.0005'";
                    database.Execute(stmt, CommandType.Text);
                    database.Commit();
                }
                catch (Exception) {
                    database.Rollback();
                    throw;
                }
            }

            if (String.Compare(version, "2007.00.0005", StringComparison.Ordinal) <= 0) {

                database.BeginTransaction();

                try {

                    // Step 0005 creates the booking-rule table. Each matchable statement field is
                    // paired with a ...Relevance column, and the rules are deleted together with
                    // their building or bank account through the cascading foreign keys.
                    string stmt =
                        "CREATE TABLE [AccountStatementBookingRules] ( " +
                        "Id nvarchar(36) NOT NULL, " +
                        "GebId nvarchar(36) NOT NULL, " +
                        "CONSTRAINT GebId_fk_AccountStatementBookingRules FOREIGN KEY (GebId) REFERENCES [Gebäude] ON UPDATE CASCADE ON DELETE CASCADE, " +
                        "bkId nvarchar(36) NOT NULL, " +
                        "CONSTRAINT bkId_fk_AccountStatementBookingRules FOREIGN KEY (bkId) REFERENCES BankKonten ON UPDATE CASCADE ON DELETE CASCADE, " +
                        "Priority int NULL DEFAULT 1, " +
                        "ContraAccount nvarchar(30) NOT NULL, " +
                        "ContraAccountRelevance int NULL, " +
                        "Bank nvarchar(30) NOT NULL, " +
                        "BankRelevance int NULL, " +
                        "CustomerName nvarchar(54) NULL, " +
                        "CustomerNameRelevance int NULL, " +
                        "Purpose nvarchar(255) NULL, " +
                        "PurposeRelevance int NULL, " +
                        "BusinessCode int NOT NULL, " +
                        "BusinessCodeRelevance int NULL, " +
                        "BusinessText nvarchar(27) NULL, " +
                        "BusinessTextRelevance int NULL, " +
                        "Amount float NULL, " +
                        "AmountRelevance int NULL, " +
                        "Charges float NULL, " +
                        "ChargesRelevance int NULL, " +
                        "EquivalentAmount float NULL, " +
                        "EquivalentAmountRelevance int NULL, " +
                        "OriginalAmount float NULL, " +
                        "OriginalAmountRelevance int NULL, " +
                        "Description nvarchar(50) NOT NULL, " +
                        "BookingAccountIdType int NULL, " +
                        "BookingAccountId nvarchar(36) NOT NULL)";
                    database.Execute(stmt, CommandType.Text);


                    stmt = "ALTER TABLE AccountStatementBookingRules ADD CONSTRAINT PK_AccountStatementBookingRules PRIMARY KEY (ID)";
                    database.Execute(stmt, CommandType.Text);


                    // The index matches the building-plus-account pair that the foreign keys above
                    // link each rule to.
                    stmt = "CREATE INDEX INDEX1_AccountStatementBookingRules ON AccountStatementBookingRules(GebId, bkId)";
                    database.Execute(stmt, CommandType.Text);


                    stmt = "Update System set Versionsnummer = '2007.00.0006'";
                    database.Execute(stmt, CommandType.Text);
                    database.Commit();
                }
                catch (Exception) {
                    database.Rollback();
                    throw;
                }
            }


            if (String.Compare(version, "2007.00.0006", StringComparison.Ordinal) <= 0) {
                //Bankkonten
                database.BeginTransaction();

                try {

                    // Step 0006 adds three more nullable online-banking columns to BankKonten.
                    string stmt =
                        "ALTER TABLE [BankKonten] " +
                        "ADD [onlinebankingcommservice] varchar (255) NULL ," +
                        "[onlinebankingcommaddress] varchar (255) NULL ," +
                        "[onlinebankingcommaddresssuffix] varchar (255) NULL " +
                        "";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "Update System set Versionsnummer = '2007.00.0007'";
                    database.Execute(stmt, CommandType.Text);
                    database.Commit();
                }
                catch (Exception) {
                    database.Rollback();
                    throw;
                }
            }

            // The threshold is 0008, not 0007, and the comparison is <=, so a database at
            // 2007.00.0007 or 2007.00.0008 runs this step. It adds the ProgVersion column that
            // DbUpdateManager.Update fills after all updaters have finished.
            if (String.Compare(version, "2007.00.0008", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();

                try {

                    string stmt =
                        "ALTER TABLE SYSTEM ADD ProgVersion varchar (255)" +
                        "";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "Update System set Versionsnummer = '2007.00.0009'";
                    database.Execute(stmt, CommandType.Text);
                    database.Commit();
                }
                catch (Exception) {
                    database.Rollback();
                    throw;
                }
            }

            if (String.Compare(version, "2007.00.0009", StringComparison.Ordinal) <= 0) {
                //Umlage HKD/NKD
                database.BeginTransaction();

                try {
                    // Step 0009 adds a bit column to Umlagekonten. Existing rows keep NULL in it.
                    var stmt =
                        "ALTER TABLE Umlagekonten ADD COLUMN HDL_KZ BIT";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "Update System set Versionsnummer = '2007.00.0010'";
                    database.Execute(stmt, CommandType.Text);
                    database.Commit();
                }
                catch (Exception) {
                    database.Rollback();
                    throw;
                }
            }


            if (String.Compare(version, "2007.00.0010", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();

                try {
                    // Steps 0010, 0011, 0012 and 0014 change only the version number. They still
                    // use a transaction, so the number moves exactly one step on success.
                    var stmt =
                        "Update System set Versionsnummer = '2007.00.0011'";
                    database.Execute(stmt, CommandType.Text);
                    database.Commit();
                }
                catch (Exception) {
                    database.Rollback();
                    throw;
                }
            }


            if (String.Compare(version, "2007.00.0011", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();

                try {
                    string stmt =
                        "Update System set Versionsnummer = '2007.00.0012'";
                    database.Execute(stmt, CommandType.Text);
                    database.Commit();
                }
                catch (Exception) {
                    database.Rollback();
                    throw;
                }
            }

            if (String.Compare(version, "2007.00.0012", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();

                try {
                    string stmt =
                        "Update System set Versionsnummer = '2007.00.0013'";
                    database.Execute(stmt, CommandType.Text);
                    database.Commit();
                }
                catch (Exception) {
                    database.Rollback();
                    throw;
                }
            }

            if (String.Compare(version, "2007.00.0013", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();

                try {
                    // Step 0013 adds two nullable net prepayment columns to the tenant table.
                    string stmt =
                        "ALTER TABLE [Wohnung - Mieter] " +
                        "ADD NKVorausz_netto FLOAT NULL, HKVorausz_netto FLOAT NULL " +
                        "";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "Update System set Versionsnummer = '2007.00.0014'";
                    database.Execute(stmt, CommandType.Text);
                    database.Commit();
                }
                catch (Exception) {
                    database.Rollback();
                    throw;
                }
            }

            if (String.Compare(version, "2007.00.0014", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();

                try {
                    var stmt =
                        "Update System set Versionsnummer = '2007.00.0015'";
                    database.Execute(stmt, CommandType.Text);
                    database.Commit();
                }
                catch (Exception) {
                    database.Rollback();
                    throw;
                }
            }


            if (String.Compare(version, "2007.00.0015", StringComparison.Ordinal) <= 0) {
                database.BeginTransaction();

                try {

                    // Step 0015 adds two MEMO columns to Account for long XML texts.
                    string stmt =
                        "ALTER TABLE [Account] ADD RequestXML MEMO NULL, AnswerXML MEMO NULL " +
                        "";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "Update System set Versionsnummer = '2007.00.0016'";
                    database.Execute(stmt, CommandType.Text);
                    database.Commit();
                }
                catch (Exception) {
                    database.Rollback();
                    throw;
                }
            }

            // Catches versions 0016, 0017 and 0018 alike, because of the <= comparison. It removes
            // the default from opArt and leaves the database at 2007.00.0019, the last step in
            // this file.
            if (String.Compare(version, "2007.00.0018", StringComparison.Ordinal) <= 0) {

                //OP-Verwaltung
                database.BeginTransaction();

                try {
                    string stmt = "ALTER TABLE [OffenePosten] ALTER COLUMN [opArt] DROP DEFAULT;";
                    database.Execute(stmt, CommandType.Text);

                    stmt = "Update System set Versionsnummer = '2007.00.0019'";
                    database.Execute(stmt, CommandType.Text);
                    database.Commit();
                }
                catch (Exception) {
                    database.Rollback();
                    throw;
                }
            }
        }
    }
}
