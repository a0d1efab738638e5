/*
 * One dated consumption entry with booking date, VAT set id, coefficient, quantity and amounts,
 * tracking how much of the quantity is already distributed.
 */
using System;
using Lib.Model;

namespace Lib.Parameters
{
    [Serializable]
    public class VerbrauchTag
    {
        public DateTime Datum { get; set; }

        public DateTime Buchungsdatum { get; set; }

        public int MwstMaxId { get; set; }

        public double Koeffizient { get; set; }

        public double Menge { get; set; }

        public double MengeVerteilt { get; set; }

        /// <summary>
        /// Remaining quantity, e.g. Menge 10 with MengeVerteilt 4 leaves 6.
        /// </summary>
        public double MöglichMenge => Menge - MengeVerteilt;

        public double Betrag { get; set; }

        public double GesamtBetrag { get; set; }


        public override string ToString()
        {
            return $"{Datum:d}:{Menge}, {Betrag}€, {GesamtBetrag}€";
        }
    }
}
