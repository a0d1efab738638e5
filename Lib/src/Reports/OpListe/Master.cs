/*
 * Pairs a label with a list of Slave rows as one master record.
 */
using System.Collections.Generic;

namespace Lib.Reports.OpListe
{
    public class Master
    {
        public string Bezeichnung { get; set; }
        public List<Slave> Slave { get; set;}
    }
}
