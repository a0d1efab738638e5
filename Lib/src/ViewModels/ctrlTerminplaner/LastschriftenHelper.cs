/*
 * Builds all-day direct-debit calendar entries from open items with a positive amount. Tenants and
 * owners are first narrowed to those who pay by Lastschrift and have a SEPA mandate whose
 * GläubigerId matches a bank account. This step writes the matching account into their Bankkonto
 * property, so the passed-in objects are changed. Open items are then inner-joined to the
 * remaining tenants by MieterId and to the remaining owners by EigentümerId. Each match becomes
 * one Termin due on FälligAm.
 */
using Lib.Enums;
using Lib.Model;
using System.Collections.Generic;
using System.Linq;

namespace Lib.ViewModels.ctrlTerminplaner
{
    public static class LastschriftenHelper
    {
        public static List<Termin> GetTermine(List<SepaMandat> pMandate, List<Bankkonto> bankkonten, List<OffenePosten> pOffenePostens, List<Mieter> pMieters, List<Eigentümer> pEigentümers)
        {
            var result = new List<Termin>();

            // Items with a Betrag of zero or below produce no entry.
            var offenePostens = pOffenePostens.FindAll(x => x.Betrag >0);

            var mietersMitBankkonto = GetMietesrMitBankkonto(pMieters, bankkonten, pMandate);
            var eigentümersMitBankkonto = GetEigentümersMitBankkonto(pEigentümers, bankkonten, pMandate);

            // Inner join: an item whose MieterId matches no qualifying tenant produces no tenant
            // entry. An item that matches both a tenant and an owner yields one entry from each
            // join.
            var opMieter = offenePostens.Join(mietersMitBankkonto,
                op => op.MieterId,
                mieter => mieter.Id,
                (op, mieter) => new { op, mieter });

            foreach (var item in opMieter)
            {
                var fällig = item.op.FälligAm;

                // Like the owner entries, tenant entries are all-day entries ending one day after
                // Von.
                var t = new Termin()
                {
                    GebäudeId = item.op.GebäudeId,
                    WohnungId = item.mieter.WohnungId,
                    Art = TerminArten.Lastschriften,
                    Von = fällig,
                    Bis = fällig.AddDays(1),
                    Ganztägig = true,
                    Summe = item.op.Betrag,
                    EinnahmeArt = item.op.Einnahmeart.ToString(),
                    FälligAm = item.op.FälligAm,
                    Nutzer = item.mieter.BezeichnungOhneDatum
                };
                result.Add(t);
            }

            // Works like the tenant pass but is keyed on EigentümerId. Owner entries are appended
            // after all tenant entries.
            var opEigentümer = offenePostens.Join(eigentümersMitBankkonto,
                op => op.EigentümerId,
                eig => eig.Id,
                (op, eig) => new { op, eig });

            foreach (var item in opEigentümer)
            {
                var fällig = item.op.FälligAm;

                var t = new Termin()
                {
                    GebäudeId = item.op.GebäudeId,
                    WohnungId = item.eig.WohnungId,
                    Art = TerminArten.Lastschriften,
                    Von = fällig,
                    Bis = fällig.AddDays(1), //ursprüngliche von funktion hat immer einen tag draufgelegt bei ganztägig. um die datenbankstruktur möglichst nicht zu ändern wird das im selben sinne beibehalten
                    Ganztägig = true,
                    Summe = item.op.Betrag,
                    EinnahmeArt = item.op.Einnahmeart.ToString(),
                    FälligAm = item.op.FälligAm,
                    Nutzer = item.eig.BezeichnungOhneDatum
                };
                result.Add(t);
            }

            return result;
        }

        /// <summary>
        /// Keeps only Lastschrift tenants and groups each with its mandates by MieterId. Bankkonto
        /// is set to the first account in bankkonten whose GläubigerId appears in any of those
        /// mandates, or to null if none does. Tenants left with null are dropped; for example, a
        /// tenant with no mandate gets an empty group and is therefore excluded.
        /// </summary>
        private static List<Mieter> GetMietesrMitBankkonto(List<Mieter> pMieters, List<Bankkonto> bankkonten, List<SepaMandat> mandate)
        {
            //nur zu einzugende Mieter
            var mietersEinzug = pMieters.FindAll(x => x.ZahlungsartId == (int)ZahlungsartEnum.Lastschrift);

            //SepaMandat anhängen wenn vorhanden
            var mieterGroup = mietersEinzug.GroupJoin(mandate,
                m => m.Id,
                s => s.MieterId,
                (miet, maGroup) => (miet, maGroup));

            foreach (var item in mieterGroup)
            {
                // Assigns to every Lastschrift tenant, so a Bankkonto set earlier is overwritten,
                // including with null.
                item.miet.Bankkonto = bankkonten.Find(x => item.maGroup.ToList().Exists(y => y.GläubigerId == x.GläubigerId));
            }
            return mietersEinzug.FindAll(x => x.Bankkonto != null);
        }

        /// <summary>
        /// Owner counterpart of the tenant lookup, matching mandates by EigentümerId. It likewise
        /// overwrites Bankkonto on each Lastschrift owner and returns only the owners that received
        /// an account.
        /// </summary>
        private static List<Eigentümer> GetEigentümersMitBankkonto(List<Eigentümer> pEigentümers, List<Bankkonto> bankkonten, List<SepaMandat> mandate)
        {
            //nur zu einzugende eigentümer
            var eigentümersEinzug = pEigentümers.FindAll(x => x.ZahlungsartId == (int)ZahlungsartEnum.Lastschrift);

            //SepaMandat anhängen wenn vorhanden
            var eigentümerGroup = eigentümersEinzug.GroupJoin(mandate,
                e => e.Id,
                s => s.EigentümerId,
                (e, s) => (e, s));

            foreach (var item in eigentümerGroup)
            {
                item.e.Bankkonto = bankkonten.Find(x => item.s.ToList().Exists(y => y.GläubigerId == x.GläubigerId));
            }


            eigentümersEinzug = eigentümersEinzug.FindAll(x => x.Bankkonto != null);
            return eigentümersEinzug;
        }
    }
}
