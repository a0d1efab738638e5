using System.Linq;
using Lib;
using Lib.Enums;
using Lib.Manager;
using Lib.ViewModels.frmGebäude;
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
			var db = Global.Database;
			// CtrlGebäude.LoadData(null) / SaveData_
			var gvm = new FrmGebäudeViewModel();
			gvm.FrageMessage += (s, e) => e.IntResult = (int)MessageboxResult.Yes;
			gvm.LoadData(null);
			gvm.Gebäude.Bezeichnung = "Haus A";
			gvm.Gebäude.Strasse = "Ringstr. 5";
			gvm.Gebäude.Ort = "Köln";
			Assert.True(gvm.DataOk());
			db.BeginTransaction();
			gvm.SaveData(db);
			db.Commit();
			var gebäudeId = gvm.Gebäude.Id;
			Assert.Equal(2, new AbrechnungsperiodenManager(db).SelectByGebäude(gebäudeId).Count);

			// Wohnungsmaske: CtrlWohnungViewModel.LoadData(null) / SaveData
			var wvm = new CtrlWohnungViewModel();
			wvm.FrageMessage += (s, e) => e.IntResult = (int)MessageboxResult.Yes;
			wvm.LoadData(null);
			wvm.Gebäude = wvm.Gebäuden.Single(x => x.Id == gebäudeId);
			Assert.Equal("Ringstr. 5", wvm.Wohnung.Strasse);
			wvm.Wohnung.GebäudeId = gebäudeId;
			wvm.Wohnung.Bezeichnung = "EG links";
			wvm.SaveData();
			var wohnungId = wvm.Wohnung.Id;
			Assert.Equal("EG links", new WohnungenManager(db).Select(wohnungId).Bezeichnung);

			gvm.LoadData(gebäudeId);
			var ex = Assert.Throws<System.ApplicationException>(() => gvm.LöscheGebäude());
			Assert.Contains("enthält noch Wohnungen", ex.Message);

			wvm.LoadData(wohnungId);
			wvm.WohnungLöschen();
			Assert.Null(new WohnungenManager(db).Select(wohnungId));
			Assert.True(gvm.LöscheGebäude());
			Assert.Null(new GebäudenManager(db).Select(gebäudeId));
			gvm.Dispose();
			wvm.Dispose();
		}
	}
}
