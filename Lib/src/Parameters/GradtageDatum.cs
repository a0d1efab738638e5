/*
 * Immutable, serializable pair of a date and its degree-day value.
 */
using System;

namespace Lib.Parameters
{
    [Serializable]
    public class GradtageDatum
    {
        public GradtageDatum(DateTime datum, double gradtage)
        {
            Datum = datum;
            Gradtage = gradtage;
        }

        public DateTime Datum { get; }

        public double Gradtage { get; }
    }
}
