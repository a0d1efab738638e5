/*
 * Models one line of a bank statement and gives it a traffic-light state from its booking flag and
 * its list of candidate booking rules. Gebucht and Buchungsregeln both re-notify the three colour
 * properties, which are derived on each read. BusinessCode is mapped to income or expense.
 * BuchungPasst decides whether an existing booking already matches this line by dates and absolute
 * amount.
 */
using System;
using System.Collections.Generic;
using Lib.Enums;
using Lib.ViewModels;

namespace Lib.Model
{
    public class KontoauszugPosition : EditableViewModel
    {
        #region Member
        private DateTime _buchungsdatum;
        private DateTime _zahlungsdatum;
        private string _bic;
        private string _iban;
        private string _inhaber;
        private double _betrag;
        private string _verwendungszweck;
        private bool _gebucht;
        private int _businessCode;
        private string _businessText;
        /// <summary>
        /// May be null; BuchungsregelnCount treats null as an empty list.
        /// </summary>
        private List<Buchungsregel> _buchungsregeln;
        #endregion

        #region Properties
        public int KontoauszugId { get; set; }

        public DateTime Buchungsdatum
        {
            get { return _buchungsdatum; }
            set
            {
                if (value.Equals(_buchungsdatum)) return;
                _buchungsdatum = value;
                OnPropertyChanged("Buchungsdatum");
            }
        }

        public DateTime Zahlungsdatum
        {
            get { return _zahlungsdatum; }
            set
            {
                if (value.Equals(_zahlungsdatum)) return;
                _zahlungsdatum = value;
                OnPropertyChanged("Zahlungsdatum");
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
                OnPropertyChanged("Iban");
            }
        }

        public string Inhaber
        {
            get { return _inhaber; }
            set
            {
                if (value == _inhaber) return;
                _inhaber = value;
                OnPropertyChanged("Inhaber");
            }
        }

        public double Betrag
        {
            get { return _betrag; }
            set
            {
                if (value.Equals(_betrag)) return;
                _betrag = value;
                OnPropertyChanged("Betrag");
            }
        }

        public string Verwendungszweck
        {
            get { return _verwendungszweck; }
            set
            {
                if (value == _verwendungszweck) return;
                _verwendungszweck = value;
                OnPropertyChanged("Verwendungszweck");
            }
        }

        public bool Gebucht
        {
            get { return _gebucht; }
            set
            {
                if (value == _gebucht) return;
                _gebucht = value;
                // The colour flags depend on Gebucht, so they are re-notified here; removing these
                // calls would leave bound colours stale after booking.
                OnPropertyChanged("Gebucht");
                OnPropertyChanged("IstRed");
                OnPropertyChanged("IstGelb");
                OnPropertyChanged("IstGrün");
            }
        }

        public int BusinessCode
        {
            get { return _businessCode; }
            set
            {
                if (value == _businessCode) return;
                _businessCode = value;
                OnPropertyChanged("BusinessCode");
            }
        }

        public string BusinessText
        {
            get { return _businessText; }
            set
            {
                if (value == _businessText) return;
                _businessText = value;
                OnPropertyChanged("BusinessText");
            }
        }

        public List<Buchungsregel> Buchungsregeln
        {
            get { return _buchungsregeln; }
            set
            {
                // No equality check: every assignment notifies, even with the same list. EditState
                // is saved before the assignment and written back afterwards, so replacing the
                // rule list leaves the edit state as it was. The Buchungsregeln name itself is
                // never notified, only the count and the colours.
                var editState = EditState;
                _buchungsregeln = value;
                OnPropertyChanged("BuchungsregelnCount");
                OnPropertyChanged("IstRed");
                OnPropertyChanged("IstGelb");
                OnPropertyChanged("IstGrün");
                EditState = editState;
            }
        }

        public int BuchungsregelnCount => _buchungsregeln?.Count ?? 0;

        /// <summary>
        /// When not booked, exactly one colour is true: 0 rules gives red, 1 gives green and 2 or
        /// more gives yellow. Once Gebucht is true, all three are false.
        /// </summary>
        public bool IstRed => !_gebucht && BuchungsregelnCount == 0;
        public bool IstGrün => !_gebucht && BuchungsregelnCount == 1;
        public bool IstGelb => !_gebucht && BuchungsregelnCount > 1;

        #endregion

        #region Extended
        /// <summary>
        /// Returns the instance itself as a property.
        /// </summary>
        public KontoauszugPosition This => this;
        public Buchungstyp Buchungstyp
        {
            get
            {
                // Only the thirteen codes listed map to Einnahme; any other value, including the
                // default 0, falls through to Ausgabe.
                switch (BusinessCode)
                {
                    case 51:
                    case 52:
                    case 53:
                    case 71:
                    case 88:
                    case 152:
                    case 166:
                    case 192:
                    case 196:
                    case 814:
                    case 815:
                    case 816:
                    case 817:
                        return Buchungstyp.Einnahme;
                }
                return Buchungstyp.Ausgabe;
            }
        }

        public bool BuchungPasst(Buchung buchung)
        {
            // A null buchung throws here. Both date checks compare full DateTime values, so a
            // differing time of day rejects the match. Erfassungsdatum is compared with this
            // line's Zahlungsdatum.
            if (buchung.IstForderung) return false;
            if (buchung.Buchungsdatum != Buchungsdatum) return false;
            if (buchung.Erfassungsdatum != Zahlungsdatum) return false;
            // Signs are ignored and a gap of up to 0.01 is allowed: a booking of −50.00 against a
            // line of 50.005 gives |50.00 − 50.005| = 0.005 and matches, while 50.02 would not.
            if (Math.Abs(Math.Abs(buchung.Betrag)-Math.Abs(Betrag)) > 0.01) return false;
            return true;
        }
        #endregion
    }
}
