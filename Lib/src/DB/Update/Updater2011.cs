/*
 * Brings the database through the 2011 release steps, raising the stored Versionsnummer up to
 * 2011.00.0010. Update takes the stored version string and runs, in ascending order, each step
 * whose threshold is not lower than that version under ordinal comparison. Each step opens its own
 * transaction and runs its SQL through database.Execute. Its last statement writes the next
 * version number into System, and then it commits. On any exception a step calls Rollback and
 * rethrows, so no later step runs. The version parameter is never changed, so one call with an old
 * version runs every later step in turn.
 */
using System;
using System.Data;

namespace Lib.DB.Update
{
    internal class Updater2011
    {
        /// <summary>
        /// Ordinal comparison works because every threshold has the same fixed-width form, so
        /// character order matches numeric order. For version "2011.00.0005" the first four checks
        /// are false and the steps for 0005 through 0009 run. A version from an earlier year, such
        /// as "2010.00.0003", is lower than every threshold and runs all nine steps, while a 2012
        /// version runs none. A null version compares lower than any string and also runs all
        /// steps.
        /// </summary>
        public static void Update(Database database, string version)
        {
            // Sets Adressen text columns to 31 or 51 characters and salText in [Sonstig - Anrede]
            // to 42. All of these and the version update share one transaction, so the step counts
            // as done only if every statement succeeds.
            if (string.Compare(version, "2011.00.0001", StringComparison.Ordinal) <= 0)
            {
                database.BeginTransaction();
                try
                {
                    var statement = "Alter table Adressen alter column Name Text(31)";
                    database.Execute(statement, CommandType.Text);
                    statement = "Alter table Adressen alter column Vorname Text(31)";
                    database.Execute(statement, CommandType.Text);
                    statement = "Alter table Adressen alter column Strasse1 Text(31)";
                    database.Execute(statement, CommandType.Text);
                    statement = "Alter table Adressen alter column Strasse2 Text(31)";
                    database.Execute(statement, CommandType.Text);
                    statement = "Alter table Adressen alter column Email1 Text(51)";
                    database.Execute(statement, CommandType.Text);
                    statement = "Alter table Adressen alter column Email2 Text(51)";
                    database.Execute(statement, CommandType.Text);
                    statement = "Alter table Adressen alter column Telefax1 Text(51)";
                    database.Execute(statement, CommandType.Text);
                    statement = "Alter table Adressen alter column Telefax2 Text(51)";
                    database.Execute(statement, CommandType.Text);
                    statement = "Alter table Adressen alter column Mobilfunk1 Text(31)";
                    database.Execute(statement, CommandType.Text);
                    statement = "Alter table Adressen alter column Mobilfunk2 Text(31)";
                    database.Execute(statement, CommandType.Text);
                    statement = "Alter table Adressen alter column Telefon1 Text(31)";
                    database.Execute(statement, CommandType.Text);
                    statement = "Alter table Adressen alter column Telefon2 Text(31)";
                    database.Execute(statement, CommandType.Text);
                    statement = "Alter table Adressen alter column Telefon1geschaeftlich Text(31)";
                    database.Execute(statement, CommandType.Text);
                    statement = "Alter table Adressen alter column Telefon1geschaeftlich Text(31)";
                    database.Execute(statement, CommandType.Text);
                    statement = "Alter table [Sonstig - Anrede] alter column salText Text(42)";
                    database.Execute(statement, CommandType.Text);

                    // The version update is the last statement of each step. A step that throws
                    // earlier never records its new number, so its condition still holds when
                    // Update is called again with the stored version.
                    statement = "Update System set Versionsnummer = '2011.00.0002'";
                    database.Execute(statement, CommandType.Text);

                    database.Commit();
                }
				catch (Exception)
                {
					// Rollback runs before the rethrow so the open transaction is ended before the
					// exception leaves Update; every step below follows the same pattern.
					database.Rollback();
					throw;
                }
            }

            if (string.Compare(version, "2011.00.0002", StringComparison.Ordinal) <= 0)
            {
                database.BeginTransaction();
                try
                {
                    // Removes only booking rows that match all of these conditions together,
                    // including both buKonto and buBank being null. A row with either of those
                    // set, or with any other text, type or kind, stays.
                    var statement = "DELETE FROM Buchungen WHERE buKonto IS NULL AND buBank IS NULL AND buBeleg = 'AB' AND buText = 'Anfangsbestand Rücklage' AND buTyp = 1 AND buArt = 1 AND buEinnahmeart = 11";
                    database.Execute(statement, CommandType.Text);

                    statement = "Update System set Versionsnummer = '2011.00.0003'";
                    database.Execute(statement, CommandType.Text);

                    database.Commit();
                }
				catch (Exception)
                {
					database.Rollback();
					throw;
                }
            }

            if (string.Compare(version, "2011.00.0003", StringComparison.Ordinal) <= 0)
            {
                database.BeginTransaction();

                try
                {
                    // Has no statement besides the version update, so it only advances the stored
                    // number from 0003 to 0004.
                    var statement = "Update System set Versionsnummer = '2011.00.0004'";
                    database.Execute(statement, CommandType.Text);

                    database.Commit();
                }
				catch (Exception)
                {
					database.Rollback();
					throw;
                }
            }

            if (string.Compare(version, "2011.00.0004", StringComparison.Ordinal) <= 0)
            {
                database.BeginTransaction();
                try
                {
					// Adds ten Double columns to [Eigentümer]. An ADD COLUMN for a name that
					// already exists throws, which sends control to the catch, so the version
					// update below is not executed.
					var statement = "ALTER TABLE [Eigentümer] ADD COLUMN [R1NachzahlungVA] Double";
					database.Execute(statement, CommandType.Text);

					statement = "ALTER TABLE [Eigentümer] ADD COLUMN [R1NachzahlungVAGesamt] Double";
					database.Execute(statement, CommandType.Text);

					statement = "ALTER TABLE [Eigentümer] ADD COLUMN [R1VorauszGesamt] Double";
					database.Execute(statement, CommandType.Text);

					statement = "ALTER TABLE [Eigentümer] ADD COLUMN [GesamtAusgaben] Double";
					database.Execute(statement, CommandType.Text);

					statement = "ALTER TABLE [Eigentümer] ADD COLUMN [GesamtEinnahmen] Double";
					database.Execute(statement, CommandType.Text);

					statement = "ALTER TABLE [Eigentümer] ADD COLUMN [AnteilGesamtAusgaben] Double";
					database.Execute(statement, CommandType.Text);

					statement = "ALTER TABLE [Eigentümer] ADD COLUMN [AnteilGesamtEinnahmen] Double";
					database.Execute(statement, CommandType.Text);

					statement = "ALTER TABLE [Eigentümer] ADD COLUMN [R2GezahltGesamt] Double";
					database.Execute(statement, CommandType.Text);

					statement = "ALTER TABLE [Eigentümer] ADD COLUMN [R2GefordertGesamt] Double";
					database.Execute(statement, CommandType.Text);

					statement = "ALTER TABLE [Eigentümer] ADD COLUMN [AnteilRuecklagenSaldo] Double";
					database.Execute(statement, CommandType.Text);

					statement = "Update System set Versionsnummer = '2011.00.0005'";
                    database.Execute(statement, CommandType.Text);

                    database.Commit();
                }
				catch (Exception)
                {
					database.Rollback();
					throw;
				}
            }

			if (string.Compare(version, "2011.00.0005", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();

				try
				{
					var statement = "Update System set Versionsnummer = '2011.00.0006'";
					database.Execute(statement, CommandType.Text);

					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}

			if (string.Compare(version, "2011.00.0006", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					var statement = "ALTER TABLE [Gebäude] ADD COLUMN [BankkontoText] Text(255)";
					database.Execute(statement, CommandType.Text);

					statement = "ALTER TABLE [Gebäude] ADD COLUMN [RuecklagenKontoText] Text(255)";
					database.Execute(statement, CommandType.Text);

					statement = "Update System set Versionsnummer = '2011.00.0007'";
					database.Execute(statement, CommandType.Text);

					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}

			if (string.Compare(version, "2011.00.0007", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					// The new yesno column is added without a default, so the following Update
					// sets it to false on every existing [Gebäude] row.
					var statement = "ALTER TABLE [Gebäude] ADD COLUMN [PrintKontenentwicklung] yesno";
					database.Execute(statement, CommandType.Text);
					statement = "Update [Gebäude] set [PrintKontenentwicklung] = false";
					database.Execute(statement, CommandType.Text);

					statement = "Update System set Versionsnummer = '2011.00.0008'";
					database.Execute(statement, CommandType.Text);

					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}

			if (string.Compare(version, "2011.00.0008", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					// Has no WHERE clause, so KnowhowcenterAnzeigen becomes true on every row of
					// System, whatever it held before.
					var statement = "Update [SYSTEM] set [KnowhowcenterAnzeigen] = true";
					database.Execute(statement, CommandType.Text);

					statement = "Update System set Versionsnummer = '2011.00.0009'";
					database.Execute(statement, CommandType.Text);

					database.Commit();
				}
				catch (Exception)
				{
					database.Rollback();
					throw;
				}
			}

			if (string.Compare(version, "2011.00.0009", StringComparison.Ordinal) <= 0)
			{
				database.BeginTransaction();
				try
				{
					// Adds one more Double column to [Eigentümer], after the ten from the 0004
					// step; this last step leaves the stored version at 2011.00.0010.
					var statement = "ALTER TABLE [Eigentümer] ADD COLUMN [R2GefordertGesamtWP] Double";
					database.Execute(statement, CommandType.Text);

					statement = "Update System set Versionsnummer = '2011.00.0010'";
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
	}
}
