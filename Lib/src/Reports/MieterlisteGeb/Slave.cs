/*
 * One tenant-list row that pairs a flat with its tenant and payment details.
 */
using Lib.Model;

namespace Lib.Reports.MieterlisteGeb
{
    public class Slave
    {
        public Wohnung? Wohnung { get; set; }
        public MieterRepBank? Mieter { get; set; }
    }
}
