/*
 * Tests for mail-merge output. The first test creates a user-defined letter template for tenants
 * and prints it through ListLabelHelper. The second checks that the Word path writes its CSV data
 * source before Word is started. The third checks that opening the template database adds back a
 * missing column. Tests that change the template database next to the program run their work
 * inside MitVorlagenDb, which copies the file aside beforehand and copies it back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager.Serienbriefe;
using Lib.Reports.Serienbriefe;
using Lib.Reports.Serienbriefe.Mieters;
using Lib.ViewModels.Serienbriefe;
using Xunit;

namespace Tests
{
	public class AusgabeSerienbriefTests
	{
		/// <summary>
		/// Path of the template database in the program folder. MitVorlagenDb backs up this file,
		/// and the third test opens it directly.
		/// </summary>
		private static string VorlagenDb => Path.Combine(Global.ApplicationPath, "EigeneBriefvorlagen", "EigeneSerienbriefe.mdb");

		/// <summary>
		/// Die Briefvorlagen-Datenbank neben dem Programm wird vom Test verändert und danach zurückgesetzt.
		/// </summary>
		private static void MitVorlagenDb(Action aktion)
		{
			var sicherung = VorlagenDb + ".test";
			// The backup sits beside the original with an added suffix. Passing true lets a copy
			// left over from an aborted run be overwritten.
			File.Copy(VorlagenDb, sicherung, true);
			try
			{
				aktion();
			}
			finally
			{
				// Pooled connections are cleared before the file is copied back, so that no pooled
				// connection still holds the database file while it is overwritten.
				DatabaseFactory.ClearAllPools();
				File.Copy(sicherung, VorlagenDb, true);
				File.Delete(sicherung);
			}
		}

		[Fact]
		public void EigenerSerienbriefAnMieterWirdAngelegtUndGedruckt()
		{
			var daten = new AusgabeTestdaten();
			daten.Anlegen();
			var reporting = Path.Combine(Global.ApplicationPath, "Reporting");
			Directory.CreateDirectory(reporting);
			// An empty _Vorlage.crd is placed in the Reporting folder before the new template is
			// saved, and the test then expects Mieterbrief.crd in the templates folder.
			File.WriteAllText(Path.Combine(reporting, "_Vorlage.crd"), "");
			var datei = Path.Combine(VorlagenManager.GetEigeneSerienbriefeVerzeichnis(), "Mieterbrief.crd");
			MitVorlagenDb(() =>
			{
				try
				{
					// CtrlEigeneSerienbriefe und DlgEigeneSerienbrief: neue Vorlage für Mieter im Listeneditor
					var liste = new DlgEigeneSerienbriefeViewModel();
					// The template uses the non-Word editor. Speichern returns the new id, and the
					// expected file name is Bezeichnung plus .crd.
					var neu = new DlgEigeneSerienbriefViewModel(liste.Database, null, true) { EditorIstWord = false, Bezeichnung = "Mieterbrief" };
					neu.Vorlage.EmpfängerkreisId = Empfängerkreis.Mieter;
					var id = neu.Speichern();
					Assert.True(liste.SelectVorlage(id));
					var vorlage = liste.Vorlage.Original;
					Assert.Equal("Mieterbrief.crd", vorlage.Dateiname);
					Assert.True(File.Exists(datei));

					// SerienbriefeHelper.ProcessSerienbrief: Mieter wählen (DlgMieterAuswahl, alle), drucken
					var auswahl = new DlgMieterAuswahlViewModel(VertragViewModel.ToList(SerienbriefeMieterTask.GetData(DateTime.Today)), true);
					auswahl.SelectAll();
					var empfänger = auswahl.GetSelektierteVerträge().Select(x => (Slave)x.Vertrag).ToList();
					// Prints every selected tenancy with the template. The test then reads the
					// text output, which lands in the temp folder under the template name with the
					// extension .txt.
					new ListLabelHelper().ProcessReport(IntPtr.Zero, datei, false, empfänger, false, "Slave");
					var text = File.ReadAllText(Path.Combine(Path.GetTempPath(), "Mieterbrief.txt"));
					Assert.Contains("Nachname: Müller", text);
					Assert.Contains("Wohnung.Bezeichnung: EG links", text);
					liste.Dispose();
				}
				finally
				{
					// The template file is deleted even when an assert fails. The database row
					// goes away when MitVorlagenDb copies the backup back.
					File.Delete(datei);
				}
			});
		}

		[Fact]
		public void WordSerienbriefSchreibtDieDatenquelleVorDemStartVonWord()
		{
			var daten = new AusgabeTestdaten();
			daten.Anlegen();
			var empfänger = Lib.Reports.Serienbriefe.Adressen.SerienbriefeAdressenTask.GetData(new Lib.Manager.AdressenManager(Global.Database).Select());
			// Word ist hier nicht installiert: der Start scheitert erst, nachdem die Datenquelle geschrieben ist
			Assert.ThrowsAny<Exception>(() => WordHelper.ProcessReport(Path.Combine(Global.ApplicationPath, "Brief.docx"), false, empfänger));
			var zeilen = File.ReadAllLines(Path.Combine(Global.ApplicationPath, "WordSource.csv"));
			// Two lines with equal field counts. The second line holds the quoted surname, so it
			// is the data row.
			Assert.Equal(2, zeilen.Length);
			Assert.Equal(zeilen[0].Split(';').Length, zeilen[1].Split(';').Length);
			Assert.Contains("\"Müller\"", zeilen[1]);
		}

		[Fact]
		public void VorlagenDatenbankErhältDasBezugsdatumBeimÖffnen()
		{
			MitVorlagenDb(() =>
			{
				using (var db = new Database(VorlagenDb))
				{
					db.Open();
					// The column is dropped over a direct connection, and that connection is
					// disposed before the factory opens the file again.
					new DbDefinition(db).DropColumn("Vorlagen", "Bezugsdatum");
				}
				// Opening the file through the factory has to restore the column.
				using (var db = DatabaseFactory.GetVorlagenDatabase())
					Assert.True(new DbDefinition(db).ColumnExists("Vorlagen", "Bezugsdatum"));
			});
		}
	}
}
