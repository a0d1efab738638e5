/*
 * Serializable view model for a unit within a building, combining stored master data with
 * notifying setters, related lists filled from outside, and figures per period read from
 * Wohnungszahlen. Each Get...(periode) method passes Wohnungszahlen and one WohnungszahlTyp to
 * WohnungszahlenHelper, and each ...Aktuell variant asks for a period that starts and ends today.
 * Von and Bis may be open. VonX, BisX and Periode close them with fixed far dates, and
 * AktivePeriode falls back to that range. Ordering is by Nummer through the per-instance comparer,
 * then by Bezeichnung.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Lib.Annotations;
using Lib.Enums;
using Lib.Helpers;
using Lib.Parameters;
using Lib.ViewModels;

namespace Lib.Model
{
    [Serializable]
    public class Wohnung : EditableViewModel, IComparable<Wohnung>
    {
        #region Felder

        /// <summary>
        /// Created once per instance in the constructor and used only by CompareTo. It is readonly,
        /// so it is never replaced.
        /// </summary>
        [NotNull]
        private readonly NaturalComparer _comparer;

        private int _anzahlWasserzähler;
        private string _bezeichnung;
        private System.DateTime? _bis;
        private int _gebäudeId;
        private double _meterPreis;
        private string _notiz;
        private string _nummer;
        private string _ort;
        private string _plz;
        private string _strasse;
        private System.DateTime? _von;
        private int? _objekttypId;
        private int? _etageId;
        private Periode _aktivePeriode;

        #endregion Felder

        /// <summary>
        /// Object initializers and GetNewWohnung both run this constructor, so _comparer is set
        /// before CompareTo can use it.
        /// </summary>
        public Wohnung()
        {
            _comparer = new NaturalComparer();
        }

        #region Eigenschaften

        public int GebäudeId
        {
            get => _gebäudeId;
            set
            {
                if (value == _gebäudeId) return;
                _gebäudeId = value;
                OnPropertyChanged(nameof(GebäudeId));
            }
        }

        public int? ObjekttypId
        {
            get => _objekttypId;
            set
            {
                if (value == _objekttypId) return;
                _objekttypId = value;
                OnPropertyChanged(nameof(ObjekttypId));
            }
        }

        public int? EtageId
        {
            get => _etageId;
            set
            {
                if (value == _etageId) return;
                _etageId = value;
                OnPropertyChanged(nameof(EtageId));
            }
        }

        /// <summary>
        /// StringLength is validation metadata only; the setter itself stores longer text
        /// unchanged.
        /// </summary>
        [StringLength(10)]
        public string Nummer
        {
            get => _nummer;
            set
            {
                if (value == _nummer) return;
                _nummer = value;
                OnPropertyChanged(nameof(Nummer));
            }
        }

        [StringLength(40)]
        public string Bezeichnung
        {
            get => _bezeichnung;
            set
            {
                if (value == _bezeichnung) return;
                _bezeichnung = value;
                OnPropertyChanged(nameof(Bezeichnung));
            }
        }

        [StringLength(50)]
        public string Strasse
        {
            get => _strasse;
            set
            {
                if (value == _strasse) return;
                _strasse = value;
                OnPropertyChanged(nameof(Strasse));
            }
        }

        [StringLength(10)]
        public string Plz
        {
            get => _plz;
            set
            {
                if (value == _plz) return;
                _plz = value;
                OnPropertyChanged(nameof(Plz));
            }
        }

        [StringLength(40)]
        public string Ort
        {
            get => _ort;
            set
            {
                if (value == _ort) return;
                _ort = value;
                OnPropertyChanged(nameof(Ort));
            }
        }

        public double MeterPreis
        {
            get => _meterPreis;
            set
            {
                // double.Equals treats NaN as equal to NaN, so repeated NaN assignments notify
                // once.
                if (value.Equals(_meterPreis)) return;
                _meterPreis = value;
                OnPropertyChanged(nameof(MeterPreis));
            }
        }

        public string Notiz
        {
            get => _notiz;
            set
            {
                if (value == _notiz) return;
                _notiz = value;
                OnPropertyChanged(nameof(Notiz));
            }
        }

        public System.DateTime? Von
        {
            get => _von;
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares the dates.
                if (Nullable.Equals(value, _von)) return;
                _von = value;
                OnPropertyChanged(nameof(Von));
            }
        }

        public System.DateTime? Bis
        {
            get => _bis;
            set
            {
                if (Nullable.Equals(value, _bis)) return;
                _bis = value;
                OnPropertyChanged(nameof(Bis));
            }
        }

        #endregion Eigenschaften

        #region Zusätzliche Daten

        /// <summary>
        /// Passes the Zimmer type to the helper; how the period is weighed is left to
        /// WohnungszahlenHelper.
        /// </summary>
        public double GetAnzahlZimmer(Periode periode)
        {
            return WohnungszahlenHelper.GetZahlProTag(Wohnungszahlen, WohnungszahlTyp.Zimmer, periode);
        }

        public double GetAnzahlZimmerAktuell()
        {
            // Asks the helper for a period that starts and ends today.
            return GetAnzahlZimmer(new Periode(DateTime.Today, DateTime.Today));
        }

        public double GetFläche(Periode periode)
        {
            return WohnungszahlenHelper.GetZahlProTag(Wohnungszahlen, WohnungszahlTyp.Wohnfläche, periode);
        }

        public double GetFlächeAktuell()
        {
            return GetFläche(new Periode(DateTime.Today, DateTime.Today));
        }

        /// <summary>
        /// Unlike the other ...Aktuell methods, this returns the whole WohnungszahlPeriode for
        /// Personentage from a separate helper method, not a number for a one-day period.
        /// </summary>
        public WohnungszahlPeriode GetPersonenzahlAktuell()
        {
            return WohnungszahlenHelper.GetZahlPeriodeAktuell(Wohnungszahlen, WohnungszahlTyp.Personentage);
        }

        public double GetFlächeBeheizt(Periode periode)
        {
            return WohnungszahlenHelper.GetZahlProTag(Wohnungszahlen, WohnungszahlTyp.BeheizteFläche, periode);
        }

        public double GetFlächeBeheiztAktuell()
        {
            return GetFlächeBeheizt(new Periode(DateTime.Today, DateTime.Today));
        }

        public double GetUmbauterRaum(Periode periode)
        {
            return WohnungszahlenHelper.GetZahlProTag(Wohnungszahlen, WohnungszahlTyp.UmbauterRaum, periode);
        }

        public double GetUmbauterRaumAktuell()
        {
            return GetUmbauterRaum(new Periode(DateTime.Today, DateTime.Today));
        }

        public double GetMiteigentumsanteil(Periode periode)
        {
            return WohnungszahlenHelper.GetZahlProTag(Wohnungszahlen, WohnungszahlTyp.Miteigentumsanteil, periode);
        }

        public double GetMiteigentumsanteilAktuell()
        {
            return GetMiteigentumsanteil(new Periode(DateTime.Today, DateTime.Today));
        }

        /// <summary>
        /// A stored value of its own. It is independent of GetAnzahlWasserzähler, which reads the
        /// AnzahlWasserzähler entries in Wohnungszahlen.
        /// </summary>
        public int AnzahlWasserzähler
        {
            get => _anzahlWasserzähler;
            set
            {
                if (value == _anzahlWasserzähler) return;
                _anzahlWasserzähler = value;
                OnPropertyChanged(nameof(AnzahlWasserzähler));
            }
        }

        public double GetAnzahlWasserzähler(Periode periode)
        {
            return WohnungszahlenHelper.GetZahlProTag(Wohnungszahlen, WohnungszahlTyp.AnzahlWasserzähler, periode);
        }

        public double GetAnzahlWasserzählerAktuell()
        {
            return GetAnzahlWasserzähler(new Periode(DateTime.Today, DateTime.Today));
        }

        public double GetAnzahlHkvZähler(Periode periode)
        {
            return WohnungszahlenHelper.GetZahlProTag(Wohnungszahlen, WohnungszahlTyp.AnzahlHkvZähler, periode);
        }

        public double GetAnzahlHkvZählerAktuell()
        {
            return GetAnzahlHkvZähler(new Periode(DateTime.Today, DateTime.Today));
        }

        public double GetAufzug(Periode periode)
        {
            return WohnungszahlenHelper.GetZahlProTag(Wohnungszahlen, WohnungszahlTyp.Aufzug, periode);
        }

        public double GetAufzugAktuell()
        {
            return GetAufzug(new Periode(DateTime.Today, DateTime.Today));
        }

        #endregion Zusätzliche Daten

        /// <summary>
        /// Related lists are plain properties, null until filled from outside. Nutzers,
        /// MieterAktuell and EigentümerAktuell check Mieters and Eigentümers for null before use.
        /// </summary>
        public List<Eigentümer> Eigentümers { get; set; }
        public List<Mieter> Mieters { get; set; }
        public List<Dokument> Documents { get; set; }
        public List<WohnungVerbrauch> Verbräuche { get; set; }

        public List<Wohnungszahl> Wohnungszahlen { get; set; }

        public Objekttyp Objekttyp { get; set; }
        public Etage Etage { get; set; }

        /// <summary>
        /// Without an Objekttyp, the unit counts as a Wohnung.
        /// </summary>
        public bool IstWohnung => Objekttyp?.IstWohnung ?? true;

        /// <summary>
        /// An open start or end is replaced by the fixed far dates here and below, so Periode
        /// always gets two concrete bounds.
        /// </summary>
        public DateTime VonX => Von ?? new DateTime(1900, 1, 1);

        public DateTime BisX => Bis ?? new DateTime(3000, 12, 31);

        public Periode Periode => new Periode(VonX, BisX);

        public Periode AktivePeriode
        {
            // Reads fall back to the full Periode while nothing is stored, and assigning null
            // restores that fallback. The setter compares against the stored field, so assigning a
            // period equal to the fallback still stores it and notifies.
            get => _aktivePeriode ?? Periode;
            set
            {
                if (Equals(value, _aktivePeriode)) return;
                _aktivePeriode = value;
                OnPropertyChanged(nameof(AktivePeriode));
            }
        }

        public List<Nutzer> Nutzers
        {
            get
            {
                // Builds a new list on each read, with tenants first and owners after them. Null
                // entries are skipped and each entry is wrapped in a Nutzer, so adding to the
                // result does not change Mieters or Eigentümers.
                var nutzers = new List<Nutzer>();
                if (Mieters != null)
                {
                    nutzers.AddRange(Mieters.Where(x => x != null).Select(x => new Nutzer(x)));
                }
                if (Eigentümers != null)
                {
                    nutzers.AddRange(Eigentümers.Where(x => x != null).Select(x => new Nutzer(x)));
                }
                return nutzers;
            }
        }

        public string MieterAktuell
        {
            get
            {
                // Takes the first list entry, so the result depends on the order the list was
                // filled in. A null list, an empty list or a null first entry gives "<KEINER>".
                if (Mieters != null && Mieters.Count > 0 && Mieters[0] != null)
                {
                    return Mieters[0].Bezeichnung;
                }

                return "<KEINER>";
            }
        }

        public string EigentümerAktuell
        {
            get
            {
                if (Eigentümers != null && Eigentümers.Count > 0 && Eigentümers[0] != null)
                {
                    return Eigentümers[0].Bezeichnung;
                }

                return "<KEINER>";
            }
        }

        public string BezeichnungMitNummer
        {
            get
            {
                // With Nummer "12" and Bezeichnung "EG links" this gives "12 - EG links". An empty
                // or null Nummer gives Bezeichnung alone, which may be null.
                if (!String.IsNullOrEmpty(Nummer))
                {
                    return Nummer + " - " + Bezeichnung;
                } 
                return Bezeichnung;
            }
        }

        #region Base

        public int CompareTo([NotNull] Wohnung other)
        {
            // Nummer decides first through the comparer, and only on a tie does Bezeichnung
            // decide, culture-aware. A null other throws.
            var result = _comparer.Compare(Nummer, other.Nummer);
            if (result == 0)
            {
                result = String.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
            }
            return result;
        }

        public override string ToString()
        {
            // Guards against the null that BezeichnungMitNummer returns when Bezeichnung is null
            // and Nummer is empty.
            return BezeichnungMitNummer ?? "";
        }

        #endregion Base

        [NotNull]
        public static Wohnung GetNewWohnung()
        {
            // Unlike a plain new Wohnung(), this also calls Constructed from the base view model
            // before returning.
            Wohnung wohnung = new Wohnung();
            wohnung.Constructed();
            return wohnung;
        }
    }
}
