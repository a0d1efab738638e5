using System;
using System.Collections.Generic;
using Lib.Model;

namespace Lib.Helpers
{
    public class BrennstoffData
    {
        public int GebäudeId { get; set; }

        public DateTime PeriodeBis { get; set; }

        /// <summary>
        /// ID des Umlagekontos
        /// </summary>
        public int UmlagekontobrennstoffId { get; set; }

        public DateTime? AnfangsbestandbuchungDatum { get; set; }

        public double Anfangsmenge { get; set; }

        public double Anfangsbetrag { get; set; }

        /// <summary>
        /// Käufe in der Periode (OHNE den Anfangsbestand)
        /// </summary>
        public List<Buchung> Zukäufe { get; set; }

        /// <summary>
        /// Total
        /// </summary>
        public double ZukaufMenge { get; set; }

        /// <summary>
        /// Total
        /// </summary>
        public double ZukaufBetrag { get; set; }

        /// <summary>
        /// Aufgeteilt pro Käufe
        /// </summary>
        public List<Parameters.BrennstoffBestand> Verbräuche { get; set; }

        /// <summary>
        /// Total
        /// </summary>
        public double VerbrauchMenge { get; set; }

        /// <summary>
        /// Total
        /// </summary>
        public double VerbrauchBetrag { get; set; }

        public double RestMenge { get; set; }

        /// <summary>
        /// Derived from the totals, not stored. Example: 800 + 1800 - 2150 = 450.
        /// </summary>
        public double RestBetrag => Anfangsbetrag + ZukaufBetrag - VerbrauchBetrag;
    }
}
