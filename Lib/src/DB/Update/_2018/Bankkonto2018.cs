/*
 * Bank account row with change notification. Each property setter returns early when the value is
 * unchanged and otherwise raises OnPropertyChanged with the property name. The display texts are
 * derived from the stored fields. BlzInfo checks the IBAN and can compute a BIC, and the computed
 * BIC is cached until the IBAN changes.
 */
using System;
using DDBAC.Net;

namespace Lib.DB.Update._2018
{
    class Bankkonto2018 : _2016.EditableViewModel2016
    {
        private string _kontoinhaber;
        private int _onlinebanking;
        private string _parentId;
        private bool _virtual;
        private double _saldo;
        private string _benutzerkennung;
        private string _gläubigerId;
        private bool _sammelimport;
        private bool _istVerwalterBankkonto;
        private string _blz;
        private string _kontonummer;
        private string _bic;
        private string _iban;
        private string _institut;
        /// <summary>
        /// Cache for BicBerechnet. The Iban setter clears it.
        /// </summary>
        private string _bicBerechnet;

        /// <summary>
        /// Id and StringId are plain auto-properties and raise no change notification.
        /// </summary>
        public int Id { get; set; }

        public string StringId { get; set; }
        public string Kontoinhaber
        {
            get { return _kontoinhaber; }
            set
            {
                if (value == _kontoinhaber) return;
                _kontoinhaber = value;
                OnPropertyChanged("Kontoinhaber");
            }
        }

        public int Onlinebanking
        {
            get { return _onlinebanking; }
            set
            {
                if (value == _onlinebanking) return;
                _onlinebanking = value;
                OnPropertyChanged("Onlinebanking");
            }
        }

        public string Benutzerkennung
        {
            get { return _benutzerkennung; }
            set
            {
                if (value == _benutzerkennung) return;
                _benutzerkennung = value;
                OnPropertyChanged("Benutzerkennung");
            }
        }

        public string ParentId
        {
            get { return _parentId; }
            set
            {
                if (value == _parentId) return;
                _parentId = value;
                OnPropertyChanged("ParentId");
            }
        }

        public bool Virtual
        {
            get { return _virtual; }
            set
            {
                if (value == _virtual) return;
                _virtual = value;
                OnPropertyChanged("Virtual");
            }
        }

        public double Saldo
        {
            get { return _saldo; }
            set
            {
                // Equals is used for the double comparison, so a NaN value set twice is treated as
                // unchanged.
                if (value.Equals(_saldo)) return;
                _saldo = value;
                OnPropertyChanged("Saldo");
            }
        }

        public string GläubigerId
        {
            get { return _gläubigerId; }
            set
            {
                if (value == _gläubigerId) return;
                _gläubigerId = value;
                OnPropertyChanged("GläubigerId");
            }
        }

        public bool Sammelimport
        {
            get { return _sammelimport; }
            set
            {
                if (value == _sammelimport) return;
                _sammelimport = value;
                OnPropertyChanged("Sammelimport");
            }
        }

        public bool IstVerwalterBankkonto
        {
            get { return _istVerwalterBankkonto; }
            set
            {
                if (value == _istVerwalterBankkonto) return;
                _istVerwalterBankkonto = value;
                OnPropertyChanged("IstVerwalterBankkonto");
            }
        }

        /// <summary>
        /// der Kontostand mit Währungszeichen
        /// </summary>
        public string SaldoString => Saldo.ToString("C");

        /// <summary>
        /// der Text, wie er in Kontoauszügen angezeigt wird
        /// </summary>
        public string ReportText => Institut + ", Iban " + Iban + ", Bic " + Bic;

        /// <summary>
        /// der Text, wie er in der Bankauswahlbox angezeigt wird 
        /// </summary>
        public string DisplayText
        {
            // A virtual account shows only its Kontonummer. Every other account shows bank,
            // account number, BIC and IBAN. Both end with the balance, for example " (Saldo: "
            // followed by the formatted balance and ")".
            get
            {
                var rückgabe = string.Empty;
                if (Virtual)
                {
                    rückgabe = rückgabe + Kontonummer;
                }
                else
                {
                    rückgabe = rückgabe + Institut + ", Kto " + Kontonummer + ", Bic " + Bic + ", Iban " + Iban;
                }
                rückgabe = rückgabe + " (Saldo: " + SaldoString + ")";
                return rückgabe;
            }
        }

        public string Blz
        {
            get { return _blz; }
            set
            {
                if (value == _blz) return;
                _blz = value;
                OnPropertyChanged("Blz");
            }
        }

        public string Kontonummer
        {
            get { return _kontonummer; }
            set
            {
                if (value == _kontonummer) return;
                _kontonummer = value;
                OnPropertyChanged("Kontonummer");
            }
        }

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
                // A new IBAN may lead to a different computed BIC, so the cache is cleared.
                _bicBerechnet = null;
                OnPropertyChanged("Iban");
            }
        }

        public string Institut
        {
            get { return _institut; }
            set
            {
                if (value == _institut) return;
                _institut = value;
                OnPropertyChanged("Institut");
            }
        }

        /// <summary>
        /// Gibt an, ob die Iban des kontos gültig ist
        /// </summary>
        private bool IsIbanValid
        {
            get
            {
                // Null or whitespace counts as invalid. Otherwise spaces are removed before
                // BlzInfo.IsValidIBAN checks the IBAN.
                if (string.IsNullOrWhiteSpace(Iban)) return false;
                return BlzInfo.IsValidIBAN(Iban.Replace(" ", "").Trim());
            }
        }

        /// <summary>
        /// liefert eine berechnete Bic
        /// kann null sein
        /// </summary>
        public string BicBerechnet
        {
            get
            {
                // An explicitly stored BIC always wins over a computed one.
                if (!String.IsNullOrEmpty(Bic))
                {
                    return Bic;
                }
                else
                {
                    // A lookup is attempted only when the trimmed IBAN is longer than 9
                    // characters. Because a null result is not cached, a failed lookup is repeated
                    // on the next read.
                    if (_bicBerechnet == null && Iban != null && Iban.Trim().Length > 9)
                    {
                        bool isValid = false;
                        var d = new BlzInfo();
                        // The validity flag filled by FindBIC is not used further.
                        _bicBerechnet = d.FindBIC(Iban, ref isValid);
                    }
                    return _bicBerechnet;
                }
            }

        }

        /// <summary>
        /// Gibt an, ob das Bankkonto als SEPA-Fähig zu betrachten ist
        /// oder nicht
        /// </summary>
        public bool IstSepaFähig
        {
            get
            {
                // SEPA capability depends only on a valid IBAN. Bic is not checked.
                return IsIbanValid;
            }
        }
        
        /// <summary>
        /// Lists and combo boxes that call ToString show DisplayText.
        /// </summary>
        public override string ToString()
        {
            return DisplayText;
        }
    }
}
