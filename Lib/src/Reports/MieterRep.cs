/*
 * Wraps a tenant and its address as a read-only, serializable view whose flat properties reports
 * bind to. Address text falls back to empty strings, and a vacancy replaces the salutation and the
 * full name with "Leerstand". The payment kind is fixed at construction and decides
 * IstLastschrift. Marked [Serializable], so BinaryFormatter, as used by BaseAbrechnungTask's
 * cache, writes the wrapped tenant and address fields along with it.
 */
using System;
using Lib.Annotations;
using Lib.Model;
using Adresse = Lib.Model.Adresse;

namespace Lib.Reports
{
    // ReSharper disable once InconsistentNaming
    [Serializable]
    public class MieterRep
    {
        /// <summary>
        /// Every tenant-based property reads through this field when accessed; nothing is computed
        /// ahead of time.
        /// </summary>
        [NotNull]
        private readonly Mieter _mieter;
        [NotNull]
        private readonly Lib.Model.Adresse _adresse;

        /// <summary>
        /// A missing address becomes an empty one and a null payment kind becomes an empty string.
        /// </summary>
        public MieterRep([NotNull] Mieter mieter, string? zahlungsart)
        {
            _mieter = mieter;
            // VollName checks the tenant's own Adresse, not this substitute, so a tenant without
            // an address gets "" there rather than " " from two empty name parts.
            _adresse = mieter.Adresse ?? new Lib.Model.Adresse();
            // After this, Zahlungsart is never null. A null argument gives "", so IstLastschrift
            // is false.
            Zahlungsart = zahlungsart ?? "";
        }

        public string AnredeReport
        {
            get
            {
                // For a vacancy the salutation reads "Leerstand" in place of the address
                // salutation.
                if (_mieter.Leerstand)
                    return "Leerstand";
                return _adresse.AnredeFrei;
            }
        }

        public string Bezeichnung
        {
            get { return _mieter.Bezeichnung; }
        }

        public string BezeichnungFürBank
        {
            get { return _adresse.BezeichnungFürBank; }
        }

        public DateTime? Bis
        {
            get { return _mieter.Bis; }
        }

        /// <summary>
        /// Unlike AnredeReport, the letter salutation does not check for a vacancy and always comes
        /// from the address.
        /// </summary>
        public string BriefanredeReport
        {
            get { return _adresse.BriefanredeFrei; }
        }

        public string Email1
        {
            get { return _adresse.Email1 ?? ""; }
        }

        public int Id
        {
            get { return _mieter.Id; }
        }

        public bool Leerstand
        {
            get { return _mieter.Leerstand; }
        }

        public string Mobil1
        {
            get { return _adresse.Mobil1 ?? ""; }
        }

        public string Nachname
        {
            get { return _adresse.Nachname ?? ""; }
        }

        public string Ort1
        {
            get { return _adresse.Ort1 ?? ""; }
        }

        public string Land1
        {
            get { return _adresse.Land1 ?? ""; }
        }

        public string Plz1
        {
            get { return _adresse.Plz1 ?? ""; }
        }

        public string Strasse1
        {
            get { return _adresse.Strasse1 ?? ""; }
        }

        public string Telefon1
        {
            get { return _adresse.Telefon1 ?? ""; }
        }

        public bool Umsatzsteuer
        {
            get { return _mieter.Umsatzsteuer; }
        }

        public DateTime Von
        {
            get { return _mieter.Von; }
        }

        public string Vorname
        {
            get { return _adresse.Vorname ?? ""; }
        }

        public string VollName
        {
            get
            {
                // Vacancy comes first, then a missing address gives an empty string; the company
                // name beats the person's name, and the name is not trimmed, unlike the owner's.
                if (_mieter.Leerstand)
                    return "Leerstand";
                if (_mieter.Adresse is null)
                    return "";
                // Here Vorname and Nachname already read the real address. For example, first name
                // "Anna" with no last name gives "Anna " with a trailing blank.
                return !string.IsNullOrEmpty(_mieter.Adresse.Firma) ? _mieter.Adresse.Firma : Vorname + " " + Nachname;
            }
        }

        public string Zahlungsart { get; }

        public bool IstLastschrift
        {
            // Direct debit is recognised by this exact, case-sensitive text.
            get { return Zahlungsart == "Lastschrift"; }
        }

        public string Zahlungsweise
        {
            // The text is whatever ToString returns for the tenant's payment interval value.
            get { return _mieter.Zahlungsweise.ToString(); }
        }

        public string Nummer
        {
            get { return _mieter.Nummer; }
        }

        public int Zahlungsmonat
        {
            get { return _mieter.Zahlungsmonat; }
        }

        public int Zahlungstag
        {
            get { return _mieter.Zahlungstag; }
        }

        public bool Mahnwesen
        {
            get { return _mieter.Mahnwesen; }
        }

        /// <summary>
        /// Passed through unchanged. Null stays null, so report code must handle a missing value.
        /// </summary>
        public double? Umlageausfallwagnis
        {
            get { return _mieter.Umlageausfallwagnis; }
        }
    }
}
