/*
 * Wraps a Lib.Model.Bankkonto for reports so that no property returns null: a null account is
 * replaced by an empty model and each null string reads as an empty string.
 */
using System;
using Bankkontoart = Lib.Model.Bankkonto;

namespace Lib.Reports
{
    [Serializable]
    public class Bankkonto
    {
        private readonly Bankkontoart _bankkonto;

        public Bankkonto(Bankkontoart? bankkonto)
        {
            _bankkonto = bankkonto ?? new Bankkontoart();
        }

        public string Bic
        {
            get { return _bankkonto.Bic ?? ""; }
        }

        public string Institut
        {
            get { return _bankkonto.Institut ?? ""; }
        }

        public string Iban
        {
            get { return _bankkonto.Iban ?? ""; }
        }

        public string IbanAnzeige
        {
            get { return _bankkonto.IbanAnzeige ?? ""; }
        }

        public string Kontoinhaber
        {
            get { return _bankkonto.Kontoinhaber ?? ""; }
        }

        public bool IstOk
        {
            // True only when the stored IBAN is non-empty; BIC, institute and holder are not
            // checked.
            get { return !string.IsNullOrEmpty(_bankkonto.Iban); }
        }
    }
}
