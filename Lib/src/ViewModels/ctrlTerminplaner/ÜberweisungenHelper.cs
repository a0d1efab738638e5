/*
 * Builds one-day, all-day calendar entries for payments: negative open items joined once to
 * tenants and once to owners, plus every invoice. Because the two joins run separately, an item
 * matching both a Mieter and an Eigentümer yields two entries, and one matching neither yields
 * none.
 */
using System.Collections.Generic;
using System.Linq;
using Lib.Helpers;
using Lib.Model;

namespace Lib.ViewModels.ctrlTerminplaner
{
    public static class ÜberweisungenHelper
    {
        public static List<Termin> GetTermine(List<OffenePosten> offenePostens, List<Rechnung> rechnungen, List<Mieter> mieters, List<Eigentümer> eigentümers)
        {
            var termine = new List<Termin>();

            // Only amounts below zero count as pending transfers; zero and positive items are
            // skipped.
            var offene = offenePostens.FindAll(x => x.Betrag < 0);
            var offeneMieter = from op in offene
                               join
                               mieter in mieters on op.MieterId equals mieter.Id
                               select new { op, mieter };

            foreach (var tt in offeneMieter)
            {
                var d = tt.op.FälligAm;
                // WohnungId comes from the tenant, not from the open item, and Bis is one day
                // after the due date, e.g. due on the 5th gives Bis on the 6th.
                var termin = new Termin
                {
                    GebäudeId = tt.op.GebäudeId,
                    WohnungId = tt.mieter.WohnungId,
                    Art = Enums.TerminArten.Überweisungen,
                    Von = d,
                    Bis = d.AddDays(1),
                    Ganztägig = true,
                    Summe = tt.op.Betrag,
                    EinnahmeArt = tt.op.Einnahmeart.ToString(),
                    FälligAm = tt.op.FälligAm,
                    Nutzer = tt.mieter.BezeichnungOhneDatum
                };
                termine.Add(termin);
            }

            var offeneEigentümer = from op in offene
                                   join
                                   eigentümer in eigentümers on op.EigentümerId equals eigentümer.Id
                                   select new { op, eigentümer };

            foreach (var tt in offeneEigentümer)
            {
                var d = tt.op.FälligAm;
                // Same mapping as for tenants, with WohnungId and Nutzer taken from the owner.
                var termin = new Termin
                {
                    GebäudeId = tt.op.GebäudeId,
                    WohnungId = tt.eigentümer.WohnungId,
                    Art = Enums.TerminArten.Überweisungen,
                    Von = tt.op.FälligAm,
                    Bis = d.AddDays(1),
                    Ganztägig = true,
                    Summe = tt.op.Betrag,
                    EinnahmeArt = tt.op.Einnahmeart.ToString(),
                    FälligAm = tt.op.FälligAm,
                    Nutzer = tt.eigentümer.BezeichnungOhneDatum
                };

                termine.Add(termin);
            }

            // Invoices are neither filtered by amount nor joined, and get no WohnungId.
            foreach (var rechnung in rechnungen)
            {
                var d = rechnung.FälligAm;
                // EinnahmeArt is always the text "Rechnungen" here, while open items use the name
                // of their Einnahmeart.
                var termin = new Termin
                {
                    GebäudeId = rechnung.GebäudeId,
                    Art = Enums.TerminArten.Rechnungen,
                    Von = d,
                    Bis = d.AddDays(1),
                    Ganztägig = true,
                    Summe = rechnung.Betrag,
                    EinnahmeArt = Enums.TerminArten.Rechnungen.ToString(),
                    FälligAm = rechnung.FälligAm,
                    Nutzer = rechnung.Kontoinhaber
                };
                termine.Add(termin);
            }
            return termine;
        }
    }
}
