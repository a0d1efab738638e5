-- Empty client database (Leer.hv, and the default database QIHausverwaltung.hvd) at version
-- 2025.00.0013: the tables and columns that the managers and the yearly updaters read and write,
-- with the master data that the code looks up by fixed id. The build turns this text into an
-- SQLite file (sqlite3), which the Jet stand-in in stubs/Jet opens as the Jet file.
-- Jet types as the stand-in keeps them: Counter = INTEGER PRIMARY KEY AUTOINCREMENT, Long =
-- INTEGER, Double = DOUBLE, Single = SINGLE, Byte = TINYINT, Yes/No = YESNO (True = -1),
-- Date = DATETIME (days since 1899-12-30), Text(n) = VARCHAR(n), Memo = LONGTEXT; text compares
-- without case as in Jet. Relations are named FOREIGN KEY clauses, unique constraints are indexes.
PRAGMA foreign_keys = ON;

CREATE TABLE "System" (
  "ID" VARCHAR(50) COLLATE NOCASE NOT NULL,
  "Versionsnummer" VARCHAR(12) COLLATE NOCASE,
  "ProgVersion" VARCHAR(255) COLLATE NOCASE,
  "Währung" VARCHAR(10) COLLATE NOCASE,
  "RgNr_Prefix" VARCHAR(20) COLLATE NOCASE,
  "RgNr_LastNr" VARCHAR(20) COLLATE NOCASE,
  "RgNr_Format" VARCHAR(20) COLLATE NOCASE,
  "BnrWarnung" YESNO DEFAULT 0,
  "SepaMandateReferenceNumberCounter" SINGLE,
  "PrenotificationZusatztage" SINGLE,
  "SEPAZahlungsverkehr" YESNO DEFAULT 0,
  "ShowServicePack2UpdateInfo" YESNO DEFAULT 0,
  "sales_tax_flag" YESNO DEFAULT 0,
  "KnowhowcenterAnzeigen" YESNO DEFAULT 0,
  "MHGZeitraum" INTEGER,
  "MHGProzent1" DOUBLE,
  "BackupPath" LONGTEXT COLLATE NOCASE,
  "BackupInterval" INTEGER,
  "Betragsvorgabe" YESNO DEFAULT 0,
  "MieterEigentuemerZeigen" INTEGER,
  "AppStart" INTEGER,
  "MFälligStufe1" TINYINT,
  "MFälligStufe2" TINYINT,
  "MFälligStufe3" TINYINT,
  "MStufe1Titel" VARCHAR(255) COLLATE NOCASE,
  "MStufe2Titel" VARCHAR(255) COLLATE NOCASE,
  "MStufe3Titel" VARCHAR(255) COLLATE NOCASE,
  "MStufe1Text" LONGTEXT COLLATE NOCASE,
  "MStufe2Text" LONGTEXT COLLATE NOCASE,
  "MStufe3Text" LONGTEXT COLLATE NOCASE,
  "MStufe1Gebuhren" DOUBLE,
  "MStufe2Gebuhren" DOUBLE,
  "MStufe3Gebuhren" DOUBLE,
  "MBankVomGebäude" YESNO DEFAULT 0,
  "VBüro" VARCHAR(255) COLLATE NOCASE,
  "VVorname" VARCHAR(255) COLLATE NOCASE,
  "VName" VARCHAR(255) COLLATE NOCASE,
  "VStrasse" VARCHAR(255) COLLATE NOCASE,
  "VPLZ" VARCHAR(20) COLLATE NOCASE,
  "VOrt" VARCHAR(255) COLLATE NOCASE,
  "VTelefon" VARCHAR(50) COLLATE NOCASE,
  "VTelefax" VARCHAR(50) COLLATE NOCASE,
  "VMobilfunk" VARCHAR(50) COLLATE NOCASE,
  "VEMail" VARCHAR(255) COLLATE NOCASE,
  "VWeb" VARCHAR(255) COLLATE NOCASE,
  "Verw_Steuernr" VARCHAR(50) COLLATE NOCASE,
  CONSTRAINT "PK_System" PRIMARY KEY ("ID")
);
CREATE TABLE "Optionen" (
  "Key_" VARCHAR(255) COLLATE NOCASE NOT NULL,
  "Value_" VARCHAR(255) COLLATE NOCASE NOT NULL,
  CONSTRAINT "PK_Optionen" PRIMARY KEY ("Key_")
);
CREATE TABLE "Anreden" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL
);
CREATE UNIQUE INDEX "Idx_AnredenBezeichnung" ON "Anreden" ("Bezeichnung");
CREATE TABLE "Etagen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Bezeichnung" VARCHAR(33) COLLATE NOCASE NOT NULL
);
CREATE UNIQUE INDEX "Idx_EtagenBezeichnung" ON "Etagen" ("Bezeichnung");
CREATE TABLE "Objekttypen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Bezeichnung" VARCHAR(40) COLLATE NOCASE NOT NULL,
  "IstWohnung" YESNO DEFAULT -1
);
CREATE UNIQUE INDEX "Idx_ObjekttypenBezeichnung" ON "Objekttypen" ("Bezeichnung");
CREATE TABLE "Zahlungsarten" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Bezeichnung" VARCHAR(30) COLLATE NOCASE NOT NULL,
  "IstSystem" YESNO DEFAULT 0
);
CREATE UNIQUE INDEX "Idx_ZahlungsartenBezeichnung" ON "Zahlungsarten" ("Bezeichnung");
CREATE TABLE "Zahlungsweisen" (
  "Id" INTEGER,
  "Bezeichnung" VARCHAR(20) COLLATE NOCASE NOT NULL,
  CONSTRAINT "PK_Zahlungsweisen" PRIMARY KEY ("Id")
);
CREATE UNIQUE INDEX "Idx_ZahlungsweisenBezeichnung" ON "Zahlungsweisen" ("Bezeichnung");
CREATE TABLE "MwstTypen" (
  "Id" INTEGER,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL,
  CONSTRAINT "PK_MwstTypen" PRIMARY KEY ("Id")
);
CREATE UNIQUE INDEX "Idx_MwstTypenBezeichnung" ON "MwstTypen" ("Bezeichnung");
CREATE TABLE "Kostentypen" (
  "Id" INTEGER,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL,
  CONSTRAINT "PK_Kostentypen" PRIMARY KEY ("Id")
);
CREATE UNIQUE INDEX "Idx_KostentypenBezeichnung" ON "Kostentypen" ("Bezeichnung");
CREATE TABLE "Mwst" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "MwstTypId" INTEGER NOT NULL,
  "Prozent" DOUBLE NOT NULL,
  "Von" DATETIME NOT NULL,
  "Bis" DATETIME NOT NULL,
  CONSTRAINT "FK_MwstMwsttypen" FOREIGN KEY ("MwstTypId") REFERENCES "MwstTypen" ("Id")
);
CREATE TABLE "Steuerkategorien" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL
);
CREATE UNIQUE INDEX "Idx_SteuerkategorienBezeichnung" ON "Steuerkategorien" ("Bezeichnung");
CREATE TABLE "Verbrauchseinheiten" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Bezeichnung" VARCHAR(20) COLLATE NOCASE NOT NULL,
  "IstSystem" YESNO DEFAULT 0
);
CREATE TABLE "Brennstoffe" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "VerbrauchseinheitId" INTEGER NOT NULL,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL,
  "Heizwert" DOUBLE NOT NULL,
  "IstVorrat" YESNO DEFAULT 0,
  "IstSystem" YESNO DEFAULT 0,
  "Co2Pflicht" YESNO DEFAULT 0,
  CONSTRAINT "FK_BrennstoffeVerbrauchseinheiten" FOREIGN KEY ("VerbrauchseinheitId") REFERENCES "Verbrauchseinheiten" ("Id")
);
CREATE TABLE "Gebäuden" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Nummer" VARCHAR(10) COLLATE NOCASE,
  "Bezeichnung" VARCHAR(40) COLLATE NOCASE NOT NULL,
  "Strasse" VARCHAR(50) COLLATE NOCASE,
  "Plz" VARCHAR(10) COLLATE NOCASE,
  "Ort" VARCHAR(40) COLLATE NOCASE,
  "Baujahr" INTEGER DEFAULT 1900,
  "DiffAbrZeiträume" YESNO DEFAULT 0,
  "HeizkostenabrechnungSelber" YESNO DEFAULT -1,
  "WwAufbereitungIstZentral" YESNO DEFAULT -1,
  "WwVerteilungTyp" INTEGER NOT NULL DEFAULT 0,
  "Heizwert" DOUBLE NOT NULL DEFAULT 0,
  "Brauchwassertemperatur" DOUBLE NOT NULL DEFAULT 60,
  "Brauchwasser" INTEGER NOT NULL DEFAULT 0,
  "Notiz" LONGTEXT COLLATE NOCASE,
  "IstMuster" YESNO DEFAULT 0,
  "Deaktiviert" YESNO DEFAULT 0,
  "IstGewerbe" YESNO DEFAULT 0,
  "HeizanlageVerbessert" YESNO DEFAULT 0,
  "EnergetischVerbessert" YESNO DEFAULT 0,
  "FernwärmeAb2023" YESNO DEFAULT 0,
  "Co2AnteilVermieter" INTEGER,
  "Emissionsfaktor" DOUBLE NOT NULL DEFAULT 0,
  "MwstTypId" INTEGER NOT NULL DEFAULT 3,
  "UmlagekeyId" INTEGER NOT NULL DEFAULT 6,
  CONSTRAINT "FK_GebäudenMwsttypen" FOREIGN KEY ("MwstTypId") REFERENCES "MwstTypen" ("Id"),
  CONSTRAINT "FK_GebäudenUmlageschlüssel" FOREIGN KEY ("UmlagekeyId") REFERENCES "Umlageschlüssel" ("Id")
);
CREATE TABLE "Umlageschlüssel" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "GebäudeId" INTEGER,
  "Bezeichnung" VARCHAR(30) COLLATE NOCASE NOT NULL,
  "IstStandard" YESNO DEFAULT 0,
  "IstSystem" YESNO DEFAULT 0,
  "IstZeitabhängig" YESNO DEFAULT 0,
  "Verbrauchsart" INTEGER NOT NULL DEFAULT 1,
  CONSTRAINT "FK_UmlageschlüsselGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE
);
CREATE TABLE "Wohnungen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "GebäudeId" INTEGER NOT NULL,
  "ObjekttypId" INTEGER,
  "EtageId" INTEGER,
  "Nummer" VARCHAR(10) COLLATE NOCASE,
  "Bezeichnung" VARCHAR(40) COLLATE NOCASE,
  "Strasse" VARCHAR(50) COLLATE NOCASE,
  "Plz" VARCHAR(10) COLLATE NOCASE,
  "Ort" VARCHAR(40) COLLATE NOCASE,
  "MeterPreis" DOUBLE NOT NULL DEFAULT 0,
  "Notiz" LONGTEXT COLLATE NOCASE,
  "Von" DATETIME,
  "Bis" DATETIME,
  CONSTRAINT "FK_WohnungenObjekttypen" FOREIGN KEY ("ObjekttypId") REFERENCES "Objekttypen" ("Id"),
  CONSTRAINT "FK_WohnungenEtagen" FOREIGN KEY ("EtageId") REFERENCES "Etagen" ("Id"),
  CONSTRAINT "FK_WohnungenGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE
);
CREATE TABLE "Wohnungszahlen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "WohnungId" INTEGER NOT NULL,
  "Typ" INTEGER NOT NULL,
  "Anzahl" DOUBLE NOT NULL,
  "Ab" DATETIME NOT NULL,
  CONSTRAINT "FK_WohnungszahlenWohnung" FOREIGN KEY ("WohnungId") REFERENCES "Wohnungen" ("Id") ON DELETE CASCADE
);
CREATE UNIQUE INDEX "Idx_Wohnungszahlen" ON "Wohnungszahlen" ("WohnungId", "Typ", "Ab");
CREATE TABLE "Adressen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "AnredeId" INTEGER,
  "AnredeFrei" VARCHAR(255) COLLATE NOCASE,
  "BriefanredeFrei" VARCHAR(255) COLLATE NOCASE,
  "FreieAnredenBearbeiten" YESNO DEFAULT 0,
  "Firma" VARCHAR(60) COLLATE NOCASE,
  "Vorname" VARCHAR(60) COLLATE NOCASE,
  "Nachname" VARCHAR(60) COLLATE NOCASE,
  "Strasse1" VARCHAR(60) COLLATE NOCASE,
  "Plz1" VARCHAR(10) COLLATE NOCASE,
  "Ort1" VARCHAR(60) COLLATE NOCASE,
  "Telefon1" VARCHAR(31) COLLATE NOCASE,
  "TelefonGeschäftlich1" VARCHAR(31) COLLATE NOCASE,
  "Mobil1" VARCHAR(31) COLLATE NOCASE,
  "Telefax1" VARCHAR(51) COLLATE NOCASE,
  "Email1" VARCHAR(100) COLLATE NOCASE,
  "EmailGeschäftlich1" VARCHAR(100) COLLATE NOCASE,
  "Web1" VARCHAR(255) COLLATE NOCASE,
  "Strasse2" VARCHAR(60) COLLATE NOCASE,
  "Plz2" VARCHAR(10) COLLATE NOCASE,
  "Ort2" VARCHAR(60) COLLATE NOCASE,
  "Telefon2" VARCHAR(31) COLLATE NOCASE,
  "TelefonGeschäftlich2" VARCHAR(31) COLLATE NOCASE,
  "Mobil2" VARCHAR(31) COLLATE NOCASE,
  "Telefax2" VARCHAR(51) COLLATE NOCASE,
  "Email2" VARCHAR(100) COLLATE NOCASE,
  "EmailGeschäftlich2" VARCHAR(100) COLLATE NOCASE,
  "Web2" VARCHAR(255) COLLATE NOCASE,
  "EinwilligungGedrucktAm" DATETIME,
  "EinwilligungUnterschriebenAm" DATETIME,
  "VerschwiegenheitGedrucktAm" DATETIME,
  "VerschwiegenheitUnterschriebenAm" DATETIME,
  "AuskunftErteiltAm" DATETIME,
  "Einschränkungen" LONGTEXT COLLATE NOCASE,
  "IstLieferant" YESNO DEFAULT 0,
  "Notiz" LONGTEXT COLLATE NOCASE,
  "Steuernummer" VARCHAR(50) COLLATE NOCASE,
  "Land1" VARCHAR(60) COLLATE NOCASE,
  "Land2" VARCHAR(60) COLLATE NOCASE,
  CONSTRAINT "FK_AdressenAnreden" FOREIGN KEY ("AnredeId") REFERENCES "Anreden" ("Id")
);
CREATE TABLE "Bankkonten" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "AdresseId" INTEGER,
  "Blz" VARCHAR(10) COLLATE NOCASE,
  "Kontonummer" VARCHAR(10) COLLATE NOCASE,
  "Bic" VARCHAR(11) COLLATE NOCASE,
  "Iban" VARCHAR(34) COLLATE NOCASE,
  "Institut" VARCHAR(50) COLLATE NOCASE,
  "Kontoinhaber" VARCHAR(50) COLLATE NOCASE,
  "Onlinebanking" YESNO DEFAULT 0,
  "Benutzerkennung" VARCHAR(255) COLLATE NOCASE,
  "Saldo" DOUBLE DEFAULT 0,
  "GläubigerId" VARCHAR(18) COLLATE NOCASE,
  "SepacoreTyp" INTEGER NOT NULL DEFAULT 0,
  "IstVerwalterBankkonto" YESNO DEFAULT 0,
  "Sammelimport" YESNO DEFAULT 0,
  "BanktageManuell" YESNO DEFAULT 0,
  "BanktageMin" INTEGER,
  "BanktageMax" INTEGER,
  "IstHauptkonto" YESNO DEFAULT 0,
  CONSTRAINT "FK_BankkontenAdressen" FOREIGN KEY ("AdresseId") REFERENCES "Adressen" ("Id") ON DELETE CASCADE
);
CREATE TABLE "Mieter" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "WohnungId" INTEGER NOT NULL,
  "BankkontoId" INTEGER,
  "ZahlungsartId" INTEGER,
  "ZahlungsweiseId" INTEGER NOT NULL,
  "Nummer" VARCHAR(10) COLLATE NOCASE,
  "Von" DATETIME,
  "Bis" DATETIME,
  "IstLeerstand" YESNO DEFAULT 0,
  "IstUmsatzsteuer" YESNO DEFAULT 0,
  "Zahlungsmonat" INTEGER NOT NULL DEFAULT 1,
  "Zahlungstag" INTEGER NOT NULL DEFAULT 1,
  "IstMahnwesen" YESNO DEFAULT 0,
  "Umlageausfallwagnis" DOUBLE,
  "IstGelöscht" YESNO DEFAULT 0,
  CONSTRAINT "FK_MieterZahlungsweisen" FOREIGN KEY ("ZahlungsweiseId") REFERENCES "Zahlungsweisen" ("Id"),
  CONSTRAINT "FK_MieterWohnungen" FOREIGN KEY ("WohnungId") REFERENCES "Wohnungen" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_MieterBankkonten" FOREIGN KEY ("BankkontoId") REFERENCES "Bankkonten" ("Id"),
  CONSTRAINT "FK_MieterZahlungsarten" FOREIGN KEY ("ZahlungsartId") REFERENCES "Zahlungsarten" ("Id")
);
CREATE TABLE "Eigentümer" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "WohnungId" INTEGER NOT NULL,
  "BankkontoId" INTEGER,
  "ZahlungsartId" INTEGER,
  "ZahlungsweiseId" INTEGER NOT NULL,
  "Nummer" VARCHAR(10) COLLATE NOCASE,
  "Von" DATETIME,
  "Bis" DATETIME,
  "IstUmsatzsteuer" YESNO DEFAULT 0,
  "IstMahnwesen" YESNO DEFAULT 0,
  "MieterBerücksichtigen" YESNO DEFAULT -1,
  "Zahlungsmonat" INTEGER NOT NULL DEFAULT 1,
  "Zahlungstag" INTEGER NOT NULL DEFAULT 1,
  "IstGelöscht" YESNO DEFAULT 0,
  CONSTRAINT "FK_EigentümerZahlungsweisen" FOREIGN KEY ("ZahlungsweiseId") REFERENCES "Zahlungsweisen" ("Id"),
  CONSTRAINT "FK_EigentümerWohnungen" FOREIGN KEY ("WohnungId") REFERENCES "Wohnungen" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_EigentümerBankkonten" FOREIGN KEY ("BankkontoId") REFERENCES "Bankkonten" ("Id"),
  CONSTRAINT "FK_EigentümerZahlungsarten" FOREIGN KEY ("ZahlungsartId") REFERENCES "Zahlungsarten" ("Id")
);
CREATE TABLE "MieterAdressen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "MieterId" INTEGER NOT NULL,
  "AdresseId" INTEGER NOT NULL,
  CONSTRAINT "FK_MieteradressenAdressen" FOREIGN KEY ("AdresseId") REFERENCES "Adressen" ("Id"),
  CONSTRAINT "FK_MieteradressenMieter" FOREIGN KEY ("MieterId") REFERENCES "Mieter" ("Id") ON DELETE CASCADE
);
CREATE UNIQUE INDEX "Idx_MieterAdressen" ON "MieterAdressen" ("MieterId", "AdresseId");
CREATE TABLE "EigentümerAdressen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "EigentümerId" INTEGER NOT NULL,
  "AdresseId" INTEGER NOT NULL,
  CONSTRAINT "FK_EigentümeradressenAdressen" FOREIGN KEY ("AdresseId") REFERENCES "Adressen" ("Id"),
  CONSTRAINT "FK_EigentümeradressenEigentümer" FOREIGN KEY ("EigentümerId") REFERENCES "Eigentümer" ("Id") ON DELETE CASCADE
);
CREATE UNIQUE INDEX "Idx_EigentümerAdressen" ON "EigentümerAdressen" ("EigentümerId", "AdresseId");
CREATE TABLE "Umlagekonten" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "GebäudeId" INTEGER,
  "UmlageschlüsselId1" INTEGER,
  "UmlageschlüsselId2" INTEGER,
  "MwstTypId" INTEGER,
  "SteuerkategorieId" INTEGER,
  "Nummer" VARCHAR(10) COLLATE NOCASE,
  "Bezeichnung" VARCHAR(40) COLLATE NOCASE,
  "Standardbuchungstext" VARCHAR(50) COLLATE NOCASE,
  "Umlagefähig" YESNO DEFAULT -1,
  "Umlageprozent" INTEGER NOT NULL DEFAULT 0,
  "Umlageprozent1" INTEGER NOT NULL DEFAULT 0,
  "Umlageprozent2" INTEGER NOT NULL DEFAULT 0,
  "IstUnterkonto" YESNO DEFAULT 0,
  "IstRücklage" YESNO DEFAULT 0,
  "IstNebenkosten" YESNO DEFAULT 0,
  "IstWegEinnahme" YESNO DEFAULT 0,
  "SaldoVorjahr" DOUBLE NOT NULL DEFAULT 0,
  "WpAktJahr" DOUBLE NOT NULL DEFAULT 0,
  "WpVorjahr" DOUBLE NOT NULL DEFAULT 0,
  "BrennstoffId" INTEGER,
  "Lagerfähig" YESNO DEFAULT 0,
  "Verbrauchseinheit" VARCHAR(20) COLLATE NOCASE,
  "Vermögensbericht" YESNO DEFAULT -1,
  "AusnahmeEigentümer" YESNO DEFAULT 0,
  CONSTRAINT "FK_UmlagekontenUmlageschlüssel1" FOREIGN KEY ("UmlageschlüsselId1") REFERENCES "Umlageschlüssel" ("Id"),
  CONSTRAINT "FK_UmlagekontenUmlageschlüssel2" FOREIGN KEY ("UmlageschlüsselId2") REFERENCES "Umlageschlüssel" ("Id"),
  CONSTRAINT "FK_UmlagekontenMwsttypen" FOREIGN KEY ("MwstTypId") REFERENCES "MwstTypen" ("Id"),
  CONSTRAINT "FK_UmlagekontenGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_UmlagekontenSteuerkategorien" FOREIGN KEY ("SteuerkategorieId") REFERENCES "Steuerkategorien" ("Id"),
  CONSTRAINT "FK_UmlagekontenBrennstoffe" FOREIGN KEY ("BrennstoffId") REFERENCES "Brennstoffe" ("Id")
);
CREATE INDEX "IND_Nummer" ON "Umlagekonten" ("GebäudeId", "Nummer");
CREATE TABLE "UmlagekontoBestände" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "UmlagekontoId" INTEGER NOT NULL,
  "Datum" DATETIME NOT NULL,
  "Bestand" DOUBLE NOT NULL,
  CONSTRAINT "FK_UmlagekontoBeständeUmlagekonten" FOREIGN KEY ("UmlagekontoId") REFERENCES "Umlagekonten" ("Id") ON DELETE CASCADE
);
CREATE UNIQUE INDEX "Idx_UmlagekontoBestände" ON "UmlagekontoBestände" ("UmlagekontoId", "Datum");
CREATE TABLE "Gebäudekonten" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "GebäudeId" INTEGER NOT NULL,
  "BankkontoId" INTEGER NOT NULL,
  "Typ" INTEGER NOT NULL DEFAULT 0,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL,
  "IstHauptkonto" YESNO DEFAULT 0,
  CONSTRAINT "FK_GebäudekontenGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_GebäudekontenBankkonten" FOREIGN KEY ("BankkontoId") REFERENCES "Bankkonten" ("Id")
);
CREATE TABLE "Buchungsziele" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL
);
CREATE UNIQUE INDEX "Idx_BuchungszielBezeichnung" ON "Buchungsziele" ("Bezeichnung");
CREATE TABLE "Buchungen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "GebäudeId" INTEGER NOT NULL,
  "MieterId" INTEGER,
  "EigentümerId" INTEGER,
  "UmlagekontoId" INTEGER,
  "BankkontoId" INTEGER,
  "GebäudekontoId" INTEGER,
  "Buchungsdatum" DATETIME NOT NULL,
  "Erfassungsdatum" DATETIME NOT NULL,
  "Betrag" DOUBLE NOT NULL,
  "Gesamtbetrag" DOUBLE,
  "Menge" DOUBLE NOT NULL,
  "Buchungstext" VARCHAR(60) COLLATE NOCASE,
  "Buchungstyp" INTEGER NOT NULL,
  "Einnahmeart" INTEGER,
  "Beleg" VARCHAR(30) COLLATE NOCASE,
  "IstForderung" YESNO DEFAULT 0,
  "HndType" INTEGER NOT NULL,
  "HndValue" DOUBLE,
  "EinnahmeartSonderumlage" INTEGER,
  "BuchungszielId" INTEGER,
  "Storniert" YESNO DEFAULT 0,
  CONSTRAINT "FK_BuchungenUmlagekonten" FOREIGN KEY ("UmlagekontoId") REFERENCES "Umlagekonten" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_BuchungenMieter" FOREIGN KEY ("MieterId") REFERENCES "Mieter" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_BuchungenEigentümer" FOREIGN KEY ("EigentümerId") REFERENCES "Eigentümer" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_BuchungenGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_BuchungenBankkonten" FOREIGN KEY ("BankkontoId") REFERENCES "Bankkonten" ("Id"),
  CONSTRAINT "FK_BuchungenGebäudekonten" FOREIGN KEY ("GebäudekontoId") REFERENCES "Gebäudekonten" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_BuchungenBuchungsziele" FOREIGN KEY ("BuchungszielId") REFERENCES "Buchungsziele" ("Id")
);
CREATE INDEX "IND_UmlageUndText" ON "Buchungen" ("UmlagekontoId", "Buchungstext");
CREATE TABLE "OffenePosten" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "GebäudeId" INTEGER NOT NULL,
  "MieterId" INTEGER,
  "EigentümerId" INTEGER,
  "GebäudekontoId" INTEGER,
  "Betrag" DOUBLE NOT NULL,
  "Monat" VARCHAR(7) COLLATE NOCASE NOT NULL,
  "Einnahmeart" INTEGER,
  "FälligAm" DATETIME NOT NULL,
  "Mahnstufe" INTEGER NOT NULL,
  "Mahndatum" DATETIME NOT NULL,
  "LastMahndatum" DATETIME NOT NULL,
  "ImZahlungsverkehrSelektiert" YESNO DEFAULT 0,
  "EinnahmeartSonderumlage" INTEGER,
  "BuchungszielId" INTEGER,
  CONSTRAINT "FK_OffenepostenMieter" FOREIGN KEY ("MieterId") REFERENCES "Mieter" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_OffenepostenEigentümer" FOREIGN KEY ("EigentümerId") REFERENCES "Eigentümer" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_OffenepostenGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_OffenepostenGebäudekonten" FOREIGN KEY ("GebäudekontoId") REFERENCES "Gebäudekonten" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_OffenePostenBuchungsziele" FOREIGN KEY ("BuchungszielId") REFERENCES "Buchungsziele" ("Id")
);
CREATE TABLE "Buchungsvorlagen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "GebäudeId" INTEGER NOT NULL,
  "BankkontoId" INTEGER NOT NULL,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL,
  "Betrag" DOUBLE NOT NULL,
  "Buchungstext" VARCHAR(60) COLLATE NOCASE,
  "Beleg" VARCHAR(30) COLLATE NOCASE,
  CONSTRAINT "FK_BuchungsvorlagenGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_BuchungsvorlagenBankkonten" FOREIGN KEY ("BankkontoId") REFERENCES "Bankkonten" ("Id")
);
CREATE UNIQUE INDEX "Idx_Buchungsvorlagen" ON "Buchungsvorlagen" ("Bezeichnung", "GebäudeId");
CREATE TABLE "BuchungsvorlageVerteilungen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "BuchungsvorlageId" INTEGER NOT NULL,
  "UmlagekontoId" INTEGER NOT NULL,
  "Betrag" DOUBLE NOT NULL,
  "Menge" DOUBLE NOT NULL,
  CONSTRAINT "FK_BuchungsvorlageVerteilungenBuchungsvorlagen" FOREIGN KEY ("BuchungsvorlageId") REFERENCES "Buchungsvorlagen" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_BuchungsvorlageVerteilungenUmlagekonten" FOREIGN KEY ("UmlagekontoId") REFERENCES "Umlagekonten" ("Id")
);
CREATE TABLE "Rechnungen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "GebäudeId" INTEGER NOT NULL,
  "UmlagekontoId" INTEGER,
  "ImZahlungsverkehrSelektiert" YESNO DEFAULT 0,
  "Betrag" DOUBLE NOT NULL,
  "Empfänger" VARCHAR(50) COLLATE NOCASE,
  "Verwendungszweck1" VARCHAR(50) COLLATE NOCASE,
  "Verwendungszweck2" VARCHAR(50) COLLATE NOCASE,
  "Institut" VARCHAR(50) COLLATE NOCASE,
  "Blz" VARCHAR(50) COLLATE NOCASE,
  "Kontonummer" VARCHAR(50) COLLATE NOCASE,
  "Bic" VARCHAR(11) COLLATE NOCASE,
  "Iban" VARCHAR(34) COLLATE NOCASE,
  "FälligAm" DATETIME NOT NULL,
  "Buchungstext" VARCHAR(50) COLLATE NOCASE,
  "Menge" DOUBLE NOT NULL DEFAULT 0,
  "Lieferant" VARCHAR(50) COLLATE NOCASE,
  "Beleg" VARCHAR(10) COLLATE NOCASE,
  "HndType" INTEGER NOT NULL DEFAULT 0,
  "HndValue" DOUBLE,
  "BuchungsvorlageId" INTEGER,
  CONSTRAINT "FK_RechnungenUmlagekonten" FOREIGN KEY ("UmlagekontoId") REFERENCES "Umlagekonten" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_RechnungenGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_RechnungenBuchungsvorlagen" FOREIGN KEY ("BuchungsvorlageId") REFERENCES "Buchungsvorlagen" ("Id")
);
CREATE TABLE "Reports" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "LastReportfileId" INTEGER,
  "Bezeichnung" VARCHAR(60) COLLATE NOCASE NOT NULL,
  "Reportgruppe" VARCHAR(20) COLLATE NOCASE,
  "Beschreibung" LONGTEXT COLLATE NOCASE,
  "Typ" INTEGER NOT NULL,
  "IstSerienbrief" YESNO DEFAULT 0,
  "SerienbriefTyp" INTEGER NOT NULL,
  "IstWinword" YESNO DEFAULT 0
);
CREATE UNIQUE INDEX "Idx_ReportsBezeichnung" ON "Reports" ("Bezeichnung");
CREATE TABLE "ReportFiles" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "ReportId" INTEGER NOT NULL,
  "Bezeichnung" VARCHAR(255) COLLATE NOCASE NOT NULL,
  "IstSystemReport" YESNO DEFAULT 0,
  CONSTRAINT "FK_ReportfilesReports" FOREIGN KEY ("ReportId") REFERENCES "Reports" ("Id") ON DELETE CASCADE
);
CREATE UNIQUE INDEX "Idx_ReportFilesBezeichnung" ON "ReportFiles" ("Bezeichnung");
CREATE TABLE "SepaMandate" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "BankkontoId" INTEGER,
  "Referenznummer" VARCHAR(35) COLLATE NOCASE,
  "Status" INTEGER NOT NULL,
  "PrenotificationTime" INTEGER NOT NULL,
  "Strasse" VARCHAR(50) COLLATE NOCASE,
  "Plz" VARCHAR(10) COLLATE NOCASE,
  "Ort" VARCHAR(56) COLLATE NOCASE,
  "Kontoinhaber" VARCHAR(101) COLLATE NOCASE,
  "Iban" VARCHAR(34) COLLATE NOCASE,
  "Bic" VARCHAR(11) COLLATE NOCASE,
  "GläubigerId" VARCHAR(35) COLLATE NOCASE,
  "GläubigerName" VARCHAR(101) COLLATE NOCASE,
  "GläubigerStrasse" VARCHAR(50) COLLATE NOCASE,
  "GläubigerPlz" VARCHAR(10) COLLATE NOCASE,
  "GläubigerOrt" VARCHAR(56) COLLATE NOCASE,
  "Von" DATETIME,
  "Bis" DATETIME,
  "FirstUsageDate" DATETIME,
  "LastUsageDate" DATETIME,
  "SignatureDate" DATETIME,
  "PrintDate" DATETIME,
  "IstMigriert" YESNO DEFAULT 0,
  "Kommentar" LONGTEXT COLLATE NOCASE,
  "Lastschrifttyp" INTEGER NOT NULL DEFAULT 0,
  "MieterId" INTEGER,
  "EigentümerId" INTEGER,
  CONSTRAINT "FK_SepamandateBankkonten" FOREIGN KEY ("BankkontoId") REFERENCES "Bankkonten" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_SepamandateMieter" FOREIGN KEY ("MieterId") REFERENCES "Mieter" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_SepamandateEigentümer" FOREIGN KEY ("EigentümerId") REFERENCES "Eigentümer" ("Id") ON DELETE CASCADE
);
CREATE TABLE "Infokategorien" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Bezeichnung" VARCHAR(36) COLLATE NOCASE NOT NULL,
  "Typ" INTEGER NOT NULL
);
CREATE UNIQUE INDEX "Idx_Infokategorien" ON "Infokategorien" ("Bezeichnung", "Typ");
CREATE TABLE "Infos" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "InfokategorieId" INTEGER NOT NULL,
  "AdresseId" INTEGER,
  "GebäudeId" INTEGER,
  "WohnungId" INTEGER,
  "Inhalt" VARCHAR(100) COLLATE NOCASE NOT NULL,
  CONSTRAINT "FK_InfosInfokategorien" FOREIGN KEY ("InfokategorieId") REFERENCES "Infokategorien" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_InfosAdressen" FOREIGN KEY ("AdresseId") REFERENCES "Adressen" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_InfosGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_InfosWohnungen" FOREIGN KEY ("WohnungId") REFERENCES "Wohnungen" ("Id") ON DELETE CASCADE
);
CREATE TABLE "DokumentKategorien" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL,
  "IstSystem" YESNO DEFAULT 0
);
CREATE UNIQUE INDEX "Idx_DokumentKategorienBezeichnung" ON "DokumentKategorien" ("Bezeichnung");
CREATE TABLE "Dokumente" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "AdresseId" INTEGER,
  "GebäudeId" INTEGER,
  "WohnungId" INTEGER,
  "Bezeichnung" VARCHAR(100) COLLATE NOCASE NOT NULL,
  "Pfad" VARCHAR(255) COLLATE NOCASE NOT NULL,
  "Kategorie" VARCHAR(50) COLLATE NOCASE,
  "DokumentKategorieId" INTEGER,
  CONSTRAINT "FK_DokumenteAdressen" FOREIGN KEY ("AdresseId") REFERENCES "Adressen" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_DokumenteGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_DokumenteWohnungen" FOREIGN KEY ("WohnungId") REFERENCES "Wohnungen" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_DokumenteDokumentKategorien" FOREIGN KEY ("DokumentKategorieId") REFERENCES "DokumentKategorien" ("Id")
);
CREATE TABLE "Zähler" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "GebäudeId" INTEGER,
  "WohnungId" INTEGER,
  "UmlageschlüsselId" INTEGER NOT NULL,
  "Art" INTEGER NOT NULL DEFAULT 0,
  "Nummer" VARCHAR(50) COLLATE NOCASE,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL,
  "Montageort" VARCHAR(50) COLLATE NOCASE,
  "Einbaudatum" DATETIME,
  "Anfangsstand" DOUBLE NOT NULL DEFAULT 0,
  "Umrechnungsfaktor" DOUBLE NOT NULL DEFAULT 1,
  "EichfristAblauf" DATETIME,
  "InaktivAb" DATETIME,
  "Bemerkung" VARCHAR(255) COLLATE NOCASE,
  CONSTRAINT "FK_ZählerGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_ZählerWohnungen" FOREIGN KEY ("WohnungId") REFERENCES "Wohnungen" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_ZählerUmlageschlüssel" FOREIGN KEY ("UmlageschlüsselId") REFERENCES "Umlageschlüssel" ("Id")
);
CREATE TABLE "Zählerstände" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "ZählerId" INTEGER,
  "Stichtag" DATETIME NOT NULL,
  "Ablesedatum" DATETIME,
  "Stand" DOUBLE NOT NULL,
  "Resettet" YESNO DEFAULT 0,
  "Bemerkung" VARCHAR(255) COLLATE NOCASE,
  CONSTRAINT "FK_ZählerständeZähler" FOREIGN KEY ("ZählerId") REFERENCES "Zähler" ("Id") ON DELETE CASCADE
);
CREATE UNIQUE INDEX "Idx_ZählerständeStichtag" ON "Zählerstände" ("ZählerId", "Stichtag");
CREATE TABLE "Wohnungskosten" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "WohnungId" INTEGER NOT NULL,
  "GebäudekontoId" INTEGER,
  "KostentypId" INTEGER NOT NULL,
  "ReportfileId" INTEGER,
  "Betrag" DOUBLE NOT NULL,
  "GültigAb" DATETIME NOT NULL,
  "DatumSchreiben" DATETIME,
  "DatumZustimmung" DATETIME,
  "Mieterhöhungstext" LONGTEXT COLLATE NOCASE,
  "Bemerkung" VARCHAR(255) COLLATE NOCASE,
  CONSTRAINT "FK_WohnungskostenKostentypen" FOREIGN KEY ("KostentypId") REFERENCES "Kostentypen" ("Id"),
  CONSTRAINT "FK_WohnungskostenReportfiles" FOREIGN KEY ("ReportfileId") REFERENCES "ReportFiles" ("Id"),
  CONSTRAINT "FK_WohnungskostenGebäudekonten" FOREIGN KEY ("GebäudekontoId") REFERENCES "Gebäudekonten" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_WohnungskostenWohnungen" FOREIGN KEY ("WohnungId") REFERENCES "Wohnungen" ("Id") ON DELETE CASCADE
);
CREATE TABLE "Wohnungsverbräuche" (
  "WohnungId" INTEGER NOT NULL,
  "UmlageschlüsselId" INTEGER,
  "Betrag" DOUBLE NOT NULL,
  CONSTRAINT "PK_Wohnungsverbräuche" PRIMARY KEY ("WohnungId", "UmlageschlüsselId"),
  CONSTRAINT "FK_WohnungsverbräucheUmlageschlüssel" FOREIGN KEY ("UmlageschlüsselId") REFERENCES "Umlageschlüssel" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_WohnungsverbräucheWohnungen" FOREIGN KEY ("WohnungId") REFERENCES "Wohnungen" ("Id") ON DELETE CASCADE
);
CREATE TABLE "Kautionen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "MieterId" INTEGER NOT NULL,
  "Datum" DATETIME NOT NULL,
  "Betrag" DOUBLE NOT NULL DEFAULT 0,
  "Bemerkung" VARCHAR(255) COLLATE NOCASE,
  CONSTRAINT "FK_KautionenMieter" FOREIGN KEY ("MieterId") REFERENCES "Mieter" ("Id") ON DELETE CASCADE
);
CREATE TABLE "Mieterhöhungen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "MieterId" INTEGER NOT NULL,
  "MieteAlt" DOUBLE NOT NULL,
  "MieteNeu" DOUBLE NOT NULL,
  "DatumAb" DATETIME NOT NULL,
  "Zustimmungsdatum" DATETIME NOT NULL,
  "DatumSchreiben" DATETIME NOT NULL,
  "Beschreibung" LONGTEXT COLLATE NOCASE,
  CONSTRAINT "FK_MieterhöhungenMieter" FOREIGN KEY ("MieterId") REFERENCES "Mieter" ("Id") ON DELETE CASCADE
);
CREATE TABLE "Kontoauszüge" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Bic" VARCHAR(11) COLLATE NOCASE,
  "Iban" VARCHAR(34) COLLATE NOCASE,
  "Datum" DATETIME NOT NULL,
  "Von" DATETIME NOT NULL,
  "Bis" DATETIME NOT NULL,
  "KontostandAlt" DOUBLE,
  "KontostandNeu" DOUBLE,
  "AnzahlGesamt" INTEGER NOT NULL,
  "AnzahlGebucht" INTEGER NOT NULL,
  "IstNeu" YESNO DEFAULT 0
);
CREATE TABLE "Kontoauszugpositionen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "KontoauszugId" INTEGER NOT NULL,
  "Buchungsdatum" DATETIME NOT NULL,
  "Zahlungsdatum" DATETIME NOT NULL,
  "Bic" VARCHAR(11) COLLATE NOCASE,
  "Iban" VARCHAR(34) COLLATE NOCASE,
  "Inhaber" VARCHAR(54) COLLATE NOCASE,
  "Betrag" DOUBLE NOT NULL DEFAULT 0,
  "Verwendungszweck" VARCHAR(255) COLLATE NOCASE,
  "Gebucht" YESNO DEFAULT 0,
  "BusinessCode" INTEGER NOT NULL,
  "BusinessText" VARCHAR(27) COLLATE NOCASE,
  CONSTRAINT "FK_KontoauszugpositionenKontoauszüge" FOREIGN KEY ("KontoauszugId") REFERENCES "Kontoauszüge" ("Id") ON DELETE CASCADE
);
CREATE TABLE "Buchungsregeln" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "GebäudeId" INTEGER NOT NULL,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL,
  "Iban" VARCHAR(34) COLLATE NOCASE,
  "IbanRelevanz" INTEGER,
  "Bic" VARCHAR(11) COLLATE NOCASE,
  "BicRelevanz" INTEGER,
  "Inhaber" VARCHAR(54) COLLATE NOCASE,
  "InhaberRelevanz" INTEGER,
  "Betreff" VARCHAR(255) COLLATE NOCASE,
  "BetreffRelevanz" INTEGER,
  "Betrag" DOUBLE,
  "BetragRelevanz" INTEGER,
  "MitSplit" YESNO DEFAULT 0
);
CREATE TABLE "BuchungsregelVerteilungen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "BuchungsregelId" INTEGER NOT NULL,
  "MieterId" INTEGER,
  "EigentümerId" INTEGER,
  "UmlagekontoId" INTEGER,
  "Betrag" DOUBLE,
  CONSTRAINT "FK_BuchungsregelVerteilungenBuchungsregeln" FOREIGN KEY ("BuchungsregelId") REFERENCES "Buchungsregeln" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_BuchungsregelverteilungenMieter" FOREIGN KEY ("MieterId") REFERENCES "Mieter" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_BuchungsregelverteilungenEigentümer" FOREIGN KEY ("EigentümerId") REFERENCES "Eigentümer" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_BuchungsregelverteilungenUmlagekonten" FOREIGN KEY ("UmlagekontoId") REFERENCES "Umlagekonten" ("Id") ON DELETE CASCADE
);
CREATE TABLE "ExterneInhalte" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL,
  "Inhalt" VARCHAR(255) COLLATE NOCASE NOT NULL
);
CREATE UNIQUE INDEX "Idx_ExterneInhalteBezeichnung" ON "ExterneInhalte" ("Bezeichnung");
CREATE TABLE "Gebäudevermögen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "GebäudeId" INTEGER NOT NULL,
  "Typ" INTEGER NOT NULL DEFAULT 1,
  "Bezeichnung" VARCHAR(255) COLLATE NOCASE NOT NULL,
  "Betrag" DOUBLE NOT NULL,
  "Datum" DATETIME NOT NULL,
  "Bemerkung" VARCHAR(255) COLLATE NOCASE,
  CONSTRAINT "FK_GebäudevermögenGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE
);
CREATE TABLE "Beschlüsse" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "GebäudeId" INTEGER NOT NULL,
  "Nummer" INTEGER NOT NULL DEFAULT 1,
  "TypNr" INTEGER NOT NULL DEFAULT 1,
  "ZustandNr" INTEGER NOT NULL DEFAULT 1,
  "Tagungsordnungspunkt" INTEGER,
  "Kurzbeschreibung" VARCHAR(255) COLLATE NOCASE NOT NULL,
  "Ort" VARCHAR(255) COLLATE NOCASE,
  "Worlaut" LONGTEXT COLLATE NOCASE,
  "Bemerkung" LONGTEXT COLLATE NOCASE,
  "Verwalter" VARCHAR(255) COLLATE NOCASE,
  "Gerichtsort" VARCHAR(255) COLLATE NOCASE,
  "Aktenzeichen" VARCHAR(255) COLLATE NOCASE,
  "Parteien" VARCHAR(255) COLLATE NOCASE,
  "Datum" DATETIME,
  "UrteilVom" DATETIME,
  "ZugestelltAm" DATETIME,
  "EintragungAm" DATETIME,
  CONSTRAINT "FK_BeschlüsseGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE
);
CREATE TABLE "RücklagenBestände" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "WohnungId" INTEGER NOT NULL,
  "GebäudekontoId" INTEGER NOT NULL,
  "BestandAm" DATETIME NOT NULL,
  "BestandIst" DOUBLE NOT NULL,
  "BestandSoll" DOUBLE NOT NULL,
  CONSTRAINT "FK_RücklagenBeständeWohnungen" FOREIGN KEY ("WohnungId") REFERENCES "Wohnungen" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_RücklagenBeständeGebäudekonten" FOREIGN KEY ("GebäudekontoId") REFERENCES "Gebäudekonten" ("Id") ON DELETE CASCADE
);
CREATE UNIQUE INDEX "Idx_RücklagenBeständeUniq" ON "RücklagenBestände" ("WohnungId", "GebäudekontoId", "BestandAm");
CREATE TABLE "Abrechnungsperioden" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "GebäudeId" INTEGER NOT NULL,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL,
  "Von" DATETIME NOT NULL,
  "Bis" DATETIME NOT NULL,
  "IstHeizung" YESNO DEFAULT 0,
  "IstAktiv" YESNO DEFAULT 0,
  "Jahresabschluss" YESNO DEFAULT 0,
  "Bemerkung" LONGTEXT COLLATE NOCASE,
  CONSTRAINT "FK_AbrechnungsperiodenGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE
);
CREATE UNIQUE INDEX "Idx_Abrechnungsperioden" ON "Abrechnungsperioden" ("GebäudeId", "Von", "IstHeizung");
CREATE TABLE "Abrechnungsinfos" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "AbrechnungsperiodeId" INTEGER NOT NULL,
  "Primärenergiefaktor" DOUBLE NOT NULL,
  "Klimafaktor" DOUBLE NOT NULL,
  CONSTRAINT "FK_AbrechnungsinfosAbrechnungsperioden" FOREIGN KEY ("AbrechnungsperiodeId") REFERENCES "Abrechnungsperioden" ("Id") ON DELETE CASCADE
);
CREATE UNIQUE INDEX "Idx_Abrechnungsinformationen" ON "Abrechnungsinfos" ("AbrechnungsperiodeId");
CREATE TABLE "Energieträger" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "AbrechnungsinfoId" INTEGER NOT NULL,
  "BrennstoffId" INTEGER NOT NULL,
  "Anteil" DOUBLE NOT NULL,
  CONSTRAINT "FK_EnergieträgerAbrechnungsinfos" FOREIGN KEY ("AbrechnungsinfoId") REFERENCES "Abrechnungsinfos" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_EnergieträgerBrennstoffe" FOREIGN KEY ("BrennstoffId") REFERENCES "Brennstoffe" ("Id")
);
CREATE UNIQUE INDEX "Idx_Energieträger" ON "Energieträger" ("AbrechnungsinfoId", "BrennstoffId");
CREATE TABLE "Periodenverbrauch" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "AbrechnungsperiodeId" INTEGER NOT NULL,
  "WohnungId" INTEGER NOT NULL,
  "VerbrauchHeizung" DOUBLE NOT NULL,
  "VerbrauchWarmwasser" DOUBLE NOT NULL,
  CONSTRAINT "FK_PeriodenverbrauchAbrechnungsperioden" FOREIGN KEY ("AbrechnungsperiodeId") REFERENCES "Abrechnungsperioden" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_PeriodenverbrauchWohnungen" FOREIGN KEY ("WohnungId") REFERENCES "Wohnungen" ("Id") ON DELETE CASCADE
);
CREATE UNIQUE INDEX "Idx_Periodenverbrauch" ON "Periodenverbrauch" ("AbrechnungsperiodeId", "WohnungId");
CREATE TABLE "Termine" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "GebäudeId" INTEGER,
  "WohnungId" INTEGER,
  "Art" INTEGER NOT NULL DEFAULT 0,
  "Betreff" VARCHAR(100) COLLATE NOCASE NOT NULL,
  "Von" DATETIME NOT NULL,
  "Bis" DATETIME NOT NULL,
  "Details" LONGTEXT COLLATE NOCASE,
  "IstPrio" YESNO DEFAULT 0,
  "Ort" VARCHAR(100) COLLATE NOCASE,
  "ErledigtAm" DATETIME,
  "Ganztägig" YESNO DEFAULT 0,
  CONSTRAINT "FK_TermineGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_TermineWohnungen" FOREIGN KEY ("WohnungId") REFERENCES "Wohnungen" ("Id") ON DELETE CASCADE
);
CREATE TABLE "Rollen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL,
  "IstSystem" YESNO DEFAULT 0
);
CREATE UNIQUE INDEX "Idx_RollenBezeichnung" ON "Rollen" ("Bezeichnung");
CREATE TABLE "GebäudeAdressen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "GebäudeId" INTEGER NOT NULL,
  "AdresseId" INTEGER NOT NULL,
  "RolleId" INTEGER NOT NULL,
  "Bemerkung" VARCHAR(255) COLLATE NOCASE,
  CONSTRAINT "FK_GebäudeAdressenGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_GebäudeAdressenAdressen" FOREIGN KEY ("AdresseId") REFERENCES "Adressen" ("Id"),
  CONSTRAINT "FK_GebäudeAdressenRollen" FOREIGN KEY ("RolleId") REFERENCES "Rollen" ("Id")
);
CREATE UNIQUE INDEX "Idx_GebäudeAdressen" ON "GebäudeAdressen" ("GebäudeId", "AdresseId", "RolleId");
CREATE TABLE "Vorgangsarten" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL,
  "IstSystem" YESNO DEFAULT 0
);
CREATE UNIQUE INDEX "Idx_VorgangsartenBezeichnung" ON "Vorgangsarten" ("Bezeichnung");
CREATE TABLE "Aktivitätsarten" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL,
  "IstSystem" YESNO DEFAULT 0
);
CREATE UNIQUE INDEX "Idx_AktivitätsartenBezeichnung" ON "Aktivitätsarten" ("Bezeichnung");
CREATE TABLE "VorgangAktivitäten" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "VorgangsartId" INTEGER NOT NULL,
  "AktivitätsartId" INTEGER NOT NULL,
  "Beschreibung" VARCHAR(255) COLLATE NOCASE,
  "OrderNr" INTEGER NOT NULL DEFAULT 0,
  CONSTRAINT "FK_VorgangAktivitätenVorgangsarten" FOREIGN KEY ("VorgangsartId") REFERENCES "Vorgangsarten" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_VorgangAktivitätenAktivitätsarten" FOREIGN KEY ("AktivitätsartId") REFERENCES "Aktivitätsarten" ("Id")
);
CREATE TABLE "Vorgänge" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "VorgangsartId" INTEGER NOT NULL,
  "GebäudeId" INTEGER NOT NULL,
  "WohnungId" INTEGER,
  "MieterId" INTEGER,
  "EigentümerId" INTEGER,
  "Bezeichnung" VARCHAR(40) COLLATE NOCASE NOT NULL,
  "Beschreibung" LONGTEXT COLLATE NOCASE,
  "FälligAm" DATETIME,
  "ErledigtAm" DATETIME,
  "Prio" INTEGER NOT NULL DEFAULT 1,
  "IstTermin" YESNO DEFAULT 0,
  CONSTRAINT "FK_VorgängeVorgangsarten" FOREIGN KEY ("VorgangsartId") REFERENCES "Vorgangsarten" ("Id"),
  CONSTRAINT "FK_VorgängeGebäuden" FOREIGN KEY ("GebäudeId") REFERENCES "Gebäuden" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_VorgängeWohnungen" FOREIGN KEY ("WohnungId") REFERENCES "Wohnungen" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_VorgängeMieter" FOREIGN KEY ("MieterId") REFERENCES "Mieter" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_VorgängeEigentümer" FOREIGN KEY ("EigentümerId") REFERENCES "Eigentümer" ("Id") ON DELETE CASCADE
);
CREATE TABLE "Aktivitäten" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "VorgangId" INTEGER NOT NULL,
  "AktivitätsartId" INTEGER NOT NULL,
  "OrderNr" INTEGER NOT NULL DEFAULT 0,
  "Beschreibung" VARCHAR(255) COLLATE NOCASE,
  "FälligAm" DATETIME,
  "ErledigtAm" DATETIME,
  "IstTermin" YESNO DEFAULT 0,
  CONSTRAINT "FK_AktivitätenVorgänge" FOREIGN KEY ("VorgangId") REFERENCES "Vorgänge" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_AktivitätenAktivitätsarten" FOREIGN KEY ("AktivitätsartId") REFERENCES "Aktivitätsarten" ("Id")
);
CREATE TABLE "VorgangAdressen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "VorgangId" INTEGER NOT NULL,
  "AdresseId" INTEGER NOT NULL,
  "Bemerkung" VARCHAR(255) COLLATE NOCASE,
  "RolleId" INTEGER,
  CONSTRAINT "FK_VorgangAdressenVorgänge" FOREIGN KEY ("VorgangId") REFERENCES "Vorgänge" ("Id") ON DELETE CASCADE,
  CONSTRAINT "FK_VorgangAdressenAdressen" FOREIGN KEY ("AdresseId") REFERENCES "Adressen" ("Id"),
  CONSTRAINT "FK_VorgangadressenRollen" FOREIGN KEY ("RolleId") REFERENCES "Rollen" ("Id")
);
CREATE UNIQUE INDEX "Idx_VorgangAdressen" ON "VorgangAdressen" ("VorgangId", "AdresseId");

-- Master data
INSERT INTO "System" ("ID", "Versionsnummer", "Währung", "RgNr_Prefix", "RgNr_LastNr", "RgNr_Format", "BnrWarnung", "SepaMandateReferenceNumberCounter", "PrenotificationZusatztage", "SEPAZahlungsverkehr", "ShowServicePack2UpdateInfo", "MHGZeitraum", "MHGProzent1", "BackupInterval", "Betragsvorgabe", "MieterEigentuemerZeigen", "AppStart", "MFälligStufe1", "MFälligStufe2", "MFälligStufe3", "MStufe1Titel", "MStufe2Titel", "MStufe3Titel", "MStufe1Text", "MStufe2Text", "MStufe3Text", "MStufe1Gebuhren", "MStufe2Gebuhren", "MStufe3Gebuhren", "MBankVomGebäude") VALUES ('SYSTEM', '2025.00.0013', 'EUR', '', '0', '4', -1, 0, 0, -1, 0, 3, 20.0, 0, 0, 0, 0, 14, 14, 14, 'Zahlungserinnerung', '1. Mahnung', '2. Mahnung', 'sicher haben Sie übersehen, dass die folgenden Beträge noch offen sind. Bitte überweisen Sie den Betrag in den nächsten Tagen.', 'leider konnten wir bis heute keinen Zahlungseingang für die folgenden Beträge feststellen. Bitte überweisen Sie den offenen Betrag umgehend.', 'trotz unserer Erinnerung und Mahnung sind die folgenden Beträge noch immer offen. Wenn der Betrag nicht innerhalb einer Woche bei uns eingeht, sehen wir uns gezwungen, weitere Schritte einzuleiten.', 0.0, 5.0, 10.0, 0);
INSERT INTO "Optionen" ("Key_", "Value_") VALUES ('Einzelabrechnung_AnlageDrucken', 'True');
INSERT INTO "Anreden" ("Id", "Bezeichnung") VALUES (1, 'Herr');
INSERT INTO "Anreden" ("Id", "Bezeichnung") VALUES (2, 'Frau');
INSERT INTO "Anreden" ("Id", "Bezeichnung") VALUES (3, 'Firma');
INSERT INTO "Anreden" ("Id", "Bezeichnung") VALUES (4, 'Familie');
INSERT INTO "Anreden" ("Id", "Bezeichnung") VALUES (5, 'Eheleute');
INSERT INTO "Etagen" ("Id", "Bezeichnung") VALUES (1, 'KG');
INSERT INTO "Etagen" ("Id", "Bezeichnung") VALUES (2, 'EG');
INSERT INTO "Etagen" ("Id", "Bezeichnung") VALUES (3, '1. OG');
INSERT INTO "Etagen" ("Id", "Bezeichnung") VALUES (4, '2. OG');
INSERT INTO "Etagen" ("Id", "Bezeichnung") VALUES (5, '3. OG');
INSERT INTO "Etagen" ("Id", "Bezeichnung") VALUES (6, '4. OG');
INSERT INTO "Etagen" ("Id", "Bezeichnung") VALUES (7, 'DG');
INSERT INTO "Objekttypen" ("Id", "Bezeichnung", "IstWohnung") VALUES (1, 'Wohnung', -1);
INSERT INTO "Objekttypen" ("Id", "Bezeichnung", "IstWohnung") VALUES (2, 'Gewerbe', 0);
INSERT INTO "Objekttypen" ("Id", "Bezeichnung", "IstWohnung") VALUES (3, 'Garage', 0);
INSERT INTO "Objekttypen" ("Id", "Bezeichnung", "IstWohnung") VALUES (4, 'Stellplatz', 0);
INSERT INTO "Zahlungsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (1, 'Bar', 0);
INSERT INTO "Zahlungsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (2, 'Dauerauftrag', 0);
INSERT INTO "Zahlungsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (3, 'Lastschrift', -1);
INSERT INTO "Zahlungsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (4, 'Überweisung', -1);
INSERT INTO "Zahlungsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (5, 'Scheck', 0);
INSERT INTO "Zahlungsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (6, 'Sonstig', 0);
INSERT INTO "Zahlungsweisen" ("Id", "Bezeichnung") VALUES (1, 'Monatlich');
INSERT INTO "Zahlungsweisen" ("Id", "Bezeichnung") VALUES (2, 'Vierteljährlich');
INSERT INTO "Zahlungsweisen" ("Id", "Bezeichnung") VALUES (3, 'Halbjährlich');
INSERT INTO "Zahlungsweisen" ("Id", "Bezeichnung") VALUES (4, 'Jährlich');
INSERT INTO "MwstTypen" ("Id", "Bezeichnung") VALUES (1, 'keine MwSt');
INSERT INTO "MwstTypen" ("Id", "Bezeichnung") VALUES (2, 'reduzierter MwSt-Satz');
INSERT INTO "MwstTypen" ("Id", "Bezeichnung") VALUES (3, 'voller MwSt-Satz');
INSERT INTO "Kostentypen" ("Id", "Bezeichnung") VALUES (0, 'Miete');
INSERT INTO "Kostentypen" ("Id", "Bezeichnung") VALUES (1, 'Nebenkosten');
INSERT INTO "Kostentypen" ("Id", "Bezeichnung") VALUES (2, 'Heizkosten');
INSERT INTO "Kostentypen" ("Id", "Bezeichnung") VALUES (3, 'Garage');
INSERT INTO "Kostentypen" ("Id", "Bezeichnung") VALUES (10, 'Hausgeld');
INSERT INTO "Kostentypen" ("Id", "Bezeichnung") VALUES (11, 'Rücklage');
INSERT INTO "Mwst" ("MwstTypId", "Prozent", "Von", "Bis") VALUES (1, 0.0, julianday('1900-01-01') - 2415018.5, julianday('3000-12-31') - 2415018.5);
INSERT INTO "Mwst" ("MwstTypId", "Prozent", "Von", "Bis") VALUES (2, 7.0, julianday('1900-01-01') - 2415018.5, julianday('2020-06-30') - 2415018.5);
INSERT INTO "Mwst" ("MwstTypId", "Prozent", "Von", "Bis") VALUES (2, 5.0, julianday('2020-07-01') - 2415018.5, julianday('2020-12-31') - 2415018.5);
INSERT INTO "Mwst" ("MwstTypId", "Prozent", "Von", "Bis") VALUES (2, 7.0, julianday('2021-01-01') - 2415018.5, julianday('3000-12-31') - 2415018.5);
INSERT INTO "Mwst" ("MwstTypId", "Prozent", "Von", "Bis") VALUES (3, 15.0, julianday('1900-01-01') - 2415018.5, julianday('1998-03-31') - 2415018.5);
INSERT INTO "Mwst" ("MwstTypId", "Prozent", "Von", "Bis") VALUES (3, 16.0, julianday('1998-04-01') - 2415018.5, julianday('2006-12-31') - 2415018.5);
INSERT INTO "Mwst" ("MwstTypId", "Prozent", "Von", "Bis") VALUES (3, 19.0, julianday('2007-01-01') - 2415018.5, julianday('2020-06-30') - 2415018.5);
INSERT INTO "Mwst" ("MwstTypId", "Prozent", "Von", "Bis") VALUES (3, 16.0, julianday('2020-07-01') - 2415018.5, julianday('2020-12-31') - 2415018.5);
INSERT INTO "Mwst" ("MwstTypId", "Prozent", "Von", "Bis") VALUES (3, 19.0, julianday('2021-01-01') - 2415018.5, julianday('3000-12-31') - 2415018.5);
INSERT INTO "Steuerkategorien" ("Id", "Bezeichnung") VALUES (1, 'Keine Zuordnung');
INSERT INTO "Steuerkategorien" ("Id", "Bezeichnung") VALUES (2, 'Mieteinnahmen');
INSERT INTO "Steuerkategorien" ("Id", "Bezeichnung") VALUES (3, 'Umlagen');
INSERT INTO "Steuerkategorien" ("Id", "Bezeichnung") VALUES (4, 'Erhaltungsaufwendungen');
INSERT INTO "Steuerkategorien" ("Id", "Bezeichnung") VALUES (5, 'Grundsteuer');
INSERT INTO "Steuerkategorien" ("Id", "Bezeichnung") VALUES (6, 'Versicherungen');
INSERT INTO "Steuerkategorien" ("Id", "Bezeichnung") VALUES (7, 'Verwaltungskosten');
INSERT INTO "Steuerkategorien" ("Id", "Bezeichnung") VALUES (8, 'Schuldzinsen');
INSERT INTO "Steuerkategorien" ("Id", "Bezeichnung") VALUES (9, 'Sonstige Werbungskosten');
INSERT INTO "Verbrauchseinheiten" ("Id", "Bezeichnung", "IstSystem") VALUES (1, 'l', -1);
INSERT INTO "Verbrauchseinheiten" ("Id", "Bezeichnung", "IstSystem") VALUES (2, 'kg', -1);
INSERT INTO "Verbrauchseinheiten" ("Id", "Bezeichnung", "IstSystem") VALUES (3, 'm³', -1);
INSERT INTO "Verbrauchseinheiten" ("Id", "Bezeichnung", "IstSystem") VALUES (4, 'SRm', -1);
INSERT INTO "Verbrauchseinheiten" ("Id", "Bezeichnung", "IstSystem") VALUES (5, 'kWh', -1);
INSERT INTO "Brennstoffe" ("Id", "VerbrauchseinheitId", "Bezeichnung", "Heizwert", "IstVorrat", "IstSystem", "Co2Pflicht") VALUES (1, 1, 'Leichtes Heizöl EL', 10, -1, -1, -1);
INSERT INTO "Brennstoffe" ("Id", "VerbrauchseinheitId", "Bezeichnung", "Heizwert", "IstVorrat", "IstSystem", "Co2Pflicht") VALUES (2, 1, 'Schweres Heizöl', 10.9, -1, -1, -1);
INSERT INTO "Brennstoffe" ("Id", "VerbrauchseinheitId", "Bezeichnung", "Heizwert", "IstVorrat", "IstSystem", "Co2Pflicht") VALUES (3, 3, 'Erdgas H', 10, 0, -1, -1);
INSERT INTO "Brennstoffe" ("Id", "VerbrauchseinheitId", "Bezeichnung", "Heizwert", "IstVorrat", "IstSystem", "Co2Pflicht") VALUES (4, 3, 'Erdgas L', 9, 0, -1, -1);
INSERT INTO "Brennstoffe" ("Id", "VerbrauchseinheitId", "Bezeichnung", "Heizwert", "IstVorrat", "IstSystem", "Co2Pflicht") VALUES (5, 2, 'Flüssiggas', 13, -1, -1, -1);
INSERT INTO "Brennstoffe" ("Id", "VerbrauchseinheitId", "Bezeichnung", "Heizwert", "IstVorrat", "IstSystem", "Co2Pflicht") VALUES (6, 2, 'Koks', 8, -1, -1, -1);
INSERT INTO "Brennstoffe" ("Id", "VerbrauchseinheitId", "Bezeichnung", "Heizwert", "IstVorrat", "IstSystem", "Co2Pflicht") VALUES (7, 2, 'Braunkohle', 5.5, -1, -1, -1);
INSERT INTO "Brennstoffe" ("Id", "VerbrauchseinheitId", "Bezeichnung", "Heizwert", "IstVorrat", "IstSystem", "Co2Pflicht") VALUES (8, 2, 'Steinkohle', 8, -1, -1, -1);
INSERT INTO "Brennstoffe" ("Id", "VerbrauchseinheitId", "Bezeichnung", "Heizwert", "IstVorrat", "IstSystem", "Co2Pflicht") VALUES (9, 2, 'Holz (lufttrocken)', 4.1, -1, -1, 0);
INSERT INTO "Brennstoffe" ("Id", "VerbrauchseinheitId", "Bezeichnung", "Heizwert", "IstVorrat", "IstSystem", "Co2Pflicht") VALUES (10, 2, 'Holzpellets', 5, -1, -1, 0);
INSERT INTO "Brennstoffe" ("Id", "VerbrauchseinheitId", "Bezeichnung", "Heizwert", "IstVorrat", "IstSystem", "Co2Pflicht") VALUES (11, 4, 'Holzhackschnitzel', 650, -1, -1, 0);
INSERT INTO "Brennstoffe" ("Id", "VerbrauchseinheitId", "Bezeichnung", "Heizwert", "IstVorrat", "IstSystem", "Co2Pflicht") VALUES (12, 5, 'Fernwärme ', 1, 0, -1, 0);
INSERT INTO "Umlageschlüssel" ("Id", "GebäudeId", "Bezeichnung", "IstStandard", "IstSystem", "IstZeitabhängig", "Verbrauchsart") VALUES (1, NULL, '<Keiner>', -1, -1, 0, 7);
INSERT INTO "Umlageschlüssel" ("Id", "GebäudeId", "Bezeichnung", "IstStandard", "IstSystem", "IstZeitabhängig", "Verbrauchsart") VALUES (2, NULL, 'Anzahl Wasserzähler', -1, -1, -1, 6);
INSERT INTO "Umlageschlüssel" ("Id", "GebäudeId", "Bezeichnung", "IstStandard", "IstSystem", "IstZeitabhängig", "Verbrauchsart") VALUES (3, NULL, 'Anzahl Wohnungen', -1, -1, -1, 6);
INSERT INTO "Umlageschlüssel" ("Id", "GebäudeId", "Bezeichnung", "IstStandard", "IstSystem", "IstZeitabhängig", "Verbrauchsart") VALUES (4, NULL, 'Aufzugsnutzer', -1, -1, -1, 6);
INSERT INTO "Umlageschlüssel" ("Id", "GebäudeId", "Bezeichnung", "IstStandard", "IstSystem", "IstZeitabhängig", "Verbrauchsart") VALUES (5, NULL, 'beheizte Fläche', -1, -1, -1, 6);
INSERT INTO "Umlageschlüssel" ("Id", "GebäudeId", "Bezeichnung", "IstStandard", "IstSystem", "IstZeitabhängig", "Verbrauchsart") VALUES (6, NULL, 'Heizkosten-Verbrauchseinheiten', -1, -1, 0, 1);
INSERT INTO "Umlageschlüssel" ("Id", "GebäudeId", "Bezeichnung", "IstStandard", "IstSystem", "IstZeitabhängig", "Verbrauchsart") VALUES (7, NULL, 'Heizkosten-Verbrauchszähler', -1, -1, -1, 6);
INSERT INTO "Umlageschlüssel" ("Id", "GebäudeId", "Bezeichnung", "IstStandard", "IstSystem", "IstZeitabhängig", "Verbrauchsart") VALUES (8, NULL, 'Miteigentumsanteil', -1, -1, -1, 6);
INSERT INTO "Umlageschlüssel" ("Id", "GebäudeId", "Bezeichnung", "IstStandard", "IstSystem", "IstZeitabhängig", "Verbrauchsart") VALUES (9, NULL, 'Personentage', -1, -1, -1, 8);
INSERT INTO "Umlageschlüssel" ("Id", "GebäudeId", "Bezeichnung", "IstStandard", "IstSystem", "IstZeitabhängig", "Verbrauchsart") VALUES (10, NULL, 'qm Wohnfläche', -1, -1, -1, 6);
INSERT INTO "Umlageschlüssel" ("Id", "GebäudeId", "Bezeichnung", "IstStandard", "IstSystem", "IstZeitabhängig", "Verbrauchsart") VALUES (11, NULL, 'Stromverbrauch', -1, -1, 0, 4);
INSERT INTO "Umlageschlüssel" ("Id", "GebäudeId", "Bezeichnung", "IstStandard", "IstSystem", "IstZeitabhängig", "Verbrauchsart") VALUES (12, NULL, 'umbauter Raum', -1, -1, -1, 6);
INSERT INTO "Umlageschlüssel" ("Id", "GebäudeId", "Bezeichnung", "IstStandard", "IstSystem", "IstZeitabhängig", "Verbrauchsart") VALUES (13, NULL, 'Wärmezähler', -1, -1, 0, 10);
INSERT INTO "Umlageschlüssel" ("Id", "GebäudeId", "Bezeichnung", "IstStandard", "IstSystem", "IstZeitabhängig", "Verbrauchsart") VALUES (14, NULL, 'Wasserverbrauch (Gesamt)', -1, -1, 0, 9);
INSERT INTO "Umlageschlüssel" ("Id", "GebäudeId", "Bezeichnung", "IstStandard", "IstSystem", "IstZeitabhängig", "Verbrauchsart") VALUES (15, NULL, 'Wasserverbrauch (Kalt)', -1, -1, 0, 3);
INSERT INTO "Umlageschlüssel" ("Id", "GebäudeId", "Bezeichnung", "IstStandard", "IstSystem", "IstZeitabhängig", "Verbrauchsart") VALUES (16, NULL, 'Wasserverbrauch (Warm)', -1, -1, 0, 2);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 10, 1, 1, 5, '4000', 'Grundsteuer', 'Grundsteuer', -1, 100, 100, 0, 0, 0, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 14, 1, 2, 3, '4010', 'Wasserversorgung', 'Wasserversorgung', -1, 100, 100, 0, 0, 0, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 14, 1, 1, 3, '4020', 'Entwässerung', 'Entwässerung', -1, 100, 100, 0, 0, 0, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 4, 1, 3, 3, '4030', 'Aufzug', 'Aufzug', -1, 100, 100, 0, 0, 0, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 10, 1, 1, 3, '4040', 'Straßenreinigung', 'Straßenreinigung', -1, 100, 100, 0, 0, 0, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 9, 1, 1, 3, '4050', 'Müllbeseitigung', 'Müllbeseitigung', -1, 100, 100, 0, 0, 0, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 10, 1, 3, 3, '4060', 'Gebäudereinigung', 'Gebäudereinigung', -1, 100, 100, 0, 0, 0, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 10, 1, 3, 3, '4070', 'Gartenpflege', 'Gartenpflege', -1, 100, 100, 0, 0, 0, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 10, 1, 3, 3, '4080', 'Allgemeinstrom', 'Allgemeinstrom', -1, 100, 100, 0, 0, 0, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 10, 1, 3, 3, '4090', 'Schornsteinreinigung', 'Schornsteinreinigung', -1, 100, 100, 0, 0, 0, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 10, 1, 1, 6, '4100', 'Sach- und Haftpflichtversicherung', 'Sach- und Haftpflichtversicherung', -1, 100, 100, 0, 0, 0, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 10, 1, 3, 3, '4110', 'Hauswart', 'Hauswart', -1, 100, 100, 0, 0, 0, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 3, 1, 3, 3, '4120', 'Kabelanschluss', 'Kabelanschluss', -1, 100, 100, 0, 0, 0, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 10, 1, 3, 3, '4130', 'Sonstige Betriebskosten', 'Sonstige Betriebskosten', -1, 100, 100, 0, 0, 0, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 1, 1, 3, 3, '4500', 'Brennstoffkosten Heizanlage', 'Brennstoffkosten Heizanlage', -1, 100, 100, 0, -1, 0, 0, 0, 0, 0, 0, 1, -1, 'l', -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 1, 1, 3, 3, '4510', 'Wartung Heizanlage', 'Wartung Heizanlage', -1, 100, 100, 0, -1, 0, 0, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 1, 1, 3, 3, '4520', 'Betriebsstrom Heizanlage', 'Betriebsstrom Heizanlage', -1, 100, 100, 0, -1, 0, 0, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 1, 1, 3, 3, '4530', 'Immissionsmessung', 'Immissionsmessung', -1, 100, 100, 0, -1, 0, 0, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 1, 1, 3, 3, '4597', 'Heizanlage', 'Heizanlage', -1, 100, 100, 0, 0, 0, 0, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 16, 10, 3, 3, '4598', 'Warmwasseraufbereitung', 'Warmwasseraufbereitung', -1, 100, 70, 30, 0, 0, 0, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 6, 5, 3, 3, '4599', 'Heizkosten', 'Heizkosten', -1, 100, 70, 30, 0, 0, 0, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 3, 1, 3, 7, '4900', 'Verwaltervergütung', 'Verwaltervergütung', 0, 0, 100, 0, 0, 0, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 8, 1, 3, 4, '4910', 'Instandhaltung', 'Instandhaltung', 0, 0, 100, 0, 0, 0, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Umlagekonten" ("GebäudeId", "UmlageschlüsselId1", "UmlageschlüsselId2", "MwstTypId", "SteuerkategorieId", "Nummer", "Bezeichnung", "Standardbuchungstext", "Umlagefähig", "Umlageprozent", "Umlageprozent1", "Umlageprozent2", "IstUnterkonto", "IstRücklage", "IstNebenkosten", "IstWegEinnahme", "SaldoVorjahr", "WpAktJahr", "WpVorjahr", "BrennstoffId", "Lagerfähig", "Verbrauchseinheit", "Vermögensbericht", "AusnahmeEigentümer") VALUES (NULL, 8, 1, 1, 1, '4950', 'Instandhaltungsrücklage', 'Instandhaltungsrücklage', 0, 0, 100, 0, 0, -1, -1, 0, 0, 0, 0, NULL, 0, NULL, -1, 0);
INSERT INTO "Buchungsziele" ("Id", "Bezeichnung") VALUES (1, 'Bewirtschaftungskosten');
INSERT INTO "Buchungsziele" ("Id", "Bezeichnung") VALUES (2, 'Dachsanierung');
INSERT INTO "DokumentKategorien" ("Id", "Bezeichnung", "IstSystem") VALUES (1, 'Abrechnung', -1);
INSERT INTO "DokumentKategorien" ("Id", "Bezeichnung", "IstSystem") VALUES (2, 'HK-Abrechnung', -1);
INSERT INTO "DokumentKategorien" ("Id", "Bezeichnung", "IstSystem") VALUES (3, 'Wirtschaftsplan', -1);
INSERT INTO "DokumentKategorien" ("Id", "Bezeichnung", "IstSystem") VALUES (4, 'Mahnwesen', -1);
INSERT INTO "DokumentKategorien" ("Id", "Bezeichnung", "IstSystem") VALUES (5, 'Sonstige', -1);
INSERT INTO "Rollen" ("Id", "Bezeichnung", "IstSystem") VALUES (1, 'Lieferant', -1);
INSERT INTO "Rollen" ("Id", "Bezeichnung", "IstSystem") VALUES (2, 'Dienstleister', 0);
INSERT INTO "Rollen" ("Id", "Bezeichnung", "IstSystem") VALUES (3, 'Hausmeister', 0);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (1, 1, 'Gesamt- und Einzelabrechnung', 'Abrechnung', 'Gesamt- und Einzelabrechnung der Wohnungseigentümer.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (1, 1, 'Gesamt- und Einzelabrechnung', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (2, 2, 'interne Kontrollabrechnung', 'Abrechnung', 'Interne Kontrollabrechnung über alle Konten eines Gebäudes.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (2, 2, 'interne Kontrollabrechnung', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (3, 3, 'Mieterabrechnung', 'Abrechnung', 'Nebenkostenabrechnung für die Mieter.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (3, 3, 'Mieterabrechnung', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (4, 4, 'Kontrollliste über Guthaben und Nachzahlung', 'Abrechnung', 'Liste der Guthaben und Nachzahlungen einer Abrechnung.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (4, 4, 'Kontrollliste über Guthaben und Nachzahlung', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (5, 5, 'Ausweis Haushaltsnahe Dienstleistungen', 'Abrechnung', 'Ausweis der haushaltsnahen Dienstleistungen für die Mieter.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (5, 5, 'Ausweis Haushaltsnahe Dienstleistungen', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (6, 6, 'Eigentümerausweis Haushaltsnahe Dienstleistungen', 'Abrechnung', 'Ausweis der haushaltsnahen Dienstleistungen für die Eigentümer.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (6, 6, 'Eigentümerausweis Haushaltsnahe Dienstleistungen', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (7, 7, 'Personentageliste', 'Abrechnung', 'Personentage je Wohnung und Abrechnungszeitraum.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (7, 7, 'Personentageliste', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (8, 8, 'Sonderumlageliste', 'Abrechnung', 'Liste der Sonderumlagen je Eigentümer.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (8, 8, 'Sonderumlageliste', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (9, 9, 'Heizkostenauflistung', 'Heizkosten', 'Aufstellung der Heizkosten eines Gebäudes.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (9, 9, 'Heizkostenauflistung', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (10, 10, 'Heizkostenabrechnung m² Brennwertheizkessel (ab 2009)', 'Heizkosten', 'Heizkostenabrechnung nach Quadratmetern für Brennwertheizkessel.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (10, 10, 'Heizkostenabrechnung m² Brennwertheizkessel (ab 2009)', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (11, 11, 'Heizkostenabrechnung m² Fernwärme (ab 2009)', 'Heizkosten', 'Heizkostenabrechnung nach Quadratmetern für Fernwärme.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (11, 11, 'Heizkostenabrechnung m² Fernwärme (ab 2009)', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (12, 12, 'Heizkostenabrechnung nach Quadratmeter', 'Heizkosten', 'Heizkostenabrechnung nach Quadratmetern.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (12, 12, 'Heizkostenabrechnung nach Quadratmeter', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (13, 13, 'Heizkostenabrechnung nach Warmwasserwärmemengenzähler', 'Heizkosten', 'Heizkostenabrechnung mit Wärmemengenzähler für das Warmwasser.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (13, 13, 'Heizkostenabrechnung nach Warmwasserwärmemengenzähler', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (14, 14, 'Heizkostenabrechnung nach §9 HKV (ab 2009)', 'Heizkosten', 'Heizkostenabrechnung nach §9 der Heizkostenverordnung.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (14, 14, 'Heizkostenabrechnung nach §9 HKV (ab 2009)', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (15, 15, 'Heizkostenabrechnung nach §9 HKV (Brennwertheizkessel)', 'Heizkosten', 'Heizkostenabrechnung nach §9 der Heizkostenverordnung für Brennwertheizkessel.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (15, 15, 'Heizkostenabrechnung nach §9 HKV (Brennwertheizkessel)', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (16, 16, 'Heizkostenabrechnung nach §9 HKV (Fernwärme ab 2009)', 'Heizkosten', 'Heizkostenabrechnung nach §9 der Heizkostenverordnung für Fernwärme.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (16, 16, 'Heizkostenabrechnung nach §9 HKV (Fernwärme ab 2009)', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (17, 17, 'Wirtschaftsplan', 'Wirtschaftsplan', 'Wirtschaftsplan eines Gebäudes.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (17, 17, 'Wirtschaftsplan', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (18, 18, 'Einzelwirtschaftsplan', 'Wirtschaftsplan', 'Einzelwirtschaftsplan je Eigentümer.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (18, 18, 'Einzelwirtschaftsplan', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (19, 19, 'Einzelwirtschaftsplan Gesamt', 'Wirtschaftsplan', 'Einzelwirtschaftspläne aller Eigentümer eines Gebäudes.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (19, 19, 'Einzelwirtschaftsplan Gesamt', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (20, 20, 'BWA', 'Auswertungen', 'Betriebswirtschaftliche Auswertung.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (20, 20, 'BWA', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (21, 21, 'Rücklagen-Übersicht', 'Auswertungen', 'Übersicht über die Rücklagen eines Gebäudes.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (21, 21, 'Rücklagen-Übersicht', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (22, 22, 'Vermögensbericht', 'Auswertungen', 'Dieser Report wird automatisch für den Vermögensbericht verwendet. Mit dem Vermögensbericht können Sie Ihre Wohnungseigentümer über die Rücklagen und das tatsächlich vorhandene Vermögen informieren.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (22, 22, 'Vermögensbericht', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (23, 23, 'Beschluss-Sammlung', 'Auswertungen', 'Mit Hilfe der Beschluss-Sammlung können sich Wohnungseigentümer und deren Rechtsnachfolger bei Bedarf schnell einen Überblick über die Beschlusslage einer WEG verschaffen.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (23, 23, 'BeschlussSammlung', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (24, 24, 'Zählerdaten', 'Auswertungen', 'Mit diesem Bericht können Sie die Zähler- und Verbrauchsdaten einer Wohnung oder eines Vertrags in Tabellenform ausdrucken. Hierbei wird zwischen Heizungs- und Wasser-/Strom-Verbräuchen unterschieden.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (24, 24, 'Zählerdaten', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (25, 25, 'Kostenumlagen', 'Auswertungen', 'Mit diesem Bericht können Sie die Kostenumlagen aus einer Wohnung oder zu einem Vertrag in Tabellenform ausdrucken.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (25, 25, 'Kostenumlagen', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (26, 26, 'Abrechnungsinformation', 'Auswertungen', 'Mit diesem Bericht können Sie die Abrechnungsinformationen  ausdrucken. ', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (26, 26, 'Abrechnungsinformation', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (27, 27, 'Einnahmenjournal', 'Buchhaltung', 'Journal der Einnahmen.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (27, 27, 'Einnahmenjournal', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (28, 28, 'Ausgabenjournal', 'Buchhaltung', 'Journal der Ausgaben.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (28, 28, 'Ausgabenjournal', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (29, 29, 'OP-Liste', 'Buchhaltung', 'Liste der offenen Posten.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (29, 29, 'OP-Liste', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (30, 30, 'Kontoauszug', 'Buchhaltung', 'Kontoauszug eines Bankkontos.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (30, 30, 'Kontoauszug', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (31, 31, 'Kautionskonto', 'Buchhaltung', 'Kautionskonto eines Mieters.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (31, 31, 'Kautionskonto', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (32, 32, 'Mahnschreiben', 'Mahnwesen', 'Mahnschreiben an Mieter und Eigentümer.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (32, 32, 'Mahnschreiben', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (33, 33, 'Mahnschreiben Kontroll-Liste', 'Mahnwesen', 'Kontroll-Liste der Mahnschreiben.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (33, 33, 'Mahnschreiben Kontroll-Liste', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (34, 34, 'Mieterhöhung', 'Mieter', 'Mieterhöhungsschreiben.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (34, 34, 'MIETERHÖHUNG AUF ORTSÜBLICHES NIVEAU', -1);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (35, 34, 'MIETERHÖHUNG VERGLEICHSWOHNUNG', -1);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (36, 34, 'MIETERHÖHUNG AUFGRUND GUTACHTEN', -1);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (37, 34, 'MIETERHÖHUNG WEGEN MODERNISIERUNG', -1);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (38, 34, 'MIETERHÖHUNG KAPITALKOSTEN', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (35, 39, 'Kontaktliste', 'Kontakte', 'Liste der Kontakte.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (39, 35, 'Kontakte', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (36, 40, 'Kontaktkartei', 'Kontakte', 'Karteikarten der Kontakte.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (40, 36, 'Kontaktkartei', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (37, 41, 'Gebäudeliste', 'Gebäude', 'Liste der Gebäude.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (41, 37, 'Gebäudeliste', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (38, 42, 'Gebäudekartei', 'Gebäude', 'Karteikarten der Gebäude.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (42, 38, 'Gebäudekartei', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (39, 43, 'Wohnungsliste', 'Gebäude', 'Liste der Wohnungen.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (43, 39, 'Wohnungsliste', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (40, 44, 'Wohnungskartei', 'Gebäude', 'Karteikarten der Wohnungen.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (44, 40, 'Wohnungskartei', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (41, 45, 'MieterlisteGebäude', 'Gebäude', 'Liste der Mieter eines Gebäudes.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (45, 41, 'MieterlisteGebäude', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (42, 46, 'EigentümerlisteGebäude', 'Gebäude', 'Liste der Eigentümer eines Gebäudes.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (46, 42, 'EigentümerlisteGebäude', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (43, 47, 'Umlagekonten', 'Gebäude', 'Liste der Umlagekonten eines Gebäudes.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (47, 43, 'Umlagekonten', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (44, 48, 'SEPA Mandat', 'SEPA', 'SEPA-Lastschriftmandat.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (48, 44, 'SEPA Mandat', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (45, 49, 'SEPA Mandatsliste', 'SEPA', 'Alle SEPA-Mandate werden in einer übersichtlichen Liste ausgedruckt, so daß Sie einen schnellen Überblick über alle gespeicherten SEPA-Mandate haben.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (49, 45, 'SEPA Mandatsliste', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (46, 50, 'SEPA Prenotification', 'SEPA', 'Vorabankündigung einer SEPA-Lastschrift.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (50, 46, 'SEPA Prenotification', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (47, 51, 'Homebanking Auftragsübersicht', 'SEPA', 'Wenn Sie die Homebanking-Schnittstelle zu DDBAC benutzen, dann gibt Ihnen dieser Bericht eine Übersicht über die ausgeführten Überweisungen und Lastschriften. Diesem Bericht können Sie auch entnehmen, ob die Aufträge erfolgreich übermittelt wurden, oder ob ein Fehler aufgetreten ist.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (51, 47, 'Homebanking Auftragsübersicht', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (48, 52, 'Auskunft', 'Datenschutz', 'Datenschutz-Auskunft.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (52, 48, 'Auskunft', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (49, 53, 'Einwilligung', 'Datenschutz', 'Datenschutz-Einwilligung.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (53, 49, 'Einwilligung', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (50, 54, 'Verschwiegenheit', 'Datenschutz', 'Datenschutz-Verschwiegenheit.', 3, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (54, 50, 'Verschwiegenheit', -1);
INSERT INTO "Reports" ("Id", "LastReportfileId", "Bezeichnung", "Reportgruppe", "Beschreibung", "Typ", "IstSerienbrief", "SerienbriefTyp", "IstWinword") VALUES (51, 55, 'Kontrolliste', 'Datenschutz', 'Datenschutz-Kontrolliste beim Löschen.', 2, 0, 0, 0);
INSERT INTO "ReportFiles" ("Id", "ReportId", "Bezeichnung", "IstSystemReport") VALUES (55, 51, 'Kontrolliste', -1);
INSERT INTO "Vorgangsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (1, 'Eigentümerversammlung', -1);
INSERT INTO "Vorgangsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (2, 'Jahresabschluss', -1);
INSERT INTO "Vorgangsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (3, 'Kleinreparatur', -1);
INSERT INTO "Vorgangsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (4, 'Ortsbesichtigung', -1);
INSERT INTO "Vorgangsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (5, 'Reparatur/Instandsetzung', -1);
INSERT INTO "Vorgangsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (6, 'Vermietungsgespräch', -1);
INSERT INTO "Vorgangsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (7, 'Wohnungsabnahme', -1);
INSERT INTO "Vorgangsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (8, 'Wohnungsübergabe', -1);
INSERT INTO "Aktivitätsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (1, 'Angebotsanfrage', -1);
INSERT INTO "Aktivitätsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (2, 'Angebotsabsage', -1);
INSERT INTO "Aktivitätsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (3, 'Auftragserteilung', -1);
INSERT INTO "Aktivitätsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (4, 'Dokumentation', -1);
INSERT INTO "Aktivitätsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (5, 'Information', -1);
INSERT INTO "Aktivitätsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (6, 'Ortstermin', -1);
INSERT INTO "Aktivitätsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (7, 'Kostenschätzung', -1);
INSERT INTO "Aktivitätsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (8, 'Prüfung', -1);
INSERT INTO "Aktivitätsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (9, 'Protokollierung', -1);
INSERT INTO "Aktivitätsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (10, 'Rechnungseingang', -1);
INSERT INTO "Aktivitätsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (11, 'Rücksprache', -1);
INSERT INTO "Aktivitätsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (12, 'Terminplanung', -1);
INSERT INTO "Aktivitätsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (13, 'Verwaltungsarbeiten', -1);
INSERT INTO "Aktivitätsarten" ("Id", "Bezeichnung", "IstSystem") VALUES (14, 'Zurückstellung', -1);
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (1, 13, 'Eigentümerabrechnungen erstellen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (1, 13, 'Wirtschaftsplan erstellen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (1, 11, 'Rechnungen und Wirtschaftsplan mit Verwaltungsbeirat
 besprechen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (1, 12, 'Termin für Eigentümerversammlung festlegen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (1, 13, 'Versammlungsraum organisieren');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (1, 13, 'Tagesordnungspunkte festlegen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (1, 5, 'Einladung zur Eigentümerversammlung versenden');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (1, 6, 'Eigentümerversammlung durchführen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (1, 4, 'Beschlussfassung dokumentieren');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (1, 5, 'Beschlussfassung versenden');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (2, 13, 'Alle Buchungen inkl. Abgrenzungsbuchungen durchführen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (2, 13, 'Verbräuche und Restbestände erfassen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (2, 13, 'Abrechnungen erstellen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (2, 13, 'Bestandsübernahme durchführen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (3, 6, 'Ortsbesichtigung durchführen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (3, 9, 'Besichtigungsprotokoll erstellen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (3, 1, 'Angebotsanfrage an Handwerker versenden');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (3, 3, 'Auftrag an Handwerker erteilen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (3, 2, 'Angebote absagen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (3, 4, 'Abschluss der Kleinreparatur dokumentieren');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (3, 10, 'Rechnung im Rechnungseingangsbuch erfassen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (4, 12, 'Ortstermin vereinbaren');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (4, 6, 'Ortsbesichtigung durchführen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (4, 9, 'Besichtigungsprotokoll erstellen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (5, 8, 'Prüfen, ob Sondervereinbarungen zu berücksichtigen sind');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (5, 6, 'Schadensfall vor Ort besichtigen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (5, 4, 'Besichtigungsprotokoll erstellen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (5, 8, 'Prüfen, ob Versicherungsfall vorliegt');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (5, 5, 'Versicherung informieren');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (5, 8, 'Prüfen, ob ein Garantiefall vorliegt');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (5, 5, 'Beirat, Eigentümer, etc. informieren');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (5, 1, 'Angebotsanfrage an Handwerker versenden');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (5, 7, 'Kostenschätzung erstellen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (5, 11, 'Rücksprache mit Beirat, Eigentümer etc. nehmen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (5, 14, 'Maßnmahme ggf. zurückstellen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (5, 3, 'Auftrag an Handwerker erteilen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (5, 2, 'Angebot absagen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (5, 5, 'Beirat, Eigentümer etc. informieren');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (5, 4, 'Abschluss der Reparatur/Instandsetzung dokumentieren');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (5, 10, 'Rechnung im Rechnungseingangsbuch erfassen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (6, 12, 'Besichtigungstermin zusammen mit Vermieter festlegen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (6, 6, 'Mietinteressenten prüfen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (6, 13, 'Mietvertrag vorbereiten und versenden');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (6, 5, 'Mietvertrag versenden');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (6, 12, 'Termin für Wohnungsübergabe planen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (7, 12, 'Termin mit Vormieter vereinbaren');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (7, 6, 'Gemeinsame Wohnungsbesichtigung/Abnahme');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (7, 4, 'Abnahmeprotokoll erstellen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (7, 5, 'Übergabeprotokoll an Altmieter versenden');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (8, 12, 'Termin mit Neumieter vereinbaren');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (8, 6, 'Gemeinsame Wohnungsbesichtigung/Übergabe');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (8, 4, 'Übergabeprotokoll erstellen');
INSERT INTO "VorgangAktivitäten" ("VorgangsartId", "AktivitätsartId", "Beschreibung") VALUES (8, 5, 'Übergabeprotokoll an Neumieter versenden');
