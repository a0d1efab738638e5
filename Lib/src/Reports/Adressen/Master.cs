/*
 * Holds the rows of the address report; AdressenTask creates exactly one of these per run.
 */
namespace Lib.Reports.Adressen
{
    using System.Collections.Generic;

    public class Master
    {
        public List<Slave> Slave { get; set; }
    }
}
