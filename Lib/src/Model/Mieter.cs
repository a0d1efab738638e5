/*
 * Tenant contract record for one Wohnung over a Von–Bis period, shaped like Eigentümer but adding
 * Leerstand, Umlageausfallwagnis and the Vorauszahlung amounts. Setters call OnPropertyChanged
 * only on a real change. Both 3000-12-31 and DateTime.MinValue show as an open Bis in the display
 * text. Unlike Eigentümer, Periode never checks Bis against Von, and instances sort by Id.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Enums;
using Lib.Parameters;
using Lib.ViewModels;

namespace Lib.Model {
    [Serializable]
    public class Mieter : EditableViewModel, IComparable<Mieter>, IPerson, IVertrag {
        /// <summary>
        /// Always true, while Eigentümer returns false for the same member.
        /// </summary>
        public bool IstMieter => true;

        public int WohnungId {
            get => _wohnungId;
            set { if (value == _wohnungId) return; _wohnungId = value; OnPropertyChanged(); }
        }

        public int? BankkontoId {
            get => _bankkontoId;
            set { if (value == _bankkontoId) return; _bankkontoId = value; OnPropertyChanged(); }
        }

        public int? ZahlungsartId {
            get => _zahlungsartId;
            set { if (value == _zahlungsartId) return; _zahlungsartId = value; OnPropertyChanged(); }
        }

        public Zahlungsweise Zahlungsweise {
            get => _zahlungsweise;
            set { if (value == _zahlungsweise) return; _zahlungsweise = value; OnPropertyChanged(); }
        }

        public string Nummer {
            get => _nummer;
            set { if (value == _nummer) return; _nummer = value; OnPropertyChanged(); }
        }

        public DateTime Von {
            get => _von;
            set { if (value.Equals(_von)) return; _von = value; OnPropertyChanged(); }
        }

        public DateTime Bis {
            get => _bis;
            set { if (value.Equals(_bis)) return; _bis = value; OnPropertyChanged(); }
        }

        public bool Leerstand {
            get => _leerstand;
            set { if (value == _leerstand) return; _leerstand = value; OnPropertyChanged(); }
        }

        public bool Umsatzsteuer {
            get => _umsatzsteuer;
            set { if (value == _umsatzsteuer) return; _umsatzsteuer = value; OnPropertyChanged(); }
        }

        public int Zahlungsmonat {
            get => _zahlungsmonat;
            set { if (value == _zahlungsmonat) return; _zahlungsmonat = value; OnPropertyChanged(); }
        }

        public int Zahlungstag {
            get => _zahlungstag;
            set { if (value == _zahlungstag) return; _zahlungstag = value; OnPropertyChanged(); }
        }

        public bool Mahnwesen {
            get => _mahnwesen;
            set { if (value == _mahnwesen) return; _mahnwesen = value; OnPropertyChanged(); }
        }

        public double? Umlageausfallwagnis {
            get => _umlageausfallwagnis;
            set {
                if (value.Equals(_umlageausfallwagnis)) return;
                // Caps values above 2 at 2, so 3.5 is stored as 2. Null stays null because a
                // lifted comparison with null is false, and negative values pass through
                // unchanged.
                _umlageausfallwagnis = value > 2 ? (double?) 2 : value;
                OnPropertyChanged();
            }
        }

        public bool IstGelöscht {
            get => _istGelöscht;
            set { if (value == _istGelöscht) return; _istGelöscht = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Only the 3000-12-31 marker maps to null here. A Bis of DateTime.MinValue is returned as
        /// it is, even though PeriodeString shows it as open.
        /// </summary>
        public DateTime? BisNullable =>
            Bis == new DateTime(3000, 12, 31) ? (DateTime?) null : Bis;

        /// <summary>
        /// The Vorauszahlung amounts are plain auto-properties with no notification, and the Netto
        /// variants can be left unset as null.
        /// </summary>
        public double HkVorauszahlung { get; set; }
        public double? HkVorauszahlungNetto { get; set; }
        public double NkVorauszahlung { get; set; }
        public double? NkVorauszahlungNetto { get; set; }
        public Adresse Adresse { get; set; }
        public Wohnung Wohnung { get; set; }
        public Periode AktivePeriode { get; set; }
        public List<Buchung> Buchungen { get; set; }
        public List<BuchungsperiodeMieter> Buchungsperioden { get; set; }
        public Bankkonto Bankkonto { get; set; }


        /// <summary>
        /// Joins with a space because PeriodeString already adds the parentheses; a vacant entry
        /// with neither date set gives &lt;Leerstand&gt; (?? - &lt;offen&gt;).
        /// </summary>
        [NotNull]
        public string Bezeichnung => BezeichnungOhneDatum + " " + PeriodeString;
        public string PeriodeString {
            get {
                var von = Von == DateTime.MinValue ? "??" : Von.ToShortDateString();
                var bis = Bis == DateTime.MinValue  || Bis == new DateTime(3000, 12, 31) ? "<offen>" : Bis.ToShortDateString();
                return "(" + von + " - " + bis + ")";
            }
        }

        /// <summary>
        /// Leerstand wins over the address, so a vacant entry shows &lt;Leerstand&gt; even when it
        /// has an Adresse. Otherwise a missing Adresse shows &lt;Keiner&gt;.
        /// </summary>
        public string BezeichnungOhneDatum => Leerstand ? "<Leerstand>" :
            Adresse == null ? "<Keiner>" : Adresse.Bezeichnung;

        /// <summary>
        /// Never throws. An unset Bis (MinValue) becomes 3000-01-01, while Von is passed as stored,
        /// even when it is MinValue or later than Bis.
        /// </summary>
        [NotNull]
        public Periode Periode => new Periode(Von, Bis == DateTime.MinValue ? new DateTime(3000, 1, 1) : Bis);

        #region IComparable

        /// <summary>
        /// Orders by Id only, so entries with equal Id compare as equal. A null other throws.
        /// </summary>
        public int CompareTo([NotNull] Mieter other) => Id.CompareTo(other.Id);

        #endregion

        /// <summary>
        /// MemberwiseClone shares Adresse, Wohnung, Bankkonto, AktivePeriode and both lists with
        /// the original instead of copying them.
        /// </summary>
        [NotNull]
        public Mieter ShallowCopy() => (Mieter) MemberwiseClone();

        [NotNull]
        public static Mieter GetDefaultMieter() {
            return new Mieter {
                Zahlungsmonat = 1,
                Zahlungstag = 1,
                Mahnwesen = true,
                Bis = new DateTime(3000, 12, 31),
                Zahlungsweise = Zahlungsweise.Monatlich,
                ZahlungsartId = null
            };
        }

        public override string ToString() => Bezeichnung;

        #region Write-back fields

        /// <summary>
        /// Backing fields; assign them only through the properties, or the change notification is
        /// skipped.
        /// </summary>
        private int _wohnungId;
        private int? _bankkontoId;
        private int? _zahlungsartId;
        private Zahlungsweise _zahlungsweise;
        private string _nummer;
        private DateTime _von;
        private DateTime _bis;
        private bool _leerstand;
        private bool _umsatzsteuer;
        private int _zahlungsmonat;
        private int _zahlungstag;
        private bool _mahnwesen;
        private double? _umlageausfallwagnis;
        private bool _istGelöscht;

        #endregion
    }
}
