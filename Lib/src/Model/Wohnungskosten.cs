/*
 * View model for one amount charged to a Wohnung from a given date, with optional links to a
 * building account and a report file, plus fields for a rent increase letter and its consent.
 * Setters notify only on change. CompareTo orders entries newest first by GültigAb, so a sorted
 * list starts with the latest entry.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Lib.Enums;
using Lib.ViewModels;

namespace Lib.Model
{
    public class Wohnungskosten : EditableViewModel, IComparable<Wohnungskosten>
    {
        #region Felder

        private double _betrag;
        /// <summary>
        /// Not nullable, so an entry never given a date keeps DateTime.MinValue and sorts last.
        /// </summary>
        private DateTime _gültigAb;
        private int? _gebäudekontoId;
        private int? _reportfileId;
        private EinnahmeArt _typ;
        private DateTime? _mieterhöhungDatumSchreiben;
        private DateTime? _mieterhöhungZustimmungsdatum;
        private string _mieterhöhungReport;
        private string _mieterhöhungText;
        private string _bemerkung;

        #endregion Felder

        #region Eigenschaften

        /// <summary>
        /// Plain property without notification, unlike the editable fields below.
        /// </summary>
        public int WohnungId { get; set; }

        public int? GebäudekontoId
        {
            get => _gebäudekontoId;
            set
            {
                if (value == _gebäudekontoId) return;
                _gebäudekontoId = value;
                OnPropertyChanged(nameof(GebäudekontoId));
            }
        }

        public int? ReportfileId
        {
            get => _reportfileId;
            set
            {
                if (value == _reportfileId) return;
                _reportfileId = value;
                OnPropertyChanged(nameof(ReportfileId));
            }
        }

        public EinnahmeArt Typ
        {
            get => _typ;
            set
            {
                if (value == _typ) return;
                _typ = value;
                OnPropertyChanged(nameof(Typ));
            }
        }

        public double Betrag
        {
            get => _betrag;
            set
            {
                if (value.Equals(_betrag)) return;
                _betrag = value;
                OnPropertyChanged(nameof(Betrag));
            }
        }

        public DateTime GültigAb
        {
            get => _gültigAb;
            set
            {
                if (value.Equals(_gültigAb)) return;
                _gültigAb = value;
                OnPropertyChanged(nameof(GültigAb));
            }
        }

        /// <summary>
        /// Backed by _mieterhöhungDatumSchreiben. DatumSchreiben and DatumZustimmung drop the
        /// Mieterhöhung prefix that their fields keep.
        /// </summary>
        public DateTime? DatumSchreiben
        {
            get => _mieterhöhungDatumSchreiben;
            set
            {
                // Nullable Equals treats two nulls as equal, so clearing an empty date does not
                // notify.
                if (value.Equals(_mieterhöhungDatumSchreiben)) return;
                _mieterhöhungDatumSchreiben = value;
                OnPropertyChanged(nameof(DatumSchreiben));
            }
        }

        public DateTime? DatumZustimmung
        {
            get => _mieterhöhungZustimmungsdatum;
            set
            {
                if (value.Equals(_mieterhöhungZustimmungsdatum)) return;
                _mieterhöhungZustimmungsdatum = value;
                OnPropertyChanged(nameof(DatumZustimmung));
            }
        }

        public string MieterhöhungReport
        {
            get => _mieterhöhungReport;
            set
            {
                if (value == _mieterhöhungReport) return;
                _mieterhöhungReport = value;
                OnPropertyChanged(nameof(MieterhöhungReport));
            }
        }

        public string Mieterhöhungstext
        {
            get => _mieterhöhungText;
            set
            {
                if (value == _mieterhöhungText) return;
                _mieterhöhungText = value;
                OnPropertyChanged(nameof(Mieterhöhungstext));
            }
        }

        /// <summary>
        /// MaxLength is validation metadata; the setter stores longer text unchanged.
        /// </summary>
        [MaxLength(255)]
        public string Bemerkung
        {
            get => _bemerkung;
            set
            {
                if (value == _bemerkung) return;
                _bemerkung = value;
                OnPropertyChanged(nameof(Bemerkung));
            }
        }

        #endregion Eigenschaften

        public int CompareTo(Wohnungskosten other)
        {
            // The arguments are swapped to give descending order, so an entry with a later
            // GültigAb sorts before an earlier one. A null other throws.
            return other.GültigAb.CompareTo(GültigAb);
        }
    }
}
