/*
 * Bank statement row with change notification on its editable values. Setters skip equal values
 * and raise OnPropertyChanged otherwise. The balances and the processed counts are nullable, so a
 * missing database value stays distinguishable from zero.
 */
using System;

namespace Lib.DB.Update._2018
{
    class Kontoauszug2018 : _2016.EditableViewModel2016
    {
        private DateTime _bis;
        private DateTime _von;
        private string _kontoNr;
        /// <summary>
        /// Balances before and after the statement period. null means no value was read.
        /// </summary>
        private double? _kontostandAlt;
        private double? _kontostandNeu;
        /// <summary>
        /// Counts of processed and unprocessed entries. null means no value was read.
        /// </summary>
        private int? _verarbeitet;
        private int? _nichtVerarbeitet;
        private string _bic;
        private string _iban;

        /// <summary>
        /// Id and Blz are plain auto-properties without notification.
        /// </summary>
        public string Id { get; set; }
        public string Blz { get; set; }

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

        public string KontoNr
        {
            get { return _kontoNr; }
            set
            {
                if (value == _kontoNr) return;
                _kontoNr = value;
                OnPropertyChanged("KontoNr");
            }
        }

        public DateTime Von
        {
            get { return _von; }
            set
            {
                // Until set, Von and Bis hold default(DateTime).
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
                // Nullable Equals treats two nulls as equal and a null and a number as different,
                // so changing between null and 0 still raises the notification.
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

        public int? Verarbeitet
        {
            get { return _verarbeitet; }
            set
            {
                // Lifted == on int? is true for two nulls, so setting null again raises nothing.
                if (value == _verarbeitet) return;
                _verarbeitet = value;
                OnPropertyChanged("Verarbeitet");
            }
        }

        public int? NichtVerarbeitet
        {
            get { return _nichtVerarbeitet; }
            set
            {
                if (value == _nichtVerarbeitet) return;
                _nichtVerarbeitet = value;
                OnPropertyChanged("NichtVerarbeitet");
            }
        }
    }
}
