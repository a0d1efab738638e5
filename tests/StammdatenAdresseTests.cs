using System.Collections.ObjectModel;
using Lib;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.frmAdresse;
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
			// CtrlAdresseViewModel.LoadData(null) und SaveData_ des Dialogs
			var vm = new AdresseViewModel(new Adresse(), anreden);
			vm.AnredeId = anreden[0].Id;
			vm.Vorname = "Hans";
			vm.Nachname = "Müller";
			vm.Strasse1 = "Hauptstr. 1";
			db.BeginTransaction();
			new AdressenManager(db).Update(vm.Original);
			db.Commit();
			var id = vm.Id;
			Assert.True(id > 0);

			var geladen = new AdressenManager(db).Select(id);
			Assert.Equal("Müller", geladen.Nachname);
			Assert.Equal(EditState.Unchanged, geladen.EditState);
			vm = new AdresseViewModel(geladen, anreden);
			vm.Ort1 = "Berlin";
			Assert.Equal(EditState.Modified, geladen.EditState);
			db.BeginTransaction();
			new AdressenManager(db).Update(vm.Original);
			db.Commit();
			Assert.Equal("Berlin", new AdressenManager(db).Select(id).Ort1);

			// CtrlAdresseViewModel.LöscheAdresse
			Assert.Empty(new MieteradressenManager(db).SelectByAdresse(id));
			geladen.EditState = EditState.Deleted;
			new AdressenManager(db).UpdateTrans(geladen);
			Assert.Null(new AdressenManager(db).Select(id));
		}
	}
}
