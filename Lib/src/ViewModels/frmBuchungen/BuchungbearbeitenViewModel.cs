/*
 * Edits the extra details of an expense booking (text, total amount, and a type and amount under §
 * 35a EStG) before they are copied onto the Buchung passed in. The constructor derives the window
 * title and button caption from the booking's EditState and loads the editable values.
 * BuchungFüllen then runs DatenOk and writes the values back to that same Buchung instance only if
 * DatenOk returns true. Validation errors surface as ApplicationException. A sign or size mismatch
 * between the § 35a amount and the booking amount is put to the user as a yes/no question.
 */
using System;
using Lib.Annotations;
using Lib.Helpers;
using Lib.Model;

namespace Lib.ViewModels.frmBuchungen
{
    public class BuchungbearbeitenViewModel : BaseViewModel
    {
        /// <summary>
        /// The booking being edited; it is the object that BuchungFüllen changes and returns, not a
        /// copy.
        /// </summary>
        [NotNull] private readonly Buchung _buchung;

        private int _hndType;

        private string _buchungstext;

        private double? _gesamtbetrag;

        private double? _hndValue;

        private bool _hndEnabled;

        private string _title;

        private string _aktionBezeichnung;

        private bool _hndMöglich;

        public BuchungbearbeitenViewModel([NotNull] Buchung buchung, bool hndMöglich)
        {
            _buchung = buchung;
            // A booking whose EditState is New gets the 'further details' title and the
            // 'Übernehmen' caption; every other state counts as editing and gets 'Speichern'.
            Title = _buchung.EditState == Enums.EditState.New ? "Weitere Angaben zur Ausgabenbuchung" : "Ausgabenbuchung bearbeiten";
            AktionBezeichnung = _buchung.EditState == Enums.EditState.New ? "Übernehmen" : "Speichern";
            HndMöglich = hndMöglich;

            Buchungstext = buchung.Buchungstext;
            // Setting HndType also derives HndEnabled. For a booking with type 0, both stay at
            // their defaults because the setter returns early on an unchanged value.
            HndType = buchung.HndType;
            HndValue = buchung.HndValue;
            Gesamtbetrag = buchung.Gesamtbetrag;
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (value == _title) return;
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public bool HndMöglich
        {
            get
            {
                return _hndMöglich;
            }
            set
            {
                if (value == _hndMöglich) return;
                _hndMöglich = value;
                OnPropertyChanged("HndMöglich");
            }
        }

        public string AktionBezeichnung
        {
            get
            {
                return _aktionBezeichnung;
            }
            set
            {
                if (value == _aktionBezeichnung) return;
                _aktionBezeichnung = value;
                OnPropertyChanged("AktionBezeichnung");
            }
        }

        public string Buchungstext
        {
            get
            {
                return _buchungstext;
            }
            set
            {
                if (value == _buchungstext) return;
                _buchungstext = value;
                OnPropertyChanged("Buchungstext");
            }
        }

        public int HndType
        {
            get
            {
                return _hndType;
            }
            set
            {
                if (value == _hndType) return;
                _hndType = value;
                OnPropertyChanged("HndType");
                // HndEnabled follows the type: any type above 0 enables the § 35a amount, and 0
                // disables it.
                HndEnabled = HndType > 0;
            }
        }

        public double? HndValue
        {
            get
            {
                return _hndValue;
            }
            set
            {
                if (Nullable.Equals(value, _hndValue)) return;
                _hndValue = value;
                OnPropertyChanged("HndValue");
            }
        }

        public bool HndEnabled
        {
            get
            {
                return _hndEnabled;
            }
            set
            {
                if (value == _hndEnabled) return;
                _hndEnabled = value;
                OnPropertyChanged("HndEnabled");
            }
        }

        public double? Gesamtbetrag
        {
            get
            {
                return _gesamtbetrag;
            }
            set
            {
                if (Equals(value, _gesamtbetrag)) return;
                _gesamtbetrag = value;
                OnPropertyChanged("Gesamtbetrag");
            }
        }

        /// <summary>
        /// Returns the same Buchung in every case that doesn't throw. When the user declines the
        /// confirmation in DatenOk, the booking comes back with its earlier values.
        /// </summary>
        public Buchung BuchungFüllen()
        {
            if (DatenOk())
            {
                _buchung.Buchungstext = Buchungstext;
                _buchung.HndType = HndType;
                // With type 0 the stored § 35a amount is forced to 0.0, whatever was typed.
                _buchung.HndValue = HndType == 0 ? 0.0 : HndValue;
                _buchung.Gesamtbetrag = Gesamtbetrag;
            }
            return _buchung;
        }

        /// <summary>
        /// Checks run only when a § 35a type is set. A missing or near-zero amount (below 0.001 in
        /// magnitude) throws, as does any message from Buchungshelper.GetFehlermeldungGesamt. The
        /// result is false only when the user answers the confirmation negatively.
        /// </summary>
        private bool DatenOk()
        {
            var result = true;
            if (HndType > 0)
            {
                if (HndValue == null || Math.Abs(HndValue.Value) < 0.001)
                {
                    throw new ApplicationException("Es wurde ein Typ nach § 35a EStG festgelegt, jedoch kein Betrag dafür erfasst. \r\nBitte setzen Sie den Typ auf '<Keine>' oder geben Sie einen Betrag ein.");
                }
                var meldung = Buchungshelper.GetFehlermeldungGesamt(Gesamtbetrag, _buchung.Betrag);
                if (meldung != null)
                {
                    throw new ApplicationException(meldung);
                }
                // Example: a booking amount of -100 with a § 35a amount of 40 has different signs,
                // and -150 exceeds 100 in magnitude, so both ask for confirmation; -60 passes
                // without a question.
                if (Math.Sign(HndValue.GetValueOrDefault()) != Math.Sign(_buchung.Betrag) || Math.Abs(HndValue.GetValueOrDefault()) > Math.Abs(_buchung.Betrag))
                {
                    var frage = $"Der eingegebene Betrag der haushaltsnahen Dienstleistung nach § 35a EStG{Environment.NewLine}" +
                                $"ist größer als der Buchungsbetrag oder hat nicht das gleiche Vorzeichen!{Environment.NewLine}" +
                                $"{Environment.NewLine}" +
                                $"Sind Sie sicher, dass Sie diese Buchung so speichern wollen?";
                    result = AntwortIstPositiv(frage, "Arbeitskosten-Betrag größer Buchungsbetrag");
                }
            }
            return result;
        }
    }
}
