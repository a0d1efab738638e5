/*
 * Creates, edits and deletes an address on the test database. It repeats the control's save steps:
 * the notes text is copied onto the address and the address is updated. Then the info view model
 * is given the new id and saved, all inside one transaction.
 */
using System.Collections.ObjectModel;
using Lib;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using AdresseViewModel = Lib.ViewModels.frmAdresse.AdresseViewModel;
using Xunit;

namespace Tests
{
	public class StammdatenAdresseTests
	{
		[Fact]
		public void AdresseAnlegenÄndernLöschen()
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var anreden = new ObservableCollection<Anrede>(new AnredenManager(db).SelectSortiert());
			// CtrlAdresseViewModel.LoadData(null), CtrlInfos.SetData(Adresse, null)
			var vm = new AdresseViewModel(new Adresse(), anreden);
			var infos = StammdatenVertragTests.Bedienen(new InfosViewModel());
			infos.Ini(InfoTyp.Adresse, null);
			vm.AnredeId = anreden[0].Id;
			vm.Vorname = "Hans";
			vm.Nachname = "Müller";
			vm.Strasse1 = "Hauptstr. 1";
			infos.Bemerkung = "Stammkunde";
			// CtrlAdresse.SaveData_
			db.BeginTransaction();
			vm.Original.Notiz = infos.Bemerkung;
			new AdressenManager(db).Update(vm.Original);
			// The info block gets its id after Update, when the address has one. The id is then
			// checked to be greater than zero.
			infos.SetId(vm.Id);
			infos.SaveUndReload();
			db.Commit();
			var id = vm.Id;
			Assert.True(id > 0);

			var geladen = new AdressenManager(db).Select(id);
			Assert.Equal("Müller", geladen.Nachname);
			Assert.Equal("Stammkunde", geladen.Notiz);
			Assert.Equal(EditState.Unchanged, geladen.EditState);
			Assert.Empty(AdresseHelper.GetVerträge(id));
			vm = new AdresseViewModel(geladen, anreden);
			vm.Ort1 = "Berlin";
			// Changing a field through the view model must mark the loaded entity as Modified.
			Assert.Equal(EditState.Modified, geladen.EditState);
			db.BeginTransaction();
			new AdressenManager(db).Update(vm.Original);
			db.Commit();
			Assert.Equal("Berlin", new AdressenManager(db).Select(id).Ort1);

			// CtrlAdresseViewModel.LöscheAdresse: keine Mieter-/Eigentümerverträge
			Assert.Empty(new MieteradressenManager(db).SelectByAdresse(id));
			Assert.Empty(new EigentümeradressenManager(db).SelectByAdresse(id));
			// Deletion runs only after the tenant and owner lookups are both empty. Setting
			// Deleted and calling UpdateTrans removes the row, so Select returns null.
			geladen.EditState = EditState.Deleted;
			new AdressenManager(db).UpdateTrans(geladen);
			Assert.Null(new AdressenManager(db).Select(id));
			infos.Dispose();
		}
	}
}
