/*
 * Merges the per-period cost results into one whole-period result: account totals and both keys'
 * amounts are summed, while the VAT set, shares and change flags come from the first period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;

namespace Lib.Parameters
{
    public class KostenPerioden
    {
        public KostenPerioden([NotNull] List<KostenPeriode> list)
        {
            List = list;
        }

        [NotNull]
        public List<KostenPeriode> List { get; }

        [NotNull]
        public KostenPeriode GetGesamtePeriode()
        {
            var retVal = new KostenPeriode();

            // An empty list or a null first entry throws, since the first period supplies the VAT
            // set and change flags.
            if (List.Count == 0 || List[0] == null)
            {
                throw new Exception("List.Count == 0 || List[0] == null");
            }

            retVal.PeriodeMwstMax = List[0].PeriodeMwstMax;
            // Null periods count as 0 here and are skipped for K1 and K2; SummeUmlagekonto and
            // MwstProzentUmlagekonto keep their defaults.
            retVal.SummeGesamtUmlagekonto = List.Sum(x => x?.SummeGesamtUmlagekonto ?? 0);
            retVal.K1 = GetSumme(List.Where(x => x != null).Select(x => x.K1).ToList());
            retVal.K1.VeränderungAnteileInPeriode = List[0].K1.VeränderungAnteileInPeriode;

            retVal.K2 = GetSumme(List.Where(x => x != null).Select(x => x.K2).ToList());
            retVal.K2.VeränderungAnteileInPeriode = List[0].K2.VeränderungAnteileInPeriode;

            return retVal;
        }

        private KostenUmlageschlüssel GetSumme([NotNull] List<KostenUmlageschlüssel> list)
        {
            if (list.Count == 0 || list[0] == null)
            {
                throw new Exception("List.Count == 0 || List[0] == null");
            }


            // Id, shares, key total and key percentage come from the first entry only; just the
            // two amounts are added up.
            var retVal = new KostenUmlageschlüssel(list[0].UmlageschlüsselId)
            {
                Anteile = list[0].Anteile,
                AnteileSummeSchlüssel = list[0].AnteileSummeSchlüssel,
                UmlageprozentKey = list[0].UmlageprozentKey
            };

            foreach (var schlüssel in list.Where(x => x != null))
            {
                // Each += goes through the rounding setters, so the running sum is rounded after
                // every step, e.g. 100 and 50 give 150.
                retVal.BetragVerteilt += schlüssel.BetragVerteilt;
                retVal.BetragZuVerteilen += schlüssel.BetragZuVerteilen;
            }
            return retVal;
        }
    }
}
