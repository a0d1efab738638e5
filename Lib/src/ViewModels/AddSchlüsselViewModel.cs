/*
 * Creates a new Umlageschlüssel of consumption type Wohnungsbezogen, after rejecting a name that
 * is empty or already in use. The bound properties Bezeichnung, AktuellesGebäude and AlleGebäuden
 * supply the input. AddSchlüssel validates it, and the private helper then builds the record and
 * stores it through UmlageschlüsselManager. The duplicate lookup is scoped by AktuellesGebäude,
 * while the scope of the saved key is decided by AlleGebäuden, so the two flags act independently.
 */
using System;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;


namespace Lib.ViewModels
{
    public class AddSchlüsselViewModel : BaseViewModel
    {
        private readonly int      _gebäudeId;
        private readonly Database _database;
        private bool _aktuellesGebäude;
        private bool _alleGebäuden;
        private string _bezeichnung;

        public AddSchlüsselViewModel()
        {
        }

        /// <summary>
        /// A null database is rejected at once. AlleGebäuden starts as true, so a key created
        /// without further input is stored as a standard key for all buildings.
        /// </summary>
        public AddSchlüsselViewModel(Database database, int gebäudeId)
        {
            _database                 = database ?? throw new ApplicationException("Datenbank ist nicht initialisiert!");
            _gebäudeId                = gebäudeId;

            AlleGebäuden = true;
        }

        public string Bezeichnung
        {
            get { return _bezeichnung; }
            set
            {
                if (value == _bezeichnung)
                {
                    return;
                }

                _bezeichnung = value;
                OnPropertyChanged("Bezeichnung");
            }
        }

        public bool AktuellesGebäude
        {
            get { return _aktuellesGebäude; }
            set
            {
                if (value == _aktuellesGebäude)
                {
                    return;
                }

                _aktuellesGebäude = value;
                OnPropertyChanged("AktuellesGebäude");
            }
        }

        public bool AlleGebäuden
        {
            get
            {
                return _alleGebäuden;
            }
            set
            {
                if (value == _alleGebäuden)
                {
                    return;
                }

                _alleGebäuden = value;
                OnPropertyChanged("AlleGebäuden");
            }
        }

        /// <summary>
        /// Throws ApplicationException for a null or empty name and for a name already taken, and
        /// nothing is written in either case, so callers must catch it to show the message.
        /// </summary>
        public void AddSchlüssel()
        {
            string bezeichnung = Bezeichnung;

            if (string.IsNullOrEmpty(bezeichnung))
            {
                throw new ApplicationException("Bitte geben Sie eine Bezeichnung für den Schlüssel an!");
            }

            if (SchlüsselExistiert(bezeichnung))
            {
                throw new ApplicationException("Ein Schlüssel mit der Bezeichnung='" + Bezeichnung + "' existiert schon!");
            }

            AddSchlüssel_(bezeichnung);
        }

        private void AddSchlüssel_(string bezeichnung)
        {
            Umlageschlüssel schlüssel = new Umlageschlüssel
                                        {
                                            Bezeichnung           = bezeichnung,
                                            Verbrauchsart         = Verbrauchsart.Wohnungsbezogen,
                                            IstZeitabhängig       = true
                                        };

            // A key for all buildings is marked IstStandard and gets no GebäudeId; otherwise it is
            // tied to the building id passed to the constructor.
            if (AlleGebäuden)
            {
                schlüssel.IstStandard = true;
            }
            else
            {
                schlüssel.GebäudeId = _gebäudeId;
            }

            new UmlageschlüsselManager(_database).Update(schlüssel);
        }

        private bool SchlüsselExistiert(string bezeichnung)
        {
            // When AktuellesGebäude is false, the lookup passes null and so checks the keys of
            // every building, not only this one.
            int? gebäudeId = AktuellesGebäude ? (int?)_gebäudeId : null;
            return SchlüsselExistiert(_database, bezeichnung, gebäudeId, Verbrauchsart.Wohnungsbezogen);
        }

        /// <summary>
        /// Loads all keys when gebäudeId is null, otherwise only that building's keys, then counts
        /// entries that match both Verbrauchsart and Bezeichnung and skips null entries. The name
        /// comparison is exact, so "Heizung" and "heizung" do not collide.
        /// </summary>
        public static bool SchlüsselExistiert(Database database, string bezeichnung, int? gebäudeId, Verbrauchsart verbrauchsart)
        {
            UmlageschlüsselManager manager = new UmlageschlüsselManager(database);
            return (gebäudeId==null? manager.Select() : manager.SelectByGebäude(gebäudeId.Value))
                 .FindAll(x => x!=null && x.Verbrauchsart == verbrauchsart && x.Bezeichnung == bezeichnung).Count > 0;
        }
    }
}
