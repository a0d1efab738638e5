/*
 * Serializable report header holding a building, a Von–Bis range and its rows.
 */
namespace Lib.Reports.Vermögensbericht
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class Master
    {
        public GebäudeBase Gebäude { get; set; }

        public DateTime Von { get; set; }

        public DateTime Bis { get; set; }

        public List<Slave> Slave { get; set; }
    }
}
