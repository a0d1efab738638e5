/*
 * Models one meter of a building, optionally tied to a flat. It holds number, label, type,
 * mounting place, installation date, start reading, conversion factor, calibration expiry and
 * deactivation date, and every setter notifies only on change. Derived properties read the private
 * fields and compare them against DateTime.Today, so their results change with the day. GetPeriode
 * turns the installation and deactivation dates into an active span. The list of readings and the
 * consumption kind are plain properties. ShallowCopy duplicates the fields but shares that list.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels;

namespace Lib.Model
{
    [Serializable]
    public class Zähler : EditableViewModel, IComparable<Zähler>
    {
        private int _gebäudeId;
        private int? _wohnungId;
        private int _umlageschlüsselId;
        private string _nummer;
        private string _bezeichnung;
        private string _montageort;
        private DateTime? _einbaudatum;
        private double _anfangsstand;
        private double _umrechnungsfaktor;
        private DateTime? _eichfristAblauf;
        private DateTime? _inaktivAb;
        private string _bemerkung;
        private ZählerArt _art;

        public int GebäudeId
        {
            get => _gebäudeId;
            set
            {
                if (value == _gebäudeId) return;
                _gebäudeId = value;
                OnPropertyChanged();
            }
        }

        public int? WohnungId
        {
            get => _wohnungId;
            set
            {
                if (value == _wohnungId) return;
                _wohnungId = value;
                OnPropertyChanged();
            }
        }

        public int UmlageschlüsselId
        {
            get => _umlageschlüsselId;
            set
            {
                if (value == _umlageschlüsselId) return;
                _umlageschlüsselId = value;
                OnPropertyChanged();
            }
        }

        public ZählerArt Art
        {
            get => _art;
            set
            {
                if (value == _art) return;
                _art = value;
                OnPropertyChanged();
            }
        }

        public string Nummer
        {
            get => _nummer;
            set
            {
                if (value == _nummer) return;
                _nummer = value;
                OnPropertyChanged();
            }
        }

        public string Bezeichnung
        {
            get => _bezeichnung;
            set
            {
                if (value == _bezeichnung) return;
                _bezeichnung = value;
                OnPropertyChanged();
            }
        }

        public string Montageort
        {
            get => _montageort;
            set
            {
                if (value == _montageort) return;
                _montageort = value;
                OnPropertyChanged();
            }
        }

        public DateTime? Einbaudatum
        {
            get => _einbaudatum;
            set
            {
                if (value.Equals(_einbaudatum)) return;
                _einbaudatum = value;
                OnPropertyChanged();
            }
        }

        public double Anfangsstand
        {
            get => _anfangsstand;
            set
            {
                if (value.Equals(_anfangsstand)) return;
                _anfangsstand = value;
                OnPropertyChanged();
            }
        }

        public double Umrechnungsfaktor
        {
            get => _umrechnungsfaktor;
            set
            {
                if (value.Equals(_umrechnungsfaktor)) return;
                _umrechnungsfaktor = value;
                OnPropertyChanged();
            }
        }

        public DateTime? EichfristAblauf
        {
            get => _eichfristAblauf;
            set
            {
                if (value.Equals(_eichfristAblauf)) return;
                _eichfristAblauf = value;
                OnPropertyChanged();
            }
        }

        public DateTime? InaktivAb
        {
            get => _inaktivAb;
            set
            {
                if (value.Equals(_inaktivAb)) return;
                _inaktivAb = value;
                OnPropertyChanged();
            }
        }

        public string Bemerkung
        {
            get => _bemerkung;
            set
            {
                if (value == _bemerkung) return;
                _bemerkung = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A missing installation date opens the span at DateTime.MinValue, and a missing
        /// deactivation date leaves it open to DateTime.MaxValue. A deactivation date before the
        /// installation date is clamped to the installation date, giving a span of zero length.
        /// </summary>
        public Periode GetPeriode()
        {
            var von = _einbaudatum ?? DateTime.MinValue;
            var bis = _inaktivAb ?? DateTime.MaxValue;
            if (bis < von)
                bis = von;
            return new Periode(von, bis);
        }

        /// <summary>
        /// A plain property without change notification. IstKostenumlage below is computed from it
        /// on each read.
        /// </summary>
        public Verbrauchsart Verbrauchsart { get; set; }

        public bool IstKostenumlage => Verbrauchsart == Verbrauchsart.Kostenumlage;

        public List<Zählerstand> Zählerstände { get; set; }

        /// <summary>
        /// True when no expiry date is stored or the date lies before today. A date equal to today
        /// still counts as not expired.
        /// </summary>
        public bool EichfristAbgelafuen =>
            _eichfristAblauf.HasValue
                ? _eichfristAblauf < DateTime.Today
                : true;

        public string EichfristText => GetEichfristText();

        /// <summary>
        /// Has three outcomes: "Abgelaufen" for a date before today, "Ok" for today or later, and
        /// "Ungültig" when no date is stored. EichfristAbgelafuen returns true for both the first
        /// and the last case.
        /// </summary>
        private string GetEichfristText()
        {
            if (EichfristAblauf.HasValue)
            {
                if (EichfristAblauf.Value < DateTime.Today)
                    return "Abgelaufen";
                return "Ok";
            }

            return "Ungültig";
        }

        /// <summary>
        /// Unlike the calibration check, this uses &lt;=, so a meter whose deactivation date is
        /// today already counts as inactive. No date means active.
        /// </summary>
        public bool Inaktiv =>
            _inaktivAb.HasValue
                ? _inaktivAb <= DateTime.Today
                : false;

        /// <inheritdoc />
        public int CompareTo([NotNull] Zähler other)
        {
            return string.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// MemberwiseClone copies every field, including the base class state. The copy refers to
        /// the same Zählerstände list, so changing that list's contents affects both instances.
        /// </summary>
        [NotNull]
        public Zähler ShallowCopy()
        {
            return (Zähler)MemberwiseClone();
        }
    }
}
