/*
 * Picks amounts from an in-memory list of apartment cost entries for one apartment and cut-off
 * date. The reserve helpers keep the newest valid reserve entry per building account and sum
 * those; GetWohnungskosten returns one entry for a single type and account.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;

namespace Lib.Tasks
{
    public static class WohnungskostenHelper
    {
        public static double GetRücklageKosten([NotNull]
            List<Wohnungskosten> wohnungskostens,
            int wohnungId,
            System.DateTime datum)
        {
            return GetAktiveRücklagekostens(wohnungskostens, wohnungId, datum).Sum(item => item?.Betrag ?? 0.0);
        }

        [NotNull]
        public static List<Wohnungskosten> GetAktiveRücklagekostens([NotNull]
            List<Wohnungskosten> wohnungskostens,
            int wohnungId,
            System.DateTime datum)
        {
            // Ordering by account and then by newest GültigAb puts each account's current entry
            // first, and the loop keeps only those group heads. Example: account 1 entries from
            // January and July plus account 2 from March, with an August date, give account 1 July
            // and account 2 March.
            List<Wohnungskosten> baList =
                wohnungskostens.FindAll(x => x != null
                                             && x.WohnungId == wohnungId
                                             && x.Typ == EinnahmeArt.Rücklage
                                             && x.GültigAb <= datum).OrderBy(x => x.GebäudekontoId)
                                  .ThenByDescending(x => x.GültigAb)
                                  .ToList();
            List<Wohnungskosten> result = new List<Wohnungskosten>();
            int? gebäudekontoId = null;
            // The flag is needed because gebäudekontoId starts null; without it, a first entry
            // with a null account would compare equal and be skipped.
            bool erster = true;
            foreach (Wohnungskosten wk in baList)
            {
                if (erster || wk.GebäudekontoId != gebäudekontoId)
                {
                    result.Add(wk);
                }

                gebäudekontoId = wk.GebäudekontoId;
                erster = false;
            }

            return result;
        }

        public static double GetWohnungskosten([NotNull]
            List<Wohnungskosten> wohnungskosten,
            int wohnungId,
            System.DateTime datum,
            EinnahmeArt einnahmeArt,
            int? gebäudekontoId = null)
        {
            // The account is compared with ==, so the default null matches only entries that have
            // no account.
            List<Wohnungskosten> baList = wohnungskosten.FindAll(x => x != null
                && x.WohnungId == wohnungId
                && x.GültigAb <= datum && x.Typ == einnahmeArt && x.GebäudekontoId == gebäudekontoId);
            if (baList.Count > 0)
            {
                baList.Sort();
                return baList[0].Betrag;
            }

            return 0;
        }
    }
}
