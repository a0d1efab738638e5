/*
 * Supplies a fixed, in-memory list of three VAT choices without touching the database; KeineMwstId
 * gives other code the id of the no-VAT entry, 1.
 */
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Manager
{
    public class SteuertypManager
    {
        public static int KeineMwstId => 1;

        [NotNull]
        public static List<ComboStringvalue> Select()
        {
            return new List<ComboStringvalue>
            {
                new ComboStringvalue {Id = KeineMwstId, Bezeichnung = "keine MwSt"},
                new ComboStringvalue {Id = 2, Bezeichnung = "reduzierter MwSt-Satz"},
                new ComboStringvalue {Id = 3, Bezeichnung = "voller MwSt-Satz"}
            };
        }
    }
}
