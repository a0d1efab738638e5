/*
 * Validates a 30-character license number for a product flavour without any lookup. The checks run
 * in order and stop at the first failure: length, then a checksum character at position 24, then a
 * date built from digits spread through the string and compared with a date checksum at positions
 * 14 and 15. Last, the final character together with that date must match the flavour.
 */
using System;
using Lib.Annotations;

namespace Lib.Helpers
{
    public class LizenzHelper
    {
        public static bool IstLizensnummerOk(string lizenznummer,
                                             Flavour  flavour)
        {
            if (string.IsNullOrEmpty(lizenznummer))
            {
                return false;
            }

            if (lizenznummer.Length != 30)
            {
                return false;
            }

            if (!IstPrüfZahlOk(lizenznummer))
            {
                return false;
            }

            DateTime datum = GetDatum(lizenznummer);
            if (!DatumIstOk(datum, lizenznummer))
            {
                return false;
            }

            // The last character selects the edition and is checked together with the decoded
            // date.
            if (!FlavourIstOk(flavour, lizenznummer[29].ToString(), datum))
            {
                return false;
            }

            return true;
        }

        private static bool FlavourIstOk(Flavour flavour, string flavourChar, DateTime datum)
        {
            // Each flavour accepts only specific pairs of last character and date. Within the
            // QuickImmo family, the when guards exclude some letters for particular editions, and
            // unknown flavours fail.
            switch (flavour)
            {
                case Flavour.Lxhv:
                    return flavourChar == "Y" && datum == new DateTime(2009, 12, 14);
                case Flavour.LxhvPlus:
                    return flavourChar == "Q" && datum == new DateTime(2020, 11, 20);
                case Flavour.QuickImmoDemo:
                case Flavour.QuickImmoStart:
                case Flavour.QuickImmo:
                case Flavour.QuickImmoPlus:
                    switch (flavourChar)
                    {
                        case "W" when flavour != Flavour.QuickImmoPlus:
                            return datum == new DateTime(2055, 9, 11);
                        case "G":
                            return datum == new DateTime(2043, 5, 15);
                        case "H" when flavour != Flavour.QuickImmoPlus && flavour != Flavour.QuickImmo:
                            return datum == new DateTime(2054, 1, 25);
                        default:
                            return false;
                    }
                default:
                    return false;
            }
        }

        private static bool DatumIstOk(DateTime datum, [NotNull] string lizenznummer)
        {
            // Day + month + year − 2000 must equal the two-digit number at positions 14 and 15
            // minus 1. Non-digits there throw a FormatException that is not caught here.
            int prüfsumme = GetDatumPrüfsumme(lizenznummer);

            int berechneteSumme = datum.Day + datum.Month + datum.Year - 2000;

            return prüfsumme == berechneteSumme;
        }

        private static int GetDatumPrüfsumme([NotNull] string lizenznummer)
        {
            return Convert.ToInt32(lizenznummer.Substring(14, 2)) - 1;
        }

        public static DateTime GetDatum([NotNull] string lizenznummer)
        {
            // On any parse or date-range failure, the error is logged and the default DateTime
            // (year 1) is returned, which then fails the date checksum.
            DateTime dt = new DateTime();

            try
            {
                // Day, month and two-digit year each take one digit from an earlier position and
                // one from near the end of the string; the year is read as 2000 plus those digits.
                string strTag   = lizenznummer.Substring(10, 1) + lizenznummer.Substring(25, 1);
                string strMonat = lizenznummer.Substring(1, 1) + lizenznummer.Substring(26, 1);
                string strJahr  = lizenznummer.Substring(28, 1) + lizenznummer.Substring(5, 1);

                int tag   = int.Parse(strTag);
                int monat = int.Parse(strMonat);
                int jahr  = int.Parse(strJahr) + 2000;

                dt = new DateTime(jahr, monat, tag);
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }

            return dt;
        }

        private static bool IstPrüfZahlOk([NotNull] string lizenznummer)
        {
            // Adds the character codes, not the digit values, of every character except position
            // 24. It then keeps the last decimal digit and compares it with the character at
            // position 24, e.g. a code sum of 1,523 requires "3" there.
            int sum = 0;
            for (int i = 0; i < 30; i++)
            {
                if (i == 24)
                {
                    continue;
                }

                sum += Convert.ToInt32(lizenznummer[i]);
            }

            sum %= 10;

            return sum.ToString("0").Equals(lizenznummer.Substring(24, 1));
        }
    }
}
