/*
 * Migrates a database from older 2018 version levels up to "2018.00.0010", changing both schema
 * and data. Update compares the stored version string with each step's target and runs every step
 * whose target is higher, in order. For example, a database at "2018.00.0005" runs steps 0006
 * through 0010. Most steps share a transaction with the write of the new Versionsnummer to System,
 * so a failure rolls back both the step and the version bump and then rethrows. Helpers either
 * change the schema through DbDefinition, usually after an existence check, or load records
 * through manager classes, mark them Modified and write them back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DDBAC.Net;
using Lib.DB.Update._2016;
using Lib.DB.Update._2018;
using Lib.Enums;

namespace Lib.DB.Update
{
    public class Updater2018
    {
        public static void Update(Database db, string currentVersion)
        {
            // The ordinal comparison orders these versions correctly because each one has the same
            // zero-padded layout, e.g. "2018.00.0002" sorts before "2018.00.0003". Steps 001 and
            // 002 are both gated by the 0003 target.
            if (String.Compare(currentVersion, "2018.00.0003", StringComparison.Ordinal) < 0)
            {
                // Update001 runs before BeginTransaction, so its changes to Buchungen and offene
                // Posten stay in place if Update002 fails and is rolled back.
                Update001(db);

                db.BeginTransaction();
                try
                {
                    Update002(db);
                    // Versionsnummer in System fortschreiben
                    db.Execute("Update System set Versionsnummer = '2018.00.0003'", CommandType.Text);
                    db.Commit();
                }
                catch (Exception)
                {
                    db.Rollback();
                    throw;
                }
            }
            // Steps 0004 and 0005 run without a transaction. If one throws, the changes it already
            // made persist while the version keeps its old value, so the step runs again on the
            // next start.
            if (String.Compare(currentVersion, "2018.00.0004", StringComparison.Ordinal) < 0)
            {
                Update004(db);
                db.Execute("Update System set Versionsnummer = '2018.00.0004'", CommandType.Text);
            }

            if (String.Compare(currentVersion, "2018.00.0005", StringComparison.Ordinal) < 0)
            {
                Update005(db);
                db.Execute("Update System set Versionsnummer = '2018.00.0005'", CommandType.Text);
            }

            if (String.Compare(currentVersion, "2018.00.0006", StringComparison.Ordinal) < 0)
            {
                db.BeginTransaction();
                try
                {
                    Update006(db);
                    // Versionsnummer in System fortschreiben
                    db.Execute("Update System set Versionsnummer = '2018.00.0006'", CommandType.Text);
                    db.Commit();
                }
                catch (Exception)
                {
                    db.Rollback();
                    throw;
                }
            }
            // String.CompareOrdinal gives the same ordering as String.Compare with
            // StringComparison.Ordinal used above.
            if (String.CompareOrdinal(currentVersion, "2018.00.0007") < 0)
            {
                db.BeginTransaction();
                try
                {
                    Update007(db);

                    // Versionsnummer in System fortschreiben
                    db.Execute("Update System set Versionsnummer = '2018.00.0007'", CommandType.Text);
                    db.Commit();
                }
                catch (Exception)
                {
                    db.Rollback();
                    throw;
                }
            }
            if (String.CompareOrdinal(currentVersion, "2018.00.0008") < 0)
            {
                db.BeginTransaction();
                try
                {
                    Update008(db);
                    // Versionsnummer in System fortschreiben
                    db.Execute("Update System set Versionsnummer = '2018.00.0008'", CommandType.Text);
                    db.Commit();
                }
                catch (Exception)
                {
                    db.Rollback();
                    throw;
                }
            }

            if (String.CompareOrdinal(currentVersion, "2018.00.0009") < 0)
            {
                db.BeginTransaction();
                try
                {
                    Update009(db);
                    // Versionsnummer in System fortschreiben
                    db.Execute("Update System set Versionsnummer = '2018.00.0009'", CommandType.Text);
                    db.Commit();
                }
                catch (Exception)
                {
                    db.Rollback();
                    throw;
                }
            }

            if (String.CompareOrdinal(currentVersion, "2018.00.0010") < 0)
            {
                db.BeginTransaction();
                try
                {
                    Update010(db);
                    // Versionsnummer in System fortschreiben
                    db.Execute("Update System set Versionsnummer = '2018.00.0010'", CommandType.Text);
                    db.Commit();
                }
                catch (Exception)
                {
                    db.Rollback();
                    throw;
                }
            }
        }

        private static void Update007(Database db)
        {
            // Moves bookings from type code 1 to type code 3, but only where the Einnahmeart code
            // is 20. The numeric codes are compared directly in SQL.
            var sql = "UPDATE Buchungen SET BuTyp = 3 WHERE BuTyp=1 AND BuEinnahmeart=20";
            db.Execute(sql, CommandType.Text);
        }

        private static void Update008(Database db)
        {
            // Einzelwitschaftsplan gelöscht.
            var sql = "DELETE * FROM ReportFiles WHERE ReportFile = 'Einzelwirtschaftsplan Gesamt'";
            // The ReportFiles row is matched on its ReportFile column, while the Reports row below
            // is matched on ReportBez. Both use the same report name.
            db.Execute(sql, CommandType.Text);

            sql = "DELETE * FROM Reports WHERE ReportBez = 'Einzelwirtschaftsplan Gesamt'";
            db.Execute(sql, CommandType.Text);
        }

        private static void Update009(Database db)
        {
            var di = new DbDefinition(db);
            // The brackets are required because the table name contains spaces and a hyphen.
            var t = "[Wohnung - Mieter]";
            var name = "Umlageausfallwagnis"; 
            // The column is added only when it is missing, so running this step again is harmless.
            if(!di.ColumnExists(t, name))di.AddColumnDouble(t, name, false);
        }

        private static void Update010(Database db)
        {
            // Same two-table removal as Update008, here for the report named 'ISTA Abrechnung'.
            var sql = "DELETE * FROM ReportFiles WHERE ReportFile = 'ISTA Abrechnung'";
            db.Execute(sql, CommandType.Text);

            sql = "DELETE * FROM Reports WHERE ReportBez = 'ISTA Abrechnung'";
            db.Execute(sql, CommandType.Text);
        }

        /// <summary>
        /// Both table changes run inside the single 0006 transaction opened by Update, so a failure
        /// in either one undoes both.
        /// </summary>
        private static void Update006(Database db)
        {
            UpdateTabelleAccount(db);
            UpdateTabelleAccountStatement(db);
        }

        private static void UpdateTabelleAccountStatement(Database db)
        {
            var di = new DbDefinition(db);
            var t = "AccountStatement";
            // Uses the shared TextFieldLenBank length, so AccountStatement and
            // AccountStatementBookingRules end up with equal Bank column lengths.
            di.SetTextFieldToNullable(t, "Bank", TextFieldLenBank);
        }

        /// <summary>
        /// Length 30 for the Bank text columns. It is shared by UpdateTabelleAccountStatement and
        /// SetBankToNullable.
        /// </summary>
        private const int TextFieldLenBank = 30;

        private static void UpdateTabelleAccount(Database db)
        {
            var di = new DbDefinition(db);
            var t = "Account";

            // erst mal neue Felder hinzufügen
            if (!di.ColumnExists(t, "Bic")) di.AddColumnText(t, "Bic", 11);
            // 11 and 34 are the maximum lengths of a BIC and an IBAN. The new columns must exist
            // before the loop below fills them.
            if (!di.ColumnExists(t, "Iban")) di.AddColumnText(t, "Iban", 34);

            // Jetzt Felder conen und ersetzen
            
            // für feld "BankId"
            var dao = new KontoauszugManager2018(db);
            // Loads every account record so that an IBAN and a BIC can be derived from its
            // existing bank code and account number.
            var kas = dao.Select();
            var blzInfo = new BlzInfo();
            foreach (var ka in kas)
            {
                // Builds a German IBAN from Blz and KontoNr. If the result is empty, the record
                // keeps its current EditState and the filter below drops it when it is still
                // Unchanged.
                var i = blzInfo.GenerateIBAN("DE", ka.Blz, ka.KontoNr, "", "");
                if (String.IsNullOrEmpty(i)) continue;
                ka.Iban = i;
                bool blzIstVeraltet = false;
                ka.Bic = blzInfo.FindBIC(i, ref blzIstVeraltet);
                ka.EditState = EditState.Modified;
                
            }
            // Only records whose EditState is no longer Unchanged are written, and Update is
            // skipped entirely when the list is empty.
            kas = kas.FindAll(x => x.EditState != EditState.Unchanged);
            if(kas.Count > 0) dao.Update(kas);

            // erzwinge Löschung des Indexes da mit leeren Strings gefüllt ist und null werte nicht beachtet werden.
            if (di.IndexExists("INDEX1_Account")) di.DropIndex(t, "INDEX1_Account");

            // These two columns are altered only after the IBAN and BIC values have been written
            // and the index has been removed.
            di.SetTextFieldToNullable(t, "BankId", 30);
            di.SetTextFieldToNullable(t, "AccountNo", 30);


        }

        private static void Update005(Database db)
        {
            var di = new DbDefinition(db);
            var t = "Bankkonten";
            // The flag column is created and seeded only on the first run. A rerun therefore does
            // not pick a different Verwalter account.
            if (!di.ColumnExists(t, "IstVerwalterBankkonto"))
            {
                di.AddColumnBool(t, "IstVerwalterBankkonto", false);
                var dao = new BankkontenManager2018(db);
                // The first account returned by SelectOhneParent becomes the Verwalter account.
                // Which one comes first depends on that method's ordering.
                var bks = dao.SelectOhneParent();
                if (bks.Count > 0)
                {
                    var bk = bks[0];
                    bk.IstVerwalterBankkonto = true;
                    dao.Update(bk);
                }
            }
            // Runs on every pass through step 0005, whether or not the flag column was just added.
            SetBankToNullable(db);

        }

        private static void SetBankToNullable(Database db)
        {
            var di = new DbDefinition(db);
            di.SetTextFieldToNullable("AccountStatementBookingRules", "Bank", TextFieldLenBank);
        }

        private static void Update004(Database db)
        {
            var di = new DbDefinition(db);
            var t = "AccountStatementBookingRules";
            // The relation and the index are each dropped only if present, and both are removed
            // before bkId is altered.
            if(di.RelationExists("bkId_fk_AccountStatementBookingRules")) 
                di.DropRelation(t,"bkId_fk_AccountStatementBookingRules");
            
            if(di.IndexExists("INDEX1_AccountStatementBookingRules"))
                di.DropIndex(t, "INDEX1_AccountStatementBookingRules");

            di.SetTextFieldToNullable("AccountStatementBookingRules", "bkId", 36);
        }

        private static void Update001(Database db)
        {
            UpdateBuchungen(db);
            UpdateOffenePosten(db);
        }

        private static void Update002(Database db)
        {
            // The order matters here: FillFreieAnreden writes AnredeFrei and BriefanredeFrei,
            // which ErweitereAdressenTabelle must create first.
            CreateReportSonderumlageliste(db);
            ErweitereAdressenTabelle(db);
            FillFreieAnreden(db);
        }


        private static void ErweitereAdressenTabelle(Database db)
        {
            var di = new DbDefinition(db);
            var t = "Adressen";
            if (!di.ColumnExists(t, "AnredeFrei")) di.AddColumnText(t, "AnredeFrei", 255);
            if (!di.ColumnExists(t, "BriefanredeFrei")) di.AddColumnText(t, "BriefanredeFrei", 255);
            if (!di.ColumnExists(t, "UseFreieAnreden")) di.AddColumnBool(t, "UseFreieAnreden", false);
            // Re-checks that the column now exists. If it does not, an ApplicationException makes
            // Update roll back the 0003 transaction.
            if (!di.ColumnExists(t, "UseFreieAnreden")) throw new ApplicationException("Konte die Tabelle 'Adressen' nicht aktualisieren!");
        }



        /// <summary>
        /// Overwrites both free salutation fields on every address, using the 2016 Anreden and
        /// Briefanreden lookup lists, and writes all addresses back.
        /// </summary>
        private static void FillFreieAnreden(Database db)
        {
            var dao = new AdressenManager2018(db);
            var adrs = dao.Select();
            var anreden = new AnredenManager2016(db).Select();
            var briefanreden = new BriefanredenManager2016(db).Select();
            foreach (var a in adrs)
            {
                a.AnredeFrei = a.BaueFreieAnrede(anreden);
                a.BriefanredeFrei = GetBriefanrede(a, briefanreden);
                a.EditState = EditState.Modified;
            }
            dao.Update(adrs);
        }

        /// <summary>
        /// Looks up Bezeichnung by BriefanredeId, strips one trailing comma, and appends the
        /// surname unless the text contains "Damen" or "Herren". It then adds a comma. Example:
        /// "Sehr geehrter Herr," with Nachname N gives "Sehr geehrter Herr N,". With no match and
        /// no surname the result is just ",".
        /// </summary>
        private static String GetBriefanrede(Adresse2018 a, List<Briefanrede2016> briefanreden)
        {
            String brAnrede = null;
            if(!String.IsNullOrEmpty(a.BriefanredeId))
            {
                var brAnr = briefanreden.Find(x => x.Id == a.BriefanredeId);
                if (brAnr != null)
                {
                    brAnrede = brAnr.Bezeichnung;
                }
            }
            var r = String.IsNullOrEmpty(brAnrede) ? "" : brAnrede; 
            if (r.EndsWith(",")) r = r.Substring(0, r.Length - 1);
            if (!String.IsNullOrEmpty(a.Nachname))
            {
                if (!r.Contains("Damen") && !r.Contains("Herren"))
                {
                    r = r + " " + a.Nachname;
                }
            }
            r = r + ",";
            // A comma has just been appended, so r is never empty here and the method never
            // returns null.
            return String.IsNullOrEmpty(r) ? null : r;
        }

        private static void CreateReportSonderumlageliste(Database db)
        {
            // The report row uses a fixed repID and is paired with a ReportFiles row named
            // 'Sonderumlageliste'.
            var sql = 
                "INSERT INTO Reports " +
                "( repID, ReportBez, ReportTyp, ReportFile, ReportGruppe, ReportAusführbar ) values " +
                "('4667904A-9BA7-4FA4-A021-122F037DC1B6', 'Sonderumlageliste', 2, 'Sonderumlageliste', 'Buchungen', true)";
            db.Execute(sql, CommandType.Text);

            // Unlike the report row, RepFileID is a fresh Guid on every run.
            sql = "Insert into [ReportFiles] (RepFileID, Report, ReportFile) values ('" + Guid.NewGuid().ToString() +
                  "', 'Sonderumlageliste', 'Sonderumlageliste')";
            db.Execute(sql, CommandType.Text);

        }

        private static void UpdateOffenePosten(Database db)
        {
            var dao = new OffenepostenManager2016(db);
            // Only special bookings with Einnahmeart Sonstiges are selected. Dunning items become
            // Mahngebühr and all others become Zahlung.
            var ops = dao.Select().FindAll(x => x.IstSonderbuchung && x.Einnahmeart == EinnahmeArt.Sonstiges);
            foreach (var op in ops)
            {
                op.Einnahmeart = op.IstMahnung ? EinnahmeArt.Mahngebühr : EinnahmeArt.Zahlung;
                op.EditState = EditState.Modified;
            }
            ops = ops.FindAll(x => x.EditState == EditState.Modified);
            // Update is skipped when no open item matched.
            if (ops.Count > 0) dao.Update(ops);
        }

        private static void UpdateBuchungen(Database db)
        {
            var dao = new BuchungenManager2016(db);
            // The three passes below run in order over the same Sonderbuchungen, and a later pass
            // overwrites an earlier one. A booking that is a Mahnung with KontoId equal to
            // BankkontoStringId ends as Mahngebühr. The final pass checks the current Einnahmeart,
            // so bookings already set to Bank or Mahngebühr are not turned into Zahlung.
            var buchungen = dao.Select().FindAll(x => x.Buchungstyp == Buchungstyp.Sonderbuchung);
            var gegenBuchungen = buchungen.FindAll(x => x.KontoId == x.BankkontoStringId);
            foreach (var b in gegenBuchungen)
            {
                b.Einnahmeart = EinnahmeArt.Bank;
                b.EditState = EditState.Modified;
            }

            var mahnungen = buchungen.FindAll(x => x.Mahnung);
            foreach (var b in mahnungen)
            {
                b.Einnahmeart = EinnahmeArt.Mahngebühr;
                b.EditState = EditState.Modified;
            }

            var sonstige = buchungen.FindAll(x => x.Einnahmeart == EinnahmeArt.Sonstiges);
            foreach (var b in sonstige)
            {
                b.Einnahmeart = EinnahmeArt.Zahlung;
                b.EditState = EditState.Modified;
            }
            // The whole Sonderbuchung list is passed to Update, including bookings that no pass
            // changed.
            dao.Update(buchungen);
        }
    }
}
