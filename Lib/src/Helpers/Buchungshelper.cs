/*
 * Checks an entered total amount against the booked amount and returns a German error message, or
 * null when the pair fits.
 */
using System;

namespace Lib.Helpers
{
    public static class Buchungshelper
    {
        public static string GetFehlermeldungGesamt(double? pGesamt, double betrag)
        {
            if (!pGesamt.HasValue)
            {
                return "Der Gesamtbetrag darf nicht leer sein!";
            }

            var gesamt = (double)pGesamt;

            // Zero counts as positive here, so gesamt 0 with betrag -5 fails as a sign mismatch.
            if (gesamt >= 0 && betrag < 0 || gesamt < 0 && betrag >= 0)
            {
                return "Der eingegebene Gesamtbetrag hat ein anderes Vorzeichen" +
                    " als der Buchungsbetrag!";
            }

            // The total must reach at least the booked amount in its own direction: betrag 100
            // needs gesamt of 100 or more, and betrag -50 rejects gesamt -30 because -30 is
            // greater than -50.
            if (betrag > 0)
            {
                if (gesamt < betrag)
                {
                    return string.Format("Der Gesamtbetrag {0:C} ist kleiner als verbuchte Betrag {1:C}{2}Er muss aber mindestens genauso groß sein.", gesamt, betrag, Environment.NewLine);
                }
            }
            else if (betrag < 0)
            {
                if (gesamt > betrag)
                {
                    return string.Format("Der Gesamtbetrag {0:C} ist größer als verbuchte Betrag {1:C}{2}Er darf aber höchstens genauso klein sein.", gesamt, betrag, Environment.NewLine);
                }
            }
            else return null;

            return null;

        }
    }
}
