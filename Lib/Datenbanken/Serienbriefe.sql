-- Letter template database (EigeneBriefvorlagen/EigeneSerienbriefe.mdb): the templates and letter
-- kinds that VorlagenManager and BriefartenManager read and write, with the reference date that
-- DbUpdateManagerVorlagen adds. Made into an SQLite file by the build (see Mandant.sql for the
-- type conventions of the Jet stand-in).
PRAGMA foreign_keys = ON;

CREATE TABLE "Briefarten" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Bezeichnung" VARCHAR(50) COLLATE NOCASE NOT NULL,
  "Beschreibung" LONGTEXT COLLATE NOCASE
);
CREATE TABLE "Vorlagen" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "EmpfängerkreisId" INTEGER NOT NULL DEFAULT 0,
  "BriefartId" INTEGER,
  "Bezeichnung" VARCHAR(255) COLLATE NOCASE,
  "Dateiname" VARCHAR(255) COLLATE NOCASE,
  "Beschreibung" LONGTEXT COLLATE NOCASE,
  "Aktiv" YESNO DEFAULT -1,
  "Bezugsdatum" DATETIME
);
