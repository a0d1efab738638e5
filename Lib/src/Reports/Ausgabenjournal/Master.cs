/*
 * One building's section of the journal: its heading data, the currency and the booking rows
 * ordered by account.
 */
namespace Lib.Reports.Ausgabenjournal
{
    using System.Collections.Generic;

    public class Master
    {
        public string Bezeichnung { get; set; }
        public string Nummer { get; set; }

        public string Währung { get; set; }

        public List<Slave> Slave { get; set; }
    }
}
