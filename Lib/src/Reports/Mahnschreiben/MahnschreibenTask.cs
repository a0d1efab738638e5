/*
 * Collects open items that are due today or earlier and have a Mahnstufe below 3, and turns them
 * into printable Master records. There are two outputs: one Master per building and address, or a
 * single overview Master holding every row. Both public entry points open a database and call
 * FillData, which loads and filters addresses, tenants, owners, flats and open items into instance
 * fields. GetMieters and GetEigentümers join those fields into Slave rows, and GetMasters or
 * GetMastersUebersicht then group or sort them. Because the joins and text lookups read fields
 * that only FillData sets, FillData must run first on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.Mahnschreiben
{
    public class MahnschreibenTask : BaseAbrechnungTask
    {
        /// <summary>
        /// These lists are null until FillData runs, and the join methods read them afterwards, so
        /// each print run reloads them.
        /// </summary>
        private List<Mieter> _mieters;
        private List<Eigentümer> _eigentümers;
        private List<OffenePosten> _offenePostens;
        private List<Lib.Model.Wohnung> _wohnungen;
        /// <summary>
        /// Combines the Verwalter record with the Verwalter bank account and is attached to every
        /// grouped Master.
        /// </summary>
        private Verwalter _verwalter;
        /// <summary>
        /// Holds the Mahnstufe texts and titles; GetMahnstufeText and GetMahnstufeTitel throw if
        /// this was never loaded.
        /// </summary>
        private Mahngebühren _mahngebühren;
        private List<Lib.Model.Adresse> _adressen;
        private List<MieterAdresse> _mieterAdressen;
        private List<EigentümerAdresse> _eigentümerAdressen;

        [NotNull]
        public List<Master> GetData([NotNull] DruckOptionen druckOptionen)
        {
            // The database is disposed when GetData_ returns, which is fine because GetMasters
            // materialises its results with ToList while the connection is open.
            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();

                return GetData_(db, druckOptionen);
            }
        }

        protected override string GetFileName()
        {
            return "MahnschreibenTask" + ".bin";
        }

        [NotNull]
        public List<Master> GetDataUebersicht([NotNull] DruckOptionen druckOptionen)
        {
            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();

                return GetDataUebersicht_(db, druckOptionen);
            }
        }

        [NotNull]
        private List<Master> GetData_(Database db, [NotNull] DruckOptionen druckOptionen)
        {
            // Must come first, since GetMieters and GetEigentümers read only the fields it fills.
            FillData(db, druckOptionen.GebäudeId, druckOptionen.MahnungenDruckAuswahl);

            var slaves = new List<Slave>();

            // Tenant rows are added before owner rows, but GetMasters regroups and sorts them, so
            // this order does not reach the output.
            if (druckOptionen.MieterDrucken)
            {
                slaves.AddRange(GetMieters());
            }

            if (druckOptionen.EigentümerDrucken)
            {
                slaves.AddRange(GetEigentümers());
            }

            return GetMasters(slaves, db);
        }

        [NotNull]
        private List<Master> GetDataUebersicht_(Database db, [NotNull] DruckOptionen druckOptionen)
        {
            FillData(db, druckOptionen.GebäudeId, druckOptionen.MahnungenDruckAuswahl);

            var slaves = new List<Slave>();

            if (druckOptionen.MieterDrucken)
            {
                slaves.AddRange(GetMieters());
            }

            if (druckOptionen.EigentümerDrucken)
            {
                slaves.AddRange(GetEigentümers());
            }

            // Same loading as GetData_, but every row ends up in one Master instead of being
            // grouped per address.
            return GetMastersUebersicht(slaves, db);
        }
        
        private void FillData(Database db, int? gebäudeId, MahnungenDruckAuswahl mahnungenDruckAuswahl)
        {
            var mm = new MieterManager(db);
            var em = new EigentümerManager(db);
            var om = new OffenepostenManager(db);
            var wm = new WohnungenManager(db);
            var adressenManager = new AdressenManager(db);
            var mieterAdressenManager = new MieteradressenManager(db);
            var eigentümerAdressenManager = new EigentümeradressenManager(db);

            // Addresses are loaded for all buildings, and the later joins keep only those linked
            // to a selected person.
            _adressen = adressenManager.Select(true);
            _mieterAdressen = mieterAdressenManager.Select();
            _eigentümerAdressen = eigentümerAdressenManager.Select();

            // Without a building id, open items, tenants, owners and flats come from every
            // building.
            if (!gebäudeId.HasValue)
            {
                _offenePostens = om.Select();
                _mieters = mm.Select();
                _eigentümers = em.Select();
                _wohnungen = wm.Select();
            }
            else
            {
                _offenePostens = om.SelectByGebäude(gebäudeId.Value);
                _mieters = mm.SelectByGebäude(gebäudeId.Value);
                _eigentümers = em.SelectByGebäude(gebäudeId.Value);
                _wohnungen = wm.SelectByGebäude(gebäudeId.Value, false);
            }

            // Keeps stages 0 to 2, because each row is printed with the text for Mahnstufe + 1.
            // For example, an item at stage 2 gets Text3, and an item at stage 3 is dropped.
            _offenePostens = _offenePostens.FindAll(x => x != null && x.FälligAm <= DateTime.Today && x.Mahnstufe < 3);

            // AlleGutschriftenAusschliessen drops every item with Betrag of 0 or less, so items of
            // 100 and -30 leave only 100. GesamtgutschriftenAusschliessen keeps or drops whole
            // per-person groups by their sum. Any other choice applies no extra filter.
            if (mahnungenDruckAuswahl == MahnungenDruckAuswahl.AlleGutschriftenAusschliessen)
            {
                _offenePostens = _offenePostens.FindAll(x => x != null && x.Betrag > 0);
            }
            else if (mahnungenDruckAuswahl == MahnungenDruckAuswahl.GesamtgutschriftenAusschliessen)
            {
                _offenePostens = Filtern(_offenePostens);
            }

            // Only persons with Mahnwesen set stay, and their open items drop out later in the
            // joins.
            _mieters = _mieters.FindAll(x => x != null && x.Mahnwesen);
            _eigentümers = _eigentümers.FindAll(x => x != null && x.Mahnwesen);

            var vm = new VerwalterManager(db);
            var bm = new BankkontenManager(db);

            var verwalter = vm.SelectById();
            var bankkonto = bm.SelectVerwalterBankkonto();

            _verwalter = new Verwalter(verwalter, bankkonto);

            // Loaded here so that the text lookups in GetMieters and GetEigentümers have their
            // source.
            _mahngebühren = new MahngebührenManager(db).SelectById();
        }

        /// <summary>
        /// Reloads Mahngebühren on each call. If BankVomGebäude is set, it returns the building's
        /// Hauptkonto and throws ApplicationException when none exists; otherwise it returns the
        /// Verwalter bank account.
        /// </summary>
        private Lib.Model.Bankkonto GetBankkonto(Database db, int gebäudeId)
        {
            var mm = new MahngebührenManager(db);
            var mahngebühren = mm.SelectById();

            if (mahngebühren.BankVomGebäude)
            {
                var gm = new GebäudekontenManager(db);
                var gebäudekonten = gm.SelectByGebäude(gebäudeId, GebäudekontoTyp.Gebäude, true);
                var hauptkonto = gebäudekonten.Find(x => x != null && x.Hauptkonto);

                if (hauptkonto == null)
                {
                    throw new ApplicationException("Für ausgewähltes Gebäude ist kein Hauptkonto definiert!");
                }

                return hauptkonto.Bankkonto;
            }
            else
            {
                var bm = new BankkontenManager(db);

                return bm.SelectVerwalterBankkonto();
            }
        }

        /// <summary>
        /// Items are grouped once by MieterId and once by EigentümerId, and a whole group is kept
        /// only if its Betrag sum is above zero. Items with neither id are dropped, and an item
        /// carrying both ids is judged in both passes.
        /// </summary>
        private List<OffenePosten> Filtern(List<OffenePosten> list)
        {
            var result = new List<OffenePosten>();

            //1. Alle Mietergruppen ermitteln
            var mieterQuery = from item in list
                              where item != null && item.MieterId != null
                              group item by item.MieterId into mieters
                              select mieters;

            //2. Summen der Mietergruppen pruefen
            foreach (var mg in mieterQuery)
            {
                var mieterList = mg.ToList();
                // For example, items of 100 and -30 sum to 70, so both are kept; items of 20 and
                // -50 sum to -30, so both are dropped.
                var sum = mieterList.Where(x => x != null).Sum(x => x.Betrag);

                if (sum > 0)
                {
                    result.AddRange(mieterList);
                }
            }

            //3. Alle Gruppen ermitteln
            var eigentuemerQuery = from item in list
                                   where item != null && item.EigentümerId != null
                                   group item by item.EigentümerId into eigs
                                   select eigs;

            //4. Summen der Eigentuemergruppen
            foreach (var eig in eigentuemerQuery)
            {
                var eigList = eig.ToList();
                var sum = eigList.Where(x => x != null).Sum(x => x.Betrag);

                if (sum > 0)
                {
                    result.AddRange(eigList);
                }
            }

            return result;
        }

        /// <summary>
        /// Produces exactly one Master, even for an empty list. Its rows are sorted by address,
        /// flat, due date and position, and Verwalter, Bankkonto and the Mahnstufe fields are left
        /// unset.
        /// </summary>
        [NotNull]
        private List<Master> GetMastersUebersicht([NotNull] List<Slave> slaves, Database db)
        {
            var masters = new List<Master>();

            var master = new Master()
            {
                Slave = slaves.Where(x => x != null).OrderBy(x => x.Adresse.Bezeichnung).ThenBy(x => x.Wohnung.BezeichnungMitNummer).ThenBy(x => x.FälligAm).ThenBy(x => x.Position).ToList()
            };

            masters.Add(master);            

            return masters;
        }

        [NotNull]
        private List<Master> GetMasters([NotNull] List<Slave> slaves, Database db)
        {            
            // Groups by building and address id, so one address with flats in two buildings yields
            // two Masters, each with its own bank account.
            var query = from slave in  slaves
                        group slave by new
                        {
                            slave.GebäudeId,
                            AdresseId = slave.Adresse.Id
                        } into g
                        select new Master()
                        {
                            // MaxMahnstufe is the highest current stage in the group, and the
                            // texts use that value without adding 1. For example, stages 0 and 1
                            // give Text1 and Titel1, while a group where every stage is 0 gets
                            // null text and title.
                            GebäudeId = g.Key.GebäudeId,
                            Adresse = g.ElementAt(0)?.Adresse,
                            Slave = g.OrderBy(x => x?.Wohnung.BezeichnungMitNummer).ThenBy(x => x?.FälligAm).ThenBy(x => x?.Position).ToList(),
                            MaxMahnstufe = g.Max(x => x?.Mahnstufe ?? 0),
                            Verwalter = _verwalter,
                            MahnstufeText = GetMahnstufeText(g.Max(x => x?.Mahnstufe ?? 0)),
                            MahnstufeTitel = GetMahnstufeTitel(g.Max(x => x?.Mahnstufe ?? 0))
                        };

            // Letters are ordered by the address Bezeichnung.
            var result = query.OrderBy(x => x?.Adresse?.Bezeichnung).ToList();

            foreach (var master in result)
            {
                // Runs one Mahngebühren lookup and one bank lookup per Master, so a missing
                // Hauptkonto aborts the whole run.
                var bankkonto = GetBankkonto(db, master.GebäudeId);
                master.Bankkonto = new Bankkonto(bankkonto);
            }

            return result;
        }

        [NotNull]
        private List<Slave> GetEigentümers()
        {
            // Inner joins link address, EigentümerAdresse, owner, flat and open item, so a row is
            // dropped if any link is missing. Each open item yields one Slave per address linked
            // to its owner.
            var query = from a in _adressen
                        join pers in _eigentümerAdressen
                            on a.Id equals pers.AdresseId
                        join eig in _eigentümers
                            on pers?.EigentümerId equals eig.Id
                        join wohnung in _wohnungen
                            on eig?.WohnungId equals wohnung.Id
                        join op in _offenePostens
                            on eig?.Id equals op.EigentümerId
                        select new
                        {
                            op,
                            adresse = new Adresse(a),
                            wohnung =
                            wohnung ??
                            throw new NullReferenceException(
                                $"Wohnung mit Id={eig?.WohnungId} wurde nicht gefunden!")
                        }
                        into result
                        let op = result.op
                        let adresse = result.adresse
                        let wohnung = result.wohnung
                        select new Slave(op, adresse, new Wohnung(wohnung, null))
                        {
                            // The building id comes from the owner's flat and drives the grouping
                            // in GetMasters; the row text is that of the next stage.
                            GebäudeId = result.wohnung.GebäudeId,
                            MahnstufeText = GetMahnstufeText(op.Mahnstufe + 1)
                        };

            return query.ToList();
        }

        [NotNull]
        private List<Slave> GetMieters()
        {
            // Same join chain as GetEigentümers, but through MieterAdresse, the tenant and the
            // tenant's flat and open items.
            var query = from a in _adressen
                        join pers in _mieterAdressen
                            on a.Id equals pers.AdresseId
                        join mieter in _mieters
                            on pers?.MieterId equals mieter.Id
                        join wohnung in _wohnungen
                            on mieter?.WohnungId equals wohnung.Id
                        join op in _offenePostens
                            on mieter?.Id equals op.MieterId
                        select new
                        {
                            op,
                            adresse = new Adresse(a),
                            wohnung =
                            wohnung ??
                            throw new NullReferenceException(
                                $"Wohnung mit Id={mieter?.WohnungId} wurde nicht gefunden!")
                        }
                        into result
                        let op = result.op
                        let adresse = result.adresse
                        let wohnung = result.wohnung
                        select new Slave(op, adresse, new Wohnung(wohnung, null))
                        {
                            // As for owners, the building id comes from the flat and the text is
                            // that of the next stage.
                            GebäudeId = result.wohnung.GebäudeId,
                            MahnstufeText = GetMahnstufeText(op.Mahnstufe + 1)
                        };

            return query.ToList();
        }

        /// <summary>
        /// Maps stages 1 to 3 to Text1 to Text3 and returns null for any other value, including 0.
        /// </summary>
        private string GetMahnstufeText(int mahnstufe)
        {
            if (_mahngebühren == null)
            {
                throw new NullReferenceException(nameof(_mahngebühren));
            }

            switch (mahnstufe)
            {
                case 1:
                    return _mahngebühren.Text1;
                case 2:
                    return _mahngebühren.Text2;
                case 3:
                    return _mahngebühren.Text3;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps stages 1 to 3 to Titel1 to Titel3 and returns null otherwise; only GetMasters uses
        /// it.
        /// </summary>
        private string GetMahnstufeTitel(int mahnstufe)
        {
            if (_mahngebühren == null)
            {
                throw new NullReferenceException(nameof(_mahngebühren));
            }

            switch (mahnstufe)
            {
                case 1:
                    return _mahngebühren.Titel1;
                case 2:
                    return _mahngebühren.Titel2;
                case 3:
                    return _mahngebühren.Titel3;
                default:
                    return null;
            }
        }
    }
}
