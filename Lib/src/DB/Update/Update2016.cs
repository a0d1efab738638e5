/*
 * Schema and data migrations for the 2016 releases, each public UpdateNNN taking an open Database
 * and running its steps in sequence. Update005 first reshapes tables through a DbDefinition:
 * identity Id columns on Gebäude and BankKonten, a new Gebaudekonten table, and GebaudekontoId
 * columns with relations on Wohnungskosten, Buchungen and OffenePosten. It then copies each
 * building's old reserve and bank account references into Gebaudekonten rows. The data steps
 * depend on the schema steps, because Wohnungskosten, OffenePosten and Buchungen rows are pointed
 * at the new Gebaudekonten Id. Update006 to Update008 are smaller follow-ups: they repeat the bank
 * account table step, delete near-zero amounts and add address rows for dangling person-address
 * links.
 */
using System.Data;
using System.Linq;
using Lib.DB.Update._2016;
using Lib.Enums;

namespace Lib.DB.Update
{
    /// <summary>
    /// Holds only static members, so no state passes between calls except through the Database
    /// passed in.
    /// </summary>
    public class Update2016
    {
        public static void Update005(Database db)
        {
            var def = new DbDefinition(db);
            // UpdateGebäude runs first because it drops the BankKontenGebäude relation before
            // Gebäude gets its Id column, and UpdateGebaudeKonten later relates
            // Gebaudekonten.GebaudeId to Gebäude.Id.
            UpdateGebäude(def);
            // BankKonten needs its Id column before UpdateGebaudeKonten adds the relation from
            // Gebaudekonten.BankkontoId to BankKonten.Id.
            UpdateTabelleBankkonten(db);
            UpdateGebaudeKonten(def);
            // The Wohnungskosten, Buchungen and OffenePosten relations target Gebaudekonten.Id, so
            // these steps come after the table is created.
            UpdateWohnungskosten(def);
            UpdateBuchungen(def);
            UpdateOffenePosten(def);

            //neue Informationen einfügen
            AlteRücklagkontenÜbernehmen(db);
            // Both data steps skip any building that already has a Gebaudekonto of the matching
            // type, so running Update005 again adds no second account of that type for a building.
            AlteBankkontenÜbernehmen(db);
        }

        public static void Update006(Database db)
        {
            // Repeats the BankKonten step from Update005; its IndexExists and ColumnExists checks
            // skip the index and the SepacoreTyp column when they are already present.
            UpdateTabelleBankkonten(db);
        }

        public static void Update007(Database db)
        {
            // Removes rows whose amount is below one cent in absolute value: 0.004 and -0.009 are
            // deleted, while 0.01 and -0.01 stay because Abs gives 0.01, which is not below 0.01.
            var sql = @"DELETE FROM Buchungen WHERE Abs(buBetrag) < 0.01";
            db.Execute(sql, CommandType.Text);
            sql = @"DELETE FROM OffenePosten WHERE Abs(opBetrag) < 0.01";
            db.Execute(sql, CommandType.Text);
        }

        public static void Update008(Database db)
        {
            var adrMngr = new AdressenManager2016(db);
            var adresses = adrMngr.Select();
            var personenAdressenList = new PersonenAdressenManager2016(db).Select();
            var allBankkonten = new BankkontenManager2016(db).Select();
            foreach (var personenAdressen in personenAdressenList)
            {
                // Only links whose AdrId matches no loaded address get a new entry, which takes
                // that AdrId as its Id and fixed placeholder names.
                if (adresses.Exists(x => x.Id == personenAdressen.AdrId)) continue;
                var adr = new Adresse2016
                {
                    Id = personenAdressen.AdrId,
                    Vorname = "testVorname",
                    Nachname = "testNachname"
                };
                // Bank accounts are matched by ParentId against the address Id; only the first two
                // found are referenced, as BankkontoId1 and BankkontoId2, and any further ones are
                // ignored.
                var bankkonten = allBankkonten.FindAll(x => x.ParentId == adr.Id);
                if (bankkonten.Count > 0)
                {
                    adr.BankkontoId1 = bankkonten[0].StringId;
                    if (bankkonten.Count > 1)
                    {
                        adr.BankkontoId2 = bankkonten[1].StringId;
                    }
                }
                // Adding to the same list means a later link with this AdrId finds the entry
                // through Exists and is skipped, so each missing Id is added once.
                adresses.Add(adr);
            }
            // Only entries whose EditState is New reach Update, and nothing is written when that
            // filtered list is empty.
            adresses = adresses.FindAll(x => x.EditState == EditState.New);
            if (adresses.Count > 0)
            {
                adrMngr.Update(adresses);
            }
        }

        /// <summary>
        /// Adds GebaudekontoId to Buchungen with relation FK_BuchungGebaudekonto to
        /// Gebaudekonten.Id and removes the OffenePostenBuchungen relation if present; the
        /// RelationExists checks make each relation change happen only when it is needed.
        /// </summary>
        private static void UpdateBuchungen(DbDefinition def)
        {
            var tableName = "Buchungen";
            def.AddColumnLongIfNotExists(tableName, "GebaudekontoId");
            if (!def.RelationExists("FK_BuchungGebaudekonto"))
            {
                def.AddRelation(
                    tableName,
                    "GebaudekontoId",
                    "Gebaudekonten",
                    "Id",
                    "FK_BuchungGebaudekonto",
                    false);
            }
            if (def.RelationExists("OffenePostenBuchungen"))
            {
                def.DropRelation("Buchungen", "OffenePostenBuchungen");
            }
        }

        /// <summary>
        /// Mirrors UpdateBuchungen for OffenePosten, relating its new GebaudekontoId column to
        /// Gebaudekonten.Id.
        /// </summary>
        private static void UpdateOffenePosten(DbDefinition def)
        {
            var tableName = "OffenePosten";
            def.AddColumnLongIfNotExists("OffenePosten", "GebaudekontoId");
            if (!def.RelationExists("FK_OffenepostenGebaudekonto"))
            {
                def.AddRelation(
                    tableName,
                    "GebaudekontoId",
                    "Gebaudekonten",
                    "Id",
                    "FK_OffenepostenGebaudekonto",
                    false);
            }
        }

        /// <summary>
        /// Visits every building returned by GebaudeManager2016.Select and migrates each one's
        /// reserve account on its own.
        /// </summary>
        private static void AlteRücklagkontenÜbernehmen(Database database)
        {
            //für alle Gebäude
            var mngr = new GebaudeManager2016(database);
            foreach (var gebaude in mngr.Select())
            {
                AltesRücklagkontoÜbernehmen(database, gebaude);
            }
        }

        private static void AlteBankkontenÜbernehmen(Database database)
        {
            //für alle Gebäude
            var mngr = new GebaudeManager2016(database);
            foreach (var gebaude in mngr.Select())
            {
                AltesBankkontoÜbernehmen(database, gebaude);
            }
        }

        /// <summary>
        /// Returns an unsaved Gebäudekonto of type Rücklage for the building's reserve bank
        /// account, or null when GetRücklagekonto finds none; saving is left to the caller.
        /// </summary>
        private static Gebäudekonto2016 CreateRücklagenkonto(Database database, Gebaude2016 gebaude)
        {
            Gebäudekonto2016 konto = null;
            //das virtuell Konto als Rücklagekonto verwenden
            var bankkonto = GetRücklagekonto(database, gebaude);
            if (bankkonto != null)
            {
                konto = new Gebäudekonto2016
                {
                    GebaudeId = gebaude.Id,
                    BankkontoId = bankkonto.Id,
                    Typ = GebäudekontoTyp.Rücklage,
                    Bezeichnung = "Rücklagezuführung"
                };
            }
            return konto;
        }

        /// <summary>
        /// Builds the building's main Gebäude-type account from the old Gebäude.BankkontoId. It
        /// returns without writing when the building already has a Gebäude-type account, when
        /// BankkontoId is null or empty, or when no bank account with that id is found. The new row
        /// is marked Hauptkonto and is named after the bank's Institut, or 'Gebäudekonto' when
        /// Institut is empty.
        /// </summary>
        private static void AltesBankkontoÜbernehmen(Database database, Gebaude2016 gebaude)
        {
            //prüfen ob schon Gebäudekonto zum Gebäude gibt
            var gmngr = new GebäudekontenManager2016(database);
            var gebaudekontos = gmngr.SelectByGebäude(gebaude.Id, GebäudekontoTyp.Gebäude);
            if (gebaudekontos.Count > 0) return;

            //Im alten Gebäude die ID vom Bankkonto suchen
            var bankkontoId = gebaude.BankkontoId;
            if (System.String.IsNullOrEmpty(bankkontoId)) return;

            //sind Bankkonto mit der ID vorhanden
            var bmngr = new BankkontenManager2016(database);
            //ins Hauptkonto übernehmen
            var bankkonto = bmngr.SelectById(bankkontoId, true);
            if (bankkonto == null) return;

            var konto = new Gebäudekonto2016
            {
                GebaudeId = gebaude.Id,
                BankkontoId = bankkonto.Id,
                Typ = GebäudekontoTyp.Gebäude,
                Bezeichnung = System.String.IsNullOrEmpty(bankkonto.Institut) ? "Gebäudekonto" : bankkonto.Institut,
                Hauptkonto = true
            };
            gmngr.Update(konto);
        }

        /// <summary>
        /// Creates the reserve account, then points the building's reserve-type Wohnungskosten,
        /// OffenePosten and Buchungen at it. The account must be saved first, because the Id
        /// returned by saving it is the value these rows reference. Each row is marked Modified
        /// before its list goes to the manager's Update, and Update is called even when a list is
        /// empty.
        /// </summary>
        private static void AltesRücklagkontoÜbernehmen(Database database, Gebaude2016 gebaude)
        {
            var gmngr = new GebäudekontenManager2016(database);
            //prüfen ob schon Rücklagekonto zum Gebäude gibt
            if (gmngr.SelectByGebäude(gebaude.Id, GebäudekontoTyp.Rücklage).Count > 0) return;
            var konto = CreateRücklagenkonto(database, gebaude);
            if (konto == null) return;
            //neues Rücklagekonto
            var gebaudekontoId = gmngr.Update(konto);
            //im Wohnungskosten
            var wkmngr = new WohnungskostenManager2016(database);
            // Rows are selected by the building's StringId, while the new account uses gebaude.Id;
            // only rows of type EinnahmeArt.Rücklage are reassigned.
            var wklist = wkmngr.SelectByGebaude(gebaude.StringId).FindAll(x => x.Typ == EinnahmeArt.Rücklage).ToList();
            foreach (var wk in wklist)
            {
                wk.GebäudekontoId = gebaudekontoId;
                wk.EditState = EditState.Modified;
            }
            wkmngr.Update(wklist);

            var offmngr = new OffenepostenManager2016(database);
            var opList = offmngr.SelectByGebaude(gebaude.StringId).FindAll(x => x.Einnahmeart == EinnahmeArt.Rücklage);
            foreach (var op in opList) 
            {
                op.GebaudekontoId = gebaudekontoId;
                op.EditState = EditState.Modified;
            }
            offmngr.Update(opList);

            var bkmngr = new BuchungenManager2016(database);
            var buchungen = bkmngr.SelectByGebaude(gebaude.StringId, false).FindAll(x => x.Einnahmeart == EinnahmeArt.Rücklage);
            foreach (var buchung in buchungen)
            {
                buchung.GebaudekontoId = gebaudekontoId;
                buchung.EditState = EditState.Modified;
            }
            var bMngr = new BuchungenManager2016(database);
            bMngr.Update(buchungen);
        }

        /// <summary>
        /// An explicit RuecklagenkontoId takes priority: when it is set but no account has that id,
        /// the result is null and the virtual account is not tried. Only with an empty id does the
        /// method take the first Virtual account among the building's reserve accounts, or null if
        /// there is none.
        /// </summary>
        private static Bankkonto2016 GetRücklagekonto(Database database, Gebaude2016 gebaude)
        {
            var bmngr = new BankkontenManager2016(database);
            if (System.String.IsNullOrEmpty(gebaude.RuecklagenkontoId) == false)
            {
                string id =  gebaude.RuecklagenkontoId;
                return bmngr.SelectById(id, false);
            }
            //das virtuell Konto als Rücklagekonto verwenden
            return bmngr.SelectFuerGebäudeRücklagen(gebaude.StringId).Find(x => x.Virtual);
        }

        /// <summary>
        /// Adds GebaudekontoId and an identity Id to Wohnungskosten, indexes Id and relates
        /// GebaudekontoId to Gebaudekonten.Id. It also drops the Bezeichnung column if present, so
        /// any data in that column is removed.
        /// </summary>
        private static void UpdateWohnungskosten(DbDefinition def)
        {
            var tableName = "Wohnungskosten";
            def.AddColumnLongIfNotExists("Wohnungskosten", "GebaudekontoId");
            def.AddColumnIdentityIfNotExists(tableName, "Id");
            def.AddIndexIfNotExists("Wohnungskosten", "ind_WohnungskostenId", "Id", true);
            if (!def.RelationExists("FK_WohnungskostenGebaudekonten"))
            {
                def.AddRelation(
                    tableName, 
                    "GebaudekontoId",
                    "Gebaudekonten",
                    "Id",
                    "FK_WohnungskostenGebaudekonten",
                    false);
            }
            if (def.ColumnExists(tableName, "Bezeichnung"))
            {
                def.DropColumn(tableName, "Bezeichnung");
            }
        }

        private static void UpdateGebaudeKonten(DbDefinition def)
        {
            var tableName = "Gebaudekonten";
            // The table, both relations and the pair index are created together, and only when the
            // table is missing; an existing table keeps whatever relations it already has.
            if(!def.TableExists(tableName))
            {
                var sql = GetSqlGebäudekonten();
                def.Execute(sql);
                def.AddRelation(
                    tableName,
                    "GebaudeId",
                    "Gebäude",
                    "Id",
                    "FK_GebaudekontoGebaude",
                    true);
                def.AddRelation(
                    tableName,
                    "BankkontoId",
                    "BankKonten",
                    "Id",
                    "FK_GebaudekontoBankkonto",
                    false);
                // Indexes the GebaudeId and BankkontoId pair, with an index name saying each
                // combination occurs once.
                def.AddIndex(tableName, 
                    "ind_NurEineKombination",
                    $"GebaudeId, BankkontoId",
                    true);
            }
            // The CREATE TABLE statement already includes Hauptkonto, so this only adds the column
            // to a Gebaudekonten table that exists without it.
            if(!def.ColumnExists(tableName, "Hauptkonto"))
            {
                def.AddColumnBool(tableName, "Hauptkonto", false);
            }
        }

        /// <summary>
        /// Gives BankKonten an identity Id with index ind_BankkontoId and adds the int column
        /// SepacoreTyp. It builds its own DbDefinition from the Database, which is why Update006
        /// can call it directly.
        /// </summary>
        private static void UpdateTabelleBankkonten(Database db)
        {
            var def = new DbDefinition(db);
            var tableName = "BankKonten";
            def.AddColumnIdentityIfNotExists(tableName, "Id");
            if(!def.IndexExists("ind_BankkontoId"))
            {
                def.AddIndex(tableName, "ind_BankkontoId", "Id", true);
            }
            var columnName = "SepacoreTyp";
            if(!def.ColumnExists(tableName, columnName))
            {
                def.AddColumnInt(tableName, columnName, true);
                // Sets every existing row to 0 right after the column is added; because this sits
                // inside the ColumnExists check, later runs never reset values that were set
                // since.
                var sql = $"Update {tableName} set {columnName} = 0";
                db.Execute(sql, CommandType.Text);
            }
        }

        private static void UpdateGebäude(DbDefinition def)
        {
            // Relation und Index löschen, die auf das neue Id-Feld laufen würden
            if (def.RelationExists("BankKontenGebäude"))
            {
                def.DropRelation("Gebäude", "BankKontenGebäude");    
            }
            def.AddColumnIdentityIfNotExists("Gebäude", "Id");
            if(!def.IndexExists("ind_GebaudeId"))
            {
                // Gives Gebäude's new Id column the index ind_GebaudeId unless an index of that
                // name already exists.
                def.AddIndex("Gebäude", "ind_GebaudeId", "Id", true);   
            }
        }

        /// <summary>
        /// Builds the CREATE TABLE statement for Gebaudekonten in Access SQL types, one column per
        /// line joined with Environment.NewLine, with Id as the identity primary key.
        /// </summary>
        private static string GetSqlGebäudekonten() => $@"CREATE TABLE Gebaudekonten ({System.Environment.NewLine}" +
                                                       $"    Id Identity(1,1),{System.Environment.NewLine}" +
                                                       $"    GebaudeId Long NOT NULL,{System.Environment.NewLine}" +
                                                       $"    BankkontoId Long NOT NULL,{System.Environment.NewLine}" +
                                                       $"    Typ int NOT NULL DEFAULT 0,{System.Environment.NewLine}" +
                                                       $"    Bezeichnung Text(50) NOT NULL,{System.Environment.NewLine}" +
                                                       $"    Hauptkonto yesno default false,{System.Environment.NewLine}" +
                                                       $"    Constraint PK_Gebaudekonten Primary Key (Id))";
    }
}
