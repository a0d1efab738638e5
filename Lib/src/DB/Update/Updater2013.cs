/*
 * Carries the database through the 2013 release steps, raising Versionsnummer up to 2013.00.0010.
 * Update runs, in ascending order, each step whose threshold is not lower than the passed version
 * under ordinal comparison. Each step has its own transaction, which ends with the version update
 * and a commit. On an exception a step rolls back and rethrows, so no later step runs. The steps
 * create [Wohnung - Personenzahlen - Mieter] with its keys, add and change columns, and mark
 * system reports. They also add report rows, partly through InsertNewReport, which works inside
 * the calling step's transaction.
 */
using System;
using System.Data;

namespace Lib.DB.Update
{
	internal class Updater2013
	{
		public static void Update(Database database, string version)
		{
			if (string.Compare(version, "2013.00.0001", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					// neue Tabelle
					const string statement = "CREATE TABLE [Wohnung - Personenzahlen - Mieter] ( pzmID nvarchar(36) NOT NULL, wngID nvarchar (36) NOT NULL, mieterId nvarchar (36) NOT NULL, mieterName nvarchar (255) NOT NULL, wohnungBezeichnung nvarchar (100) NOT NULL, personenZahl int NOT NULL, typ int , personenZahlSumme int NOT NULL, dateVon datetime NOT NULL, dateBis datetime NOT NULL) ";
					// The table has to exist before the key constraints below can be added to it,
					// so the CREATE runs first.
					database.Execute(statement, CommandType.Text);
					// primärschlüssel
					const string statement2 = "ALTER TABLE [Wohnung - Personenzahlen - Mieter] ADD CONSTRAINT PK_Wohnung_Personenzahlen_M PRIMARY KEY (pzmID)";
					database.Execute(statement2, CommandType.Text);
					// fremdschlüssel
					const string statement3 = "ALTER TABLE  [Wohnung - Personenzahlen - Mieter] ADD CONSTRAINT FK_Wohnung_Personenzahlen_wngID FOREIGN KEY (wngID) REFERENCES [Wohnung](WngID) ON UPDATE CASCADE ON DELETE CASCADE";
					// Both foreign keys cascade on update and on delete. Deleting a [Wohnung] or
					// [Wohnung - Mieter] row also deletes the rows here that refer to it, and a
					// changed key is carried into wngID or mieterId.
					database.Execute(statement3, CommandType.Text);
					const string statement1 = "ALTER TABLE  [Wohnung - Personenzahlen - Mieter] ADD CONSTRAINT FK_Wohnung_Personenzahlen_mieterID FOREIGN KEY (mieterId) REFERENCES [Wohnung - Mieter](mID) ON UPDATE CASCADE ON DELETE CASCADE";
					database.Execute(statement1, CommandType.Text);

					// Bericht in Reports 
					database.Execute("Insert into Reports (repId, ReportBez, ReportTyp, ReportFile, ReportQry, ReportUnterQry, ReportQry1Link, ReportQry2Link, ReportUnterQryFeldBez, ReportUnterQryInhalt, ReportGruppe, ReportBeschreibung, [ReportAusführbar], ReportVariablenQry, WISO_Hide, Hide_S, Only_S, WordFlg, ReportVariablen1Link, ReportVariablen2Link, AbfragenOK, Serienbrieftyp, Serienbriefliste) VALUES ('0a7411e5-2aa0-497a-9583-a039db24f87a', 'Personentageliste', 2, 'Personentageliste', 'WohnungPersonenZahlenMieterReport', '', '', '', '', '', 'Auswertungen', 'Dieser Bericht wird automatisch für die Personentageliste verwendet.', 0, 'LL_AbrMieterDetails', 0, 0, 0, 0, 'mID', 'mieterId', 0, 0, 0)", CommandType.Text);
					// Bericht in ReportFiles
					database.Execute("Insert into ReportFiles (repFileID, Report, ReportFile, Hide_S, Only_S) VALUES ('23533d3f-7f0d-4b71-9eea-ba666edf38e7', 'Personentageliste', 'Personentageliste', 0, 0)", CommandType.Text);
					// DB Version updaten
					database.Execute("Update System set Versionsnummer = '2013.00.0002'", CommandType.Text);

					// The Reports row ties Personentageliste to the query
					// WohnungPersonenZahlenMieterReport, and to LL_AbrMieterDetails through mID
					// and mieterId. It and its ReportFiles row are committed together with the new
					// table and version 2013.00.0002.
					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}
			if (string.Compare(version, "2013.00.0002", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					// Reports
					InsertNewReport(database, "EAE4C5B6-F597-4942-953A-FB05BBBB2644", "Kontrollliste über Guthaben und Nachzahlung", "KontrolllisteUberGuthabenNachzahlung", "LL_RenterBalanceControl");
					// DB Version updaten
					database.Execute("Update System set Versionsnummer = '2013.00.0003'", CommandType.Text);
					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}
			// Version-only step; its bare catch handles any exception thrown here the same way as
			// the catch (Exception) of the other steps.
			if (string.Compare(version, "2013.00.0003", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					// DB Version updaten
					database.Execute("Update System set Versionsnummer = '2013.00.0004'", CommandType.Text);
					database.Commit();
				}
				catch
				{
					database.Rollback();
					throw;
				}
			}
			if (string.Compare(version, "2013.00.0004", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					// DB Version updaten
					database.Execute("Update System set Versionsnummer = '2013.00.0005'", CommandType.Text);
					database.Commit();
				}
				catch
				{
					database.Rollback();
					throw;
				}
			}
			// bkID is Text(36), the length of the hyphenated GUID strings used as ids in this
			// file.
			if (string.Compare(version, "2013.00.0005", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					// Felder zu Zahlungsverkehr hinzufügen
					database.Execute("ALTER TABLE [LL_Zahlungsverkehr] ADD COLUMN [bkID] Text(36)", CommandType.Text);
					// DB Version updaten
					database.Execute("Update System set Versionsnummer = '2013.00.0006'", CommandType.Text);
					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}
			if (string.Compare(version, "2013.00.0006", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				// Adds SystemReport with default false, then sets it true only on ReportFiles rows
				// whose blo_id is null. Rows with a blo_id are not touched by that Update.
				try
				{
					// Feld Systemreport zu ReportFiles hinzufügen
					database.Execute("ALTER TABLE [ReportFiles] ADD COLUMN [SystemReport] yesno default false", CommandType.Text);
					// bei systemreports wert setzen
					database.Execute("Update [ReportFiles] set [SystemReport] = true where IsNull(blo_id)", CommandType.Text);
					// DB Version updaten
					database.Execute("Update System set Versionsnummer = '2013.00.0007'", CommandType.Text);
					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}
			// Adds Days to the table created in the 2013.00.0001 step, so it depends on that step;
			// a version at or below 0001 runs both, in order.
			if (string.Compare(version, "2013.00.0007", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					// neues Feld in Wohnung - Personenzahlen - Mieter
					database.Execute("ALTER TABLE [Wohnung - Personenzahlen - Mieter] ADD COLUMN [Days] int", CommandType.Text);
					// DB Version updaten
					database.Execute("Update System set Versionsnummer = '2013.00.0008'", CommandType.Text);
					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}
			if (string.Compare(version, "2013.00.0008", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					// DB Version updaten
					database.Execute("Update System set Versionsnummer = '2013.00.0009'", CommandType.Text);
					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}
			// Changes personenZahl and personenZahlSumme from int to Double, so a count such as
			// 1.5 persons can be stored.
			if (string.Compare(version, "2013.00.0009", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					database.Execute("ALTER TABLE [Wohnung - Personenzahlen - Mieter] alter COLUMN personenZahl Double", CommandType.Text);
					database.Execute("ALTER TABLE [Wohnung - Personenzahlen - Mieter] alter COLUMN personenZahlSumme Double", CommandType.Text);
					// DB Version updaten
					database.Execute("Update System set Versionsnummer = '2013.00.0010'", CommandType.Text);
					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}
		}

		/// <summary>
		/// Inserts one Reports row with ReportTyp 2, group Auswertungen, variable query
		/// LL_AllgemeinVariablen and a fixed description, so every report added here shares that
		/// description. A ReportFiles row with the same name and file follows, under a new GUID per
		/// call. Unlike the Personentageliste insert, that row sets only three columns.
		/// </summary>
		private static void InsertNewReport (Database database, string reportId, string reportDescription, string reportFile, string reportQuery)
		{
			database.Execute("Insert into Reports (repId, ReportBez, ReportTyp, ReportFile, ReportQry, ReportUnterQry, ReportQry1Link, ReportQry2Link, ReportUnterQryFeldBez, ReportUnterQryInhalt, ReportGruppe, ReportBeschreibung, [ReportAusführbar], ReportVariablenQry, WISO_Hide, Hide_S, Only_S, WordFlg, ReportVariablen1Link, ReportVariablen2Link, AbfragenOK, Serienbrieftyp, Serienbriefliste) VALUES ('" + reportId + "','" + reportDescription + "', 2, '" + reportFile + "','" + reportQuery + "','', '', '', '', '', 'Auswertungen', 'Dieser Bericht wird automatisch für die Kontrollliste über Guthaben/Nachzahlung verwendet.', 0, 'LL_AllgemeinVariablen', 0, 0, 0, 0, '', '', 0, 0, 0)", CommandType.Text);
			database.Execute ("Insert into [ReportFiles] ([RepFileID], [Report], [ReportFile]) values ('" + Guid.NewGuid () + "', '" + reportDescription + "', '" + reportFile + "')", CommandType.Text);
		}
	}
}
