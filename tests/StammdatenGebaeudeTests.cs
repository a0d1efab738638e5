/*
 * Exercises the building screen and its tabs against a fresh database. One test creates a building
 * with its cost accounts, heating plant, notes, assets and contacts in one transaction, then adds
 * and deletes an apartment. Another saves an initial fuel stock, and a third checks the statistics
 * the building view computes from floor area, rent and vacancy. The save order follows the screen:
 * the building is written first, and its new Id is then passed to the other tabs before they save.
 */
using System;
using System.Linq;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using Lib.ViewModels.frmGebäude;
using Lib.ViewModels.frmUmlagekonto;
using Lib.ViewModels.wohnung;
using Xunit;

namespace Tests
{
	public class StammdatenGebaeudeTests
	{
		[Fact]
		public void GebäudeMitWohnungAnlegenUndLöschen()
		{
			TestDatenbank.Öffnen();
			Database db = Global.Database;
			var hausmeister = StammdatenVertragTests.NeueAdresse(db, "Hausmeister");
			// CtrlGebäude mit seinen Registern: LoadData_(null)
			var gvm = StammdatenVertragTests.Bedienen(new FrmGebäudeViewModel());
			// The account tab is loaded with 0; the real building Id only reaches it through
			// SetGebäudeId after the building has been saved.
			var umlage = StammdatenVertragTests.Bedienen(new FrmUmlagekontoViewModel { MitCombo = true });
			var heizung = StammdatenVertragTests.Bedienen(new HeizanlageViewModel());
			var infos = StammdatenVertragTests.Bedienen(new InfosViewModel());
			var vermögen = StammdatenVertragTests.Bedienen(new CtrlVermögenViewModel());
			var kontakte = StammdatenVertragTests.Bedienen(new CtrlGebäudeAdressenViewModel());
			gvm.LoadData(null);
			umlage.LoadData(0, false);
			heizung.IniGebäude(gvm.Gebäude);
			infos.Ini(InfoTyp.Gebäude, null);
			vermögen.LoadData(null);
			// The asset tab takes the end of the building's utilities accounting period as its end
			// date.
			vermögen.SetBis(gvm.Gebäude.AbrechnungsperiodeNebenkosten.Bis);
			kontakte.LoadData(null);

			gvm.Gebäude.Bezeichnung = "Haus A";
			gvm.Gebäude.Strasse = "Ringstr. 5";
			gvm.Gebäude.Ort = "Köln";
			infos.Bemerkung = "Neubau";
			heizung.Brennstoff = heizung.Brennstoffe[0];
			Assert.True(kontakte.AddKontakt(hausmeister.Id));
			// Takes the first role with a positive Id and skips any entry at 0 or below.
			kontakte.Kontakte[0].Original.RolleId = kontakte.Rollen.First(x => x.Id > 0).Id;
			// CtrlGebäude.SaveData_
			gvm.Gebäude.Notiz = infos.Bemerkung;
			heizung.FillObjekt();
			Assert.True(gvm.DataOk() && heizung.DataOk() && vermögen.DataOk() && kontakte.DataOk());
			// gvm.SaveData must come first, because gebäudeId is only read from the building after
			// it has been written.
			db.BeginTransaction();
			gvm.SaveData(db);
			var gebäudeId = gvm.Gebäude.Id;
			umlage.SetGebäudeId(gebäudeId);
			infos.SetId(gebäudeId);
			umlage.SaveData();
			infos.SaveUndReload();
			heizung.SaveData(gebäudeId);
			vermögen.SaveData();
			kontakte.SaveData(gebäudeId);
			db.Commit();

			Assert.Equal("Neubau", new GebäudenManager(db).Select(gebäudeId).Notiz);
			// The test created no accounting periods itself, so saving the building must have
			// created both of these.
			Assert.Equal(2, new AbrechnungsperiodenManager(db).SelectByGebäude(gebäudeId).Count);
			Assert.Equal(heizung.Brennstoffe[0].Id, new UmlagekontenManager(db).SelectBrennstoffkonto(gebäudeId).BrennstoffId);
			Assert.Single(new GebäudeAdressenManager(db).Select());

			// Wohnungsmaske: CtrlWohnungViewModel.LoadData(null), Gebäude gewählt
			var wvm = StammdatenVertragTests.Bedienen(new CtrlWohnungViewModel());
			wvm.LoadData(null);
			// Choosing the building copies its Id and street into the new apartment, as the two
			// asserts check.
			wvm.Gebäude = wvm.Gebäuden.Single(x => x.Id == gebäudeId);
			Assert.Equal(gebäudeId, wvm.Wohnung.GebäudeId);
			Assert.Equal("Ringstr. 5", wvm.Wohnung.Strasse);
			wvm.Wohnung.Bezeichnung = "EG links";
			db.BeginTransaction();
			wvm.SaveData();
			db.Commit();
			var wohnungId = wvm.Wohnung.Id;
			Assert.Equal("EG links", new WohnungenManager(db).Select(wohnungId).Bezeichnung);

			// Reloading the building makes the statistics count the one apartment.
			gvm.LoadData(gebäudeId);
			Assert.Equal(1, gvm.StatistikWohnungszahl);
			// Deleting a building that still has an apartment throws; once the apartment is gone,
			// LöscheGebäude returns true and the contact link is removed as well.
			var ex = Assert.Throws<System.ApplicationException>(() => gvm.LöscheGebäude());
			Assert.Contains("enthält noch Wohnungen", ex.Message);

			wvm.LoadData(wohnungId);
			wvm.WohnungLöschen();
			Assert.Null(new WohnungenManager(db).Select(wohnungId));
			Assert.True(gvm.LöscheGebäude());
			Assert.Null(new GebäudenManager(db).Select(gebäudeId));
			Assert.Empty(new GebäudeAdressenManager(db).Select());
			gvm.Dispose();
			umlage.Dispose();
			heizung.Dispose();
			infos.Dispose();
			kontakte.Dispose();
			wvm.Dispose();
		}

		[Fact]
		public void BrennstoffbestandEinesNeuenGebäudesWirdGespeichert()
		{
			TestDatenbank.Öffnen();
			Database db = Global.Database;
			var gvm = StammdatenVertragTests.Bedienen(new FrmGebäudeViewModel());
			var umlage = StammdatenVertragTests.Bedienen(new FrmUmlagekontoViewModel { MitCombo = true });
			var heizung = StammdatenVertragTests.Bedienen(new HeizanlageViewModel());
			gvm.LoadData(null);
			umlage.LoadData(0, false);
			heizung.IniGebäude(gvm.Gebäude);
			gvm.Gebäude.Bezeichnung = "Haus B";
			gvm.Gebäude.Strasse = "Ringstr. 7";
			gvm.Gebäude.Ort = "Köln";
			heizung.Brennstoff = heizung.Brennstoffe[0];
			// The stock of 500 is entered while the building has no Id yet and must be stored once
			// heizung.SaveData receives the new Id.
			heizung.AddBestand().Bestand = 500;
			heizung.FillObjekt();
			Assert.True(gvm.DataOk() && heizung.DataOk());
			db.BeginTransaction();
			gvm.SaveData(db);
			umlage.SetGebäudeId(gvm.Gebäude.Id);
			umlage.SaveData();
			heizung.SaveData(gvm.Gebäude.Id);
			db.Commit();

			// The stock row is looked up through the building's fuel account.
			var konto = new UmlagekontenManager(db).SelectBrennstoffkonto(gvm.Gebäude.Id);
			Assert.Equal(500, Assert.Single(new UmlagekontobeständeManager(db).SelectByUmlagekonto(konto.Id)).Bestand);
			gvm.Dispose();
			umlage.Dispose();
			heizung.Dispose();
		}
	
		[Fact]
		public void StatistikZähltFlächeMieteUndLeerstand()
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var vermietet = StammdatenVertragTests.NeueWohnung(db, out var gebäudeId);
			var leer = Wohnung.GetNewWohnung();
			leer.GebäudeId = gebäudeId;
			leer.Bezeichnung = "Whg 2";
			new WohnungenManager(db).Update(leer);
			var ab = new DateTime(2020, 1, 1);
			// The let apartment has 70 of area at a rent of 500 and the empty one 50 at 400, so
			// the expected totals are an area of 120 and a rent of 900, which includes the vacant
			// unit's rent.
			foreach (var (id, fläche, miete) in new[] { (vermietet, 70.0, 500.0), (leer.Id, 50.0, 400.0) })
			{
				new WohnungszahlenManager(db).UpdateOrInsert(ab, fläche, id, WohnungszahlTyp.Wohnfläche);
				new WohnungskostenManager(db).Update(new Wohnungskosten { WohnungId = id, Typ = EinnahmeArt.Miete, GültigAb = ab, Betrag = miete });
			}
			// Each apartment gets one tenancy from the same date and only the second is marked as
			// vacant, which gives 1 let, 1 vacant, and 1 of 2 = 50 percent let.
			foreach (var (id, istLeer) in new[] { (vermietet, false), (leer.Id, true) })
			{
				var mieter = Mieter.GetDefaultMieter();
				mieter.WohnungId = id;
				mieter.Von = ab;
				mieter.Leerstand = istLeer;
				new MieterManager(db).InsertKomplett(mieter);
			}

			var gvm = StammdatenVertragTests.Bedienen(new FrmGebäudeViewModel());
			gvm.LoadData(gebäudeId);
			Assert.Equal(2, gvm.StatistikWohnungszahl);
			Assert.Equal(120, gvm.StatistikWohnfläche);
			Assert.Equal(900, gvm.StatistikMiete);
			Assert.Equal(1, gvm.StatistikVermietet);
			Assert.Equal(1, gvm.StatistikLeerstand);
			Assert.Equal(50, gvm.StatistikVermietetProzent);
			gvm.Dispose();
		}
}
}
