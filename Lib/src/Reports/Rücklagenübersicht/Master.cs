/*
 * Serializable master record for the reserves overview: the building, fixed at construction, and
 * its Slave rows.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Reports.Rücklagenübersicht
{
    [Serializable]
    public class Master
    {
        public Master(Gebäude gebäude)
        {
            Gebäude = gebäude;
        }
        
        public List<Slave> Slave { get; set; }
        public Gebäude Gebäude { get; }
    }
}
