/*
 * Wraps all consent entries in one list for a single report record.
 */
using System;
using System.Collections.Generic;

namespace Lib.Reports.Datenschutz.Einwilligung
{
    [Serializable]
    public class Master
    {
        public List<Slave> Slave { set; get; }
    }
}
