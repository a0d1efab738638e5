/*
 * Holds one meter reading: the meter id, the cut-off date, an optional reading date, the value, a
 * reset flag and a note, each notifying on change. Alt and Verbrauch are plain properties without
 * notification. Readings sort ascending by cut-off date through CompareTo. The nested
 * ComparerLastFirst sorts them newest first.
 */
using System;
using System.Collections.Generic;
using Lib.ViewModels;

namespace Lib.Model
{
    [Serializable]
    public class Zählerstand : EditableViewModel, IComparable<Zählerstand>
    {
        private int _zählerId;
        private DateTime _stichtag;
        private DateTime? _ablesedatum;
        private double _stand;
        private string _bemerkung;
        /// <summary>
        /// Marks a reading taken with a meter reset. The setter only stores the flag, and nothing
        /// in this class uses it in a calculation.
        /// </summary>
        private bool _mitReset;

        public int ZählerId
        {
            get => _zählerId;
            set
            {
                if (value == _zählerId) return;
                _zählerId = value;
                OnPropertyChanged();
            }
        }

        public DateTime Stichtag
        {
            get => _stichtag;
            set
            {
                if (value.Equals(_stichtag)) return;
                _stichtag = value;
                OnPropertyChanged();
            }
        }

        public DateTime? Ablesedatum
        {
            get => _ablesedatum;
            set
            {
                if (value.Equals(_ablesedatum)) return;
                _ablesedatum = value;
                OnPropertyChanged();
            }
        }

        public double Stand
        {
            get => _stand;
            set
            {
                if (value.Equals(_stand)) return;
                _stand = value;
                OnPropertyChanged();
            }
        }

        public bool MitReset
        {
            get => _mitReset;
            set
            {
                if (value == _mitReset) return;
                _mitReset = value;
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
        /// Neither Alt nor Verbrauch is computed here. Both are plain values that other code fills
        /// in and that raise no change notification.
        /// </summary>
        public double Alt { get; set; }

        public double Verbrauch { get; set; }

        /// <summary>
        /// Ascending by Stichtag only, so two readings on the same cut-off date compare as 0. other
        /// must not be null.
        /// </summary>
        public int CompareTo(Zählerstand other)
        {
            return Stichtag.CompareTo(other.Stichtag);
        }
        /// <summary>
        /// Reverses the natural order by comparing y against x. Example: cut-off dates in January
        /// and March put March first.
        /// </summary>
        public class ComparerLastFirst : IComparer<Zählerstand>
        {
            /// <inheritdoc />
            public int Compare(Zählerstand x, Zählerstand y)
            {
                // Rejects a null on either side with an ApplicationException instead of placing
                // nulls somewhere in the order.
                if (x == null || y == null) throw new ApplicationException("Ich kann nicht Null-Zählerstände vergleichen!");
                return y.Stichtag.CompareTo(x.Stichtag);
            }
        }
    }
}
