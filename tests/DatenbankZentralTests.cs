/*
 * Checks that the central database keeps the list of client files. A new client file is copied
 * from the empty template and registered through MandantDbManager. Registering the same path under
 * another name is refused, the file is then opened by its path, and the entry is removed again in
 * finally.
 */
using System.IO;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Xunit;

namespace Tests
{
	public class DatenbankZentralTests
	{
		[Fact]
		public void ZentraleDatenbankFührtDieMandantendateien()
		{
			var pfad = TestDatenbank.Öffnen();
			// Verbindungszeichenfolge "ZentralDb" aus der Konfiguration des Programms
			var zentral = Global.ZentralDatabase;
			// The central database carries its own schema version, separate from that of the
			// client files.
			Assert.Equal("2024.00.0002", new DbVersionManager(zentral).SelectById().Version);

			// DlgMandantDbEdit.Speichern: neue Mandantendatei aus Leer.hv, Eintrag in der zentralen Datenbank
			var mandant = new MandantDb { Bezeichnung = "WEG Lindenweg", Pfad = Path.Combine(Path.GetDirectoryName(pfad), "Lindenweg.hvd") };
			File.Copy(Path.Combine(Global.ApplicationPath, "Leer.hv"), mandant.Pfad);
			var manager = new MandantDbManager(zentral);
			manager.Update(mandant);
			try
			{
				Assert.True(mandant.Id > 0);
				var eintrag = manager.Select().Find(x => x.Bezeichnung == "WEG Lindenweg");
				Assert.Equal(mandant.Pfad, eintrag.Pfad);
				// derselbe Pfad unter anderem Namen wird abgelehnt
				var doppelt = new MandantDb { Bezeichnung = "Doppelt", Pfad = mandant.Pfad };
				// Same Pfad, different Bezeichnung: Update has to throw.
				Assert.ThrowsAny<System.Exception>(() => manager.Update(doppelt));

				// DlgMandantenverwaltung: Mandant öffnen
				DatabaseFactory.ChangeDatabase(eintrag.Pfad);
				Assert.Equal(mandant.Pfad, DatabaseFactory.DbPath);
			}
			finally
			{
				// Marking the entry Deleted and calling Update removes the row even after a failed
				// assert. The copied file stays in the temp folder.
				mandant.EditState = EditState.Deleted;
				manager.Update(mandant);
			}
		}
	}
}
