-- Central database (connection string "ZentralDb"): the client database list of MandantDbManager
-- and the read FAQ entries, at the version ZentralDbUpdateManager expects (2024.00.0002). Made into
-- an SQLite file by the build (see Mandant.sql for the type conventions of the Jet stand-in).
CREATE TABLE "System" (
  "Id" VARCHAR(50) COLLATE NOCASE,
  "Versionsnummer" VARCHAR(12) COLLATE NOCASE,
  CONSTRAINT "PK_System" PRIMARY KEY ("Id")
);
INSERT INTO "System" ("Id", "Versionsnummer") VALUES ('SYSTEM', '2024.00.0002');
CREATE TABLE "FaqReaded" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "FaqId" VARCHAR(255) COLLATE NOCASE NOT NULL
);
CREATE UNIQUE INDEX "Idx_FaqReaded" ON "FaqReaded" ("FaqId");
CREATE TABLE "MandantenDb" (
  "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
  "Bezeichnung" VARCHAR(100) COLLATE NOCASE NOT NULL,
  "Pfad" VARCHAR(255) COLLATE NOCASE NOT NULL
);
