/*
 * Building record holding address, heating, hot-water and CO2 settings, with properties that call
 * OnPropertyChanged only when a value differs. GetNewGebäude builds a preset instance, seeds the
 * Nebenkosten period straight into its field and then calls Constructed. The two
 * Abrechnungsperiode fields change only through SetAbrechnungsperiodeNebenkosten and
 * SetAbrechnungsperiodeHeizkosten, which raise no notification. DiffAbrZeiträume decides whether
 * AbrechnungsperiodeHeizkosten returns its own period or the Nebenkosten one. Sorting uses a
 * NaturalComparer on Nummer and falls back to Bezeichnung.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Constants;
using Lib.Enums;
using Lib.Interfaces;
using Lib.ViewModels;

namespace Lib.Model {
    [Serializable]
    public class Gebäude : EditableViewModel, IComparable<Gebäude>, IHeizdaten {
        /// <summary>
        /// Each instance creates its own comparer, so CompareTo can rely on the readonly field
        /// being set.
        /// </summary>
        public Gebäude() => _comparer = new NaturalComparer();


        /// <summary>
        /// Presets Baujahr 1900, Brauchwassertemperatur 60, the Voll MwSt type and the
        /// HeizkostenVerbrauchseinheiten Umlage key. Only the Nebenkosten period is filled in, so
        /// if DiffAbrZeiträume is later switched on, the heating period stays null until
        /// SetAbrechnungsperiodeHeizkosten is called.
        /// </summary>
        public static Gebäude GetNewGebäude() {
            var gebäude = new Gebäude {
                Baujahr = 1900, Brauchwassertemperatur = 60, MwstTypId = (int)MwstTypen.Voll,
                UmlagekeyId = UmlageschlüsselIds.HeizkostenVerbrauchseinheiten, _abrechnungsperiodeNebenkosten = Abrechnungsperiode.GetNewAbrechnungsperiodeAktuell(0, false)
            };
            // Runs after the initializer has assigned every preset through the setters.
            gebäude.Constructed();
            return gebäude;
        }

        /// <summary>
        /// Child lists are plain auto-properties: they are null until assigned and raise no change
        /// notification.
        /// </summary>
        public List<Wohnung> Wohnungen { get; set; }
        public List<Umlagekonto> Umlagekonten { get; set; }


        #region Write-back Fields

        /// <summary>
        /// Backing fields for the notifying properties below. Assigning them directly bypasses
        /// OnPropertyChanged.
        /// </summary>
        private string _nummer;
        private string _bezeichnung;
        private string _strasse;
        private string _plz;
        private string _ort;
        private bool _diffAbrZeiträüme;
        private double _heizwert;
        private double _brauchwassertemperatur;
        private int _brauchwasser;
        private string _notiz;
        private WwVerteilungDb _wwVerteilungTyp;
        private bool _heizkostenabrechnungSelber;
        private bool _wwAufbereitungIstZentral;
        private bool _istMuster;
        private bool _deaktiviert;
        private int _baujahr;
        #endregion


        #region Properties

        public int MwstTypId {
            get => _mwstTypId;
            set {
                if (value == _mwstTypId) return;
                _mwstTypId = value;
                OnPropertyChanged();
            }
        }

        public int UmlagekeyId {
            get => _umlagekeyId;
            set {
                if (value == _umlagekeyId) return;
                _umlagekeyId = value;
                OnPropertyChanged();
            }
        }


        public string Nummer {
            get => _nummer;
            set {
                if (value == _nummer) return;
                _nummer = value;
                OnPropertyChanged();
            }
        }

        public string Bezeichnung {
            get => _bezeichnung;
            set {
                if (value == _bezeichnung) return;
                _bezeichnung = value;
                OnPropertyChanged();
            }
        }

        public string Strasse {
            get => _strasse;
            set {
                if (value == _strasse) return;
                _strasse = value;
                OnPropertyChanged();
            }
        }

        public string Plz {
            get => _plz;
            set {
                if (value == _plz) return;
                _plz = value;
                OnPropertyChanged();
            }
        }

        public string Ort {
            get => _ort;
            set {
                if (value == _ort) return;
                _ort = value;
                OnPropertyChanged();
            }
        }

        public int Baujahr {
            get => _baujahr;
            set {
                if (value == _baujahr) return;
                _baujahr = value;
                OnPropertyChanged();
            }
        }

        public bool DiffAbrZeiträume {
            get => _diffAbrZeiträüme;
            set {
                if (value.Equals(_diffAbrZeiträüme)) return;
                _diffAbrZeiträüme = value;
                OnPropertyChanged();
            }
        }

        public bool HeizkostenabrechnungSelber {
            get => _heizkostenabrechnungSelber;
            set {
                if (value == _heizkostenabrechnungSelber) return;
                _heizkostenabrechnungSelber = value;
                OnPropertyChanged();
            }
        }

        public bool WwAufbereitungIstZentral {
            get => _wwAufbereitungIstZentral;
            set {
                if (value == _wwAufbereitungIstZentral) return;
                _wwAufbereitungIstZentral = value;
                OnPropertyChanged();
            }
        }

        public WwVerteilungDb WwVerteilungTyp {
            get => _wwVerteilungTyp;
            set {
                if (value == _wwVerteilungTyp) return;
                _wwVerteilungTyp = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Double.Equals treats NaN as equal to NaN and 0.0 as equal to -0.0, so those
        /// reassignments raise no notification.
        /// </summary>
        public double Heizwert {
            get => _heizwert;
            set {
                if (value.Equals(_heizwert)) return;
                _heizwert = value;
                OnPropertyChanged();
            }
        }

        public double Brauchwassertemperatur {
            get => _brauchwassertemperatur;
            set {
                if (value.Equals(_brauchwassertemperatur)) return;
                _brauchwassertemperatur = value;
                OnPropertyChanged();
            }
        }

        public int Brauchwasser {
            get => _brauchwasser;
            set {
                if (value == _brauchwasser) return;
                _brauchwasser = value;
                OnPropertyChanged();
            }
        }

        public string Notiz {
            get => _notiz;
            set {
                if (value == _notiz) return;
                _notiz = value;
                OnPropertyChanged();
            }
        }

        public bool IstMuster {
            get => _istMuster;
            set {
                if (value == _istMuster) return;
                _istMuster = value;
                OnPropertyChanged();
            }
        }

        public bool Deaktiviert {
            get => _deaktiviert;
            set {
                if (value == _deaktiviert) return;
                _deaktiviert = value;
                OnPropertyChanged();
            }
        }

        #endregion


        /// <summary>
        /// True only when both HeizkostenabrechnungSelber and WwAufbereitungIstZentral are set; if
        /// either is false, the result is false.
        /// </summary>
        public bool WwBerechnungNötig => HeizkostenabrechnungSelber && WwAufbereitungIstZentral;
        /// <summary>
        /// True only for WärmezählerGlobal; every other WwVerteilungDb value gives false.
        /// </summary>
        public bool BenutzeGlobalWmz => WwVerteilungTyp == WwVerteilungDb.WärmezählerGlobal;

        [NotNull]
        public string BezeichnungMitNummer {
            get {
                return GetBezeichnungMitNummer();
            }
        }

        /// <summary>
        /// Nummer 12 with Bezeichnung Haus A gives 12 - Haus A. An empty or null Nummer gives only
        /// the Bezeichnung, or an empty string if that is null too, which keeps the NotNull
        /// promise. A Nummer with a null Bezeichnung gives 12 - .
        /// </summary>
        [NotNull]
        private string GetBezeichnungMitNummer() {
            if (string.IsNullOrEmpty(Nummer))
                return Bezeichnung ?? "";
            return Nummer + " - " + Bezeichnung;
        }

        /// <summary>
        /// Changed only by the two Set methods and by GetNewGebäude. No property notification is
        /// raised, so the date properties that depend on these fields are not announced when they
        /// change.
        /// </summary>
        private Abrechnungsperiode _abrechnungsperiodeNebenkosten;
        private Abrechnungsperiode _abrechnungsperiodeHeizkosten;

        /// <summary>
        /// With DiffAbrZeiträume off, both periods are the same Nebenkosten object. With it on, the
        /// separate heating period is returned, and that may be null.
        /// </summary>
        public Abrechnungsperiode AbrechnungsperiodeHeizkosten =>
            DiffAbrZeiträume ? _abrechnungsperiodeHeizkosten : _abrechnungsperiodeNebenkosten;

        public void SetAbrechnungsperiodeNebenkosten(Abrechnungsperiode abrechnungsperiode) {
            _abrechnungsperiodeNebenkosten = abrechnungsperiode;
        }

        public void SetAbrechnungsperiodeHeizkosten(Abrechnungsperiode abrechnungsperiode) {
            _abrechnungsperiodeHeizkosten = abrechnungsperiode;
        }

        public Abrechnungsperiode AbrechnungsperiodeNebenkosten => _abrechnungsperiodeNebenkosten;
        /// <summary>
        /// Each of these four returns DateTime.MinValue instead of throwing when its period is
        /// null.
        /// </summary>
        public DateTime NebenkostenVon => AbrechnungsperiodeNebenkosten?.Von ?? DateTime.MinValue;
        public DateTime NebenkostenBis => AbrechnungsperiodeNebenkosten?.Bis ?? DateTime.MinValue;
        public DateTime HeizkostenVon => AbrechnungsperiodeHeizkosten?.Von ?? DateTime.MinValue;
        public DateTime HeizkostenBis => AbrechnungsperiodeHeizkosten?.Bis ?? DateTime.MinValue;

        [NotNull] private readonly NaturalComparer _comparer;

        /// <summary>
        /// Compares Nummer with the NaturalComparer first, and only on a tie compares Bezeichnung
        /// with a current-culture string comparison. A null other throws NullReferenceException.
        /// </summary>
        public int CompareTo([NotNull] Gebäude other) {
            
            var myNumber = Nummer;
            var theirNumber = other.Nummer;
            var vergleich = _comparer.Compare(myNumber, theirNumber);

            if (vergleich == 0)
                vergleich = string.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
            return vergleich;
        }

        /// <summary>
        /// Unlike BezeichnungMitNummer, this joins with one space and has no special case for an
        /// empty Nummer, so in that case the text starts with a space.
        /// </summary>
        public override string ToString() => Nummer + " " + Bezeichnung;

        #region Write-Back

        /// <summary>
        /// Backing fields for the CO2, MwSt and Umlage properties, which follow the same
        /// notify-on-change rule.
        /// </summary>
        private int? _co2AnteilVermieter;
        private bool _istGewerbe;
        private bool _heizanlageVerbessert;
        private bool _energetischVerbessert;
        private bool _fernwärmeAb2023;
        private double _emissionsfaktor;
        private int _mwstTypId;
        private int _umlagekeyId;

        public bool IstGewerbe {
            get => _istGewerbe;
            set { if (value == _istGewerbe) return; _istGewerbe = value; OnPropertyChanged(); }
        }

        public bool HeizanlageVerbessert {
            get => _heizanlageVerbessert;
            set { if (value == _heizanlageVerbessert) return; _heizanlageVerbessert = value; OnPropertyChanged(); }
        }

        public bool EnergetischVerbessert {
            get => _energetischVerbessert;
            set { if (value == _energetischVerbessert) return; _energetischVerbessert = value; OnPropertyChanged(); }
        }


        public bool FernwärmeAb2023 {
            get => _fernwärmeAb2023;
            set { if (value == _fernwärmeAb2023) return; _fernwärmeAb2023 = value; OnPropertyChanged(); }
        }


        /// <summary>
        /// Lifted == treats two nulls as equal, so moving from null to null raises nothing, while
        /// null to a number or back does notify.
        /// </summary>
        public int? Co2AnteilVermieter {
            get => _co2AnteilVermieter;
            set { if (value == _co2AnteilVermieter) return; _co2AnteilVermieter = value; OnPropertyChanged(); }
        }

        public double Emissionsfaktor {
            get => _emissionsfaktor;
            set { if (value.Equals(_emissionsfaktor)) return; _emissionsfaktor = value; OnPropertyChanged(); }
        }

        #endregion
    }
}
