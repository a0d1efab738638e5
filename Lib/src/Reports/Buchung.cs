/*
 * Presents one Lib.Model.Buchung to reports, passing most values through and deriving two: an
 * account key built from the tenant or owner id and a German label for the kind of booking. Enum
 * values are exposed as int, and a missing HndValue reads as 0.
 */
using System;
using Lib.Enums;
using Buchungsart = Lib.Model.Buchung;

namespace Lib.Reports
{
    [Serializable]
    public class Buchung
    {
        private readonly Buchungsart _buchung;

        public Buchung(Buchungsart buchung)
        {
            _buchung = buchung;
        }

        public int Id
        {
            get { return _buchung.Id; }
        }

        public string KontoId
        {
            get { return GetKontoId(); }
        }

        public int? MieterId
        {
            get { return _buchung.MieterId; }
        }

        public int? EigentümerId
        {
            get { return _buchung.EigentümerId; }
        }

        public string Beleg
        {
            get { return _buchung.Beleg; }
        }

        public double Betrag
        {
            get { return _buchung.Betrag; }
        }

        public DateTime Buchungsdatum
        {
            get { return _buchung.Buchungsdatum; }
        }

        public string Buchungstext
        {
            get { return _buchung.Buchungstext; }
        }

        /// <summary>
        /// Cast to int so report consumers receive the numeric enum value rather than the enum
        /// type.
        /// </summary>
        public int Buchungstyp
        {
            get { return (int) _buchung.Buchungstyp; }
        }

        public bool IstForderung
        {
            get { return _buchung.IstForderung; }
        }

        public bool IstZahlung
        {
            get { return _buchung.IstZahlung; }
        }

        public DateTime Erfassungsdatum
        {
            get { return _buchung.Erfassungsdatum; }
        }

        public int Einnahmeart
        {
            get { return (int) _buchung.Einnahmeart; }
        }

        public double Menge
        {
            get { return _buchung.Menge; }
        }

        public int HndType
        {
            get { return _buchung.HndType; }
        }

        public double HndValue
        {
            get { return _buchung.HndValue.GetValueOrDefault(); }
        }

        public int? GebäudekontoId
        {
            get { return _buchung.GebäudekontoId; }
        }

        /// <summary>
        /// The tenant wins over the owner: MieterId 12 gives "M12" even when an owner id is also
        /// set; owner id 5 alone gives "E5"; neither gives an empty string.
        /// </summary>
        private string GetKontoId()
        {
            if (_buchung.MieterId.HasValue)
                return $"M{_buchung.MieterId}";
            if (_buchung.EigentümerId.HasValue)
                return $"E{_buchung.EigentümerId}";
            return "";
        }

        public string Bezeichnung
        {
            get { return GetBezeichnung(); }
        }

        /// <summary>
        /// Expenses are checked first, so an Ausgabe is labelled "Ausgabe" whatever its
        /// Einnahmeart. A Zahlung of -50 becomes "Rückzahlung", while 0 or 80 become "Nachzahlung";
        /// any other Einnahmeart uses its enum member name.
        /// </summary>
        private string GetBezeichnung()
        {
            if (_buchung.Buchungstyp == Lib.Enums.Buchungstyp.Ausgabe)
                return "Ausgabe";
            if (_buchung.Einnahmeart == EinnahmeArt.Zahlung)
                return _buchung.Betrag < 0 ? "Rückzahlung" : "Nachzahlung";
            return _buchung.Einnahmeart.ToString();
        }
    }
}
