/*
 * Groups one building with the tenant-list rows that belong to it.
 */
using System.Collections.Generic;
using Lib.Model;

namespace Lib.Reports.MieterlisteGeb
{
    public class Master
    {
        public GebäudeBase? Gebäude { get; set; }
        public List<Slave>? Slave { get; set; }
    }
}
