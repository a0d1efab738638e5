/*
 * Applies the 2009 steps, each guarded by an ordinal version comparison and run in its own
 * transaction that ends by storing the next version number. The first step adds settings columns
 * to System and a buGesamtBetrag column filled from buBetrag. The second rebuilds the two
 * HNDabrechnung foreign keys with cascading update and delete.
 */
using System;
using System.Data;

namespace Lib.DB.Update {
	internal class Updater2009 {
		public static void Update(Database database, string version) {
			// 2009.00.0001
			Logger.Log("DbUpdateManager.Update2009()");
		  if (string.Compare(version, "2009.00.0001", StringComparison.Ordinal) <= 0) {
				database.BeginTransaction();
				try {
					string query;
					// The NOT NULL column is added first and then set to 10 on existing rows;
					// AppStart below follows the same pattern with 0.
					query = "ALTER TABLE [SYSTEM] ADD COLUMN [BackupInterval] int NOT NULL";
					database.Execute(query, CommandType.Text);

					query = "Update [SYSTEM] set [BackupInterval] = 10";
					database.Execute(query, CommandType.Text);

					query = "ALTER TABLE [System] ADD COLUMN [AppStart] int NOT NULL";
					database.Execute(query, CommandType.Text);

					query = "Update [SYSTEM] set [AppStart] = 0";
					database.Execute(query, CommandType.Text);

					query = "ALTER TABLE [SYSTEM] ADD COLUMN [BackupPath] text";
					database.Execute(query, CommandType.Text);

					query = "ALTER TABLE Buchungen ADD COLUMN buGesamtBetrag FLOAT";
					database.Execute(query, CommandType.Text);

					// Gives every existing booking the same value in both amount columns.
					query = "UPDATE Buchungen SET buGesamtBetrag = buBetrag";
					database.Execute(query, CommandType.Text);

					query = "Update System set Versionsnummer = '2009.00.0002'";
					database.Execute(query, CommandType.Text);

					database.Commit();
				}
				catch (Exception) {
					database.Rollback();
					throw;
				}
			}

			if (string.Compare(version, "2009.00.0002", StringComparison.Ordinal) <= 0) {
				database.BeginTransaction();
				try {
					string query;
					// Each constraint is dropped before it is re-added, because the new one reuses
					// the same name. From then on, changing or deleting a Buchungen or [Wohnung -
					// Mieter] row cascades to its HNDabrechnung rows.
					query = "ALTER TABLE HNDabrechnung DROP CONSTRAINT FK_HNDabrechnung_buID";
					database.Execute(query, CommandType.Text);

					query = "ALTER TABLE HNDabrechnung ADD CONSTRAINT FK_HNDabrechnung_buID FOREIGN KEY (buID) REFERENCES [Buchungen](buID) ON UPDATE CASCADE ON DELETE CASCADE";
					database.Execute(query, CommandType.Text);

					query = "ALTER TABLE HNDabrechnung DROP CONSTRAINT FK_HNDabrechnung_mieterID";
					database.Execute(query, CommandType.Text);

					query = "ALTER TABLE HNDabrechnung ADD CONSTRAINT FK_HNDabrechnung_mieterID FOREIGN KEY (mieterID) REFERENCES [Wohnung - Mieter](mID) ON UPDATE CASCADE ON DELETE CASCADE";
					database.Execute(query, CommandType.Text);

					query = "Update System set Versionsnummer = '2009.00.0003'";
					database.Execute(query, CommandType.Text);

					database.Commit();
				}
				catch (Exception) {
					database.Rollback();
					throw;
				}
			}
		}
	}
}
