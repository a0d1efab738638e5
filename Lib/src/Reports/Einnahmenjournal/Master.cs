/*
 * Serializable header of the income journal, holding the building name and number, currency,
 * period, options summary and the journal rows.
 */
using System;
using System.Collections.Generic;

namespace Lib.Reports.Einnahmenjournal
{
    [Serializable]
    public class Master
    {
        public string Bezeichnung { get; set; }
        public string Nummer { get; set; }
        public string Währung { get; set; }
        public DateTime Von { get; set; }
        public DateTime Bis { get; set; }
        /// <summary>
        /// The rows, in the order GetSlaves sorted them.
        /// </summary>
        public List<Slave> Slave { get; set; }
        public string OptionenString { get; set; }
    }
}
