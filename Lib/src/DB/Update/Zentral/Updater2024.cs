/*
 * Brings a database up to version 2024.00.0002 by creating the FaqReaded table and stamping the
 * version, both inside one transaction.
 */
namespace Lib.DB.Update.Zentral
{
	using System.Data;

	#nullable enable

	public static class Updater2024
	{
		public static void Update(Database db, string currentVersion)
		{
			// Ordinal comparison works because versions are fixed-width and zero-padded, so
			// "2023.05.0010" sorts before "2024.00.0002".
			if (string.Compare(currentVersion, "2024.00.0002", System.StringComparison.Ordinal) < 0)
			{
				db.BeginTransaction();
				try
				{
					Update002(new DbDefinition(db), currentVersion);
					db.Execute("Update System set Versionsnummer = '2024.00.0002'", CommandType.Text);
					db.Commit();
				}
				catch (System.Exception ex)
				{
					// Rolling back and rethrowing leaves the stored version unchanged, so the next
					// run tries the step again.
					Logger.Log(ex.ToString());
					db.Rollback();
					throw;
				}
			}
		}

		private static void Update002(DbDefinition def, string currentVersion)
		{
			if (string.Compare(currentVersion, "2024.00.0002", System.StringComparison.Ordinal) < 0)
			{
				// The existence check lets the step run again without failing when the table is
				// already there.
				if (!def.TableExists("FaqReaded"))
				{
					var sql = string.Format("CREATE TABLE FaqReaded ({0}" +
											"    Id Identity(1,1),{0}" +
											"    FaqId Text(255) NOT NULL,{0}" +
											"    Constraint PK_FaqReaded Primary Key (Id),{0}" +
											"    Constraint Idx_FaqReaded UNIQUE (FaqId))",
						System.Environment.NewLine);
					def.Database.Execute(sql, CommandType.Text);
				}
			}
		}
	}
}
