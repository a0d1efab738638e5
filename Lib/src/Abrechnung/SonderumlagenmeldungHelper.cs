/*
 * Assembles a text listing special levy bookings of the period whose levy kind is Sonstiges, one
 * line per apartment, owner and booking. The bookings are filtered first and then joined to
 * apartments through their owners. Only bookings tied to an owner of a listed apartment appear,
 * sorted by apartment number and then owner name. An empty string means nothing was found.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lib.Enums;
using Lib.Model;

namespace Lib.Abrechnung
{
    public class SonderumlagenmeldungHelper
    {
        public static string GetSonderumlagenOhneZuordnungMeldung(BwAbrechnung abrechnung)
        {
            int i = 0;
            const int maxAnzeigen = 40;
            StringBuilder sb = new StringBuilder();
            List<Buchung> relevanteBuchungen = GetRelevanteBuchungen(abrechnung.BuchungenAll, abrechnung.Periode);
            if (relevanteBuchungen.Count > 0)
            {
                // Both joins are inner joins. Owners without a matching apartment drop out, as do
                // bookings whose EigentümerId is null or unmatched. The owner id is cast to int?
                // so it can match the nullable key.
                var wohnungEigentümerBuchungen = abrechnung.Wohnungen
                    .Join(abrechnung.Eigentümers,
                        wohnung => wohnung.Id,
                        eigentümer => eigentümer.WohnungId,
                        (wohnung, eigentümer) => new { wohnung, eigentümer })
                    .Join(relevanteBuchungen,
                        a => (int?)a.eigentümer.Id,
                        buchung => buchung.EigentümerId,
                        (a, buchung) => new { a.wohnung, a.eigentümer, buchung })
                    .OrderBy(x => x.wohnung.Nummer)
                    .ThenBy(x => x.eigentümer.BezeichnungOhneDatum);
                foreach (var wohnungEigentümerBuchung in wohnungEigentümerBuchungen)
                {
                    sb.AppendLine($"{wohnungEigentümerBuchung.wohnung.Nummer} Eigentümer: {wohnungEigentümerBuchung.eigentümer.BezeichnungOhneDatum} mit Buchungsdatum: {wohnungEigentümerBuchung.buchung.Buchungsdatum:d}");
                    i++;
                    // The counter rises after each append, so the loop stops after the 41st line.
                    if (i > maxAnzeigen)
                    {
                        break;
                    }
                }
            }
            return sb.ToString();
        }

        private static List<Buchung> GetRelevanteBuchungen(List<Buchung> alleBuchungen, Periode periode)
        {
            // A booking counts if either its booking date or its entry date lies inside the
            // period.
            return alleBuchungen.FindAll(x => x.Einnahmeart == EinnahmeArt.Sonderumlage
                                              && x.EinnahmeartSonderumlage == EinnahmeArt.Sonstiges
                                              && (periode.IstInPeriode(x.Buchungsdatum) || periode.IstInPeriode(x.Erfassungsdatum)));
        }
    }
}
