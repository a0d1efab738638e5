/*
 * Serializable holder for a list of prenotification Slave rows.
 */
using System;
using System.Collections.Generic;

namespace Lib.Reports.SepaPrenotification
{
    [Serializable]
    public class Master
    {
        public List<Slave> Slave { get; set; }
    }
}
