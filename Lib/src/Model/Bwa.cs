/*
 * Holds one account line with its balance for a building and maps the integer Typ to display
 * texts.
 */
using System;

namespace Lib.Model
{
    [Serializable]
    public class Bwa
    {
        public int GebäudeId { get; set; }
        public int Typ { get; set; }
        /// <summary>
        /// Joins the account number and name with " - " only when KontoNr is non-empty, so "4000"
        /// and "Heizung" give "4000 - Heizung". Otherwise only KontoBezeichnung is shown.
        /// </summary>
        public string Bezeichnung => !string.IsNullOrEmpty(KontoNr) ? KontoNr + " - " + KontoBezeichnung : KontoBezeichnung;
        public string KontoNr { get; set; }
        public string KontoBezeichnung { get; set; }
        public double Saldo { get; set; }

        public string TypString
        {
            get
            {
                // Only 0, 1 and 4 have their own texts. Any other Typ, including negative ones,
                // falls into Sonstige Einnahmen.
                switch (Typ)
                {
                    case 0:
                        return "Ausgaben";
                    case 1:
                        return "Mieteinnahmen";
                    case 4:
                        return "Garagenmiete";
                    default:
                        return "Sonstige Einnahmen";
                }
            }
        }

        public string TypBezeichnung
        {
            get
            {
                // Same mapping as TypString, except that Typ 0 is named Bewirtschaftungskosten
                // instead of Ausgaben.
                switch (Typ)
                {
                    case 0:
                        return "Bewirtschaftungskosten";
                    case 1:
                        return "Mieteinnahmen";
                    case 4:
                        return "Garagenmiete";
                    default:
                        return "Sonstige Einnahmen";
                }
            }
        }

        public override string ToString()
        {
            return Bezeichnung;
        }
    }
}
