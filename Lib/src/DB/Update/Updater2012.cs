/*
 * Carries the database through the 2012 release steps, raising Versionsnummer up to 2012.00.0009.
 * Update runs, in ascending order, each step whose threshold is not lower than the passed version
 * under ordinal comparison. Each step runs in its own transaction, which ends with the version
 * update and a commit. On an exception a step rolls back and rethrows, which stops the remaining
 * steps. The steps widen e-mail columns, add columns to [Gebäude], System, Buchungen, OffenePosten
 * and BankKonten, and fill defaults for three MStufe levels. They also add, remove or rename rows
 * in Reports and ReportFiles. InsertNewHkReport runs inside the transaction of the step that calls
 * it.
 */
using System;
using System.Data;

namespace Lib.DB.Update
{
	internal class Updater2012
	{
		public static void Update(Database database, string version)
		{
			// Version-only step: a stored 2012.00.0001, or anything lower, moves to 2012.00.0002
			// here without other changes.
			if (string.Compare(version, "2012.00.0001", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					var statement = "Update System set Versionsnummer = '2012.00.0002'";
					database.Execute(statement, CommandType.Text);

					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}

			if (string.Compare(version, "2012.00.0002", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					// Brings every listed e-mail column in ISTAVertraege, System, Adressen and
					// Serienbrief to the same size of 100 characters.
					var statement = "Alter table ISTAVertraege alter column iv_Email Text(100)";
					database.Execute(statement, CommandType.Text);
					statement = "Alter table System alter column VEMail Text(100)";
					database.Execute(statement, CommandType.Text);
					statement = "Alter table Adressen alter column Email1 Text(100)";
					database.Execute(statement, CommandType.Text);
					statement = "Alter table Adressen alter column Email2 Text(100)";
					database.Execute(statement, CommandType.Text);
					statement = "Alter table Adressen alter column EMail1geschaeftlich Text(100)";
					database.Execute(statement, CommandType.Text);
					statement = "Alter table Adressen alter column EMail2geschaeftlich Text(100)";
					database.Execute(statement, CommandType.Text);
					statement = "Alter table Serienbrief alter column EMail1 Text(100)";
					database.Execute(statement, CommandType.Text);
					statement = "Alter table Serienbrief alter column EMail2 Text(100)";
					database.Execute(statement, CommandType.Text);

					statement = "Update System set Versionsnummer = '2012.00.0003'";
					database.Execute(statement, CommandType.Text);

					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}

			if (string.Compare(version, "2012.00.0003", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
                    // Each call adds a Reports row with the fixed id given here and a ReportFiles
                    // row. Both calls run in this step's transaction, so a failure in the second
                    // call reaches the same Rollback as the first.
                    InsertNewHkReport(database, "BC842A06-DDFD-4E4B-B4D7-087B585D5D70", "Heizkostenabrechnung m² Fernwärme (ab 2009)", "Heizkosten §9 Quadratmeter Fernwärme", "LL_HK9_WohnflacheFernwarme");
                    InsertNewHkReport(database, "40AAFA86-2A9A-4E0E-B09C-CC5429ABF533", "Heizkostenabrechnung m² Brennwertheizkessel (ab 2009)", "Heizkosten §9 Quadratmeter Brennwertheizkessel", "LL_HK9_WohnflacheBrennwertheizkessel");

					var statement = "Update System set Versionsnummer = '2012.00.0004'";
					database.Execute(statement, CommandType.Text);

					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}


			if (string.Compare(version, "2012.00.0004", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					var statement = "ALTER TABLE [Gebäude] ADD COLUMN [AppName] Text(255)";
					database.Execute(statement, CommandType.Text);

					statement = "Update System set Versionsnummer = '2012.00.0005'";
					database.Execute(statement, CommandType.Text);

					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}

			if (string.Compare(version, "2012.00.0005", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					// Adds fee, title and text columns for three MStufe levels to System. Fees are
					// Double, titles Text(255), and texts MEMO, which holds the long strings set
					// below.
					var statement = "ALTER TABLE [System] ADD COLUMN [MStufe1Gebuhren] Double";
					database.Execute(statement, CommandType.Text);
					statement = "ALTER TABLE [System] ADD COLUMN [MStufe2Gebuhren] Double";
					database.Execute(statement, CommandType.Text);
					statement = "ALTER TABLE [System] ADD COLUMN [MStufe3Gebuhren] Double";
					database.Execute(statement, CommandType.Text);
					statement = "ALTER TABLE [System] ADD COLUMN [MStufe1Titel] Text(255)";
					database.Execute(statement, CommandType.Text);
					statement = "ALTER TABLE [System] ADD COLUMN [MStufe2Titel] Text(255)";
					database.Execute(statement, CommandType.Text);
					statement = "ALTER TABLE [System] ADD COLUMN [MStufe3Titel] Text(255)";
					database.Execute(statement, CommandType.Text);
					statement = "ALTER TABLE [System] ADD COLUMN [MStufe1Text] MEMO";
					database.Execute(statement, CommandType.Text);
					statement = "ALTER TABLE [System] ADD COLUMN [MStufe2Text] MEMO";
					database.Execute(statement, CommandType.Text);
					statement = "ALTER TABLE [System] ADD COLUMN [MStufe3Text] MEMO";
					database.Execute(statement, CommandType.Text);

					// These Updates have no WHERE clause, so every System row gets the same
					// values: fees of 2.5, 5 and 10 for levels 1 to 3, then the matching titles
					// and texts. They must follow the ALTER statements above, because the columns
					// have to exist first.
					statement = "Update System set MStufe1Gebuhren = 2.5, MStufe2Gebuhren = 5, MStufe3Gebuhren = 10";
					database.Execute(statement, CommandType.Text);
					statement = "Update System set MStufe1Titel = '1. Mahnung', MStufe2Titel = '2. Mahnung', MStufe3Titel = '3. Mahnung'";
					database.Execute(statement, CommandType.Text);
					statement = "Update System set MStufe1Text = 'sicherlich haben Sie übersehen, dass die folgenden Beträge bereits seit einiger Zeit fällig sind. Bitte überprüfen Sie die Angaben und zahlen Sie die offenen Beträge innerhalb der nächsten Woche. Sollte sich dieses Schreiben mit der Bezahlung der Beträge überschnitten haben, betrachten Sie dieses Schreiben bitte als gegenstandslos.', MStufe2Text = 'Sie erhalten hiermit die zweite Mahnung. Folgende Beträge stehen noch aus und sind umgehend zu bezahlen. Sollten Sie der Meinung sein, dass die angemahnten Beträge von Ihnen bereits bezahlt wurden, oder dass diese Beträge zu Unrecht gefordert werden, setzen Sie sich bitte mit uns in Verbindung.', MStufe3Text = 'die unten aufgeführten Beträge sind trotz zwei früherer Mahnungen bis heute nicht bezahlt worden. Sollten Sie die Beträge nicht innerhalb der nächsten 14 Tage bezahlen, werden wir rechtliche Schritte einleiten.'";
					database.Execute(statement, CommandType.Text);

					statement = "Update System set Versionsnummer = '2012.00.0006'";
					database.Execute(statement, CommandType.Text);

					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}

			if (string.Compare(version, "2012.00.0006", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					// Removes two ReportFiles rows and two Reports rows by fixed id. It renames
					// one remaining row in each table to Mahnschreiben, setting both its name and
					// its ReportFile. A DELETE whose id is not present affects no rows and does
					// not throw.
					var statement = "DELETE FROM ReportFiles WHERE repFileID = '64359fb1-fac5-4390-857e-c97157e2cdcb'";
					database.Execute(statement, CommandType.Text);
					statement = "DELETE FROM ReportFiles WHERE repFileID = 'a9959d4b-2e16-44d4-b257-a2ec32e7e581'";
					database.Execute(statement, CommandType.Text);
					statement = "UPDATE ReportFiles SET Report = 'Mahnschreiben', ReportFile = 'Mahnschreiben'  WHERE repFileID = '16864bc7-c35a-49d8-bd99-c7d03cd1d8ec'";
					database.Execute(statement, CommandType.Text);
					statement = "DELETE FROM Reports WHERE repID = '93a345a6-b8ab-41de-acac-6199191ca730'";
					database.Execute(statement, CommandType.Text);
					statement = "DELETE FROM Reports WHERE repID = 'a5f4cf21-f8d2-423c-bfe8-48c034f5b8c9'";
					database.Execute(statement, CommandType.Text);
					statement = "UPDATE Reports SET ReportBez = 'Mahnschreiben', ReportFile = 'Mahnschreiben'  WHERE repID = '8a4d86a0-73db-4154-903c-5254d186d951'";
					database.Execute(statement, CommandType.Text);
					statement = "Update System set Versionsnummer = '2012.00.0007'";
					database.Execute(statement, CommandType.Text);

					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}

			if (string.Compare(version, "2012.00.0007", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					// Both new yesno columns are declared with DEFAULT false, unlike
					// PrintKontenentwicklung in the 2011 steps, which is filled by an explicit
					// Update.
					var statement = "ALTER TABLE [Buchungen] ADD COLUMN [Mahnung] yesno DEFAULT false";
					database.Execute(statement, CommandType.Text);
					statement = "ALTER TABLE [OffenePosten] ADD COLUMN [Mahnung] yesno DEFAULT false";
					database.Execute(statement, CommandType.Text);

					statement = "Update System set Versionsnummer = '2012.00.0008'";
					database.Execute(statement, CommandType.Text);

					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}

			if (string.Compare(version, "2012.00.0008", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					// This last step adds Sammelimport to [BankKonten] and leaves the stored
					// version at 2012.00.0009, the highest this method writes.
					var statement = "alter table [BankKonten] add [Sammelimport] yesno default false";
					database.Execute(statement, CommandType.Text);

					statement = "Update System set Versionsnummer = '2012.00.0009'";
					database.Execute(statement, CommandType.Text);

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
        /// Inserts one Reports row with the given id, name, file and query. Fixed values fill the
        /// rest: ReportTyp 3, group Auswertungen, a fixed description and AbfragenOK -1. It then
        /// adds a ReportFiles row with the same name and file. It opens no transaction of its own
        /// and relies on the caller's.
        /// </summary>
        private static void InsertNewHkReport(Database database, string id, string pReportBezeichnung,string pReportFile, string pReportQuery)
        {
            var statement = "Insert into [Reports] ([repID], [ReportBez], [ReportTyp], [ReportFile], [ReportQry], [ReportGruppe], [ReportBeschreibung], [AbfragenOK]) values ('" + id + "','" + pReportBezeichnung + "', 3, '" + pReportFile + "','" + pReportQuery + "', 'Auswertungen','Heizkostenabrechnung nach §9 der Heizkostenverordnung. Dieser Report beinhaltet die gesetzlichen Änderungen der HKVO ab 2009.', -1)";
            database.Execute(statement, CommandType.Text);

			// Guid.NewGuid gives a different RepFileID on each call, so calling this twice for the
			// same report adds two ReportFiles rows rather than reusing one id.
			statement = "Insert into [ReportFiles] ([RepFileID], [Report], [ReportFile]) values ('" + Guid.NewGuid() + "', '" + pReportBezeichnung + "', '" + pReportFile + "')";
			database.Execute(statement, CommandType.Text);
		}
	}
}
