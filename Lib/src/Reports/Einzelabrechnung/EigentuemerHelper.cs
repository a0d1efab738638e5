/*
 * Prepares the owner list of a statement so that each flat ends up with a single owner.
 * SummiereEigentümerProWohnung picks the owner with the latest Von for each flat and stretches
 * that owner's start and active period to the flat's. It then moves the bookings of every other
 * owner of that flat onto it and removes those owners from abrechnung.Eigentümers in place.
 * GetRelevanteEigentümer filters an owner list by flat ids, and SetAktivePeriodeSummiert widens
 * one owner's active period to cover a set of others.
 */
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung;
using Lib.Model;

namespace Lib.Reports.Einzelabrechnung
{
    public static class EigentümerHelper
    {
        /// <summary>
        /// Returns a new empty list when either list is null or empty; otherwise keeps the non-null
        /// owners whose WohnungId appears in wohnungIdList.
        /// </summary>
        public static List<Eigentümer> GetRelevanteEigentümer(List<Eigentümer> eigentümers, List<int> wohnungIdList)
        {
            var retList = new List<Eigentümer>();

            if (wohnungIdList != null && wohnungIdList.Count > 0 && eigentümers != null && eigentümers.Count > 0)
            {
                retList = eigentümers.FindAll(x => x != null && wohnungIdList.Contains(x.WohnungId));
            }

            return retList;
        }

        private static List<Eigentümer> GetEigentümerProWohnung(List<Eigentümer> alleEigentümer)
        {
            var retList = new List<Eigentümer>();

            foreach (var group in alleEigentümer.GroupBy(x => x.WohnungId, x => x))
            {
                // The latest Von wins; with equal Von the owner earlier in the list is kept, since
                // the ordering is stable.
                retList.Add(group.OrderByDescending(x => x.Von).First());
            }

            return retList;
        }

        public static void SummiereEigentümerProWohnung(BwAbrechnung abrechnung)
        {
            var alleEigentümer = abrechnung.Eigentümers;
            var eigentümerProWohnung = GetEigentümerProWohnung(alleEigentümer);

            foreach (var eigentümer in eigentümerProWohnung)
            {
                var wohnung = abrechnung.Wohnungen.Find(x => x.Id == eigentümer.WohnungId);
                if (wohnung != null)
                {
                    // Start of the flat within the period is the later of the flat's VonX and the
                    // period start; an owner starting after it is pulled back to it.
                    var von2 = wohnung.VonX > abrechnung.Periode.Von ? wohnung.VonX : abrechnung.Periode.Von;
                    if (eigentümer.Von > von2)
                    {
                        eigentümer.Von = von2;
                    }
                }

                var restEigentümer = alleEigentümer.FindAll(x => x.WohnungId == eigentümer.WohnungId && x.Id != eigentümer.Id);
                if (wohnung != null)
                {
                    eigentümer.AktivePeriode = wohnung.AktivePeriode;
                }
                foreach (var restEigentümer1 in restEigentümer)
                {
                    foreach (var b in restEigentümer1.Buchungen)
                    {
                        b.EigentümerId = eigentümer.Id;
                        eigentümer.Buchungen.Add(b);
                    }

                    // Removing here does not disturb the loops, because the outer loop walks the
                    // separate list from GetEigentümerProWohnung and restEigentümer is a FindAll
                    // copy.
                    alleEigentümer.Remove(restEigentümer1);
                }
            }
        }

        private static void SetAktivePeriodeSummiert(Eigentümer eigentümer, List<Eigentümer> listToEnfernen)
        {
            var von = eigentümer.AktivePeriode.Von;
            var bis = eigentümer.AktivePeriode.Bis;
            foreach (var eigentümer1 in listToEnfernen)
            {
                von = eigentümer1.AktivePeriode.Von < von ? eigentümer1.AktivePeriode.Von : von;
                bis = eigentümer1.AktivePeriode.Bis > bis ? eigentümer1.AktivePeriode.Bis : bis;
            }

            eigentümer.AktivePeriode = new Periode(von, bis);
        }
    }
}
