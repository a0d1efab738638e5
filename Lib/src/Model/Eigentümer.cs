/*
 * Owner contract record for one Wohnung over a Von–Bis period, with Hausgeld totals that are
 * assigned from outside. Each setter stores its backing field and calls OnPropertyChanged only
 * when the value differs, so assigning the same value again raises nothing. The date 3000-12-31
 * marks an open end: BisNullable turns it into null, PeriodeString shows it as <offen>, and
 * GetDefaultEigentümer starts new owners with it. Bezeichnung, ToString and Periode are computed
 * from the current fields on every read.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Enums;
using Lib.Parameters;
using Lib.ViewModels;

namespace Lib.Model {
    [Serializable]
    public class Eigentümer : EditableViewModel, IPerson, IVertrag {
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
            // DateTime.Equals compares ticks only, so a value that differs only in Kind counts as
            // unchanged and raises no notification.
            set { if (value.Equals(_von)) return; _von = value; OnPropertyChanged(); }
        }

        public DateTime Bis {
            get => _bis;
            set { if (value.Equals(_bis)) return; _bis = value; OnPropertyChanged(); }
        }

        public bool MieterBerücksichtigen {
            get => _mieterBerücksichtigen;
            set { if (value == _mieterBerücksichtigen) return; _mieterBerücksichtigen = value; OnPropertyChanged(); }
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

        public bool IstGelöscht {
            get => _istGelöscht;
            set { if (value == _istGelöscht) return; _istGelöscht = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Always false here, while Mieter returns true for the same member.
        /// </summary>
        public bool IstMieter => false;

        /// <summary>
        /// Yields null only for the open-end date 3000-12-31; any other Bis is returned unchanged.
        /// </summary>
        public DateTime? BisNullable => Bis == new DateTime(3000, 12, 31) ? (DateTime?) null : Bis;
        /// <summary>
        /// These amounts are plain auto-properties with no change notification, and the two
        /// Hausgeld sums below recompute from them on every read.
        /// </summary>
        public double Hausgeldzahlungen { get; set; }
        public double Hausgeldforderungen { get; set; }
        public double HausgeldzahlungenGesamt { get; set; }
        public double HausgeldforderungenGesamt { get; set; }
        public double AnteilGesamtAusgaben { get; set; }
        public double AnteilGesamtEinnahmen { get; set; }
        public double GesamtAusgaben { get; set; }
        public double GesamtEinnahmen { get; set; }
        /// <summary>
        /// Owner's own figure, for example an income share of 300 plus payments of 1200 minus an
        /// expense share of 1000 gives 500.
        /// </summary>
        public double HausgeldNachrichtlich => AnteilGesamtEinnahmen + Hausgeldzahlungen - AnteilGesamtAusgaben;

        /// <summary>
        /// Same formula on the whole-building totals, for example 5000 + 20000 - 18000 = 7000.
        /// </summary>
        public double HausgeldNachrichtlichGesamt =>
            GesamtEinnahmen + HausgeldzahlungenGesamt - GesamtAusgaben;

        public double VorjahreBestand { get; set; }
        public Bankkonto Bankkonto { get; set; }
        public Adresse Adresse { get; set; }
        public List<Buchung> Buchungen { get; set; }

        /// <summary>
        /// Adds the period in parentheses to the name; an owner without Adresse and with an open
        /// end gives &lt;Keiner&gt; (Von - &lt;offen&gt;), with Von as a short date.
        /// </summary>
        [NotNull]
        public string Bezeichnung => BezeichnungOhneDatum + " (" + PeriodeString + ")";

        /// <summary>
        /// ToShortDateString follows the current culture, so this text changes with the system
        /// locale.
        /// </summary>
        public string PeriodeString {
            get {
                var von = Von.ToShortDateString();
                var bis = Bis == new DateTime(3000, 12, 31) ? "<offen>" : Bis.ToShortDateString();
                return von + " - " + bis;
            }
        }

        [NotNull]
        public Periode Periode {
            // Throws ApplicationException naming Id, Bis and Von when Bis lies before Von. Equal
            // dates pass.
            get {
                if (Bis < Von)
                    throw new ApplicationException(
                        $"Bei dem Eigentümer mit Id='{Id}' ist Bis='{Bis:d}' kleiner als Von='{Von:d}'");
                return new Periode(Von, Bis);
            }
        }

        /// <summary>
        /// Falls back to the placeholder &lt;Keiner&gt; when no Adresse is set, so Bezeichnung
        /// works even without an address.
        /// </summary>
        public string BezeichnungOhneDatum => Adresse == null ? "<Keiner>" : Adresse.Bezeichnung;

        /// <summary>
        /// MemberwiseClone copies fields only, so Adresse, Bankkonto, Wohnung, AktivePeriode and
        /// the Buchungen list are shared with the original rather than duplicated.
        /// </summary>
        [NotNull]
        public Eigentümer ShallowCopy() => (Eigentümer) MemberwiseClone();

        [NotNull]
        public static Eigentümer GetDefaultEigentümer() {
            return new Eigentümer {
                Zahlungsmonat = 1,
                Zahlungstag = 1,
                Zahlungsweise = Zahlungsweise.Monatlich,
                Mahnwesen = true,
                MieterBerücksichtigen = true,
                Bis = new DateTime(3000, 12, 31),
                ZahlungsartId = null
            };
        }

        /// <summary>
        /// Plain auto-properties with no change notification, unlike the fields above.
        /// </summary>
        public Wohnung Wohnung { get; set; }
        public Periode AktivePeriode { get; set; }

        public override string ToString() => Bezeichnung;

        #region Write-Back Fields

        /// <summary>
        /// Backing fields of the notifying properties. Writing them directly skips
        /// OnPropertyChanged.
        /// </summary>
        private int _wohnungId;
        private int? _bankkontoId;
        private int? _zahlungsartId;
        private Zahlungsweise _zahlungsweise;
        private string _nummer;
        private DateTime _von;
        private DateTime _bis;
        private bool _umsatzsteuer;
        private bool _mahnwesen;
        private bool _mieterBerücksichtigen;
        private int _zahlungsmonat;
        private int _zahlungstag;
        private bool _istGelöscht;

        #endregion
    }
}
