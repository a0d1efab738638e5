/*
 * Applies the 2010 steps, each guarded by an ordinal compare of the version and run in its own
 * transaction that ends by writing the next version into System. Besides adding columns, the steps
 * create a virtual bank account per building, add an allocation key with one consumption row per
 * mID already in [Wohnung - Verbrauchsdaten], and register report rows. The private helpers read
 * lists through IDataReader and feed them to inserting loops. GebäudeList packs id and name into
 * one string, which AddVirtualBankkonto splits again with the same separator.
 */
using System;
using System.Data;
using System.Collections;

namespace Lib.DB.Update {
	internal class Updater2010 {
		#region [Fields]
		const char _RecordSeperator = (char) 1;
		#endregion

		#region [Methods]
		public static void Update(Database database, string version) {
			// 2010.00.0001
		  if (string.Compare(version, "2010.00.0001", StringComparison.Ordinal) <= 0) {
				database.BeginTransaction();
				try {
					string query;
					// Added NOT NULL and then set to false on existing rows, the same two-step
					// pattern used for every yesno column in this file.
					query = "ALTER TABLE [SYSTEM] ADD COLUMN [KnowhowcenterAnzeigen] yesno NOT NULL";
					database.Execute(query, CommandType.Text);

					query = "Update [SYSTEM] set [KnowhowcenterAnzeigen] = false";
					database.Execute(query, CommandType.Text);

					query = "Update System set Versionsnummer = '2010.00.0002'";
					database.Execute(query, CommandType.Text);

					database.Commit();
				}
				catch (Exception) {
					database.Rollback();
					throw;
				}
			}

			// 2010.00.0002
			if (string.Compare(version, "2010.00.0002", StringComparison.Ordinal) <= 0) {
				database.BeginTransaction();
				try {
					string query;

					query = "ALTER TABLE [Gebäude] ADD COLUMN [RuecklagenKonto] yesno NOT NULL";
					database.Execute(query, CommandType.Text);

					query = "Update [Gebäude] set [RuecklagenKonto] = false";
					database.Execute(query, CommandType.Text);

					query = "ALTER TABLE [Gebäude] ADD COLUMN [RuecklagenKontoId] nvarchar(50) Null";
					database.Execute(query, CommandType.Text);

					query = "ALTER TABLE [Gebäude] ADD COLUMN [VirtualBankkontoId] nvarchar(50) Null";
					database.Execute(query, CommandType.Text);

					query = "ALTER TABLE [Gebäude] ADD COLUMN [RuecklagenSaldo] FLOAT 0";
					database.Execute(query, CommandType.Text);

					query = "ALTER TABLE [BankKonten] ADD COLUMN [Virtual] yesno NOT NULL";
					database.Execute(query, CommandType.Text);

					query = "Update [BankKonten] set [Virtual] = false";
					database.Execute(query, CommandType.Text);

					// Runs only after BankKonten.Virtual and Gebäude.VirtualBankkontoId exist,
					// since AddVirtualBankkonto writes both. The whole building list is read and
					// its reader closed before any insert starts.
					ArrayList Buildings = GebäudeList(database);

					AddVirtualBankkonto(database, Buildings);

					query = "Update [Umlageschlüssel] set [Schlüssel] = 'Anzahl Wohnungen' where [usID] = '8213ca1d-3e0f-4b4d-8692-ad2a566c98c7'";
					database.Execute(query, CommandType.Text);

					query = "ALTER TABLE [Umlagekonten] ADD COLUMN [WEGEinnahme] yesno NOT NULL";
					database.Execute(query, CommandType.Text);

					query = "Update [Umlagekonten] set [WEGEinnahme] = false";
					database.Execute(query, CommandType.Text);

					query = "Update [Umlageschlüssel] set [Schlüssel] = 'Heizkosten-Verbrauchseinheiten' where [usID] ='c771e5dd-9364-42c1-bd1c-f8174e277b02'";
					database.Execute(query, CommandType.Text);

					query = "Update [Umlageschlüssel] set [Schlüssel] = 'Heizkosten-Verbrauchszähler' where [usID] ='064eff4b-a366-4bf6-9993-0d3dc91bce0f'";
					database.Execute(query, CommandType.Text);

					query = "Update System set Versionsnummer = '2010.00.0003'";
					database.Execute(query, CommandType.Text);
					database.Commit();
				}
				catch (Exception) {

					database.Rollback();
					throw;
				}
			}

			// 2010.00.0003
			if (string.Compare(version, "2010.00.0003", StringComparison.Ordinal) <= 0) {
				database.BeginTransaction();
				try {
					string query;
					// wmzUSID below must equal this usID, since every new consumption row points
					// at this key.
					query = "Insert into [Umlageschlüssel] ([usID],[Schlüssel],[Standard],[Systemstandard],[Verbrauchsart])values ('9F65322C-23FA-46e0-AD79-F6668F3C7129', 'Warmwasserwärmemengenzähler' ,-1, -1, 10)";
					database.Execute(query, CommandType.Text);


					// The list is read before the loop inserts, so the new rows don't feed back
					// into it. GROUP BY yields each mID once, giving exactly one new meter row per
					// mID.
					ArrayList mieterIds = MieterFromVerbrauchsdaten(database);
					string wmzUSID = "9F65322C-23FA-46e0-AD79-F6668F3C7129";

					foreach (string mieterID in mieterIds) {
						query = "Insert Into [Wohnung - Verbrauchsdaten] ([vID], [mID], [usID], [Zähler]) values ('"+ System.Guid.NewGuid().ToString() + "','" + mieterID + "','" + wmzUSID + "','Warmwasserwärmemengenzähler')";
						database.Execute(query, CommandType.Text);
					}


					// Each call adds a Reports row and its ReportFiles row; the four reports
					// differ only in id, name, file and query.
					InsertNewHkReport(database, "E0C37DD8-1B11-45f4-B76D-EF750CAE51CC", "Heizkostenabrechnung nach §9 HKV (ab 2009)", "Heizkosten §9 2009", "LL_HK9_2009");
					InsertNewHkReport(database, "BB002D7B-88E6-47e1-9205-7FA3AD20C12D", "Heizkostenabrechnung nach §9 HKV (Fernwärme ab 2009)", "Heizkosten §9 Fernwärme 2009", "LL_HK9Fern_2009");
					InsertNewHkReport(database, "6EEEA928-B571-46e4-9E65-EEBF4FF39760", "Heizkostenabrechnung nach §9 HKV (Brennwertheizkessel)", "Heizkosten §9 Brennwertheizkessel", "LL_HK9Brennwerthzkessel");
					InsertNewHkReport(database, "AEDF7281-DCE2-40d9-BFC6-0CD3CD8F630C", "Heizkostenabrechnung nach Warmwasserwärmemengenzähler", "Heizkosten Warmwasserwmzähler", "LL_HK9Warmwasserwmzähler");


					query = "Update System set Versionsnummer = '2010.00.0004'";
					database.Execute(query, CommandType.Text);

					database.Commit();
				}
				catch (Exception) {
					database.Rollback();
					throw;
				}
			}


			// 2010.00.0004
			if (string.Compare(version, "2010.00.0004", StringComparison.Ordinal) <= 0) {
				// This step and 2010.00.0007 only raise the stored version, which keeps the chain
				// of thresholds unbroken.
				database.BeginTransaction();
				try {
					string query;
					query = "Update System set Versionsnummer = '2010.00.0005'";
					database.Execute(query, CommandType.Text);
					database.Commit();
				}
				catch (Exception) {
					database.Rollback();
					throw;
				}
			}

			// 2010.00.0005
			if (string.Compare(version, "2010.00.0005", StringComparison.Ordinal) <= 0) {
				database.BeginTransaction();
				try {
					string query;
					query = "ALTER TABLE [Umlagekonten] ADD COLUMN [BenutzeWaermemengenzaehler] yesno NOT NULL";
					database.Execute(query, CommandType.Text);

					query = "Update [Umlagekonten] set [BenutzeWaermemengenzaehler] = false";
					database.Execute(query, CommandType.Text);

					query = "ALTER TABLE [Umlagekonten] ADD COLUMN [WmzAnfangsbestand] Double";
					database.Execute(query, CommandType.Text);

					query = "Update [Umlagekonten] set [WmzAnfangsbestand] = 0.00";
					database.Execute(query, CommandType.Text);

					query = "ALTER TABLE [Umlagekonten] ADD COLUMN [WmzEndbestand] Double";
					database.Execute(query, CommandType.Text);

					query = "Update [Umlagekonten] set [WmzEndbestand] = 0.00";
					database.Execute(query, CommandType.Text);

					query = "Update System set Versionsnummer = '2010.00.0006'";
					database.Execute(query, CommandType.Text);

					database.Commit();
				}
				catch (Exception) {
					database.Rollback();
					throw;
				}
			}

			// 2010.00.0006
			if (string.Compare(version, "2010.00.0006", StringComparison.Ordinal) <= 0) {
				database.BeginTransaction();
				try {
					// Adds one more report through the same helper that step 2010.00.0003 uses.
					InsertNewHkReport(database, "F47A1CB3-02A8-424e-A597-B4E87512AF8D", "Heizkostenabrechnung nach Quadratmeter", "Heizkosten §9 Quadratmeter", "LL_HK9_Quadratmeter");
					
					string query = "Update System set Versionsnummer = '2010.00.0007'";
					database.Execute(query, CommandType.Text);

					database.Commit();
				}
				catch (Exception) {
					database.Rollback();
					throw;
				}
			}
			
			// 2010.00.0007
			if (string.Compare(version, "2010.00.0007", StringComparison.Ordinal) <= 0) {
				database.BeginTransaction();
				try {
					string query;
					query = "Update System set Versionsnummer = '2010.00.0008'";
					database.Execute(query, CommandType.Text);

					database.Commit();
				}
				catch (Exception) {
					database.Rollback();
					throw;
				}
			}
		}

		/// <summary>
		/// Writes a report of type 3 in group 'Auswertungen' with a fixed description, then its
		/// ReportFiles row. The two rows share pReportBezeichnung and pReportFile, and the
		/// ReportFiles id is a new GUID on every call.
		/// </summary>
		private static void InsertNewHkReport(Database database, string id, string pReportBezeichnung, string pReportFile, string pReportQuery) {
			Logger.Log("DbUpdateManager.InsertNewHKReport()");
			string query;

			query = "Insert into [Reports] ([repID], [ReportBez], [ReportTyp], [ReportFile], [ReportQry], [ReportGruppe], [ReportBeschreibung], [AbfragenOK]) values ('" + id + "','" + pReportBezeichnung + "', 3, '" + pReportFile + "','" + pReportQuery + "', 'Auswertungen','Heizkostenabrechnung nach §9 der Heizkostenverordnung. Dieser Report beinhaltet die gesetzlichen Änderungen der HKVO ab 2009.', -1)";
			database.Execute(query, CommandType.Text);

			query = "Insert into [ReportFiles] ([RepFileID], [Report], [ReportFile]) values ('" + System.Guid.NewGuid().ToString() + "', '" + pReportBezeichnung + "', '" + pReportFile + "')";
			database.Execute(query, CommandType.Text);
		}

		/// <summary>
		/// Returns each distinct mID in [Wohnung - Verbrauchsdaten] once, or an empty list when the
		/// table is empty.
		/// </summary>
		private static ArrayList MieterFromVerbrauchsdaten(Database database) {
			Logger.Log("DbUpdateManager.MieterFromVerbrauchsdaten()");
			ArrayList items = new ArrayList();
			string query;

			query = "SELECT [mID] FROM [Wohnung - Verbrauchsdaten] GROUP BY [mID]";
			IDataReader reader = database.GetDataReader(query);
			while (reader.Read()) {
				items.Add(reader.GetString(0));
			}
			reader.Close();
			return items;
		}

		/// <summary>
		/// Reads every building as one string "GebID&lt;separator&gt;Bezeichnung". Both columns are
		/// read with GetString, so they must hold text.
		/// </summary>
		private static ArrayList GebäudeList(Database database) {
			ArrayList items = new ArrayList();
			IDataReader reader = database.GetDataReader("SELECT GebID,Bezeichnung from Gebäude");
			
			while (reader.Read()) {
				items.Add(reader.GetString(0) + _RecordSeperator + reader.GetString(1));
			}
			reader.Close();
			
			return items;
		}
		
		/// <summary>
		/// For each packed entry, inserts a virtual bank account named after the building, reads
		/// its id back by bkParentID and Virtual, and stores that id in the building's
		/// VirtualBankkontoId. An entry that does not split into exactly two parts throws, and
		/// Update then rolls back the whole 2010.00.0002 step.
		/// </summary>
		private static void AddVirtualBankkonto(Database database, ArrayList pBuildings) {
			Logger.Log("DbUpdateManager.AddVirtualBankkonto()");
			string bkId = string.Empty;

			foreach (string item in pBuildings) {
				string[] split = item.Split(_RecordSeperator);
				
				if (split.Length != 2) {
					throw new ArgumentException("Es konnte kein Virtuelles Rücklagenkonto angelegt werden");
				}
				
				// The prefix is 25 characters, so the cut below keeps at most 25 characters of the
				// building name; a 30-character name loses its last 5.
				string bezeichnung = "Virt. Rücklagenkonto für " + split[1];
				
				if (bezeichnung.Length > 50) {
					bezeichnung = bezeichnung.Substring(0, 50);
				}

				// Quotes are doubled after the cut, so the stored value stays within 50 characters
				// even if the SQL text grows. Cutting after doubling could split a doubled quote.
				string bezeichnungSql = bezeichnung.Replace("'", "''");
				
				// Virtual is written as -1, the value the select below filters on; bkParentID ties
				// the account to its building.
				string query = "Insert into [BankKonten] (bkID,bkBank,bkInhaber,bkParentID,Virtual,onlinebanking) values ('" + Guid.NewGuid().ToString() + "','" + bezeichnungSql + "','" + bezeichnungSql + "','" + split[0] + "',-1,0)";
				database.Execute(query, CommandType.Text);

				query = "Select bkID,bkParentID from [BankKonten] where bkParentID='" + split[0] + "' and Virtual=-1";
				
				IDataReader reader = database.GetDataReader(query);
				// Keeps the id of the last row read; for a building with one virtual account, that
				// is the row just inserted.
				while (reader.Read()) {
					bkId = reader.GetString(0);
				}
				reader.Close();

				query = "Update [Gebäude] set VirtualBankkontoId = '" + bkId + "' where gebID = '" + split[0] + "'";
				database.Execute(query, CommandType.Text);
			}
		}
		#endregion
	}
}
