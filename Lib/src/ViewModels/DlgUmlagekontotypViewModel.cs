/*
 * Chooses where an Umlagekonto is created. The starting AnlageArt is derived from the two
 * constructor flags, and the building list is filled with active buildings from Global.Database.
 * GetAuswahl packages the chosen art and the selected building's Id, and requires a building when
 * the art is Gebäude.
 */
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Optionen;
using System.Collections.Generic;

namespace Lib.ViewModels
{
    public class DlgUmlagekontotypViewModel : BaseViewModel
    {
        private readonly Database _database;
        private List<GebäudeViewModel> _gebäuden;
        private UmlagekontoanlageArt _anlageArt;
        private GebäudeViewModel _gebäude;

        public DlgUmlagekontotypViewModel(bool nurGebäude, bool mitEditOption)
        {
            _database = Global.Database;
            NurGebäude      = nurGebäude;
            MitEditOption   = mitEditOption;
            IniAnlageart();
            FillGebäuden();
        }

        /// <summary>
        /// NurGebäude takes precedence. Otherwise MitEditOption selects AktuelleUmlagekonto, and if
        /// neither flag is set the art is Global. This must run after both flags are assigned.
        /// </summary>
        private void IniAnlageart()
        {
            if (NurGebäude)
            {
                AnlageArt = UmlagekontoanlageArt.Gebäude;
            }
            else
            {
                AnlageArt = MitEditOption ? UmlagekontoanlageArt.AktuelleUmlagekonto : UmlagekontoanlageArt.Global;
            }
        }

        public UmlagekontoanlageArt AnlageArt
        {
            get { return _anlageArt; }
            set
            {
                if (value == _anlageArt) return;
                _anlageArt = value;
                OnPropertyChanged();
                // GebäudeVisible is derived from AnlageArt, so it is re-notified on every change.
                OnPropertyChanged(nameof(GebäudeVisible));
            }
        }

        public UmlagekontoAuswahl GetAuswahl()
        {
            if(DataOk())
            {
                // The selected building's Id is passed even when the art is not Gebäude. It is
                // null when no building is selected.
                var id = Gebäude?.Id;
                return new UmlagekontoAuswahl(AnlageArt, id);
            }

            return null;
        }

        private bool DataOk()
        {
            // Choosing Gebäude with no building throws ApplicationException, which propagates out
            // of GetAuswahl.
            if(AnlageArt == UmlagekontoanlageArt.Gebäude && Gebäude == null)
            {
                throw new System.ApplicationException("Wählen Sie bitte ein Gebäude aus!");
            }

            return true;
        }

        public bool NurGebäude { get; }

        public bool NichtNurGebäude => !NurGebäude;

        public bool GebäudeVisible => AnlageArt == UmlagekontoanlageArt.Gebäude;

        public bool MitEditOption { get; }

        public List<GebäudeViewModel> Gebäuden
        {
            get { return _gebäuden; }
            set
            {
                if (Equals(value, _gebäuden)) return;
                _gebäuden = value;
                OnPropertyChanged();
            }
        }

        public GebäudeViewModel Gebäude
        {
            get { return _gebäude; }
            set
            {
                if (Equals(value, _gebäude)) return;
                _gebäude = value;
                OnPropertyChanged();
            }
        }

        private void FillGebäuden()
        {
            // Without a database, Gebäuden stays null.
            if (_database != null)
            {
                var geba = new GebäudenManager(_database).SelectSortiertAktive();
                Gebäuden = GebäudeViewModel.GetList(geba);
            }
        }
    }
}
