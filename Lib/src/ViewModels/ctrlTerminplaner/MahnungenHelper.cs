/*
 * Builds one all-day dunning entry per open item, dated on its Mahndatum. Open items are
 * left-joined to tenants by MieterId and then to owners by EigentümerId, so an item with no match
 * is kept with a null partner. The result is a nested tuple that is unpacked at the start of the
 * loop. No item is filtered out by amount or date.
 */
using System.Collections.Generic;
using System.Linq;
using Lib.Enums;
using Lib.Model;

namespace Lib.ViewModels.ctrlTerminplaner
{
    public static class MahnungenHelper
    {
        public static List<Termin> GetTermine(List<Mieter> mieters, List<Eigentümer> eigentümers, List<OffenePosten> offenePostens)
        {
            var result = new List<Termin>();

            var opMieters = offenePostens.GroupJoin(mieters,
                op => op.MieterId,
                mieter => mieter.Id,
                (op, opMieter) => (op, opMieter))
                .SelectMany(a => a.opMieter.DefaultIfEmpty(), (a, miet) => (a, miet));

            var opEigentümers = opMieters.GroupJoin(eigentümers,
                a => a.a.op.EigentümerId,
                eigentümer => eigentümer.Id,
                (a, opEigentümer) => (a, opEigentümer))
                .SelectMany(a => a.opEigentümer.DefaultIfEmpty(), (a, eig) => (a, eig));

            foreach (var op in opEigentümers)
            {
                // The posten sits three tuple levels down: the owner pair holds the tenant pair,
                // which holds the pair of open item and tenant group.
                var posten = op.a.a.a.op;
                var miet = op.a.a.miet;
                var eig = op.eig;

                int? wohnungId;
                string nutzer;
                // A set MieterId selects the tenant's data even when no tenant matched; in that
                // case flat and name stay null. Otherwise the owner's data is used, which is also
                // null when no owner matched.
                if (posten.MieterId.HasValue) //hat eine MieterId
                {
                    wohnungId = miet?.WohnungId;
                    nutzer = miet?.BezeichnungOhneDatum;
                }
                else
                {
                    wohnungId = eig?.WohnungId;
                    nutzer = eig?.BezeichnungOhneDatum;
                }
                var datum = posten.Mahndatum;
                // A null flat becomes WohnungId 0, and a null Nutzer is passed through as is.
                var t = new Termin()
                {
                    GebäudeId = posten.GebäudeId,
                    WohnungId = wohnungId ?? 0,
                    Art = TerminArten.Mahnungen,
                    Von = datum,
                    Bis = datum.AddDays(1), //ursprüngliche von funktion hat immer einen tag draufgelegt bei ganztägig. um die datenbankstruktur möglichst nicht zu ändern wird das im selben sinne beibehalten
                    Ganztägig = true,
                    Summe = posten.Betrag,
                    EinnahmeArt = posten.Einnahmeart.ToString(),
                    FälligAm = posten.Mahndatum,
                    Nutzer = nutzer
                };
                result.Add(t);
            }



            return result;
        }
    }
}
