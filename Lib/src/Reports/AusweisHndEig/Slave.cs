/*
 * One owner's share of one booking, together with the booking and both accounts. AnzahlMieter is
 * hidden from property grids by Browsable(false).
 */
namespace Lib.Reports.AusweisHndEig
{
    using System;
    using System.ComponentModel;

    [Serializable]
    public class Slave
    {
        public int EigentümerId { get; set; }

        [Browsable(false)]
        public int AnzahlMieter { get; set; }

        public HndItem HndAbrechnung { get; set; }

        public Buchung Buchung { get; set; }

        public Umlagekonto Umlagekonto { get; set; }

        public Umlagekonto UmlagekontoBuchung { get; set; }
    }
}
