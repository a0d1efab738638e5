/*
 * Rounds to two decimals with halves away from zero, so 0.125 becomes 0.13. NaN becomes 0 instead
 * of staying NaN.
 */
using System;

namespace Lib.Extensions
{
    public static class DoubleExtension
    {
        public static Double Round(this Double value)
        {
            if (Double.IsNaN(value))
            {
                return 0;
            }

            return Math.Round(value, 2, MidpointRounding.AwayFromZero);
        }
    }
}
