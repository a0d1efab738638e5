/*
 * Exposes a mail-merge view of a model tenant contract for WordHelper's CSV export. Dates, number
 * and payment schedule are read from the wrapped model on each access. The payment method text and
 * the person count with its start date are copied once in the constructor.
 */
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Reports.Serienbriefe.Mieters
{
    public class Mieter
    {
        [NotNull]
        private readonly Lib.Model.Mieter _mieter;

        public Mieter([NotNull] Lib.Model.Mieter mieter, WohnungszahlPeriode personenzahl, string zahlungsart)
        {
            _mieter = mieter;
            Zahlungsart = zahlungsart;
            Personenzahl = personenzahl.Anzahl;
            PersonenzahlVon = personenzahl.Periode.Von;
        }

        public System.DateTime Von
        {
            get { return _mieter.Von; }
        }

        public System.DateTime? Bis
        {
            get { return _mieter.BisNullable; }
        }

        public string Nummer
        {
            get { return _mieter.Nummer ?? ""; }
        }

        public string Zahlungsart { get; }

        public Zahlungsweise Zahlungsweise
        {
            get { return _mieter.Zahlungsweise; }
        }

        public int Zahlungsmonat
        {
            get { return _mieter.Zahlungsmonat; }
        }

        public int Zahlungstag
        {
            get { return _mieter.Zahlungstag; }
        }

        /// <summary>
        /// Because this is a double, WordHelper formats it with the default pattern #,##0.00, so 2
        /// persons appear as 2,00 under a German culture.
        /// </summary>
        public double Personenzahl { get; }
        public System.DateTime PersonenzahlVon { get; }
    }
}
