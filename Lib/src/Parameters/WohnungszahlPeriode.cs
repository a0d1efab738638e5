/*
 * Counts dwellings over a period, giving dwelling-days and a degree-day total.
 */
using System;
using Lib.Helpers;

namespace Lib.Parameters
{
    [Serializable]
    public class WohnungszahlPeriode
    {
        public Periode? Periode { get; set; }

        public double Anzahl { get; set; }

        /// <summary>
        /// Without a period the sum is 0; otherwise days times count, e.g. 31 × 2 = 62.
        /// </summary>
        public double Summe => Periode != null ? Periode.Tage * Anzahl : 0;

        public double GetGradtageSumme()
        {
            return GradtageHelper.GetGradtage(Periode) * Anzahl;
        }
    }
}
