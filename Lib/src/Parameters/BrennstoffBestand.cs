/*
 * Describes a fuel stock with quantity, amount and date, and derives its unit price.
 */
using System;

namespace Lib.Parameters
{
    public class BrennstoffBestand
    {
        /// <summary>
        /// ist dieser Bestand aus einem Bestand aus Anfangsbuchung entstanden
        /// </summary>
        public bool AusAnfangsBuchung { get; set; }

        public double Menge { get; set; }

        public double Betrag { get; set; }

        public DateTime Datum { get; set; }

        public double Preis
        {
            get
            {
                // A Menge of zero, below zero or NaN fails this test and gives price 0 instead of
                // a division; otherwise e.g. 500 / 1000 = 0.5.
                if (!(Menge > 0))
                {
                    return 0;
                }

                return Betrag/Menge;
            }
        }
    }
}
