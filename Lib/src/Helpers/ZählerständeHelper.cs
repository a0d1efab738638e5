/*
 * Lists missing meter readings as a text message, one line per finding. GetZählerständeMeldung
 * keeps only meters whose UmlageschlüsselId is in umlageIds and merges tenants and owners into one
 * IVertrag list. It then asks GetItemsFürMeldung for findings and formats them. A finding is a
 * Wohnung, one of its contracts, and a meter of that Wohnung that has no reading on the last day
 * of the overlap between the contract and the billing period.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Helpers
{
    public class ZählerständeHelper
    {
        /// <summary>
        /// One missing reading: where it is, which contract it belongs to, which meter it concerns
        /// and which Stichtag lacks a reading.
        /// </summary>
        public class Item
        {
            public Wohnung Wohnung { get; set; } = null!;
            public IVertrag Vertrag { get; set; } = null!;
            public Zähler Zähler { get; set; } = null!;
            public DateTime Datum { get; set; }
        }

        public static string GetZählerständeMeldung(Periode periode, List<int> umlageIds, List<Zähler> pZählern, List<Wohnung> wohnungen, List<Mieter> mieters, List<Eigentümer> eigentümers)
        {
            int counter = 0;
            // Counter is raised after each line is appended, and the loop stops once it exceeds
            // 40. The message therefore holds at most 41 lines: after the 41st line the counter is
            // 41 and the loop breaks.
            int counterMax = 40;
            StringBuilder meldung = new StringBuilder();
            
            var zählern = pZählern.Where(x => umlageIds.Contains(x.UmlageschlüsselId)).ToList();
            var vs = mieters.ToList<IVertrag>();
            vs.AddRange(eigentümers.ToList<IVertrag>());
            List<Item> fehler = GetItemsFürMeldung(zählern, wohnungen, vs, periode);
            foreach (var item in fehler)
            {
                var art = item.Vertrag.IstMieter ? "Mieter" : "Eigentümer";
                // The date uses the current culture's short date format. The contract kind comes
                // from IstMieter.
                meldung.AppendLine($"{item.Wohnung.Nummer}:'{item.Zähler.Bezeichnung}':{art}:'{item.Vertrag.BezeichnungOhneDatum}' am {item.Datum:d}");

                counter++;
                if (counter > counterMax)
                    break;
            }

            return meldung.ToString();
        }

        [NotNull]
        private static List<Item> GetItemsFürMeldung(List<Zähler> zählern, List<Wohnung> wohnungen, List<IVertrag> verträge, Periode abrPeriode)
        {
            List<Item> returns = new();
            foreach (Wohnung wohnung in wohnungen)
            {
                foreach (IVertrag vertrag in verträge.FindAll(x => x.WohnungId == wohnung.Id))
                {
                    // Contracts for which GetGemeinsamesTeil returns null are skipped. For the
                    // rest, only the end date of the common part is checked.
                    Periode? myPeriode = abrPeriode.GetGemeinsamesTeil(vertrag.Periode);
                    if (myPeriode != null)
                    {
                        // A meter qualifies only if it belongs to the same Wohnung and its own
                        // period contains that end date. A meter removed before the contract ends
                        // is therefore not reported.
                        foreach (var zähler in zählern.Where(x => x.WohnungId == wohnung.Id && x.GetPeriode().IstInPeriode(myPeriode.Bis)))
                        {
                            // Stichtag is compared with exact equality, so a reading dated one day
                            // off still counts as missing.
                            if (!zähler.Zählerstände.Exists(delegate (Zählerstand z)
                                {
                                    return z.Stichtag == myPeriode.Bis;
                                }))
                            {
                                Item item = new Item()
                                {
                                    Wohnung = wohnung,
                                    Vertrag = vertrag,
                                    Zähler = zähler,
                                    Datum = myPeriode.Bis
                                };
                                returns.Add(item);
                            }
                        }
                    }
                }
            }
            // OrderBy is stable, so findings for the same Wohnung keep their contract and meter
            // order.
            returns = returns.OrderBy(x => x.Wohnung.BezeichnungMitNummer).ToList();
            return returns;
        }
    }
}
