/*
 * Kaution entry for one MieterId with a date, an amount and a remark. Each setter stores the value
 * and calls OnPropertyChanged only when the value differs.
 */
using System;
using Lib.ViewModels;

namespace Lib.Model {
    public class Kaution : EditableViewModel {
        public int MieterId {
            get => _mieterId;
            set { if (value == _mieterId) return; _mieterId = value; OnPropertyChanged(); }
        }

        public DateTime Datum {
            get => _datum;
            // DateTime.Equals compares ticks only, and Double.Equals treats NaN as equal to NaN,
            // so those reassignments count as unchanged.
            set { if (value.Equals(_datum)) return; _datum = value; OnPropertyChanged(); }
        }

        public double Betrag {
            get => _betrag;
            set { if (value.Equals(_betrag)) return; _betrag = value; OnPropertyChanged(); }
        }

        public string Bemerkung {
            get => _bemerkung;
            set { if (value == _bemerkung) return; _bemerkung = value; OnPropertyChanged(); }
        }

        #region Write-back Fields

        private string _bemerkung;
        private double _betrag;
        private DateTime _datum;
        private int _mieterId;

        #endregion
    }
}
