/*
 * Links a building to a bank account with a type, a name and a Hauptkonto flag. The IDs, Typ,
 * Bezeichnung and Hauptkonto notify only on real changes, while Bankkonto and Anfangssaldo are
 * plain auto-properties.
 */
using System;
using Lib.Enums;
using Lib.ViewModels;

namespace Lib.Model {
    public class Gebäudekonto : EditableViewModel, IComparable<Gebäudekonto> {
        public int GebäudeId {
            get => _gebäudeId;
            set { if (value == _gebäudeId) return; _gebäudeId = value; OnPropertyChanged(); }
        }
        public int BankkontoId {
            get => _bankkontoId;
            set { if (value == _bankkontoId) return; _bankkontoId = value; OnPropertyChanged(); }
        }
        public GebäudekontoTyp Typ {
            get => _typ;
            set { if (value == _typ) return; _typ = value; OnPropertyChanged(); }
        }
        public string Bezeichnung {
            get => _bezeichnung;
            set { if (value == _bezeichnung) return; _bezeichnung = value; OnPropertyChanged(); }
        }
        public bool Hauptkonto {
            get => _hauptkonto;
            set { if (value == _hauptkonto) return; _hauptkonto = value; OnPropertyChanged(); }
        }
        public Bankkonto Bankkonto { get; set; }
        public double Anfangssaldo { get; set; }


        #region IComparable

        /// <summary>
        /// Swapping the operands puts main accounts first, because false sorts below true: a
        /// Hauptkonto entry compared with a non-Hauptkonto entry gives -1. On a tie it falls back
        /// to Bezeichnung in current-culture order, and a null other throws.
        /// </summary>
        public int CompareTo(Gebäudekonto other) {
            var comp = other.Hauptkonto.CompareTo(Hauptkonto);
            if (comp == 0)
                return string.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
            return comp;
        }

        #endregion

        #region Write-back Fields

        private int _gebäudeId;
        private int _bankkontoId;
        private GebäudekontoTyp _typ;
        private string _bezeichnung;
        private bool _hauptkonto;

        #endregion
    }
}
