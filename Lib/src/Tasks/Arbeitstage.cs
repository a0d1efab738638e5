using System;

namespace Lib.Tasks
{
    public static class Arbeitstage
    {
        public static int DifferenzInKalendertagen(DateTime von, DateTime bis)
        {
            // TimeSpan.Days drops the partial day, so 1.5 days gives 1. The result is negative
            // when bis lies before von.
            TimeSpan ergebnis = bis - von;
            return ergebnis.Days;
        }
        /// <summary>
        /// Counts the working days after von, up to and including bis. Friday to the next Monday
        /// with no holiday gives 1, and equal dates give 0.
        /// </summary>
        public static int Differenz(DateTime von, DateTime bis)
        {
            if (von > bis) {
                throw new ApplicationException("Von darf nicht größer als Bis sein!");
            }

            DateTime datum = von;
            int result = 0;
            while (datum < bis) {
                datum = datum.AddDays(1);
                if (IstArbeitstag(datum)) {
                    result++;
                }
            }

            return result;
        }
        /// <summary>
        /// Berechnet den Tag der um die übergebenen Arbeitstage plus des übergebenen Datums vorhanden ist.
        /// </summary>
        /// <param name="datum">Datum zur Berechnung</param>
        /// <param name="arbeitstage">davon einzuhaltende Arbeitstage</param>
        public static DateTime AddArbeitstage(DateTime datum, int arbeitstage)
        {
            // The start day is never counted, so Friday plus 1 gives Monday when no holiday lies
            // between. Zero or negative arbeitstage return datum unchanged.
            DateTime result = datum;
            int einzuhalten = arbeitstage;
            while (einzuhalten > 0)
            {
                result = result.AddDays(1);
                if (IstArbeitstag(result))
                {
                    einzuhalten--;
                }
            }

            return result;
        }

        /// <summary>
        /// Berechnet den Vortag der um die übergebenen Arbeitstage vor dem übergebenen Datum vorhanden ist.
        /// </summary>
        /// <param name="datum">Datum zur Berechnung</param>
        /// <param name="arbeitstage">abzuziehende einzuhaltende Arbeitstage</param>
        public static DateTime MinusArbeitstage(DateTime datum, int arbeitstage)
        {
            if (arbeitstage == 0) {
                return datum;
            }

            // Walks backwards without counting the start day, so Monday minus 1 gives the Friday
            // before when that Friday is no holiday.
            DateTime result = datum;
            int einzuhalten = arbeitstage;
            while (einzuhalten > 0) {
                result = result.AddDays(-1);
                if (IstArbeitstag(result)) {
                    einzuhalten--;
                }
            }

            return result;
        }

        /// <summary>
        /// Rechnet zum übergebenen Datum die Banktage dazu und überspringt dabei die Feiertage und Wochenende
        /// Also z.B. Donnerstag + 2 Banktage = Montag
        /// </summary>
        public static DateTime GetFirstValidBankDatum(DateTime einreichungsdatum, int banktage)
        {
            // The submission day counts as the first bank day when it is a working day, and the
            // loop always moves on at least one day. Saturday with 2 counts Monday and Tuesday and
            // returns Wednesday.
            int einzuhalten = 0;
            DateTime result = einreichungsdatum;
            if (IstArbeitstag(result))
            {
                einzuhalten++;
            }

            do
            {
                result = result.AddDays(1);
                if (IstArbeitstag(result))
                {
                    einzuhalten++;
                }

            } while (einzuhalten <= banktage);

            return result;
        }
        public static DateTime ErsteArbeitstagAbDem(DateTime date)
        {
            if (IstArbeitstag(date))
            {
                return date;
            }

            // With these holidays at most four days in a row are non-working, for example Good
            // Friday to Easter Monday. Nine days ahead therefore always reach a working day.
            for (int count = 1; count < 10; count++)
            {
                DateTime result = date.AddDays(count);
                if (IstArbeitstag(result))
                {
                    return result;
                }
            }

            return date;
        }
        /// <summary>
        /// Prüft ob das übergebene Datum ein Montag bis Freitag ist und kein Feiertag
        /// </summary>
        public static bool IstArbeitstag(DateTime datum)
        {
            // Only New Year, 1 May, 25 and 26 December, Good Friday and Easter Monday count as
            // holidays. No other holiday is checked.
            return (datum.DayOfWeek != DayOfWeek.Saturday) && (datum.DayOfWeek != DayOfWeek.Sunday)
                                                  && !IstFeiertag(datum);
        }

        /// <summary>
        /// Prüft ob der uebergebene Tag ein Feiertag ist
        /// </summary>
        public static bool IstFeiertag(DateTime value)
        {
            // Alles ausser Karfreitag und Ostermontag sind feststehend
            if (value.Day == 1 && value.Month == 1)
            {
                return true;
            }

            // Tag der Arbeit
            if (value.Day == 1 && value.Month == 5)
            {
                return true;
            }

            // Weihnachten
            if (value.Month == 12) {
                if (value.Day == 25 || value.Day == 26) {
                    return true;
                }
            }

            // Ab hier berechnete Feiertage
            DateTime ostersonntag = GetOsterSonntag(value.Year);

            // Karfreitag
            if (value == ostersonntag.AddDays(-2))
            {
                // The Easter-based dates are compared with ==, which includes the time of day, so
                // value must carry no time to match. The fixed holidays ignore the time.
                return true;
            }

            // Ostermontag
            if (value == ostersonntag.AddDays(1))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Berechnung des Ostersonntages
        /// </summary>
        public static DateTime GetOsterSonntag(int jahr)
        {
            // Gauss's Easter formula for the Gregorian calendar: s5 is the days from 21 March to
            // the Easter full moon, and s6 the days from there to the following Sunday. For 2024
            // this gives s1=10, s5=4, s6=5, and 1 March plus 30 days is 31 March.
            int s1 = jahr % 19;
            int s2 = jahr / 100;
            int s3 = ((8 * s2) + 13) / 25 - 2;
            int s4 = s2 - jahr / 400 - 2;
            int s5 = ((19 * (jahr % 19)) + (15 - s3 + s4) % 30) % 30;
            // After this step s5 is at most 28 and s6 at most 6, so Easter falls between 22 March
            // and 25 April.
            if (s5 == 28)
            {
                if (s1 > 10)
                {
                    s5 = 27;
                }
            }
            else if (s5 == 29)
            {
                s5 = 28;
            }

            int s6 = (s4 + (6 * s5) + (2 * (jahr % 4)) + (4 * (jahr % 7)) + 6) % 7;
            DateTime result = new DateTime(jahr, 3, 1);
            result = result.AddDays(Convert.ToDouble(s5 + s6 + 21));

            return result;
        }
    }
}
