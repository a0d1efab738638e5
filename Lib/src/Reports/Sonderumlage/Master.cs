/*
 * Serializable master record for a special-levy list, holding the building, the booking target and
 * the Slave rows.
 */
using System;
using System.Collections.Generic;
using Lib.Model;
using Lib.ViewModels.FrmSonderumlagen;

namespace Lib.Reports.Sonderumlage
{
    [Serializable]
    public class Master
    {
        public Master(GebäudeBase gebäude, string buchungsziel)
        {
            Gebäude = gebäude;
            // A null target is stored as an empty string, so Buchungsziel is never null.
            Buchungsziel = buchungsziel ?? "";
        }

        public GebäudeBase Gebäude { get; set; }
        public string Buchungsziel { get; }
        public List<Slave> Slave { get; set; }
    }
}
