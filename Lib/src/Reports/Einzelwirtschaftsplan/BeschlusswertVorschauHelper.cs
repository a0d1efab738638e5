/*
 * Builds the preview rows for adopting newly computed charges per flat. The constructor requires a
 * non-empty list whose first entry has a building. From that building it loads, once, the existing
 * charges valid on or before the new date, newest first, and the building's reserve accounts.
 * GetList walks the Master entries and handles each flat only once. GetNeueKosten derives that
 * flat's new charges. GetListProWohnung pairs each new charge with the matching old one and the
 * name of its building account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Extensions;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.DlgBeschlussÜbernehmen;

namespace Lib.Reports.Einzelwirtschaftsplan
{
    public class BeschlusswertVorschauHelper
    {
        /// <summary>
        /// Maps allocation account ids to building account ids. Every reserve line that
        /// GetNeueKosten picks up needs an entry here, or the whole list fails.
        /// </summary>
        [NotNull] private readonly List<BeschlussZuordnung> _zuordnungen;
        [NotNull] private readonly List<Master> _abrechnungsdaten;
        private readonly DateTime _gültigAb;

        [NotNull] private readonly List<Wohnungskosten> _alteKosten;
        [NotNull] private readonly List<Gebäudekonto> _gebäudekontos;


        public BeschlusswertVorschauHelper(Database database, DateTime gültigAb, [NotNull] List<BeschlussZuordnung> zuordnungen, [NotNull] List<Master> abrechnungsdaten)
        {
            if (database == null) throw new ArgumentNullException(nameof(database));
            _abrechnungsdaten = abrechnungsdaten ?? throw new ArgumentNullException(nameof(abrechnungsdaten));
            _gültigAb = gültigAb;
            _zuordnungen = zuordnungen;

            // Only the first entry is checked, and its building is used for all lookups below. The
            // buildings of later entries are never compared with it.
            if (_abrechnungsdaten.Count == 0 || _abrechnungsdaten[0] == null) throw new NullReferenceException("_abrechnungsdaten.Count == 0 || _abrechnungsdaten[0] == null");
            if (_abrechnungsdaten[0].Gebäude == null) throw new NullReferenceException("abrechnungsdaten[0].Gebäude");

            // Charges starting after the new date are excluded. Sorting newest first makes the
            // Find in GetListProWohnung return the latest earlier charge. For example, of two
            // qualifying charges from different dates, the later one wins.
            _alteKosten = new WohnungskostenManager(database).SelectByGebäude(_abrechnungsdaten[0].Gebäude.Id)
                .FindAll(x => x != null && x.GültigAb <= gültigAb)
                .OrderByDescending(x => x.GültigAb).ToList();

            // The reserve accounts are loaded through the id of Gebäude.Original, whereas the old
            // charges above use Gebäude.Id. GetListProWohnung takes the display names from this
            // list and throws when an id is missing.
            _gebäudekontos = new GebäudekontenManager(database).SelectByGebäude(_abrechnungsdaten[0].Gebäude.Original.Id, GebäudekontoTyp.Rücklage, false);
        }

        [NotNull]
        public List<BeschlusswertVorschau> GetList()
        {
            List<BeschlusswertVorschau> lst = new List<BeschlusswertVorschau>();
            if (_abrechnungsdaten.Count > 0)
            {
                // A flat that appears in several Masters gets rows only from the first of them;
                // later Masters for the same flat are skipped entirely.
                List<int> bereitsVerarbeitet = new List<int>();

                foreach (Master master in _abrechnungsdaten.Where(x => x != null))
                {
                    if (bereitsVerarbeitet.Exists(x => x == master.Wohnung.Id) == false)
                    {
                        lst.AddRange(GetListProWohnung(master));
                        bereitsVerarbeitet.Add(master.Wohnung.Id);
                    }
                }
            }
            return lst;
        }

        [NotNull]
        private List<Wohnungskosten> GetNeueKosten([NotNull]Master master)
        {
            List<Wohnungskosten> lst = new List<Wohnungskosten>();

            // Das Hausgeld
            if (master.HausgeldGerundet.Equals(0.0) == false)
            {
                lst.Add(new Wohnungskosten{
                    Betrag = master.HausgeldGerundet,
                    GültigAb = _gültigAb,
                    Typ = EinnahmeArt.Hausgeld,
                    WohnungId = master.Wohnung.Id
                });
            }

            // Rücklagen
            foreach (Slave slave in master.Slave.FindAll(x => x?.Abrechnungsdaten != null && x.Abrechnungsdaten.Typ == 60))
            {
                // Each line selected above (data type 60) must have a mapping for its allocation
                // account's original id. A missing mapping aborts with an error naming the
                // account.
                BeschlussZuordnung lstZuordnungen = _zuordnungen.Find(x => x != null && x.UmlagekontoId == slave.Umlagekonto.Original.Id);
                if (lstZuordnungen == null) throw new ApplicationException("Es existiert keine Zuordnung mit der Umlagekonto '" + slave.Umlagekonto.Bezeichnung + "'");

                Wohnungskosten kostenNeu = new Wohnungskosten{
                    Typ = EinnahmeArt.Rücklage,
                    WohnungId = master.Wohnung.Id,
                    Betrag = slave.ZuZahlen,
                    GültigAb = _gültigAb,
                    GebäudekontoId = lstZuordnungen.GebäudekontoId,
                };

                lst.Add(kostenNeu);
            }

            // es kann auch mehrere Zuordnungen einer Umlagekonto auf ein Gebäudekonto geben. Also hier die addieren!
            lst = lst.Where(x => x!=null).GroupBy(kosten => new { kosten.Typ, kosten.WohnungId, kosten.GebäudekontoId })
                .Select(g =>
                {
                    if (g.Key == null) throw new NullReferenceException("g?.Key");

                    // The grouping above merges lines with the same type, flat and building
                    // account. Each amount is rounded with the Round extension before summing, so
                    // the total is the sum of rounded values rather than the rounded sum. The
                    // house charge has no building account and forms its own group.
                    Wohnungskosten kosten = new Wohnungskosten
                    {
                        Typ = g.Key.Typ,
                        WohnungId = g.Key.WohnungId,
                        GültigAb = _gültigAb,
                        GebäudekontoId = g.Key.GebäudekontoId,
                        Betrag = g.Where(x => x != null).Sum(x => x.Betrag.Round())
                    };
                    return kosten;
                }).ToList();

            return lst;
        }

        [NotNull]
        private List<BeschlusswertVorschau> GetListProWohnung([NotNull] Master master)
        {
            List<BeschlusswertVorschau> lst = new List<BeschlusswertVorschau>();

            List<Wohnungskosten> neueKosten = GetNeueKosten(master);
            
            // Only this flat's old charges are considered. They keep the newest-first order from
            // the constructor.
            List<Wohnungskosten> alteKosten = _alteKosten.FindAll(x => x != null && x.WohnungId == master.Wohnung.Id);

            foreach (Wohnungskosten neu in neueKosten)
            {
                // das Gebäudekonto heraussuchen
                string gebäudekonto = null;
                // House charge rows have no building account, so their displayed account name
                // stays null.
                if (neu.GebäudekontoId != null)
                {
                    // das Gebäudekonto, dass angezeigt wird, ist das aktuelle, nicht die im Beschluss!
                    Gebäudekonto gkonto = _gebäudekontos.Find(x => x != null && x.Id == neu.GebäudekontoId.Value);
                    if (gkonto == null)
                        throw new ApplicationException($"Gebäudekonto mit der Id=={neu.GebäudekontoId} habe ich nicht gefunden!");
                    gebäudekonto = gkonto.Bezeichnung;
                }

                // das alte Kosten-Objekt suchen (über EinnahmeArt und Gebäudekonto holen!)
                Wohnungskosten alt = alteKosten.Find(x => x != null && x.Typ == neu.Typ && x.GebäudekontoId.GetValueOrDefault() == neu.GebäudekontoId.GetValueOrDefault());

                // In the Find above, a missing building account id compares as 0. An old house
                // charge without an account therefore matches the new one. If nothing matches,
                // KostenAlt is null and the row is treated as new.
                BeschlusswertVorschau vorschau = new BeschlusswertVorschau(master.Wohnung.Original, neu, alt, gebäudekonto);
                lst.Add(vorschau);
            }

            return lst;
        }
    }
}
