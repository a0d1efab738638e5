/*
 * Holds one asset entry of a building (type, label, amount, date, note) as an editable model. It
 * raises a change notification only on real changes, and its instances sort by type and then by
 * label.
 */
using System;
using Lib.Enums;
using Lib.ViewModels;

namespace Lib.Model
{
    public class Gebäudevermögen : EditableViewModel, IComparable<Gebäudevermögen>
    {
        private int _gebäudeId;
        private Vermögentyp _typ;
        private string _bezeichnung;
        /// <summary>
        /// Stored as double. The setter compares with Equals, so NaN counts as equal to NaN and
        /// reassigning it stays silent.
        /// </summary>
        private double _betrag;
        private DateTime _datum;
        private string _bemerkung;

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

        public Vermögentyp Typ
        {
            get => _typ;
            set
            {
                if (value == _typ) return;
                _typ = value;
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

        public double Betrag
        {
            get => _betrag;
            set
            {
                if (value.Equals(_betrag)) return;
                _betrag = value;
                OnPropertyChanged();
            }
        }

        public DateTime Datum
        {
            get => _datum;
            set
            {
                if (value.Equals(_datum)) return;
                _datum = value;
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
        /// Sorts first by the underlying enum value of Typ, then by Bezeichnung using
        /// current-culture rules, where a null label sorts before any text. Example: two entries of
        /// the same Typ labelled "B" and "A" make "A" come first. other must not be null.
        /// </summary>
        public int CompareTo(Gebäudevermögen other)
        {
            var erg = Typ.CompareTo(other.Typ);
            if (erg == 0)
                erg = string.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
            return erg;
        }
    }
}
