/*
 * Exposes a mail-merge view of a model owner contract for WordHelper's CSV export. Dates, number
 * and payment schedule are read from the wrapped model on each access, while the payment method
 * text is supplied by the caller and kept as given.
 */
using Lib.Enums;
using Lib.Model;
using Lib.Parameters;
using Lib.Reports.Serienbriefe.Mieters;

namespace Lib.Reports.Serienbriefe.Eigentümers
{
    public class Eigentümer
    {
        [Lib.Annotations.NotNull]
        private readonly Lib.Model.Eigentümer _eigentümer;

        public Eigentümer([Lib.Annotations.NotNull] Lib.Model.Eigentümer eigentümer, string zahlungsart)
        {
            _eigentümer = eigentümer;
            Zahlungsart = zahlungsart;
        }

        public System.DateTime Von
        {
            get { return _eigentümer.Von; }
        }

        public System.DateTime? Bis
        {
            get { return _eigentümer.BisNullable; }
        }

        public string Nummer
        {
            // A missing number becomes an empty string instead of null.
            get { return _eigentümer.Nummer ?? ""; }
        }

        public string Zahlungsart { get; }

        public Zahlungsweise Zahlungsweise
        {
            get { return _eigentümer.Zahlungsweise; }
        }

        public int Zahlungsmonat
        {
            get { return _eigentümer.Zahlungsmonat; }
        }

        public int Zahlungstag
        {
            get { return _eigentümer.Zahlungstag; }
        }

    }
}
