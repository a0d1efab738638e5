/*
 * Builds the list of role entries (AdressVertrag) that link addresses to flats, buildings and
 * processes, plus a sorted role summary per address. There are two paths. GetVerträge loads the
 * entries for one address id through Global.Database with per-address queries. FillRollen reads
 * whole tables once and spreads the results over a list of addresses in memory. Each path has an
 * overload for each source: tenant and owner contracts joined to flats, building roles from
 * GebäudeAdresse, and participant roles from VorgangAdresse. Both paths finish by joining the
 * entries to buildings to set the building label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.frmAdresse;

namespace Lib.Helpers
{
    /// <summary>
    /// Holds no state; every method is static and reads its data either from the given Database or
    /// from Global.Database.
    /// </summary>
    public class AdresseHelper
    {
        /// <summary>
        /// A null id returns an empty list without touching the database; otherwise the sorted
        /// entries from GetVerträge_ are returned.
        /// </summary>
        public static List<AdressVertrag> GetVerträge(int? adresseId)
        {
            return adresseId.HasValue
                       ? GetVerträge_(adresseId.Value)
                       : new List<AdressVertrag>();
        }

        /// <summary>
        /// Sets AdressVerträge and RollenString on every address in the list. Tenants and owners
        /// count only when today lies between Von and Bis inclusive, and processes count only while
        /// ErledigtAm is null. Every table is read in full once, and the per-address work is a
        /// FillRollen-style FindAll over the combined entries.
        /// </summary>
        public static void FillRollen(Database database, List<Adresse> adressen)
        {
            DateTime datum = DateTime.Today;
            List<MieterAdresse> mieterAdressen = new MieteradressenManager(database).Select();
            List<EigentümerAdresse> eigentümerAdressen = new EigentümeradressenManager(database).Select();
            List<Rolle> rollen = new RollenManager(database).Select();
            List<Eigentümer> eigentümers =
                new EigentümerManager(database).Select().FindAll(x => x.Von <= datum && x.Bis >= datum);
            List<Mieter> mieters =
                new MieterManager(database).Select().FindAll(x => x.Von <= datum && x.Bis >= datum);
            List<Wohnung> wohnungen = new WohnungenManager(database).Select();
            List<Gebäude> gebäuden = new GebäudenManager(database).Select();
            List<GebäudeAdresse> gebäudeAdressen = new GebäudeAdressenManager(database).Select();
            List<Vorgang> vorgänge = new VorgängeManager(database).Select().FindAll(x => x.ErledigtAm == null);
            List<VorgangAdresse> vorgangAdressen = new VorgangAdressenManager(database).Select();

            // These calls must come before GetMieterEigentümerVerträge, because that overload
            // skips contracts whose Adresse is still null and reads Adresse.Id from the rest.
            Lib.Manager.MieterManager.KomplettiereAdressen(mieters, mieterAdressen, adressen);
            Lib.Manager.EigentümerManager.KomplettiereAdressen(eigentümers, eigentümerAdressen, adressen);
            var verträge = GetMieterEigentümerVerträge(eigentümers, mieters, wohnungen);
            verträge.AddRange(GetGebäudeRollen(rollen, gebäudeAdressen));
            verträge.AddRange(GetBeteiligteRollen(rollen, vorgänge, vorgangAdressen));
            // This is an inner join: an entry whose GebäudeId matches no loaded building keeps
            // Gebäude unset but stays in the list, since the join only writes to it.
            foreach (var r in 
                     from vertrag in verträge
                     join gebäude in gebäuden on vertrag.GebäudeId equals gebäude.Id
                     select new { vertrag, gebäude } )
            {
                r.vertrag.Gebäude = r.gebäude.BezeichnungMitNummer;
            }

            foreach (var adresse in adressen) {
                // An address with no matching entries gets an empty list and an empty
                // RollenString.
                List<AdressVertrag> vertrags = verträge.FindAll(x => x.AdresseId == adresse.Id);
                adresse.AdressVerträge = vertrags;
                // Role names are deduplicated and sorted before joining, so names B, A, B give "A,
                // B". An entry without a Rolle contributes null, which String.Join writes as an
                // empty item.
                var rollenList = vertrags.Select(((AdressVertrag x) => x.Rolle?.Bezeichnung)).Distinct().ToList();
                rollenList.Sort();
                adresse.RollenString = String.Join(", ", rollenList);
            }
        }

        /// <summary>
        /// Assembles the same entries as FillRollen but for a single address, using SelectByAdresse
        /// queries. Unlike FillRollen, contracts are not limited to those running today, processes
        /// are used whether finished or not, and the result is sorted.
        /// </summary>
        private static List<AdressVertrag> GetVerträge_(int adresseId)
        {
            var database = Global.Database;
            List<Gebäude> gebäuden = new GebäudenManager(database).Select();
            List<Rolle> rollen = new RollenManager(database).Select();
            List<AdressVertrag> verträge = GetMieterEigentümerVerträge(database, adresseId);
            verträge.AddRange(GetGebäudeRollen(database, rollen, adresseId));
            verträge.AddRange(GetBeteiligteRollen(database, rollen, adresseId));
            foreach (var r in 
                     from vertrag in verträge 
                     join gebäude in gebäuden on vertrag.GebäudeId equals gebäude.Id 
                     select new { vertrag, gebäude } )
            {
                r.vertrag.Gebäude = r.gebäude.BezeichnungMitNummer;
            }

            // Sorts with the ordering List.Sort finds for AdressVertrag; FillRollen keeps the
            // order of creation instead.
            verträge.Sort();
            return verträge;
        }

        /// <summary>
        /// Loads the tenant and owner links of the address, then fetches only the referenced
        /// contracts and flats by id list. A null link row maps to id 0 instead of failing.
        /// AdresseId is left unset on the entries because the caller already knows the address.
        /// </summary>
        private static List<AdressVertrag> GetMieterEigentümerVerträge(Database database, int adresseId)
        {
            var mieterAdressen = new MieteradressenManager(database).SelectByAdresse(adresseId);
            var eigentümerAdressen = new EigentümeradressenManager(database).SelectByAdresse(adresseId);

            var mieterIds = mieterAdressen.Select(x => x?.MieterId ?? 0).Distinct().ToList();
            var mieters = new MieterManager(database).SelectByIdList(mieterIds);

            var eigentümerIds = eigentümerAdressen.Select(x => x?.EigentümerId ?? 0).Distinct().ToList();
            var eigentümers = new EigentümerManager(database).SelectByIdList(eigentümerIds, false);

            // Flat ids from both contract kinds are merged and deduplicated so that all flats are
            // fetched in one query.
            var wohnungIds = mieters.Select(x => x?.WohnungId ?? 0).ToList();
            wohnungIds.AddRange(eigentümers.Select(x => x?.WohnungId ?? 0).ToList());
            wohnungIds = wohnungIds.Distinct().ToList();
            List<Wohnung> wohnungs = new WohnungenManager(database).SelectByIdList(wohnungIds, false);

            List<IVertrag> vertrags = new List<IVertrag>();
            vertrags.AddRange(mieters);
            vertrags.AddRange(eigentümers);
            var verträge = new List<AdressVertrag>();
            // Inner join on WohnungId: a contract whose flat is not found produces no entry.
            foreach (var z in
                     from vertrag in vertrags
                     join wohnung in wohnungs
                     on vertrag.WohnungId equals wohnung.Id
                     select new { vertrag, wohnung } )
            {
                // The sentinel end date compared here marks an open-ended contract and is shown as
                // "<offen>". Any other end date is formatted with the current culture's short date
                // pattern.
                var bis = z.vertrag.Bis == new DateTime(3000, 12, 31) ? "<offen>" : z.vertrag.Bis.ToShortDateString();
                // IstMieter selects between the tenant and owner role objects; the loaded Rolle
                // table is not consulted for these entries.
                Rolle rolle = z.vertrag.IstMieter
                                ? Rolle.GetMieterRolle()
                                : Rolle.GetEigentümerRolle();
                verträge.Add(new AdressVertrag()
                                 {
                                     Von = z.vertrag.Von,
                                     Bis = bis,
                                     Rolle = rolle,
                                     Original = z.vertrag,
                                     Wohnung = z.wohnung.BezeichnungMitNummer,
                                     GebäudeId = z.wohnung.GebäudeId
                                 });
            }

            return verträge;
        }

        /// <summary>
        /// In-memory variant used by FillRollen. It records AdresseId from the contract's Adresse
        /// so the caller can group the entries by address.
        /// </summary>
        private static List<AdressVertrag> GetMieterEigentümerVerträge(List<Eigentümer> eigentümers,
                                                                       List<Mieter> mieters,
                                                                       List<Wohnung> wohnungs)
        {
            var verträge = new List<AdressVertrag>();

            List<IVertrag> vertrags = new List<IVertrag>();
            vertrags.AddRange(mieters);
            vertrags.AddRange(eigentümers);
            foreach (var z in
                     from vertrag in vertrags.Where(((IVertrag vertrag) => vertrag.Adresse != null))
                     join wohnung in wohnungs
                     on vertrag.WohnungId equals wohnung.Id
                     select new { vertrag, wohnung } )
            {
                var bis = z.vertrag.Bis == new DateTime(3000, 12, 31) ? "<offen>" : z.vertrag.Bis.ToShortDateString();
                Rolle rolle = z.vertrag.IstMieter
                                ? Rolle.GetMieterRolle()
                                : Rolle.GetEigentümerRolle();
                verträge.Add(new AdressVertrag()
                                 {
                                     AdresseId = z.vertrag.Adresse.Id,
                                     Von = z.vertrag.Von,
                                     Bis = bis,
                                     Rolle = rolle,
                                     Original = z.vertrag,
                                     Wohnung = z.wohnung.BezeichnungMitNummer,
                                     GebäudeId = z.wohnung.GebäudeId
                                 });
            }

            return verträge;
        }

        /// <summary>
        /// Each GebäudeAdresse row of the address whose RolleId matches a loaded role yields one
        /// entry with that role and building. Rows with an unknown role are dropped by the inner
        /// join.
        /// </summary>
        private static List<AdressVertrag> GetGebäudeRollen(Database database,
                                                        List<Rolle> rollen, int adresseId)
        {
            List<AdressVertrag> verträge = new List<AdressVertrag>();
            List<GebäudeAdresse> gebäudeAdressen =
                new GebäudeAdressenManager(database).SelectByAdresse(adresseId);

            foreach (var gerol in
                     from rolle in rollen
                     join ra in gebäudeAdressen
                     on rolle.Id equals ra.RolleId
                     select new { rolle, ra })
            {
                verträge.Add(new AdressVertrag()
                                 {
                                     Rolle = gerol.rolle,
                                     GebäudeId = gerol.ra.GebäudeId,
                                 });
            }

            return verträge;
        }

        /// <summary>
        /// In-memory counterpart that also copies AdresseId from the link row so FillRollen can
        /// assign the entry to its address.
        /// </summary>
        private static List<AdressVertrag> GetGebäudeRollen(List<Rolle> rollen, List<GebäudeAdresse> list)
        {
            var verträge = new List<AdressVertrag>();

            foreach (var gerol in
                     from rolle in rollen
                     join ra in list
                     on rolle.Id equals ra.RolleId
                     select new { rolle, ra })
            {
                verträge.Add(new AdressVertrag()
                                 {
                                     Rolle = gerol.rolle,
                                     GebäudeId = gerol.ra.GebäudeId,
                                     AdresseId = gerol.ra.AdresseId
                                 });
            }

            return verträge;
        }

        /// <summary>
        /// Joins the address's process links first to roles and then to processes, so a link needs
        /// both a known role and a known process to yield an entry. The entry takes its GebäudeId
        /// from the process.
        /// </summary>
        private static List<AdressVertrag> GetBeteiligteRollen(Database database, List<Rolle> rollen, int adressId)
        {
            List<AdressVertrag> verträge = new List<AdressVertrag>();
            List<Vorgang> vorgangsList = new VorgängeManager(database).Select();
            List<VorgangAdresse> vorgangAdresses = new VorgangAdressenManager(database).SelectByAdresse(adressId);

            foreach (var rov in
                     from a in
                     (from rolle in rollen
                      join ra in vorgangAdresses
                      on rolle.Id equals ra.RolleId
                      select new { rolle, ra })
                     join vorg in vorgangsList on a.ra.VorgangId equals vorg.Id
                     select new { a.rolle, vorg, a.ra })
            {
                verträge.Add(new AdressVertrag()
                                 {
                                     Rolle = rov.rolle,
                                     GebäudeId = rov.vorg.GebäudeId
                                 });
            }

            return verträge;
        }

        /// <summary>
        /// In-memory counterpart. FillRollen passes only open processes, so links to finished
        /// processes yield nothing here. AdresseId comes from the link row.
        /// </summary>
        private static List<AdressVertrag> GetBeteiligteRollen(List<Rolle> rollen,
                                                               List<Vorgang> vorgänge,
                                                               List<VorgangAdresse> list)
        {
            var verträge = new List<AdressVertrag>();

            foreach (var rov in
                     from a in
                     (from rolle in rollen
                      join ra in list
                      on rolle.Id equals ra.RolleId
                      select new { rolle, ra })
                     join vorg in vorgänge on a.ra.VorgangId equals vorg.Id
                     select new { a.rolle, vorg, a.ra })
            {
                verträge.Add(new AdressVertrag()
                                 {
                                     Rolle = rov.rolle,
                                     GebäudeId = rov.vorg.GebäudeId,
                                     AdresseId = rov.ra.AdresseId
                                 });
            }

            return verträge;
        }
    }
}
