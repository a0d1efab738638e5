/*
 * Adds a new info category for the type fixed at construction, using the name bound to
 * Bezeichnung.
 */
using System.Linq;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels
{
    public class NewInfoCategorieViewModel : BaseViewModel
    {
        string _bezeichnung;
        readonly InfoTyp _typ;
        readonly Database _database;

        public NewInfoCategorieViewModel(Database database, InfoTyp typ)
        {
            _database = database;
            _typ = typ;
        }

        public string Bezeichnung { get => _bezeichnung; set { if (value == _bezeichnung) return; _bezeichnung = value; OnPropertyChanged(nameof(Bezeichnung)); } }

        /// <summary>
        /// Returns an error text for the dialog, or null once the category is saved. An empty name,
        /// or one equal to a category from manager.Select(), is rejected; the comparison is exact,
        /// so "Keller" and "keller" differ.
        /// </summary>
        public string InsertCategorie()
        {
            if (string.IsNullOrEmpty(Bezeichnung)) return "Die Bezeichnung darf nicht leer sein!";
            var manager = new InfokategorienManager(_database);
            var temp = manager.Select();
            if(temp.Find(x=> x is {} && x.Bezeichnung == Bezeichnung) != null ) return "Eintrag existiert bereits. Bitte wählen Sie einen anderen Namen!";
            var kategorie = new InfoKategorie() { Bezeichnung = Bezeichnung, Typ = (int)_typ};
            manager.Update(kategorie);
            return null;
        }
    }
}
