/*
 * Presents one owner and the owner's address to reports, reading values from the wrapped model on
 * each access. A missing address is replaced by an empty Adresse at construction, so address
 * properties never dereference null, and most string properties turn null into an empty string.
 * Two derived values build on those properties: VollName for display and Kopf as a multi-line
 * address block.
 */
using System;
using System.Text;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Reports
{
    [Serializable]
    public class EigentümerRep
    {
        [NotNull]
        private readonly Eigentümer _eigentümer;
        [NotNull]
        private readonly Lib.Model.Adresse _adresse;

        public EigentümerRep([NotNull] Eigentümer eigentümer, string? zahlungsart)
        {
            _eigentümer = eigentümer;
            _adresse = eigentümer.Adresse ?? new Lib.Model.Adresse();
            // Fixed at construction rather than read from the owner model; a null argument stays
            // null.
            Zahlungsart = zahlungsart;
        }

        /// <summary>
        /// Unlike most address properties, this one and BezeichnungFürBank pass null through
        /// unchanged.
        /// </summary>
        public string AnredeReport
        {
            get { return _adresse.AnredeFrei; }
        }

        public int Id
        {
            get { return _eigentümer.Id; }
        }

        public string BezeichnungFürBank
        {
            get { return _adresse.BezeichnungFürBank; }
        }

        public string BezeichnungOhneDatum
        {
            get { return _eigentümer.BezeichnungOhneDatum; }
        }

        public DateTime? Bis
        {
            get { return _eigentümer.Bis; }
        }

        public string Email1
        {
            get { return _adresse.Email1 ?? ""; }
        }

        public string Firma
        {
            get { return _adresse.Firma ?? ""; }
        }

        public string Mobil1
        {
            get { return _adresse.Mobil1 ?? ""; }
        }

        public string Nachname
        {
            get { return _adresse.Nachname ?? ""; }
        }

        public bool MieterBeruecksichtigen
        {
            get { return _eigentümer.MieterBerücksichtigen; }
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

        public string VollName
        {
            get
            {
                // The company name wins when set; otherwise first and last name, trimmed so an
                // empty first name leaves no leading space.
                return !string.IsNullOrEmpty(Firma)
                    ? Firma
                    : (Vorname + " " + Nachname).Trim();
            }
        }

        public string Vorname
        {
            get { return _adresse.Vorname ?? ""; }
        }

        public DateTime? Von
        {
            get { return _eigentümer.Von; }
        }

        public bool Umsatzsteuer
        {
            get { return _eigentümer.Umsatzsteuer; }
        }

        public string Zahlungsart { get; }

        public string Zahlungsweise
        {
            get { return _eigentümer.Zahlungsweise.ToString(); }
        }

        public string Kopf
        {
            get { return GetKopf(); }
        }

        /// <summary>
        /// Builds one line per part, each ending in a line break: salutation, street only when set,
        /// postcode and town always, country only when set. With postcode and town both empty the
        /// third line is a single space.
        /// </summary>
        private string GetKopf()
        {
            var sb = new StringBuilder();
            sb.AppendLine(AnredeReport);
            if(!string.IsNullOrEmpty(Strasse1)) 
                sb.AppendLine(Strasse1);
            sb.AppendLine(Plz1 + " " + Ort1);
            if (!string.IsNullOrEmpty(Land1))
                sb.AppendLine(Land1);
            return sb.ToString();
        }

        public string Nummer
        {
            get { return _eigentümer.Nummer; }
        }

        public int Zahlungsmonat
        {
            get { return _eigentümer.Zahlungsmonat; }
        }
        public int Zahlungstag
        {
            get { return _eigentümer.Zahlungstag; }
        }
        public bool Mahnwesen
        {
            get { return _eigentümer.Mahnwesen; }
        }
    }
}
