/*
 * Carries a tenant's heating, service-charge and total prepayments, gross and net, under a VAT set
 * fixed at construction.
 */
using System;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Parameters
{
    [Serializable]
    public class BuchungsperiodeMieter
    {
        public BuchungsperiodeMieter([NotNull] Mwst mwst)
        {
            Mwst = mwst;
        }

        [NotNull]
        public Mwst Mwst { get; }

        public double HkVorauszahlung { get; set; }

        public double HkVorauszahlungNetto { get; set; }

        public double NkVorauszahlung { get; set; }

        public double NkVorauszahlungNetto { get; set; }

        public double Vorauszahlung { get; set; }

        public double VorauszahlungNetto { get; set; }

        /// <summary>
        /// The tax share is gross minus net of the total only, e.g. 119 − 100 = 19; the heating and
        /// service-charge parts are not used here.
        /// </summary>
        public double MwstVorauszahlung => Vorauszahlung - VorauszahlungNetto;
    }
}
