/*
 * Builds report rows for meters of type Kostenumlage. For each selected building and apartment it
 * adds one Master per contract: a tenant, an owner, or one open-ended placeholder. Each Master
 * holds one Slave per meter reading inside the overlap of contract and report period. GetData
 * opens a database, delegates to GetData_ and persists the list with SaveData. GetTestData reads
 * that persisted list back, so it fails until GetData has run once. Vertrag and Master are
 * serializable carriers of the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.Optionen;

namespace Lib.Reports.Zählerübersicht
{
    using Gebäude = Lib.Model.Gebäude;

    public class KostenumlagenTask : BaseAbrechnungTask
    {
        protected override string GetFileName() => "Kostenumlagen.bin";

        [NotNull]
        public List<Master> GetTestData()
        {
            // A null result from ReadData stays null and is reported below; a stored object of
            // another type makes this cast throw.
            var list = (List<Master>)ReadData();
            if (list == null)
            {
                throw new ApplicationException("Bitte erst einmal den Report 'Kostenumlagen' ausführen!");
            }
            return list;
        }

        [NotNull]
        public List<Master> GetData([NotNull] VerbrauchOptionen optionen)
        {
            List<Master> list;
            using (Database db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                // The list is saved before the using block disposes the database, and the same
                // list is returned.
                list = GetData_(db, optionen);
                SaveData(list);
            }
            return list;
        }

        [NotNull]
        public List<Master> GetData_(Database db, [NotNull] VerbrauchOptionen optionen)
        {
            var result = new List<Master>();

            GebäudenManager gebäudenManager = new GebäudenManager(db);
            List<Gebäude> gebäudens;
            // With a GebäudeId only that building is used; otherwise the active buildings come
            // sorted.
            if (optionen.GebäudeId != null)
            {
                gebäudens = new List<Gebäude>();
                gebäudens.Add(gebäudenManager.Select(optionen.GebäudeId.Value));
            }
            else
            {
                gebäudens = gebäudenManager.SelectSortiertAktive();
            }

            MieterManager mm = new MieterManager(db);
            // Tenants and owners are loaded once for all buildings and kept only if their period
            // shares at least one day with the report period.
            var alleMieter = mm
                .SelectKomplett()
                .FindAll(x => x != null && x.Periode.HatGemeinsameTage(optionen.Periode));

            EigentümerManager em = new EigentümerManager(db);
            var alleEigentümer = em
                .SelectKomplett()
                .FindAll(x => x != null && x.Periode.HatGemeinsameTage(optionen.Periode));

            foreach (var gebäude in gebäudens)
            {
                WohnungenManager wohnungenManager = new WohnungenManager(db);
                var wohnungs = wohnungenManager.SelectByGebäude(gebäude.Id);
                wohnungs.Sort();
                // The apartment filter runs inside every building, so buildings not containing
                // that apartment add no rows.
                if (optionen.WohnungId != null)
                {
                    wohnungs = wohnungs.FindAll(x => x != null && x.Id == optionen.WohnungId);
                }

                List<Zähler> zählers = GetZählersGefiltert(db, gebäude.Id, optionen);

                ZählerständeManager zm = new ZählerständeManager(db);

                List<Zählerstand> zählerstands = zm.SelectByGebäude(gebäude.Id);

                // The helper's Zählern list replaces the filtered meters and is what the loops
                // below use.
                ZählerverbrauchHelper zvh =
                    new ZählerverbrauchHelper(zählers, zählerstands, gebäude.BenutzeGlobalWmz, false);
                zählers = zvh.Zählern;

                foreach (var wohnung in wohnungs)
                {
                    var mieters = alleMieter.FindAll(x => x != null && x.WohnungId == wohnung.Id);

                    var eigentümers = alleEigentümer.FindAll(x => x != null && x.WohnungId == wohnung.Id);

                    var zählerForWohnung = zählers.FindAll(x => x != null && x.WohnungId == wohnung.Id);

                    // Default for print types other than Mieter and Eigentümer: a placeholder
                    // tenant spanning MinValue to MaxValue, giving exactly one Master per
                    // apartment over the full report period.
                    IEnumerable<IVertrag> vertragRolles = new List<IVertrag> { new Mieter { Von = DateTime.MinValue, Bis = DateTime.MaxValue } };
                    if (optionen.DruckTyp == ZählerdruckTyp.Mieter)
                    {
                        vertragRolles = mieters;
                    }
                    else if (optionen.DruckTyp == ZählerdruckTyp.Eigentümer)
                    {
                        vertragRolles = eigentümers;
                    }

                    // Sorts by start date; null entries are sorted along and then skipped in the
                    // loop.
                    vertragRolles = vertragRolles.OrderBy(x => x?.Von);

                    foreach (var mieterOrEigentümer in vertragRolles.Where(x => x != null))
                    {
                        // A null overlap still yields a Master, just with an empty Slave list.
                        var periode = optionen.Periode.GetGemeinsamesTeil(mieterOrEigentümer.Periode);

                        List<Slave> all = new List<Slave>();

                        if (periode != null)
                        {
                            foreach (var zähler in zählerForWohnung)
                            {
                                // Runs again for every contract, because the meter loop sits
                                // inside the contract loop.
                                ZählerverbrauchHelper.FillZählerstandverbräuche(zähler);

                                if (zähler.Zählerstände == null)
                                {
                                    throw new NullReferenceException(nameof(zähler));
                                }

                                var zst = zähler.Zählerstände.FindAll(x => x != null && periode.IstInPeriode(x.Stichtag));

                                // A meter with no reading in the period still gets one row, built
                                // from an empty Zählerstand.
                                if (zst.Count == 0)
                                {
                                    zst.Add(new Zählerstand());
                                }

                                foreach (var zählerstand in zst)
                                {
                                    // Tenant and owner are both looked up by reading date,
                                    // whatever the print type.
                                    Mieter mieter =
                                        mieters.Find(x => x != null && x.Periode.IstInPeriode(zählerstand.Stichtag));
                                    Eigentümer eigentümer = eigentümers.Find(x =>
                                        x != null && x.Periode.IstInPeriode(zählerstand.Stichtag));

                                    ZählerstandRep zs = new ZählerstandRep(zählerstand, mieter?.Bezeichnung,
                                        eigentümer?.Bezeichnung);
                                    all.Add(new Slave(new ZählerRep(zähler, "sonstige"), zs));
                                }
                            }
                        }

                        Master master = new Master
                        {
                            Von = optionen.Von,
                            Bis = optionen.Bis,
                            Gebäude = new GebäudeBase(gebäude),
                            Wohnung = new Wohnung(wohnung, null),
                            Vertrag =
                                new Vertrag(mieterOrEigentümer.Bezeichnung, mieterOrEigentümer.Id, optionen.DruckTyp),
                            DruckHinweis =
                                all.Exists(x => !(x?.Zähler?.Eichfrist >= DateTime.Today)),
                            Slave = all
                        };
                        result.Add(master);
                    }
                }
            }
            return result;
        }

        [NotNull]
        private List<Zähler> GetZählersGefiltert(Database db, int gebäudeId, [NotNull] VerbrauchOptionen optionen)
        {
            UmlageschlüsselManager um = new UmlageschlüsselManager(db);
            var ums = um.SelectByGebäude(gebäudeId);
            ZählerManager zm = new ZählerManager(db);
            var zählers = zm.SelectByGebäude(gebäudeId);
            ZählerManager.FillVerbrauchsart(zählers, ums);

            var result = zählers
                .FindAll(x => x != null && (x.InaktivAb == null || x.InaktivAb >= optionen.Von))
                .FindAll(x => x != null && x.Verbrauchsart == Verbrauchsart.Kostenumlage);
            result.Sort();
            return result;
        }
    }

    [Serializable]
    public class Vertrag
    {
        public Vertrag(string bezeichnung, int id, ZählerdruckTyp druckTyp)
        {
            Id = id;
            Bezeichnung = bezeichnung;
            // Rolle is the enum name of the print type, for example "Mieter".
            Rolle = druckTyp.ToString();
        }

        public int Id { get; }
        public string Bezeichnung { get; }
        public string Rolle { get; }
    }

    [Serializable]
    public class Master
    {
        /// <summary>
        /// Von and Bis come from the options, not from the clipped contract overlap.
        /// </summary>
        public DateTime Von { get; set; }
        public DateTime Bis { get; set; }
        public GebäudeBase Gebäude { get; set; }
        public Wohnung Wohnung { get; set; }
        public Vertrag Vertrag { get; set; }
        public List<Slave> Slave { get; set; }
        public bool DruckHinweis { get; set; }
    }
}
