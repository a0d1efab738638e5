/*
 * Collects the options for printing either meters or cost allocations of a building or dwelling,
 * and turns them into a VerbrauchOptionen object. The constructor stores the ids and the mode,
 * then SetDefault loads the building from Global.Database. From it SetDefault takes the
 * Nebenkosten billing period as the date range, and it switches on every meter kind with the
 * building as scope. GetVerbrauchOptionen copies the current state at call time, so later edits do
 * not affect options already created.
 */
using System;
using Lib.Enums;
using Lib.Optionen;

namespace Lib.ViewModels.Druck
{
    public class ZählerDruckViewModel : BaseViewModel
    {
        private readonly int _gebäudeId;
        private readonly int _wohnungId;
        private bool _heizung;
        private bool _wärmezähler;
        private bool _wasser;
        private bool _strom;
        private bool _aktuellesGebäude;
        private bool _aktuelleWohnung;
        private ZählerdruckTyp _druckTyp;
        private bool _benutzerdefiniert;

        public ZählerDruckViewModel(int gebäudeId, int wohnungId, bool istZähler)
        {
            _gebäudeId = gebäudeId;
            _wohnungId = wohnungId;
            IstZähler = istZähler;
            // Must come after IstZähler is set, because Title and VerbrauchsdatenVisible are
            // derived from it.
            SetDefault();
        }

        private void SetDefault()
        {
            var gebäude = new Manager.GebäudenManager(Global.Database).Select(_gebäudeId, false);
            // An unknown building id makes the constructor itself throw.
            if (gebäude == null) throw new System.NullReferenceException("gebäude");
            Von = gebäude.AbrechnungsperiodeNebenkosten.Von;
            Bis = gebäude.AbrechnungsperiodeNebenkosten.Bis;
            Title = IstZähler ? "Zähler drucken" : "Kostenumlagen drucken";
            // With the building scope on by default, GetVerbrauchOptionen sets GebäudeId unless
            // the user clears it; DruckTyp is not set here and keeps its enum default.
            AktuellesGebäude = true;
            Heizung = true;
            Wärmezähler = true;
            Wasser = true;
            Strom = true;
            GebäudezählerDrucken = true;
            Benutzerdefiniert = true;
            // Consumption data is offered only for meter printing, not for cost allocations.
            VerbrauchsdatenVisible = IstZähler;
        }

        public bool IstZähler { get; }
        public string Title { get; private set; }
        public bool VerbrauchsdatenVisible { get; private set; }
        /// <summary>
        /// Unlike the properties below, this and Von/Bis raise no change notification, so changes
        /// made in code do not reach a bound view.
        /// </summary>
        public bool GebäudezählerDrucken { get; set; }

        public ZählerdruckTyp DruckTyp
        {
            get => _druckTyp;
            set
            {
                if (value == _druckTyp) return;
                _druckTyp = value;
                OnPropertyChanged();
            }
        }

        public DateTime Von { get; set; }
        public DateTime Bis { get; set; }

        /// <summary>
        /// A dwelling id of 0 disables the dwelling option, for example when printing is opened
        /// from a building alone.
        /// </summary>
        public bool WohnungEnabled => _wohnungId != 0;

        public bool Heizung
        {
            get => _heizung;
            set
            {
                if (value == _heizung) return;
                _heizung = value;
                OnPropertyChanged();
            }
        }

        public bool Wärmezähler
        {
            get => _wärmezähler;
            set
            {
                if (value == _wärmezähler) return;
                _wärmezähler = value;
                OnPropertyChanged();
            }
        }

        public bool Wasser
        {
            get => _wasser;
            set
            {
                if (value == _wasser) return;
                _wasser = value;
                OnPropertyChanged();
            }
        }

        public bool Strom
        {
            get => _strom;
            set
            {
                if (value == _strom) return;
                _strom = value;
                OnPropertyChanged();
            }
        }

        public bool Benutzerdefiniert
        {
            get => _benutzerdefiniert;
            set
            {
                if (value == _benutzerdefiniert) return;
                _benutzerdefiniert = value;
                OnPropertyChanged();
            }
        }

        public bool AktuellesGebäude
        {
            get => _aktuellesGebäude;
            set
            {
                if (value == _aktuellesGebäude) return;
                _aktuellesGebäude = value;
                OnPropertyChanged();
            }
        }

        public bool AktuelleWohnung
        {
            get => _aktuelleWohnung;
            set
            {
                if (value == _aktuelleWohnung) return;
                _aktuelleWohnung = value;
                OnPropertyChanged();
            }
        }

        public VerbrauchOptionen GetVerbrauchOptionen()
        {
            var options = new VerbrauchOptionen
            {
                PrintHeizung = Heizung,
                PrintWärmezähler = Wärmezähler,
                PrintWasser = Wasser,
                PrintStrom = Strom,
                PrintBenutzerdefiniert = Benutzerdefiniert,
                GebäudezählerDrucken = GebäudezählerDrucken,
                Von = Von,
                Bis = Bis,
                DruckTyp = DruckTyp
            };

            // The building scope wins: if both flags are true only GebäudeId is set, and if
            // neither is true, no id is set on the options.
            if (AktuellesGebäude)
                options.GebäudeId = _gebäudeId;
            else if (AktuelleWohnung)
                options.WohnungId = _wohnungId;

            return options;
        }
    }
}
