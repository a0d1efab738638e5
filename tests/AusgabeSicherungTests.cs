/*
 * Tests for backing up and restoring the current client database. MandantÖffnen copies the empty
 * database into a fresh temp folder, sets the German culture and switches the program to that
 * copy. The first test saves a marker address, creates an archive, adds a second address, restores
 * the archive and checks that only the first address remains. The second test checks which archive
 * descriptions the restore version check accepts.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Lib;
using Lib.Backup;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Xunit;

namespace Tests
{
	public class AusgabeSicherungTests
	{
		/// <summary>
		/// Eine Mandantendatei (*.hvd) in einem eigenen Ordner, wie DlgMandantDbEdit sie aus Leer.hv anlegt.
		/// </summary>
		private static string MandantÖffnen()
		{
			// The culture is set to de-DE here and, unlike in GeldTest, is not reset afterwards.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			// A new GUID-named folder on each call keeps runs apart, and the backup writes its
			// archive into that folder.
			var ordner = Path.Combine(Path.GetTempPath(), "hv-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(ordner);
			var pfad = Path.Combine(ordner, "Mandant.hvd");
			File.Copy(Path.Combine(Global.ApplicationPath, "Leer.hv"), pfad);
			DatabaseFactory.ChangeDatabase(pfad);
			return pfad;
		}

		[Fact]
		public void AktuelleDatenbankWirdGesichertUndWiederhergestellt()
		{
			var pfad = MandantÖffnen();
			var ordner = Path.GetDirectoryName(pfad);
			new AdressenManager(Global.Database).UpdateTrans(new Adresse { Nachname = "Gesichert" });

			// DlgBackup: Datenbank sichern
			var sichern = new DlgBackupViewModel { BackupVerzeichnis = ordner };
			sichern.Sichern(SicherungTyp.EinzelneDatenbank);
			// Single requires exactly one archive in the folder, which holds because the folder is
			// freshly created.
			var archiv = Directory.GetFiles(ordner, "*.hds").Single();
			Assert.Contains("Datenbanksicherung_Aktuell", archiv);

			new AdressenManager(Global.Database).UpdateTrans(new Adresse { Nachname = "Danach" });

			// DlgUnzip: Archiv derselben Version, Datenbank wiederherstellen, Fragen mit Ja beantwortet
			var helper = new BackupHelper(null);
			Assert.True(helper.IsRestoreAllowed(new UnzipWrapper(archiv, ordner).Description));
			var zurück = new DlgUnzipViewModel(helper);
			// Every question asked during the restore is answered with yes, so Unzip runs without
			// waiting for a dialog.
			zurück.FrageMessage += (s, e) => e.Result = MessageboxResult.Yes;
			zurück.BackupPath = archiv;
			Assert.True(zurück.DatenbankEnabled);
			Assert.True(zurück.Unzip(SicherungTyp.Datenbank));
			Assert.Equal(pfad, zurück.RestoredDatabase);

			// Switches to the restored file first, so the addresses below are read from it.
			DatabaseFactory.ChangeDatabase(zurück.RestoredDatabase);
			var namen = new AdressenManager(Global.Database).Select().Select(x => x.Nachname).ToList();
			Assert.Contains("Gesichert", namen);
			Assert.DoesNotContain("Danach", namen);
		}

		[Fact]
		public void ArchivAusAndererProgrammversionDarfNichtZurückgespieltWerden()
		{
			MandantÖffnen();
			var helper = new BackupHelper(null);
			Assert.True(helper.IsRestoreAllowed(helper.ArchiveDescription));
			// A description with a different archive version is refused, and so is one with no
			// version at all. The helper's own description is accepted.
			Assert.False(helper.IsRestoreAllowed("Datensicherung vom 01.01.2020\nArchivversion: 20.01.01"));
			Assert.False(helper.IsRestoreAllowed("Datensicherung ohne Version"));
		}
	}
}
