/*
 * Holds a dated quantity with its amount and total amount, orders entries by date alone, and makes
 * scaled copies for splitting a stock into shares.
 */
using System;

namespace Lib.Parameters
{
    public class Bestand : IComparable<Bestand>
    {
        public Bestand(DateTime datum, double menge, double betrag = 0.0, double gesamtBetrag = 0.0)
        {
            Datum = datum;
            Menge = menge;
            Betrag = betrag;
            GesamtBetrag = gesamtBetrag;
        }

        public Bestand()
        {
        }

        public DateTime Datum { get; set; }

        public double Menge { get; set; }

        public double Betrag { get; set; }

        public double GesamtBetrag { get; set; }

        /// <summary>
        /// Only Datum is compared, so two entries on the same day compare equal whatever their
        /// quantities.
        /// </summary>
        public int CompareTo(Bestand other)
        {
            return Datum.CompareTo(other.Datum);
        }

        /// <summary>
        /// Copies first, then multiplies all three values by the share, e.g. Menge 1000 with anteil
        /// 0.25 gives 250; this instance is left unchanged.
        /// </summary>
        public Bestand GetCopy(double anteil)
        {
            var retVal = GetCopy();

            retVal.Menge = retVal.Menge * anteil;
            retVal.Betrag = retVal.Betrag * anteil;
            retVal.GesamtBetrag = retVal.GesamtBetrag * anteil;

            return retVal;
        }

        public Bestand GetCopy()
        {
            return (Bestand)MemberwiseClone();
        }
    }
}
