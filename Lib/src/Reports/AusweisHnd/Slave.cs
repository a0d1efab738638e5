/*
 * One cost line of a tenant, holding the distributed item, its booking, the item's account and the
 * booking's own account.
 */
using System;
using Lib.Model;

namespace Lib.Reports.AusweisHnd
{
    [Serializable]
    public class Slave
    {
        public HndItem HndAbrechnung { get; set; }
        public Buchung Buchung { get; set; }
        public Umlagekonto Umlagekonto { get; set; }
        public Umlagekonto UmlagekontoBuchung { get; set; }
    }
}
