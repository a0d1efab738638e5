/*
 * Brings the database schema and its seed data forward through the 2008 steps, with one guarded
 * block per stored version. Update compares the given version string with each block's threshold.
 * Every block that matches runs its statements in one transaction and ends by writing the next
 * version number into System, so that number commits together with the block's changes. The
 * parameter is never changed, so a low starting version falls through every later block in order.
 * The last block uses both private helpers: one collects building ids, the other copies allocation
 * keys onto those buildings' accounts.
 */
using System;
using System.Collections;
using System.Data;

namespace Lib.DB.Update {
	internal class Updater2008 {
		/// <summary>
		/// Used by every block and by both helpers, so the helpers' reads and writes go through the
		/// same object that began the current transaction.
		/// </summary>
		private readonly Database _database;

		public Updater2008(Database database) {
			_database = database;
		}

		#region [Methods]
		public void Update(string version) {
			Logger.Log("DbUpdateManager.Update2008()");
		  // Ordinal comparison works because every version string has the same zero-padded width.
		  // "2008.00.0000" and "2008.00.0001" differ only in the last character, and '0' < '1'. A
		  // database at 2008.00.0000 therefore enters this block and, since version stays
		  // unchanged, every block below as well.
		  if (string.Compare(version, "2008.00.0000", StringComparison.Ordinal) <= 0) {
				_database.BeginTransaction();
				try {
					string query;

					// Spalte [buHNDtype] auf [Buchungen] hinzufügen
					query = @"ALTER TABLE [Buchungen] ADD [buHNDtype] int NOT NULL DEFAULT '0',[buHNDvalue] float NULL ";
					_database.Execute(query, CommandType.Text);

					// Spalte [HNDtype] auf [Rechnungen] hinzufügen
					query = @"ALTER TABLE [Rechnungen] ADD [HNDtype] int NOT NULL DEFAULT '0',[HNDvalue] float NULL ";
					_database.Execute(query, CommandType.Text);

					// Buchungen auf HNDtype = 0 setzen
					query = "UPDATE [Buchungen] SET [Buchungen].[buHNDtype] = '0' WHERE ([Buchungen].[buHNDtype] IS NULL)";
					_database.Execute(query, CommandType.Text);

					// The table is created before its key and foreign keys are added.
					// Buchungen.buID and [Wohnung - Mieter].mID must already exist, or the
					// constraint statements fail and the whole block rolls back.
					query = "CREATE TABLE [HNDabrechnung] ( hndaID nvarchar(36) NOT NULL, buID nvarchar (36) NOT NULL, ukID nvarchar (36) NOT NULL, mieterID nvarchar (36) NOT NULL, Ergebnis1 float NULL, Ergebnis2 float NULL, Gesamt float NULL, Gesamt1 float NULL, Gesamt2 float NULL, GesamtBetrag float NULL, GesamtTage1 float NULL, GesamtTage2 float NULL, MieterTage1 float NULL, MieterTage2 float NULL, SchlüsselAnteil1 float NULL, SchlüsselAnteil2 float NULL, SchlüsselSumme1 float NULL, SchlüsselSumme2 float NULL, Status int NULL, AbrechnungsDatumVon datetime NOT NULL, AbrechnungsDatumBis datetime NOT NULL, Abrechnungsperiode int NULL)";
					_database.Execute(query, CommandType.Text);

					query = "ALTER TABLE HNDabrechnung ADD CONSTRAINT PK_HNDabrechnung PRIMARY KEY (hndaID)";
					_database.Execute(query, CommandType.Text);

					query = "ALTER TABLE HNDabrechnung ADD CONSTRAINT FK_HNDabrechnung_mieterID FOREIGN KEY (mieterID) REFERENCES [Wohnung - Mieter](mID)";
					_database.Execute(query, CommandType.Text);

					query = "ALTER TABLE HNDabrechnung ADD CONSTRAINT FK_HNDabrechnung_buID FOREIGN KEY (buID) REFERENCES [Buchungen](buID)";
					_database.Execute(query, CommandType.Text);

					// Each report row is paired with a ReportFiles row that carries the same
					// report name and file name ('HNDausweis' here).
					query = "INSERT INTO Reports (repId, ReportBez, ReportTyp, ReportFile, ReportQry, ReportUnterQry, ReportQry1Link, ReportQry2Link, ReportUnterQryFeldBez, ReportUnterQryInhalt, ReportGruppe, ReportBeschreibung, [ReportAusführbar], ReportVariablenQry, WISO_Hide, Hide_S, Only_S, WordFlg, ReportVariablen1Link, ReportVariablen2Link, AbfragenOK, Serienbrieftyp, Serienbriefliste) VALUES ('ad87e657-c909-4fcb-9fcc-66f10ac66b08', 'Ausweis Haushaltsnahe Dienstleistungen', 2, 'HNDausweis', 'LL_HND', '', '', '', '', '', 'Auswertungen', 'Dieser Report listet die in der Abrechnung enthaltenen Anteile der haushaltsnahen Dienstleistungen als Kontensummen, als Einzelausweis oder für das Finanzamt auf.', 0, 'LL_HNDvariables', 1, 0, 0, 0, 'mieterID', 'mieterID', 0, 0, 0)";
					_database.Execute(query, CommandType.Text);
					query = "INSERT INTO ReportFiles (repFileID, Report, ReportFile, Hide_S, Only_S) VALUES ('2FB87D2B-18C1-40c7-94D7-5A3CA5CDC9E0', 'Ausweis Haushaltsnahe Dienstleistungen', 'HNDausweis', 0, 0)";
					_database.Execute(query, CommandType.Text);

					// Setze die Buchungen, die auf das HNDKonto stehen auf "HND relevant (ohne Umlage)"
					query = "UPDATE Buchungen, Umlagekonten SET Buchungen.buHNDtype = 3, Buchungen.buHNDvalue = Buchungen.buBetrag WHERE (((Buchungen.buKonto)=[Umlagekonten].[ukID]) AND ((Umlagekonten.HDL_KZ)=True));";
					// This depends on buHNDtype and buHNDvalue, which were added at the start of
					// this block. Because it runs in the same transaction, the column changes and
					// this data change commit or roll back together.
					_database.Execute(query, CommandType.Text);

					query = "INSERT INTO Reports (repId, ReportBez, ReportTyp, ReportFile, ReportQry, ReportUnterQry, ReportQry1Link, ReportQry2Link, ReportUnterQryFeldBez, ReportUnterQryInhalt, ReportGruppe, ReportBeschreibung, [ReportAusführbar], ReportVariablenQry, WISO_Hide, Hide_S, Only_S, WordFlg, ReportVariablen1Link, ReportVariablen2Link, AbfragenOK, Serienbrieftyp, Serienbriefliste) VALUES ('EA80ADFB-2160-43a4-ACB8-7924794BC161', 'Eigentümerausweis Haushaltsnahe Dienstleistungen', 2, 'EigHNDausweis', 'LL_HND_Eig', '', '', '', '', '', 'Auswertungen', 'Dieser Report listet die in der Eigentümerabrechnung enthaltenen Anteile der haushaltsnahen Dienstleistungen als Kontensummen, als Einzelausweis oder für das Finanzamt auf.', 0, 'LL_HNDvariables_Eig', 1, 0, 0, 0, 'eigentümerID', 'eigentümerID', 0, 0, 0)";
					_database.Execute(query, CommandType.Text);
					query = "INSERT INTO ReportFiles (repFileID, Report, ReportFile, Hide_S, Only_S) VALUES ('1E3496AE-70E4-4a42-893A-9086899A278A', 'Eigentümerausweis Haushaltsnahe Dienstleistungen', 'EigHNDausweis', 0, 0)";
					_database.Execute(query, CommandType.Text);

					// Written last, so it commits only together with every statement above. On an
					// exception the catch rolls it back, and the stored version keeps its earlier
					// value.
					query = "Update System set Versionsnummer = '2008.00.0001'";
					_database.Execute(query, CommandType.Text);

					_database.Commit();
				}
				catch (Exception) {
					// Undoes the whole block and rethrows, so the caller sees the failure and no
					// later block runs.
					_database.Rollback();
					throw;
				}
			}

		  if (string.Compare(version, "2008.00.0001", StringComparison.Ordinal) <= 0) {
				_database.BeginTransaction();
				try {
					string query;
					// Flips the sign of amounts on 'Import-BV' bookings that have a non-empty
					// buBank, an empty buStornoID and a matching Umlagekonten row. A second run
					// would restore the old signs, so this step must run only once, as recorded by
					// the version written below.
					query = @"UPDATE Buchungen INNER JOIN Umlagekonten ON Buchungen.buKonto = Umlagekonten.ukID SET Buchungen.buBetrag = - Buchungen.buBetrag WHERE Buchungen.buBeleg = 'Import-BV' AND NOT (Buchungen.buBank IS NULL) AND Buchungen.buBank <> '' AND (Buchungen.buStornoID IS NULL OR Buchungen.buStornoID = '')";
					_database.Execute(query, CommandType.Text);

					query = "Update System set Versionsnummer = '2008.00.0002'";
					_database.Execute(query, CommandType.Text);
					_database.Commit();
				}
				catch (Exception) {
					_database.Rollback();
					throw;
				}
			}

			if (string.Compare(version, "2008.00.0002", StringComparison.Ordinal) <= 0) {
				_database.BeginTransaction();
				try {
					string query;
					// Both accounts use fixed ids and sit under Oberkonto '4597', the same parent
					// that the 2008.00.0003 block matches when it copies allocation keys.
					query = @"INSERT INTO Umlagekonten ( ukID, GebID, UnrExtern, Kontenbezeichnung, Oberkonto, Umlagefähig, UmlageProzent, Lagerfähig, Zukauf, Verbrauchseinheit, Anfangsbestand, Restbestand, Verbrauch, Umlageschlüssel1, UmlageschlüsselProzent1, Umlageschlüssel2, UmlageschlüsselProzent2, Saldo, Standardbuchungstext, Hauptkonto, SaldoVorjahr, SaldoAktJahr, WPVorjahr, WPAktJahr, RücklageZwo, SaldoAktJahrEUR, SaldoVorjahrEUR, WPAktJahrEUR, WPVorjahrEUR, SteuerKat, Sync, SysID, ISTA_KZ, ISTA_Kostenart, ZeitraumNK, IstaEinheitenSchluessel, MwStTyp, HDL_KZ) VALUES ('8edb46d1-aa52-49ba-aa00-a181a18bcdcc', NULL,  '4521', 'Emissionsmessung', '4597', TRUE, '100', FALSE, '0', 'Einheit(en)', '0', '0', '0', '916dce14-30a7-46f0-b9a1-338e2824301f', '100', '916dce14-30a7-46f0-b9a1-338e2824301f', '0', '0', 'Kosten der Emmisionsmessung', FALSE, '0', '0', '0', '0', FALSE, '0', '0', '0', '0', '0', '0', '8edb46d1-aa52-49ba-aa00-a181a18bcdcc', 'E', '224', '0', NULL, 'BAF01A13-B0C1-47b5-928D-AC2B9B4DD5B6', FALSE)";
					_database.Execute(query, CommandType.Text);

					query = "INSERT INTO Umlagekonten ( ukID, GebID, UnrExtern, Kontenbezeichnung, Oberkonto, Umlagefähig, UmlageProzent, Lagerfähig, Zukauf, Verbrauchseinheit, Anfangsbestand, Restbestand, Verbrauch, Umlageschlüssel1, UmlageschlüsselProzent1, Umlageschlüssel2, UmlageschlüsselProzent2, Saldo, Standardbuchungstext, Hauptkonto, SaldoVorjahr, SaldoAktJahr, WPVorjahr, WPAktJahr, RücklageZwo, SaldoAktJahrEUR, SaldoVorjahrEUR, WPAktJahrEUR, WPVorjahrEUR, SteuerKat, Sync, SysID, ISTA_KZ, ISTA_Kostenart, ZeitraumNK, IstaEinheitenSchluessel, MwStTyp, HDL_KZ) VALUES ('34a845fc-7e4a-4915-bc02-61a4bf85b9c4', NULL,  '4540', 'Betriebsstrom Heizanlage', '4597', TRUE, '100', FALSE, '0', 'Einheit(en)', '0', '0', '0', '916dce14-30a7-46f0-b9a1-338e2824301f', '100', '916dce14-30a7-46f0-b9a1-338e2824301f', '0', '0', '', FALSE, '0', '0', '0', '0', FALSE, '0', '0', '0', '0', '0', '0', '34a845fc-7e4a-4915-bc02-61a4bf85b9c4', 'E', '220', '0', NULL, '31710F92-E0F7-4f59-813C-ECAADB152CE8', FALSE)";
					_database.Execute(query, CommandType.Text);

					query = "Update System set Versionsnummer = '2008.00.0003'";
					_database.Execute(query, CommandType.Text);

					_database.Commit();
				}
				catch (Exception) {
					_database.Rollback();
					throw;
				}
			}

			if (string.Compare(version, "2008.00.0003", StringComparison.Ordinal) <= 0) {
				_database.BeginTransaction();
				try {
					string query;

					// Neue Columns in Adressen hinzufügen
					query = "ALTER TABLE Adressen ADD COLUMN Telefon1geschaeftlich text(16) NULL, Telefon2geschaeftlich text (16) NULL, EMail1geschaeftlich text (40) NULL, EMail2geschaeftlich text (40) NULL ";
					_database.Execute(query, CommandType.Text);

					// Neue Column in Wohnung-Mieter wegen Ablesedatum
					query = "ALTER TABLE [Wohnung - Mieter] ADD COLUMN ISTA_ZwischenAbleseDatum DATE NULL";
					_database.Execute(query, CommandType.Text);

					// Korrigiere fehlerhafte Bezeichnung der Emissionsmessung
					query = "UPDATE ISTAKeys SET ik_Description = 'Emissionsmessung' WHERE ik_Description = 'Immissionsmessung'";
					_database.Execute(query, CommandType.Text);

					// Neue Column in Wohnung-Verbrauchsdaten für Eichfrist
					query = "ALTER TABLE [Wohnung - Verbrauchsdaten] ADD EichfristAblauf DATETIME";
					_database.Execute(query, CommandType.Text);

					// Neue Columns in R2Report für Datumsabgrenzung
					query = "ALTER TABLE [R2Report] ADD [Von] datetime, [Bis] datetime";
					_database.Execute(query, CommandType.Text);

					// Hole HeizGebäude
					ArrayList heizGebäude = BrauchwasserGebäude(true);

					// Hole Brauchwassergebäude
					ArrayList brauchwasserGebäude = BrauchwasserGebäude(false);

					// Update Umlagekonten der HeizGebäude
					UpdateBrauchwasserUmlagekonten(heizGebäude, "4599");

					// Update Umlagekonten der Brauchwassergebäude
					UpdateBrauchwasserUmlagekonten(brauchwasserGebäude, "4598");

					// Writes 2009.00.0001 rather than 2008.00.0004, which is the first threshold
					// Updater2009.Update checks.
					query = "update system set versionsnummer = '2009.00.0001'";
					_database.Execute(query, CommandType.Text);

					_database.Commit();
				}
				catch (Exception) {
					_database.Rollback();
					throw;
				}
			}
		}

		/// <summary>
		/// Returns the GebID of each building with Heizkostenabrechnung = 1 whose Brauchwasser is
		/// exactly 0 (heizung true) or exactly 100 (heizung false). A building with Brauchwasser 50
		/// falls into neither list, so its accounts stay untouched. No matches give an empty list,
		/// and the caller then does nothing.
		/// </summary>
		private ArrayList BrauchwasserGebäude(bool heizung) {
			Logger.Log("DbUpdateManager.brauchwasserGebäude()");
			ArrayList items = new ArrayList();
			string query;

			query = "SELECT GebID, Brauchwasser FROM Gebäude WHERE Heizkostenabrechnung = 1 AND Brauchwasser = " + (heizung ? "0" : "100");

			IDataReader reader = _database.GetDataReader(query);
			while (reader.Read()) {
				items.Add(reader.GetString(0));
			}
			reader.Close();
			return items;
		}

		/// <summary>
		/// For each building, reads the keys of its account whose UnrExtern equals number and
		/// copies them onto every account of that building with Oberkonto or UnrExtern '4597'. Only
		/// the first matching source row is used. A building without such an account gets no
		/// update.
		/// </summary>
		private void UpdateBrauchwasserUmlagekonten(ArrayList gebäudeIDs, string number) {
			Logger.Log("DbUpdateManager.updateBrauchwasserUmlagekonten()");
			// {0} stays in the template for the building id and is filled on each pass by
			// string.Format; the account number is joined in only once.
			string query = "SELECT Umlageschlüssel1, Umlageschlüssel2, UmlageschlüsselProzent1, UmlageschlüsselProzent2 FROM Umlagekonten WHERE GebID = '{0}' AND UnrExtern = '" + number + "'";

			foreach (string gebID in gebäudeIDs) {
				IDataReader reader = _database.GetDataReader(string.Format(query, gebID));
				string sqlUpdate = string.Empty;

				if (reader.Read()) {
					// The percentages are read with GetInt32 and written unquoted, while the key
					// ids are written as quoted strings.
					sqlUpdate = string.Format("UPDATE Umlagekonten SET Umlageschlüssel1 = '{0}', Umlageschlüssel2 = '{1}', UmlageschlüsselProzent1 = {2}, UmlageschlüsselProzent2 = {3} WHERE GebID = '{4}' AND (Oberkonto = '4597' OR UnrExtern = '4597')", reader.GetString(0), reader.GetString(1), reader.GetInt32(2), reader.GetInt32(3), gebID);
				}
				// Closed before the UPDATE runs, so no read is still open during the write.
				// sqlUpdate stays empty when Read found no row.
				reader.Close();
				if (sqlUpdate != string.Empty) {
					_database.Execute(sqlUpdate, CommandType.Text);
				}
			}
		}
		#endregion
	}
}
