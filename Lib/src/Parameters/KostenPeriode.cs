/*
 * Gathers one period's allocation-account totals with its two keys K1 and K2, and derives combined
 * amounts, the distributed fraction and a joint key label from them.
 */
using System;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Parameters
{
    public class KostenPeriode
    {
        public KostenPeriode()
        {
            PeriodeMwstMax = new Mwst();
        }

        public double SummeGesamtUmlagekonto { get; set; }

        public double SummeUmlagekonto { get; set; }

        [NotNull]
        public Mwst PeriodeMwstMax { get; set; }

        public double MwstProzentUmlagekonto { get; set; }

        /// <summary>
        /// K1 and K2 are not set by the constructor, so both must be assigned before Empty, the
        /// sums or GetSchlüsselBezeichnung are read.
        /// </summary>
        [NotNull]
        public KostenUmlageschlüssel K1 { get; set; }

        [NotNull]
        public KostenUmlageschlüssel K2 { get; set; }

        public bool Empty
        {
            get
            {
                // The period counts as empty only when both keys have nothing to distribute and
                // the account total is exactly zero.
                if (K1.Empty && K2.Empty)
                {
                    return SummeGesamtUmlagekonto.Equals(0);
                }

                return false;
            }
        }


        public double SummeZuVerteilen => K1.BetragZuVerteilen + K2.BetragZuVerteilen;

        public double SummeVerteilt => K1.BetragVerteilt + K2.BetragVerteilt;

        public double Verteilungsprozent
        {
            get
            {
                if (SummeZuVerteilen.Equals(0))
                {
                    return 0;
                }

                // A fraction, not a percentage: 75 distributed of 100 gives 0.75; with nothing to
                // distribute the result is 0 instead of a division by zero.
                return SummeVerteilt / SummeZuVerteilen;
            }
        }

        public string GetSchlüsselBezeichnung()
        {
            var retVal = string.Empty;

            // K2's label is appended only after a K1 label, e.g. "A, B"; with no K1 label the
            // result is empty even if K2 has one.
            if (!string.IsNullOrEmpty(K1.UmlageschlüsselBezeichnung))
            {
                retVal = K1.UmlageschlüsselBezeichnung;

                if (!string.IsNullOrEmpty(K2.UmlageschlüsselBezeichnung))
                {
                    retVal = retVal + ", " + K2.UmlageschlüsselBezeichnung;
                }
            }
            return retVal;
        }
    }
}
