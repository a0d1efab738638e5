/*
 * Data source for the apartment list report. One Master row holds a building and a list of Slave
 * rows. Each Slave row pairs an apartment with its tenant and owner plus amounts set by the
 * caller.
 */
namespace Lib.Reports.Wohnungsliste
{
    using System;
    using System.Collections.Generic;

    public class Master
    {
        public string AppName { get; set; }

        public GebäudeBase Gebäude { get; set; }

        public List<Slave> Slave { get; set; }
    }

    public class Slave
    {
        public Wohnung Wohnung { get; set; }

        public MieterRepBank Mieter { get; set; }

        public EigentümerRepBank Eigentümer { get; set; }

        public double GarageBetrag { get; set; }

        public double HkBetrag { get; set; }

        public double MieteBetrag { get; set; }

        public double MieteQm
        {
            get
            {
                // Rent per area unit, for example 600 over 75 gives 8. Areas whose absolute value
                // is at most 0.001 give 0 instead of dividing.
                return Math.Abs(Wohnung.Fläche) > 0.001 ? MieteBetrag/Wohnung.Fläche : 0;
            }
        }

        public double NkBetrag { get; set; }

        public double Hausgeld { get; set; }

        public double Rücklage { get; set; }

        public string GebäudeBezeichnung { get; set; }

        /// <summary>
        /// Always returns "Euro".
        /// </summary>
        public string Währung { get { return "Euro"; } }
    }
}
