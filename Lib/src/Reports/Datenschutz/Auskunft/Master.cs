/*
 * The information report for one address: shared manager data, the address, and its ordered header
 * and value rows.
 */
using System;
using System.Collections.Generic;

namespace Lib.Reports.Datenschutz.Auskunft
{
    [Serializable]
    public class Master
    {
        public Verwalter Verwalter { get; set; }
        public Adresse Adresse { get; set; }
        public List<Slave> Slave { get; set; }
    }
}
