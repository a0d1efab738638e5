/*
 * Migrates a database's schema and data through versions "2025.00.0001" to "2025.00.0013". Update
 * compares the stored version string with each step's target and runs only the steps above it. It
 * hands one DbDefinition, built from the Database, to thirteen UpdateNNN methods, whose private
 * helpers add or drop columns, tables and relations and copy or seed rows through
 * Database.Execute. Steps must run in numeric order because later ones read or reference what
 * earlier ones leave behind; for example, step 003 reads Abrechnungsinfos.Emission before step 004
 * drops it. The version row in System is written twice: after step 001 and after step 013.
 */
using System;
using System.Data;
using System.Globalization;

namespace Lib.DB.Update
{
  /// <summary>
  /// Entry point for the 2025 schema steps. The only state passed between steps is the database
  /// itself and the unchanged currentVersion string that every step compares against.
  /// </summary>
  public static class Updater2025
  {
    /// <summary>
    /// currentVersion is the version read before the run, and every step sees that same value, not
    /// the one written after step 001. The method returns false on every path that completes;
    /// failures leave through the rethrown exception instead.
    /// </summary>
    public static bool Update(Database db, string currentVersion)
    {
      // Ordinal comparison works because every version has the same zero-padded width:
      // "2025.00.0009" sorts before "2025.00.0010" since '0' < '1' at the first differing
      // character, and any "2024..." string sorts below all of these. At "2025.00.0013" or higher,
      // nothing runs. A null currentVersion compares below every string, so all steps run.
      if (string.Compare(currentVersion, "2025.00.0013", StringComparison.Ordinal) < 0)
      {
        // Step 001 gets its own transaction and commit, so a lower version is raised to
        // "2025.00.0001" before anything else runs. If a later step fails, the rollback undoes only
        // steps 002 to 013, and the next start skips 001.
        db.BeginTransaction();
        try
        {
          // One DbDefinition serves both transactions, so every step works through the same
          // Database connection.
          DbDefinition def = new(db);
          Update001(def, currentVersion);
          // The version is written only if it was below step 001, so a higher version is never
          // lowered. For example, with "2025.00.0005" the write is skipped, the outer check still
          // holds, steps 002 to 005 skip themselves, and steps 006 to 013 run.
          if (string.Compare(currentVersion, "2025.00.0001", StringComparison.Ordinal) < 0)
            db.Execute("Update System set Versionsnummer = '2025.00.0001'", CommandType.Text);
          db.Commit();

          // Steps 002 to 013 share one transaction, and the version is only written when all of
          // them succeed. After a failure the database keeps the version it had after step 001,
          // and the next run repeats the whole block.
          db.BeginTransaction();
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
          db.Execute("Update System set Versionsnummer = '2025.00.0013'", CommandType.Text);
          db.Commit();
        }
        catch (Exception ex)
        {
          // The exception is logged, then the open transaction is rolled back and the exception
          // rethrown. If step 001 itself failed, that rollback undoes step 001; otherwise it
          // undoes the second block only.
          Logger.LogException(ex);
          db.Rollback();
          throw;
        }

      }

      return false;
    }

    /// <summary>
    /// Adds the CO2 columns to Gebäuden and folds Emissionsart 2 into 1. Step 002 depends on this,
    /// because it drops the Emissionsarten table only after no row still uses Id 2.
    /// </summary>
    private static void Update001(DbDefinition def, string currentVersion)
    {
      if (string.Compare(currentVersion, "2025.00.0001", StringComparison.Ordinal) < 0)
      {
        TabelleGebäudeFürCo2Erweitern(def);
        EmissionsartLöschen(def);
      }
    }

    /// <summary>
    /// Removes Emissionsarten and the Abrechnungsinfos column pointing at it. This must follow step
    /// 001, which has already moved every reference from Id 2 to Id 1.
    /// </summary>
    private static void Update002(DbDefinition def, string currentVersion)
    {
      if (string.Compare(currentVersion, "2025.00.0002", StringComparison.Ordinal) < 0)
      {
        AbrechnungsartenEntfernen(def);
      }
    }

    /// <summary>
    /// Copies each building's highest Abrechnungsinfos.Emission into a new Gebäuden column. It must
    /// run before step 004, which drops that source column.
    /// </summary>
    public static void Update003(DbDefinition def, string currentVersion)
    {
      if (string.Compare(currentVersion, "2025.00.0003", StringComparison.Ordinal) < 0)
      {
        EmissionsfaktorZuGebäude(def);
      }
    }

    /// <summary>
    /// Drops the emission column that step 003 has just read; run earlier, step 003's query would
    /// have nothing to select.
    /// </summary>
    public static void Update004(DbDefinition def, string currentVersion)
    {
      if (string.Compare(currentVersion, "2025.00.0004", StringComparison.Ordinal) < 0)
      {
        def.DropColumnIfExists("Abrechnungsinfos", "Emission");
      }
    }

    /// <summary>
    /// Sets every existing building to MwstTypId 3 before the relation to MwstTypen is added, so
    /// current rows already point at that id when the constraint is created.
    /// </summary>
    public static void Update005(DbDefinition def, string currentVersion)
    {
      if (string.Compare(currentVersion, "2025.00.0005", StringComparison.Ordinal) < 0)
      {
        def.AddColumnLong("Gebäuden", "MwstTypId", true, 3);
        string s = "Update Gebäuden SET MwstTypId = 3";
        def.Database.Execute(s, CommandType.Text);
        def.AddRelation("Gebäuden", "MwstTypId", "MwstTypen", "Id", "FK_GebäudenMwsttypen", false);
      }
    }

    /// <summary>
    /// Adds the Co2Pflicht flag with false as the value passed, then sets it true only for
    /// Brennstoffe Ids 1 to 8. Every other fuel row keeps the value the column was added with.
    /// </summary>
    public static void Update006(DbDefinition def, string currentVersion)
    {
      if (string.Compare(currentVersion, "2025.00.0006", StringComparison.Ordinal) < 0)
      {
        def.AddColumnBoolIfNotExists("Brennstoffe", "Co2Pflicht", false);
        def.Database.Execute("UPDATE Brennstoffe SET Co2Pflicht = True WHERE Id in (1,2,3,4,5,6,7,8)", CommandType.Text);
      }
    }

    /// <summary>
    /// Links each building to a Umlageschlüssel row through UmlagekeyId.
    /// </summary>
    public static void Update007(DbDefinition def, string currentVersion)
    {
      if (string.Compare(currentVersion, "2025.00.0007", StringComparison.Ordinal) < 0)
      {
        UmlageschlüsselAbrInfo(def);
      }
    }

    /// <summary>
    /// Adds UmlagekeyId with 6 as the value passed, creates the relation to Umlageschlüssel, and
    /// then sets every building to 6. Here the relation comes before the update, unlike the
    /// MwstTypId sequence in step 005.
    /// </summary>
    private static void UmlageschlüsselAbrInfo(DbDefinition def)
    {
      def.AddColumnLong("Gebäuden", "UmlagekeyId", true, 6);
      def.AddRelation("Gebäuden", "UmlagekeyId", "Umlageschlüssel", "Id", "FK_GebäudenUmlageschlüssel", false);
      string s = "Update Gebäuden SET UmlagekeyId = 6";
      def.Database.Execute(s, CommandType.Text);
    }

    /// <summary>
    /// Turns fixed per-flat figures into dated rows in Wohnungszahlen and gives Wohnungen Von/Bis
    /// date columns.
    /// </summary>
    public static void Update008(DbDefinition def, string currentVersion)
    {
      if (string.Compare(currentVersion, "2025.00.0008", StringComparison.Ordinal) < 0)
      {
        AbrechnungenDynamischMachen(def);
      }
    }

    /// <summary>
    /// Adds two 60-character text columns, Land1 and Land2, to Adressen. The IfNotExists variants
    /// let a repeated run pass over columns that are already present.
    /// </summary>
    public static void Update009(DbDefinition def, string currentVersion)
    {
      if (string.Compare(currentVersion, "2025.00.0009", StringComparison.Ordinal) < 0)
      {
        def.AddColumnTextIfNotExists("Adressen", "Land1", 60);
        def.AddColumnTextIfNotExists("Adressen", "Land2", 60);
      }
    }

    /// <summary>
    /// The date columns are added before CreateTableWohnungszahlen, which moves the old numeric
    /// columns out of Wohnungen and drops them.
    /// </summary>
    private static void AbrechnungenDynamischMachen(DbDefinition def)
    {
      def.AddColumnDateIfNotExists("Wohnungen", "Von", false, null);
      def.AddColumnDateIfNotExists("Wohnungen", "Bis", false, null);
      CreateTableWohnungszahlen(def);
    }

    /// <summary>
    /// Rollen is created first because TableVorgangadressenErweitern adds a relation from
    /// VorgangAdressen.RolleId to Rollen.Id. VorgangAdressen itself comes from step 010.
    /// </summary>
    public static void Update011(DbDefinition def, string currentVersion)
    {
      if (string.Compare(currentVersion, "2025.00.0011", StringComparison.Ordinal) < 0)
      {
        CreateTableRollen(def);
        TableVorgangadressenErweitern(def);
      }
    }

    /// <summary>
    /// The relation is added only inside the ColumnExists check, so a run that finds RolleId
    /// already present creates neither the column nor the relation again.
    /// </summary>
    private static void TableVorgangadressenErweitern(DbDefinition def)
    {
      if(!def.ColumnExists("VorgangAdressen", "RolleId"))
      {
        def.AddColumnIntIfNotExists("VorgangAdressen", "RolleId", false);
        def.AddRelation("VorgangAdressen", "RolleId", "Rollen", "Id", "FK_VorgangadressenRollen", false);
      }
    }

    /// <summary>
    /// Creates Rollen if absent and then seeds three roles with explicit Ids. Step 012 relies on Id
    /// 1, 'Lieferant', when it fills GebäudeAdressen. In these inserts, -1 and 0 are the yes/no
    /// values written as numbers, with -1 standing for true, so only Lieferant is marked IstSystem.
    /// </summary>
    private static void CreateTableRollen(DbDefinition def)
    {
      if (!def.TableExists("Rollen"))
      {
        string s = $@"CREATE TABLE Rollen ({Environment.NewLine}    Id Identity(1,1),{Environment.NewLine}    Bezeichnung Text(50) NOT NULL,{Environment.NewLine}    IstSystem yesno default false,{Environment.NewLine}    Constraint PK_Rollen Primary Key (Id),{Environment.NewLine}    Constraint Idx_RollenBezeichnung UNIQUE (Bezeichnung))";
        def.Database.Execute(s, CommandType.Text);
      }

      // The seed inserts run whether or not the table already existed.
      string i = "INSERT INTO Rollen (Id, Bezeichnung, IstSystem ) VALUES";
      Database db = def.Database;

      db.Execute($"{i}(1,'Lieferant', -1)", CommandType.Text);
      db.Execute($"{i}(2,'Dienstleister', 0)", CommandType.Text);
      db.Execute($"{i}(3,'Hausmeister', 0)", CommandType.Text);
    }

    /// <summary>
    /// Replaces the AdresseRollen table with GebäudeAdressen, which links a building, an address
    /// and a role from the Rollen table created in step 011.
    /// </summary>
    public static void Update012(DbDefinition def, string currentVersion)
    {
      if (string.Compare(currentVersion, "2025.00.0012", StringComparison.Ordinal) < 0)
      {
        RemoveTableAdresseRollen(def);
        CreateTableGebäudeAdressen(def);
      }
    }

    /// <summary>
    /// Both relations are dropped before the table, since a table that other relations still point
    /// at or from cannot be dropped first.
    /// </summary>
    private static void RemoveTableAdresseRollen(DbDefinition def)
    {
      if (def.TableExists("AdresseRollen"))
      {
        def.DropRelation("AdresseRollen", "FK_AdresserollenAdressen");
        def.DropRelation("AdresseRollen", "FK_AdresserollenRollen");
        def.DropTable("AdresseRollen");
      }
    }

    /// <summary>
    /// GebäudeAdressen allows each (GebäudeId, AdresseId, RolleId) triple only once. Its three
    /// relations point at Gebäuden, Adressen and Rollen, which must all exist by now.
    /// </summary>
    private static void CreateTableGebäudeAdressen(DbDefinition def)
    {
      if (!def.TableExists("GebäudeAdressen"))
      {
        string s = $@"CREATE TABLE GebäudeAdressen ({Environment.NewLine}    Id Identity(1,1),{Environment.NewLine}    GebäudeId long NOT NULL,{Environment.NewLine}    AdresseId long NOT NULL,{Environment.NewLine}    RolleId long NOT NULL,{Environment.NewLine}    Bemerkung Text(255) NULL,{Environment.NewLine}    Constraint PK_GebäudeAdressen Primary Key (Id),{Environment.NewLine}    Constraint Idx_GebäudeAdressen UNIQUE (GebäudeId, AdresseId, RolleId))";
        def.Database.Execute(s, CommandType.Text);
        def.AddRelation("GebäudeAdressen", "GebäudeId", "Gebäuden", "Id", "FK_GebäudeAdressenGebäuden", true);
        def.AddRelation("GebäudeAdressen", "AdresseId", "Adressen", "Id", "FK_GebäudeAdressenAdressen", false);
        def.AddRelation("GebäudeAdressen", "RolleId", "Rollen", "Id", "FK_GebäudeAdressenRollen", false);

        // Pairs every active building with every address flagged IstLieferant and gives each pair
        // role 1, Lieferant. For example, 3 active buildings and 2 supplier addresses produce 6
        // rows. Since each pair appears once, the unique index holds.
        s = "INSERT INTO GebäudeAdressen ( GebäudeId, AdresseId, RolleId ) SELECT Gebäuden.Id, Adressen.Id, 1 FROM Gebäuden, Adressen WHERE Adressen.IstLieferant = True AND Gebäuden.Deaktiviert = False";
        def.Database.Execute(s, CommandType.Text);
      }
    }

    /// <summary>
    /// Renames the report files of the two contact reports. This depends on step 010 having already
    /// renamed the reports themselves to 'Kontaktliste' and 'Kontaktkartei'.
    /// </summary>
    public static void Update013(DbDefinition def, string currentVersion)
    {
      if (string.Compare(currentVersion, "2025.00.0013", StringComparison.Ordinal) < 0)
      {
        AdressenZuKontakten(def);
      }
    }

    /// <summary>
    /// Both updates join ReportFiles to Reports so that only files belonging to the renamed contact
    /// reports change. Another report with a file called 'Adressen' or 'AdrKartei' is left alone.
    /// </summary>
    private static void AdressenZuKontakten(DbDefinition def)
    {
      string s = "UPDATE Reports INNER JOIN ReportFiles ON Reports.Id = ReportFiles.ReportId SET ReportFiles.Bezeichnung = 'Kontakte' WHERE ReportFiles.Bezeichnung = 'Adressen' AND Reports.Bezeichnung = 'Kontaktliste'";
      def.Database.Execute(s, CommandType.Text);
      s = "UPDATE Reports INNER JOIN ReportFiles ON Reports.Id = ReportFiles.ReportId SET ReportFiles.Bezeichnung = 'Kontaktkartei' WHERE ReportFiles.Bezeichnung = 'AdrKartei' AND Reports.Bezeichnung = 'Kontaktkartei'";
      def.Database.Execute(s, CommandType.Text);
    }

    /// <summary>
    /// Builds the Vorgang tables in dependency order. Vorgangsarten and Aktivitätsarten come first,
    /// because VorgangAktivitäten, Vorgänge and Aktivitäten reference them. Vorgänge comes before
    /// Aktivitäten and VorgangAdressen, which reference it. Reordering these calls would add
    /// relations to tables that do not exist yet.
    /// </summary>
    public static void Update010(DbDefinition def, string currentVersion)
    {
      if (string.Compare(currentVersion, "2025.00.0010", StringComparison.Ordinal) < 0)
      {
        AdressenreportsUmbenennen(def);
        CreateTableVorgangsarten(def);
        CreateTableAktivitätsarten(def);
        CreateTableVorgangAktivitäten(def);
        CreateTableVorgänge(def);
        CreateTableAktivitäten(def);
        CreateTableVorgangAdressen(def);
      }
    }

    /// <summary>
    /// VorgangAdressen lets each address appear once per Vorgang, enforced by the unique index on
    /// (VorgangId, AdresseId). Step 011 later adds RolleId to it.
    /// </summary>
    private static void CreateTableVorgangAdressen(DbDefinition def)
    {
      if (!def.TableExists("VorgangAdressen"))
      {
        string s = $@"CREATE TABLE VorgangAdressen ({Environment.NewLine+"    Id Identity(1,1),"+Environment.NewLine}    VorgangId long NOT NULL,{Environment.NewLine}    AdresseId long NOT NULL,{Environment.NewLine}    Bemerkung Text(255) NULL,{Environment.NewLine}    Constraint PK_VorgangAdressen Primary Key (Id),{Environment.NewLine}    Constraint Idx_VorgangAdressen UNIQUE (VorgangId, AdresseId))";
        def.Database.Execute(s, CommandType.Text);
        def.AddRelation("VorgangAdressen", "VorgangId", "Vorgänge", "Id", "FK_VorgangAdressenVorgänge", true);
        def.AddRelation("VorgangAdressen", "AdresseId", "Adressen", "Id", "FK_VorgangAdressenAdressen", false);
      }
    }

    /// <summary>
    /// Creates Vorgangsarten if absent and seeds eight kinds with Ids 1 to 8, all marked IstSystem
    /// (-1). CreateTableVorgangAktivitäten uses these Ids directly as VorgangsartId values, so the
    /// two lists must stay in step.
    /// </summary>
    private static void CreateTableVorgangsarten(DbDefinition def)
    {
      if (!def.TableExists("Vorgangsarten"))
      {
        string s = $@"CREATE TABLE Vorgangsarten ({Environment.NewLine}    Id Identity(1,1),{Environment.NewLine}    Bezeichnung Text(50) NOT NULL,{Environment.NewLine}    IstSystem yesno default false,{Environment.NewLine}    Constraint PK_Vorgangsarten Primary Key (Id),{Environment.NewLine}    Constraint Idx_VorgangsartenBezeichnung UNIQUE (Bezeichnung))";
        def.Database.Execute(s, CommandType.Text);
      }
      string i = "INSERT INTO Vorgangsarten (Id, Bezeichnung, IstSystem ) VALUES";
      Database db = def.Database;

      db.Execute($"{i}(1,'Eigentümerversammlung', -1)", CommandType.Text);
      db.Execute($"{i}(2,'Jahresabschluss', -1)", CommandType.Text);
      db.Execute($"{i}(3,'Kleinreparatur', -1)", CommandType.Text);
      db.Execute($"{i}(4,'Ortsbesichtigung', -1)", CommandType.Text);
      db.Execute($"{i}(5,'Reparatur/Instandsetzung', -1)", CommandType.Text);
      db.Execute($"{i}(6,'Vermietungsgespräch', -1)", CommandType.Text);
      db.Execute($"{i}(7,'Wohnungsabnahme', -1)", CommandType.Text);
      db.Execute($"{i}(8,'Wohnungsübergabe', -1)", CommandType.Text);
    }
    /// <summary>
    /// Creates Aktivitätsarten and fills it from the Aktivitäsarten enum. Each row's Id is the
    /// member's number and its Bezeichnung is the member's name, so Prüfung becomes (8, 'Prüfung').
    /// </summary>
    private static void CreateTableAktivitätsarten(DbDefinition def)
    {
      string s = $@"CREATE TABLE Aktivitätsarten ({Environment.NewLine}    Id Identity(1,1),{Environment.NewLine}    Bezeichnung Text(50) NOT NULL,{Environment.NewLine}    IstSystem yesno default false,{Environment.NewLine}    Constraint PK_Aktivitätsarten Primary Key (Id),{Environment.NewLine}    Constraint Idx_AktivitätsartenBezeichnung UNIQUE (Bezeichnung))";
      def.Database.Execute(s, CommandType.Text);
      string s1 = "INSERT INTO Aktivitätsarten (Id, Bezeichnung, IstSystem) VALUES";
      Database db = def.Database;

      db.Execute($"{s1}({(int)Aktivitäsarten.Angebotsanfrage},'{Aktivitäsarten.Angebotsanfrage}', -1)", CommandType.Text);
      db.Execute($"{s1}({(int)Aktivitäsarten.Angebotsabsage},'{Aktivitäsarten.Angebotsabsage}', -1)", CommandType.Text);
      db.Execute($"{s1}({(int)Aktivitäsarten.Auftragserteilung},'{Aktivitäsarten.Auftragserteilung}', -1)", CommandType.Text);
      db.Execute($"{s1}({(int)Aktivitäsarten.Dokumentation},'{Aktivitäsarten.Dokumentation}', -1)", CommandType.Text);
      db.Execute($"{s1}({(int)Aktivitäsarten.Information},'{Aktivitäsarten.Information}', -1)", CommandType.Text);
      db.Execute($"{s1}({(int)Aktivitäsarten.Ortstermin},'{Aktivitäsarten.Ortstermin}', -1)", CommandType.Text);
      db.Execute($"{s1}({(int)Aktivitäsarten.Kostenschätzung},'{Aktivitäsarten.Kostenschätzung}', -1)", CommandType.Text);
      db.Execute($"{s1}({(int)Aktivitäsarten.Prüfung},'{Aktivitäsarten.Prüfung}', -1)", CommandType.Text);
      db.Execute($"{s1}({(int)Aktivitäsarten.Protokollierung},'{Aktivitäsarten.Protokollierung}', -1)", CommandType.Text);
      db.Execute($"{s1}({(int)Aktivitäsarten.Rechnungseingang},'{Aktivitäsarten.Rechnungseingang}', -1)", CommandType.Text);
      db.Execute($"{s1}({(int)Aktivitäsarten.Rücksprache},'{Aktivitäsarten.Rücksprache}', -1)", CommandType.Text);
      db.Execute($"{s1}({(int)Aktivitäsarten.Terminplanung},'{Aktivitäsarten.Terminplanung}', -1)", CommandType.Text);
      db.Execute($"{s1}({(int)Aktivitäsarten.Verwaltungsarbeiten},'{Aktivitäsarten.Verwaltungsarbeiten}', -1)", CommandType.Text);
      db.Execute($"{s1}({(int)Aktivitäsarten.Zurückstellung},'{Aktivitäsarten.Zurückstellung}', -1)", CommandType.Text);
    }

    /// <summary>
    /// Holds the default activity templates for each Vorgangsart. Rows are inserted without
    /// OrderNr, so each gets the column default 0, and their order within a kind is not recorded.
    /// </summary>
    private static void CreateTableVorgangAktivitäten(DbDefinition def)
    {
      string s = $@"CREATE TABLE VorgangAktivitäten ({Environment.NewLine}    Id Identity(1,1),{Environment.NewLine}    VorgangsartId long NOT NULL,{Environment.NewLine}    AktivitätsartId long NOT NULL,{Environment.NewLine}    Beschreibung Text(255) NULL,{Environment.NewLine}    OrderNr int NOT NULL default 0,{Environment.NewLine}    Constraint PK_VorgangAktivitäten Primary Key (Id))";
      def.Database.Execute(s, CommandType.Text);
      def.AddRelation("VorgangAktivitäten", "VorgangsartId", "Vorgangsarten", "Id", "FK_VorgangAktivitätenVorgangsarten", true);
      def.AddRelation("VorgangAktivitäten", "AktivitätsartId", "Aktivitätsarten", "Id", "FK_VorgangAktivitätenAktivitätsarten", false);

      // The first value of each insert is a Vorgangsarten Id seeded above: 1
      // Eigentümerversammlung, 2 Jahresabschluss, 3 Kleinreparatur, 4 Ortsbesichtigung, 5
      // Reparatur/Instandsetzung, 6 Vermietungsgespräch, 7 Wohnungsabnahme, 8 Wohnungsübergabe.
      // The second value is the enum member cast to its number.
      string s1 = "INSERT INTO VorgangAktivitäten (VorgangsartId, AktivitätsartId, Beschreibung) VALUES";
      Database db = def.Database;

      s = $"{s1}(1,{(int)Aktivitäsarten.Verwaltungsarbeiten},'Eigentümerabrechnungen erstellen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(1,{(int)Aktivitäsarten.Verwaltungsarbeiten},'Wirtschaftsplan erstellen')";
      db.Execute(s, CommandType.Text);
      // The C# escape \n puts a real line break inside the SQL literal, so this description is
      // stored as two lines.
      s = $"{s1}(1,{(int)Aktivitäsarten.Rücksprache},'Rechnungen und Wirtschaftsplan mit Verwaltungsbeirat\n besprechen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(1,{(int)Aktivitäsarten.Terminplanung},'Termin für Eigentümerversammlung festlegen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(1,{(int)Aktivitäsarten.Verwaltungsarbeiten},'Versammlungsraum organisieren')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(1,{(int)Aktivitäsarten.Verwaltungsarbeiten},'Tagesordnungspunkte festlegen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(1,{(int)Aktivitäsarten.Information},'Einladung zur Eigentümerversammlung versenden')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(1,{(int)Aktivitäsarten.Ortstermin},'Eigentümerversammlung durchführen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(1,{(int)Aktivitäsarten.Dokumentation},'Beschlussfassung dokumentieren')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(1,{(int)Aktivitäsarten.Information},'Beschlussfassung versenden')";
      db.Execute(s, CommandType.Text);

      s = $"{s1}(2,{(int)Aktivitäsarten.Verwaltungsarbeiten},'Alle Buchungen inkl. Abgrenzungsbuchungen durchführen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(2,{(int)Aktivitäsarten.Verwaltungsarbeiten},'Verbräuche und Restbestände erfassen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(2,{(int)Aktivitäsarten.Verwaltungsarbeiten},'Abrechnungen erstellen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(2,{(int)Aktivitäsarten.Verwaltungsarbeiten},'Bestandsübernahme durchführen')";
      db.Execute(s, CommandType.Text);

      s = $"{s1}(3,{(int)Aktivitäsarten.Ortstermin},'Ortsbesichtigung durchführen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(3,{(int)Aktivitäsarten.Protokollierung},'Besichtigungsprotokoll erstellen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(3,{(int)Aktivitäsarten.Angebotsanfrage},'Angebotsanfrage an Handwerker versenden')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(3,{(int)Aktivitäsarten.Auftragserteilung},'Auftrag an Handwerker erteilen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(3,{(int)Aktivitäsarten.Angebotsabsage},'Angebote absagen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(3,{(int)Aktivitäsarten.Dokumentation},'Abschluss der Kleinreparatur dokumentieren')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(3,{(int)Aktivitäsarten.Rechnungseingang},'Rechnung im Rechnungseingangsbuch erfassen')";
      db.Execute(s, CommandType.Text);

      s = $"{s1}(4,{(int)Aktivitäsarten.Terminplanung},'Ortstermin vereinbaren')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(4,{(int)Aktivitäsarten.Ortstermin},'Ortsbesichtigung durchführen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(4,{(int)Aktivitäsarten.Protokollierung},'Besichtigungsprotokoll erstellen')";
      db.Execute(s, CommandType.Text);

      s = $"{s1}(5,{(int)Aktivitäsarten.Prüfung},'Prüfen, ob Sondervereinbarungen zu berücksichtigen sind')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(5,{(int)Aktivitäsarten.Ortstermin},'Schadensfall vor Ort besichtigen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(5,{(int)Aktivitäsarten.Dokumentation},'Besichtigungsprotokoll erstellen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(5,{(int)Aktivitäsarten.Prüfung},'Prüfen, ob Versicherungsfall vorliegt')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(5,{(int)Aktivitäsarten.Information},'Versicherung informieren')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(5,{(int)Aktivitäsarten.Prüfung},'Prüfen, ob ein Garantiefall vorliegt')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(5,{(int)Aktivitäsarten.Information},'Beirat, Eigentümer, etc. informieren')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(5,{(int)Aktivitäsarten.Angebotsanfrage},'Angebotsanfrage an Handwerker versenden')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(5,{(int)Aktivitäsarten.Kostenschätzung},'Kostenschätzung erstellen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(5,{(int)Aktivitäsarten.Rücksprache},'Rücksprache mit Beirat, Eigentümer etc. nehmen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(5,{(int)Aktivitäsarten.Zurückstellung},'Maßnmahme ggf. zurückstellen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(5,{(int)Aktivitäsarten.Auftragserteilung},'Auftrag an Handwerker erteilen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(5,{(int)Aktivitäsarten.Angebotsabsage},'Angebot absagen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(5,{(int)Aktivitäsarten.Information},'Beirat, Eigentümer etc. informieren')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(5,{(int)Aktivitäsarten.Dokumentation},'Abschluss der Reparatur/Instandsetzung dokumentieren')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(5,{(int)Aktivitäsarten.Rechnungseingang},'Rechnung im Rechnungseingangsbuch erfassen')";
      db.Execute(s, CommandType.Text);

      s = $"{s1}(6,{(int)Aktivitäsarten.Terminplanung},'Besichtigungstermin zusammen mit Vermieter festlegen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(6,{(int)Aktivitäsarten.Ortstermin},'Mietinteressenten prüfen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(6,{(int)Aktivitäsarten.Verwaltungsarbeiten},'Mietvertrag vorbereiten und versenden')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(6,{(int)Aktivitäsarten.Information},'Mietvertrag versenden')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(6,{(int)Aktivitäsarten.Terminplanung},'Termin für Wohnungsübergabe planen')";
      db.Execute(s, CommandType.Text);

      s = $"{s1}(7,{(int)Aktivitäsarten.Terminplanung},'Termin mit Vormieter vereinbaren')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(7,{(int)Aktivitäsarten.Ortstermin},'Gemeinsame Wohnungsbesichtigung/Abnahme')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(7,{(int)Aktivitäsarten.Dokumentation},'Abnahmeprotokoll erstellen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(7,{(int)Aktivitäsarten.Information},'Übergabeprotokoll an Altmieter versenden')";
      db.Execute(s, CommandType.Text);

      s = $"{s1}(8,{(int)Aktivitäsarten.Terminplanung},'Termin mit Neumieter vereinbaren')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(8,{(int)Aktivitäsarten.Ortstermin},'Gemeinsame Wohnungsbesichtigung/Übergabe')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(8,{(int)Aktivitäsarten.Dokumentation},'Übergabeprotokoll erstellen')";
      db.Execute(s, CommandType.Text);
      s = $"{s1}(8,{(int)Aktivitäsarten.Information},'Übergabeprotokoll an Neumieter versenden')";
      db.Execute(s, CommandType.Text);
    }

    /// <summary>
    /// Vorgänge ties each Vorgang to a kind and a building, and optionally to a flat, tenant or
    /// owner, which is why those three columns are nullable. Prio defaults to 1.
    /// </summary>
    private static void CreateTableVorgänge(DbDefinition def)
    {
      if (!def.TableExists("Vorgänge"))
      {

        string s = $@"CREATE TABLE Vorgänge ({Environment.NewLine}    Id Identity(1,1),{Environment.NewLine}    VorgangsartId long NOT NULL,{Environment.NewLine}    GebäudeId long NOT NULL,{Environment.NewLine}    WohnungId long NULL,{Environment.NewLine}    MieterId long NULL,{Environment.NewLine}    EigentümerId long NULL,{Environment.NewLine}    Bezeichnung Text(40) NOT NULL,{Environment.NewLine}    Beschreibung MEMO NULL,{Environment.NewLine}    FälligAm DATE NULL,{Environment.NewLine}    ErledigtAm DATE NULL,{Environment.NewLine}    Prio int NOT NULL default 1,{Environment.NewLine}    IstTermin yesno default false,{Environment.NewLine}    Constraint PK_Vorgänge Primary Key (Id))";
        def.Database.Execute(s, CommandType.Text);

        def.AddRelation("Vorgänge", "VorgangsartId", "Vorgangsarten", "Id", "FK_VorgängeVorgangsarten", false);
        def.AddRelation("Vorgänge", "GebäudeId", "Gebäuden", "Id", "FK_VorgängeGebäuden", true);
        def.AddRelation("Vorgänge", "WohnungId", "Wohnungen", "Id", "FK_VorgängeWohnungen", true);
        def.AddRelation("Vorgänge", "MieterId", "Mieter", "Id", "FK_VorgängeMieter", true);
        def.AddRelation("Vorgänge", "EigentümerId", "Eigentümer", "Id", "FK_VorgängeEigentümer", true);
      }
    }
    /// <summary>
    /// Aktivitäten holds the concrete steps of a Vorgang, each typed by an Aktivitätsart and
    /// carrying its own due and done dates.
    /// </summary>
    public static void CreateTableAktivitäten(DbDefinition def)
    {
      if (!def.TableExists("Aktivitäten"))
      {

        string s = $@"CREATE TABLE Aktivitäten ({Environment.NewLine}    Id Identity(1,1),{Environment.NewLine}    VorgangId long NOT NULL,{Environment.NewLine}    AktivitätsartId long NOT NULL,{Environment.NewLine}    OrderNr int NOT NULL default 0,{Environment.NewLine}    Beschreibung Text(255) NULL,{Environment.NewLine}    FälligAm DATE NULL,{Environment.NewLine}    ErledigtAm DATE NULL,{Environment.NewLine}    IstTermin yesno default false,{Environment.NewLine}    Constraint PK_Aktivitäten Primary Key (Id))";
        def.Database.Execute(s, CommandType.Text);

        def.AddRelation("Aktivitäten", "VorgangId", "Vorgänge", "Id", "FK_AktivitätenVorgänge", true);
        def.AddRelation("Aktivitäten", "AktivitätsartId", "Aktivitätsarten", "Id", "FK_AktivitätenAktivitätsarten", false);
      }
    }

    /// <summary>
    /// Renames the two address reports and moves them into the report group 'Kontakte'. Step 013
    /// matches on the new names.
    /// </summary>
    private static void AdressenreportsUmbenennen(DbDefinition def)
    {
      string s = "UPDATE Reports SET Reports.Bezeichnung = 'Kontaktkartei', Reports.Reportgruppe = 'Kontakte'  WHERE Bezeichnung = 'Adresskartei'";
      def.Database.Execute(s, CommandType.Text);
      s = "UPDATE Reports SET Reports.Bezeichnung = 'Kontaktliste', Reports.Reportgruppe = 'Kontakte'  WHERE Bezeichnung = 'Adressliste'";
      def.Database.Execute(s, CommandType.Text);
    }

    /// <summary>
    /// Copies Personenzahlen and eight Wohnungen columns into dated rows of Wohnungszahlen, then
    /// removes the sources. All copies must finish before the drops. Typ marks the source: 1
    /// Personen, 2 Fläche, 3 FlächeBeheizt, 4 UmbauterRaum, 5 Miteigentumsanteil, 6 AnzahlZimmer, 7
    /// Aufzug, 8 AnzahlHkvZähler, 9 AnzahlWasserzähler.
    /// </summary>
    private static void CreateTableWohnungszahlen(DbDefinition def)
    {
      string s = $@"CREATE TABLE Wohnungszahlen ({Environment.NewLine}    Id Identity(1,1),{Environment.NewLine}    WohnungId long NOT NULL,{Environment.NewLine}    Typ long NOT NULL,{Environment.NewLine}    Anzahl double not null,{Environment.NewLine}    Ab Date NOT NULL,{Environment.NewLine}    Constraint Idx_Wohnungszahlen UNIQUE (WohnungId, Typ, Ab),{Environment.NewLine}    Constraint PK_Wohnungszahlen Primary Key (Id))";
      def.Database.Execute(s, CommandType.Text);
      def.AddRelation("Wohnungszahlen", "WohnungId", "Wohnungen", "Id", "FK_WohnungszahlenWohnung", true);

      // Personenzahlen rows keep their own Ab dates and become Typ 1.
      s = "INSERT INTO Wohnungszahlen ( WohnungId, Typ, Anzahl, Ab ) SELECT WohnungId, 1, Personen, Ab FROM Personenzahlen";
      def.Database.Execute(s, CommandType.Text);

      // Ab is built by joining '01.01.' to the building's Baujahr, so Baujahr 1975 gives
      // '01.01.1975' and a missing Baujahr gives '01.01.1900'. Each flat belongs to one building
      // through GebäudeId, so every Typ insert adds at most one row per flat.
      s = "INSERT INTO Wohnungszahlen ( WohnungId, Ab, Anzahl, Typ ) SELECT Wohnungen.Id, '01.01.' & IIf(IsNull(Baujahr),1900, Baujahr), Wohnungen.Fläche, 2 FROM Gebäuden INNER JOIN Wohnungen ON Gebäuden.Id = Wohnungen.GebäudeId";
      def.Database.Execute(s, CommandType.Text);
      s = "INSERT INTO Wohnungszahlen ( WohnungId, Ab, Anzahl, Typ ) SELECT Wohnungen.Id, '01.01.' & IIf(IsNull(Baujahr),1900, Baujahr), Wohnungen.FlächeBeheizt, 3 FROM Gebäuden INNER JOIN Wohnungen ON Gebäuden.Id = Wohnungen.GebäudeId";
      def.Database.Execute(s, CommandType.Text);
      s = "INSERT INTO Wohnungszahlen ( WohnungId, Ab, Anzahl, Typ ) SELECT Wohnungen.Id, '01.01.' & IIf(IsNull(Baujahr),1900, Baujahr), Wohnungen.UmbauterRaum, 4 FROM Gebäuden INNER JOIN Wohnungen ON Gebäuden.Id = Wohnungen.GebäudeId";
      def.Database.Execute(s, CommandType.Text);
      s = "INSERT INTO Wohnungszahlen ( WohnungId, Ab, Anzahl, Typ ) SELECT Wohnungen.Id, '01.01.' & IIf(IsNull(Baujahr),1900, Baujahr), Wohnungen.Miteigentumsanteil, 5 FROM Gebäuden INNER JOIN Wohnungen ON Gebäuden.Id = Wohnungen.GebäudeId";
      def.Database.Execute(s, CommandType.Text);
      s = "INSERT INTO Wohnungszahlen ( WohnungId, Ab, Anzahl, Typ ) SELECT Wohnungen.Id, '01.01.' & IIf(IsNull(Baujahr),1900, Baujahr), Wohnungen.AnzahlZimmer, 6 FROM Gebäuden INNER JOIN Wohnungen ON Gebäuden.Id = Wohnungen.GebäudeId";
      def.Database.Execute(s, CommandType.Text);
      // The Aufzug flag becomes a count: 1 when set, 0 otherwise.
      s = "INSERT INTO Wohnungszahlen ( WohnungId, Ab, Anzahl, Typ ) SELECT Wohnungen.Id, '01.01.' & IIf(IsNull(Baujahr),1900, Baujahr), iif(Wohnungen.Aufzug,1,0), 7 FROM Gebäuden INNER JOIN Wohnungen ON Gebäuden.Id = Wohnungen.GebäudeId";
      def.Database.Execute(s, CommandType.Text);
      s = "INSERT INTO Wohnungszahlen ( WohnungId, Ab, Anzahl, Typ ) SELECT Wohnungen.Id, '01.01.' & IIf(IsNull(Baujahr),1900, Baujahr), Wohnungen.AnzahlHkvZähler, 8 FROM Gebäuden INNER JOIN Wohnungen ON Gebäuden.Id = Wohnungen.GebäudeId";
      def.Database.Execute(s, CommandType.Text);
      s = "INSERT INTO Wohnungszahlen ( WohnungId, Ab, Anzahl, Typ ) SELECT Wohnungen.Id, '01.01.' & IIf(IsNull(Baujahr),1900, Baujahr), Wohnungen.AnzahlWasserzähler, 9 FROM Gebäuden INNER JOIN Wohnungen ON Gebäuden.Id = Wohnungen.GebäudeId";
      def.Database.Execute(s, CommandType.Text);

      // The relation is dropped before Personenzahlen itself. The column drops come last, because
      // the inserts above read those columns.
      def.DropRelation("Personenzahlen", "FK_PersonenzahlenWohnung");
      def.DropTable("Personenzahlen");
      def.DropColumnIfExists("Wohnungen", "AnzahlZimmer");
      def.DropColumnIfExists("Wohnungen", "Fläche");
      def.DropColumnIfExists("Wohnungen", "FlächeBeheizt");
      def.DropColumnIfExists("Wohnungen", "UmbauterRaum");
      def.DropColumnIfExists("Wohnungen", "Miteigentumsanteil");
      def.DropColumnIfExists("Wohnungen", "AnzahlWasserzähler");
      def.DropColumnIfExists("Wohnungen", "AnzahlHkvZähler");
      def.DropColumnIfExists("Wohnungen", "Aufzug");
    }

    /// <summary>
    /// Each member's number is the Aktivitätsarten Id, and its name is the Bezeichnung text written
    /// by CreateTableAktivitätsarten. Renaming or renumbering a member changes what gets seeded and
    /// which Id the VorgangAktivitäten inserts reference.
    /// </summary>
    private enum Aktivitäsarten
    {
      Angebotsanfrage = 1,
      Angebotsabsage = 2,
      Auftragserteilung = 3,
      Dokumentation = 4,
      Information = 5,
      Ortstermin = 6,
      Kostenschätzung = 7,
      Prüfung = 8,
      Protokollierung = 9,
      Rechnungseingang = 10,
      Rücksprache = 11,
      Terminplanung = 12,
      Verwaltungsarbeiten = 13,
      Zurückstellung = 14
    }

    /// <summary>
    /// Adds the nullable Emissionsfaktor column before FülleEmissionsfaktor writes into it.
    /// </summary>
    private static void EmissionsfaktorZuGebäude(DbDefinition def)
    {
      Database db = def.Database;
      def.AddColumnDoubleIfNotExists("Gebäuden", "Emissionsfaktor", true);
      FülleEmissionsfaktor(db);
    }

    private static void FülleEmissionsfaktor(Database db)
    {
      // For each building, takes the largest Emission across every Abrechnungsinfos row of every
      // billing period that building owns. For example, periods holding 0.18 and 0.2 give 0.2.
      string s = $"SELECT Abrechnungsperioden.GebäudeId, Max(Abrechnungsinfos.Emission) FROM Abrechnungsperioden INNER JOIN Abrechnungsinfos ON Abrechnungsperioden.Id = Abrechnungsinfos.AbrechnungsperiodeId GROUP BY Abrechnungsperioden.GebäudeId";
      using IDataReader dr = db.GetDataReader(s);
      {
        while (dr.Read())
        {
          int gid = dr.GetInt32(0);
          // The invariant culture writes the number with a '.' decimal separator, e.g. "0.2", so
          // the SQL literal does not depend on the current culture.
          string emfaktor = Convert.ToString(dr.GetDouble(1), CultureInfo.InvariantCulture);
          s = $"UPDATE Gebäuden SET Emissionsfaktor = {emfaktor} WHERE Id={gid}";
          db.Execute(s, CommandType.Text);
        }
      }
    }

    /// <summary>
    /// The relation from Abrechnungsinfos to Emissionsarten is dropped first; only then can the
    /// table and the EmissionsartId column go.
    /// </summary>
    private static void AbrechnungsartenEntfernen(DbDefinition def)
    {
      def.DropRelation("Abrechnungsinfos", "FK_AbrechnungsinfosEmissionsarten");
      def.DropTable("Emissionsarten");
      def.DropColumn("Abrechnungsinfos", "EmissionsartId");
    }

    /// <summary>
    /// Adds four yes/no columns and one integer column to Gebäuden, all passed false for the third
    /// argument.
    /// </summary>
    private static void TabelleGebäudeFürCo2Erweitern(DbDefinition def)
    {
      def.AddColumnBool("Gebäuden", "IstGewerbe", false);
      def.AddColumnBool("Gebäuden", "HeizanlageVerbessert", false);
      def.AddColumnBool("Gebäuden", "EnergetischVerbessert", false);
      def.AddColumnBool("Gebäuden", "FernwärmeAb2023", false);
      def.AddColumnInt("Gebäuden", "Co2AnteilVermieter", false);
    }

    /// <summary>
    /// References are moved from Id 2 to Id 1 before row 2 is deleted, so no Abrechnungsinfos row
    /// is left pointing at a deleted Emissionsart.
    /// </summary>
    private static void EmissionsartLöschen(DbDefinition def)
    {
      string s = "UPDATE Abrechnungsinfos SET EmissionsartId = 1 WHERE EmissionsartId = 2";
      def.Database.Execute(s, CommandType.Text);
      s = "DELETE FROM Emissionsarten WHERE Id = 2";
      def.Database.Execute(s, CommandType.Text);
    }
  }
}
