/*
 * Turns Vorgänge into calendar entries, each all-day and one day long, labelled with the name of
 * its Vorgangsart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Helpers;
using Lib.Model;

namespace Lib.ViewModels.ctrlTerminplaner
{
    public static class VorgängeHelper
    {
        public static List<Termin> GetTermine(List<Vorgang> vorgänge, List<Vorgangsart> vorgangsarten)
        {
            var termine = new List<Termin>();

            // This is an inner join: a Vorgang whose VorgangsartId matches no Vorgangsart produces
            // no entry.
            var vorgangsartExt = from v in vorgänge
                                 join
                                 art in vorgangsarten on v.VorgangsartId equals art.Id
                                 select new { v, art };

            foreach (var t in vorgangsartExt)
            {
                // Without a due date the entry is placed on today; Bis is always one day after
                // Von, and a missing WohnungId becomes 0.
                var von = t.v.FälligAm ?? DateTime.Today;
                var bis = von.AddDays(1);
                var termin = new Termin
                {
                    OriginalId = t.v.Id,
                    GebäudeId = t.v.GebäudeId,
                    WohnungId = t.v.WohnungId ?? 0,
                    Art = Enums.TerminArten.Vorgänge,
                    Von = von,
                    Bis = bis,
                    Ganztägig = true,
                    FälligAm = von,
                    Details = t.art.Bezeichnung + ": " + t.v.Bezeichnung,
                    IstPrio = t.v.Priorität == Enums.VorgangPrio.Hoch,
                    ErledigtAm = t.v.ErledigtAm
                };
                termine.Add(termin);
            }

            return termine;
        }
    }
}
