/*
 * Produces the data rows for the meter overview report. GetData opens a database, builds the list
 * through GetData_ and saves it, so GetTestData can later reload the same list without a database.
 * GetData_ takes one chosen building or all active ones and loads tenants and owners overlapping
 * the period once for all of them. For each building it loads apartments, meters filtered by
 * GetZählersGefiltert, and readings. For each apartment and contract it emits one Master whose
 * Slave rows pair a ZählerRep with a ZählerstandRep. Master and Vertrag are the same types the
 * cost-allocation task in this namespace produces.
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

    /// <summary>
    /// Builds the meter overview: like the cost-allocation report, but with selectable consumption
    /// types and optional building meters.
    /// </summary>
    public class ZählerübersichtTask : BaseAbrechnungTask
    {
        protected override string GetFileName() => "Zählerdaten.bin";

        [NotNull]
        public List<Master> GetTestData()
        {
            // Reads back the list saved by the last GetData call; the cast assumes the saved
            // object is a List<Master>.
            var list = (List<Master>)ReadData();
            if (list == null)
            {
                // A null list means GetData has not saved anything yet, so the user is asked to
                // run the report first.
                throw new ApplicationException("Bitte erst einmal den Report 'Zählerdaten' ausführen!");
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
                list = GetData_(db, optionen);
                // Saving happens inside the using block, before the database is disposed, and
                // stores exactly the list that is returned.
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
            // A building filter yields a one-element list, so the loop below runs once.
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
            // Tenants are fetched once for all buildings and narrowed per apartment later; only
            // contracts sharing days with the chosen period survive.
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

                if (optionen.WohnungId != null)
                {
                    // Here the apartment filter runs before sorting, and the building-meter row is
                    // appended after, so it always comes last.
                    wohnungs = wohnungs.FindAll(x => x != null && x.Id == optionen.WohnungId);
                }

                // Sorting after the filter keeps the apartment rows in sorted order, with the
                // optional building-meter row added after it.
                wohnungs.Sort();
                if (optionen.GebäudezählerDrucken)
                {
                    // Pseudo-apartment with Id 0 collects meters not tied to any apartment.
                    wohnungs.Add(new Lib.Model.Wohnung { Bezeichnung = "Gebäudezähler" });
                }

                // Meters already reduced to the selected consumption types, in the group order
                // built by GetZählersGefiltert.
                List<Zähler> zählers = GetZählersGefiltert(db, gebäude.Id, optionen);

                ZählerständeManager zm = new ZählerständeManager(db);

                List<Zählerstand> zählerstands = zm.SelectByGebäude(gebäude.Id);

                // The helper gets all readings of the building; its Zählern list replaces the
                // filtered list, and the later steps work on those meter objects.
                ZählerverbrauchHelper zvh =
                    new ZählerverbrauchHelper(zählers, zählerstands, gebäude.BenutzeGlobalWmz, false);
                zählers = zvh.Zählern;

                foreach (var wohnung in wohnungs)
                {
                    var mieters = alleMieter.FindAll(x => x != null && x.WohnungId == wohnung.Id);

                    var eigentümers = alleEigentümer.FindAll(x => x != null && x.WohnungId == wohnung.Id);

                    List<Zähler> zählerForWohnung;
                    // Id 0 marks the building-meter row; it takes meters whose WohnungId is null.
                    if (wohnung.Id == 0)
                    {
                        zählerForWohnung = zählers.FindAll(x => x != null && x.WohnungId == null);
                    }
                    else
                    {
                        zählerForWohnung = zählers.FindAll(x => x != null && x.WohnungId == wohnung.Id);
                    }

                    // The placeholder contract spans DateTime.MinValue to DateTime.MaxValue, so
                    // its overlap with the period is the whole period. A print type other than
                    // tenant or owner therefore gives one Master per apartment.
                    IEnumerable<IVertrag> vertragRolles = new List<IVertrag> { new Mieter { Von = DateTime.MinValue, Bis = DateTime.MaxValue } };
                    // The building-meter row never uses tenant or owner contracts; it keeps the
                    // single placeholder contract.
                    if (wohnung.Id != 0)
                    {
                        if (optionen.DruckTyp == ZählerdruckTyp.Mieter)
                        {
                            vertragRolles = mieters;
                        }
                        else if (optionen.DruckTyp == ZählerdruckTyp.Eigentümer)
                        {
                            vertragRolles = eigentümers;
                        }
                    }

                    // Contracts print oldest first; a null Von sorts before every date.
                    vertragRolles = vertragRolles.OrderBy(x => x?.Von);

                    // Unlike the cost-allocation report, null contracts are not skipped here.
                    foreach (var mieterOrEigentümer in vertragRolles)
                    {
                        List<Slave> all = new List<Slave>();

                        // A null overlap means this contract has no days in the period; the Master
                        // is still emitted, if the apartment has meters, but with an empty Slave
                        // list.
                        var periode = optionen.Periode.GetGemeinsamesTeil(mieterOrEigentümer.Periode);

                        if (periode != null)
                        {
                            foreach (var zähler in zählerForWohnung)
                            {
                                // Consumption values of the meter's readings are filled before
                                // they are filtered by date.
                                ZählerverbrauchHelper.FillZählerstandverbräuche(zähler);
                                // Readings count only if their reference date lies inside the
                                // overlap of period and contract.
                                var zst = zähler.Zählerstände.FindAll(x => x != null && periode.IstInPeriode(x.Stichtag));
                                // A single empty reading keeps the meter on the printout when no
                                // reading falls inside the overlap.
                                if (zst.Count == 0)
                                {
                                    zst.Add(new Zählerstand());
                                }

                                // The type label depends only on the meter, so it is computed once
                                // and shared by all its rows.
                                var zählerVerbrauchsart = GetVerbrauchsart(zähler);

                                foreach (var zählerstand in zst)
                                {
                                    // Tenant and owner are the first contracts of this apartment
                                    // covering the reading's Stichtag; if none covers it, the name
                                    // passed on is null.
                                    Mieter mieter =
                                        mieters.Find(x => x != null && x.Periode.IstInPeriode(zählerstand.Stichtag));
                                    Eigentümer eigentümer = eigentümers.Find(x =>
                                        x != null && x.Periode.IstInPeriode(zählerstand.Stichtag));

                                    ZählerstandRep zs = new ZählerstandRep(zählerstand, mieter?.Bezeichnung,
                                        eigentümer?.Bezeichnung);
                                    all.Add(new Slave(new ZählerRep(zähler, zählerVerbrauchsart), zs));
                                }
                            }
                        }

                        // Apartments without any selected meter produce no Master, even when
                        // contracts exist.
                        if (zählerForWohnung.Count > 0)
                        {
                            // DruckHinweis is true if any row's meter has no Eichfrist or one
                            // before today. For example, a null Eichfrist makes the comparison
                            // false, and the negation turns it into true. An Eichfrist of
                            // yesterday also flags the Master, while one of today does not.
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
            }

            return result;
        }

        /// <summary>
        /// Maps a meter to its printed type label; hot and cold water share "Wasser", unlisted
        /// types become "Sonstiges".
        /// </summary>
        private string GetVerbrauchsart([NotNull]Zähler zähler)
        {
            // Heizung, Strom, Kostenumlage, Wärmezähler and Benutzerdefiniert print under their
            // enum names. Kostenumlage meters are never selected by GetZählersGefiltert, so that
            // case does not arise from this report's own data.
            switch (zähler.Verbrauchsart)
            {
                case Verbrauchsart.Heizung:
                case Verbrauchsart.Strom:
                case Verbrauchsart.Kostenumlage:
                case Verbrauchsart.Wärmezähler:
                case Verbrauchsart.Benutzerdefiniert:
                    return zähler.Verbrauchsart.ToString();
                case Verbrauchsart.Warmwasser:
                case Verbrauchsart.Kaltwasser:
                    return "Wasser";
                default:
                    return "Sonstiges";
            }
        }

        private List<Zähler> GetZählersGefiltert(Database db, int gebäudeId, [NotNull] VerbrauchOptionen optionen)
        {
            // The result is built group by group, so meters of one type stay together even if the
            // sort order would interleave them.
            List<Zähler> result = new List<Zähler>();
            ZählerManager zm = new ZählerManager(db);
            var zählers = zm.SelectByGebäude(gebäudeId);
            // Inactive meters are removed before consumption types are filled, unlike the
            // cost-allocation variant.
            zählers = zählers.FindAll(x => x != null && (x.InaktivAb == null || x.InaktivAb >= optionen.Von));

            UmlageschlüsselManager um = new UmlageschlüsselManager(db);
            var ums = um.SelectByGebäude(gebäudeId);
            // Consumption types are filled from the building's allocation keys; the type filters
            // below depend on this step.
            ZählerManager.FillVerbrauchsart(zählers, ums);
            // Sorting happens once; each type group below keeps this order, but groups are
            // appended in fixed order Heizung, Strom, Wasser, Wärmezähler, Benutzerdefiniert.
            zählers.Sort();

            // Kostenumlage meters are never selected here; they belong to the cost-allocation
            // report.
            if (optionen.PrintHeizung)
            {
                // Each meter has one Verbrauchsart, so it lands in at most one group and never
                // appears twice.
                result.AddRange(zählers.FindAll(x => x != null && x.Verbrauchsart == Verbrauchsart.Heizung));
            }

            if (optionen.PrintStrom)
            {
                result.AddRange(zählers.FindAll(x => x != null && x.Verbrauchsart == Verbrauchsart.Strom));
            }

            if (optionen.PrintWasser)
            {
                // Cold and hot water form one group and keep their mutual sorted order, matching
                // the shared "Wasser" label.
                result.AddRange(zählers.FindAll(x =>
                    x != null &&
                    (x.Verbrauchsart == Verbrauchsart.Kaltwasser || x.Verbrauchsart == Verbrauchsart.Warmwasser)));
            }

            if (optionen.PrintWärmezähler)
            {
                result.AddRange(zählers.FindAll(x => x != null && x.Verbrauchsart == Verbrauchsart.Wärmezähler));
            }

            if (optionen.PrintBenutzerdefiniert)
            {
                result.AddRange(
                    zählers.FindAll(x => x != null && x.Verbrauchsart == Verbrauchsart.Benutzerdefiniert));
            }

            return result;
        }
    }

    /// <summary>
    /// One printed row: a meter paired with one of its readings.
    /// </summary>
    [Serializable]
    public class Slave
    {
        /// <summary>
        /// Both parts are stored as given; the report reads a row's meter data through Zähler and
        /// its reading through Stand.
        /// </summary>
        public Slave(ZählerRep zähler, ZählerstandRep zählerstand)
        {
            Stand = zählerstand;
            Zähler = zähler;
        }

        public ZählerRep Zähler { get; }
        public ZählerstandRep Stand { get; }
    }

    /// <summary>
    /// Report view of a meter; text fields return empty instead of null.
    /// </summary>
    [Serializable]
    public class ZählerRep
    {
        [NotNull]
        private Zähler _zähler;

        /// <summary>
        /// The type label comes from the caller rather than from the meter. This report uses the
        /// GetVerbrauchsart mapping, while the cost-allocation report passes "sonstige".
        /// </summary>
        public ZählerRep([NotNull]Zähler zähler, string verbrauchstyp)
        {
            _zähler = zähler;
            Verbrauchstyp = verbrauchstyp;
        }

        /// <summary>
        /// All properties read through to the wrapped meter, so they reflect its state when the
        /// report reads them.
        /// </summary>
        public int Id => _zähler.Id;

        public string Verbrauchstyp { get; }
        public string Nummer => _zähler.Nummer ?? "";
        public string Bezeichnung => _zähler.Bezeichnung ?? "";
        public string Montageort => _zähler.Montageort ?? "";
        /// <summary>
        /// Every kind other than fortlaufend is shown as "resetbar".
        /// </summary>
        public string Art => _zähler.Art != ZählerArt.fortlaufend ? "resetbar" : "fortlaufend";
        public DateTime? Einbaudatum => _zähler.Einbaudatum;
        public double Umrechnungsfaktor => _zähler.Umrechnungsfaktor;
        /// <summary>
        /// Exposes EichfristAblauf; a null value here sets DruckHinweis on the enclosing Master.
        /// </summary>
        public DateTime? Eichfrist => _zähler.EichfristAblauf;
        public DateTime? Inaktiv => _zähler.InaktivAb;
        /// <summary>
        /// Bemerkung is passed through without the empty-string replacement used for Nummer,
        /// Bezeichnung and Montageort.
        /// </summary>
        public string Bemerkung => _zähler.Bemerkung;
    }

    /// <summary>
    /// Report view of a reading, with the tenant and owner names valid on its reference date.
    /// </summary>
    [Serializable]
    public class ZählerstandRep
    {
        [NotNull]
        private readonly Zählerstand _zählerstand;

        /// <summary>
        /// The mieter and eigentümer names may be null when no contract of the apartment covers the
        /// reading's Stichtag.
        /// </summary>
        public ZählerstandRep([NotNull] Zählerstand zählerstand, string mieter, string eigentümer)
        {
            _zählerstand = zählerstand;
            Mieter = mieter;
            Eigentümer = eigentümer;
        }

        public int ZählerId => _zählerstand.ZählerId;

        public DateTime? Ablesedatum => _zählerstand.Ablesedatum;
        public DateTime Stichtag => _zählerstand.Stichtag;
        public string Bemerkung => _zählerstand.Bemerkung;
        /// <summary>
        /// Alt and Neu are passed through as the raw values of the wrapped reading; for the
        /// placeholder reading they are whatever a new Zählerstand holds.
        /// </summary>
        public double Alt => _zählerstand.Alt;
        /// <summary>
        /// Neu exposes the reading's Stand value.
        /// </summary>
        public double Neu => _zählerstand.Stand;
        public double Verbrauch => _zählerstand.Verbrauch;

        public string Mieter { get; }
        public string Eigentümer { get; }
    }
}
