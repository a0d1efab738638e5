/*
 * Tests of the database schema and its updaters. After TestDatenbank.Öffnen the System table holds
 * one row with the current schema version and the program version. The second test drops tables,
 * renames reports back to an older state, lowers the stored version and reopens the file, so the
 * updaters run up to the current version. The third test covers finding and dropping foreign keys.
 * The fourth calls a private helper method through reflection.
 */
using System;
using System.Data;
using System.Reflection;
using System.Runtime.Serialization;
using Lib;
using Lib.DB;
using Lib.Manager;
using Xunit;

namespace Tests
{
	public class DatenbankUpdateTests
	{
		[Fact]
		public void LeereDatenbankBrauchtKeinUpdateUndErhältDieProgrammversion()
		{
			TestDatenbank.Öffnen();
			var tabelle = Global.Database.GetDataTable("SELECT Versionsnummer, ProgVersion FROM System", CommandType.Text);
			Assert.Equal(1, tabelle.Rows.Count);
			Assert.Equal("2025.00.0013", DbTools.GetString(tabelle.Rows[0]["Versionsnummer"]));
			Assert.EndsWith(" Version " + Settings.VersionNumber, DbTools.GetString(tabelle.Rows[0]["ProgVersion"]));
		}

		[Fact]
		public void ZurückgesetzteDatenbankWirdVonDenUpdaternHochgezogen()
		{
			// The path is kept because reopening it with ChangeDatabase is what makes the updaters
			// run.
			var pfad = TestDatenbank.Öffnen();
			// Stand vor 2025.00.0010: ohne Vorgänge und Rollen, Kontaktreports unter den alten Namen
			var db = Global.Database;
			var def = new DbDefinition(db);
			foreach (var tabelle in new[] { "GebäudeAdressen", "VorgangAdressen", "Aktivitäten", "Vorgänge", "VorgangAktivitäten", "Aktivitätsarten", "Vorgangsarten", "Rollen" })
				def.DropTable(tabelle);
			db.Execute("UPDATE Reports SET Bezeichnung = 'Adressliste' WHERE Bezeichnung = 'Kontaktliste'", CommandType.Text);
			db.Execute("UPDATE ReportFiles SET Bezeichnung = 'Adressen' WHERE Bezeichnung = 'Kontakte'", CommandType.Text);
			// With the stored version lowered, the updaters treat the file as older and run the
			// later steps again.
			db.Execute("UPDATE System SET Versionsnummer = '2025.00.0009'", CommandType.Text);

			DatabaseFactory.ChangeDatabase(pfad);

			// The connection is fetched again, because ChangeDatabase replaces Global.Database.
			db = Global.Database;
			def = new DbDefinition(db);
			Assert.Equal("2025.00.0013", new DbVersionManager(db).SelectById().Version);
			Assert.True(def.TableExists("Vorgänge"));
			Assert.True(def.ColumnExists("VorgangAdressen", "RolleId"));
			Assert.True(def.RelationExists("FK_GebäudeAdressenRollen"));
			// The updaters must have filled the recreated Vorgangsarten table with eight rows.
			Assert.Equal(8, System.Convert.ToInt32(db.GetScalar("SELECT Count(*) FROM Vorgangsarten")));
			// The report renamed back to the old name must now be found as Kontaktliste again,
			// pointing to a report file named Kontakte.
			Assert.Equal("Kontakte", new ReportfileManager(db).Select(new ReportManager(db).SelectByName("Kontaktliste", false).ReportfileId.Value).Bezeichnung);
		}

		[Fact]
		public void FremdschlüsselWerdenGefundenUndNurDieDerTabelleGelöscht()
		{
			TestDatenbank.Öffnen();
			var def = new DbDefinition(Global.Database);
			Assert.True(def.RelationExists("FK_MieteradressenMieter"));
			Assert.False(def.RelationExists("FK_Gibtsnicht"));

			// DropRelations removes the relations of the named table, both FK_Mieteradressen keys
			// among them.
			def.DropRelations("MieterAdressen");
			Assert.False(def.RelationExists("FK_MieteradressenMieter"));
			Assert.False(def.RelationExists("FK_MieteradressenAdressen"));
			// die auf Mieter zeigende Beziehung einer anderen Tabelle bleibt
			Assert.True(def.RelationExists("FK_BuchungenMieter"));
		}

		[Fact]
		public void Update2019OrdnetHackschnitzelIhrenBrennstoffZu()
		{
			// UpdateHelper2019 leitet den Brennstoff eines Gebäudes aus der Verbrauchseinheit des Kontos 4500 ab
			var typ = typeof(Database).Assembly.GetType("Lib.DB.Update._2019.UpdateHelper2019");
			// GetUninitializedObject creates the helper without running any constructor, so the
			// private method can be called without building the helper the usual way.
			var helper = FormatterServices.GetUninitializedObject(typ);
			var methode = typ.GetMethod("GetBrennstoffId", BindingFlags.NonPublic | BindingFlags.Instance);
			// Local wrapper around the reflected call. The unit strings are passed exactly as
			// written, the empty string included.
			int Brennstoff(string einheit) => (int)methode.Invoke(helper, new object[] { einheit });
			Assert.Equal(11, Brennstoff("srm hackschnitzel"));
			Assert.Equal(2, Brennstoff("liter"));
			Assert.Equal(10, Brennstoff("kg"));
			Assert.Equal(3, Brennstoff(""));
		}
	}
}
