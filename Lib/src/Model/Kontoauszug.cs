/*
 * Holds the header of one bank statement: account identifiers (Bic, Iban), statement date, covered
 * range Von–Bis, old and new balance, and counters for total and booked entries. Each setter skips
 * unchanged values and raises a notification for its own property only. The range is also exposed
 * as a Periode built on demand from Von and Bis.
 */
using System;

namespace Lib.Model
{
    public class Kontoauszug : ViewModels.EditableViewModel
    {
        #region Member
        private string _bic;
        private string _iban;
        private DateTime _datum;
        private DateTime _von;
        private DateTime _bis;
        /// <summary>
        /// Nullable, because a statement may carry no balance; null and 0.0 are different values
        /// here.
        /// </summary>
        private double? _kontostandAlt;
        private double? _kontostandNeu;
        private int _anzahlGesamt;
        private int _anzahlGebucht;
        private bool _istNeu;
        #endregion

        #region Properties
        public string Bic
        {
            get { return _bic; }
            set
            {
                if (value == _bic) return;
                _bic = value;
                OnPropertyChanged("Bic");
            }
        }

        public string Iban
        {
            get { return _iban; }
            set
            {
                if (value == _iban) return;
                _iban = value;
                OnPropertyChanged("Iban");
            }
        }

        public DateTime Datum
        {
            get { return _datum; }
            set
            {
                // DateTime.Equals compares ticks only and ignores Kind, so replacing a local time
                // with the same UTC tick count does not notify.
                if (value.Equals(_datum)) return;
                _datum = value;
                OnPropertyChanged("Datum");
            }
        }

        public DateTime Von
        {
            get { return _von; }
            set
            {
                if (value.Equals(_von)) return;
                _von = value;
                OnPropertyChanged("Von");
            }
        }

        public DateTime Bis
        {
            get { return _bis; }
            set
            {
                if (value.Equals(_bis)) return;
                _bis = value;
                OnPropertyChanged("Bis");
            }
        }

        public double? KontostandAlt
        {
            get { return _kontostandAlt; }
            set
            {
                // Nullable Equals treats null against null as equal and null against a number as
                // different, so clearing an already empty balance stays silent.
                if (value.Equals(_kontostandAlt)) return;
                _kontostandAlt = value;
                OnPropertyChanged("KontostandAlt");
            }
        }

        public double? KontostandNeu
        {
            get { return _kontostandNeu; }
            set
            {
                if (value.Equals(_kontostandNeu)) return;
                _kontostandNeu = value;
                OnPropertyChanged("KontostandNeu");
            }
        }

        public int AnzahlGesamt
        {
            get { return _anzahlGesamt; }
            set
            {
                if (value == _anzahlGesamt) return;
                _anzahlGesamt = value;
                // From here on nameof is used, so renaming these properties keeps the notification
                // names correct, while the literal strings above would not follow a rename.
                OnPropertyChanged(nameof(AnzahlGesamt));
            }
        }

        public int AnzahlGebucht
        {
            get { return _anzahlGebucht; }
            set
            {
                if (value == _anzahlGebucht) return;
                _anzahlGebucht = value;
                OnPropertyChanged(nameof(AnzahlGebucht));
            }
        }

        public bool IstNeu
        {
            get { return _istNeu; }
            set
            {
                if (value == _istNeu) return;
                _istNeu = value;
                OnPropertyChanged(nameof(IstNeu));
            }
        }
        #endregion

        #region erweitert
        /// <summary>
        /// A new Periode is built on every read, so callers get no shared instance, and changes to
        /// Von or Bis raise no notification for Periode.
        /// </summary>
        public Periode Periode => new Periode(Von, Bis);

        public override string ToString()
        {
            // Leaves out balances and counters; two statements for the same account and range
            // print identically.
            return $"Datum={Datum}, Iban={Iban}, Von={Von}, Bis={Bis}";
        }
        #endregion
    }
}
