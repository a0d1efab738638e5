/*
 * Computes one owner's share of special levies (Sonderumlagen) against the total over all owners,
 * for house money (Hausgeld) and for reserves (Rücklagen). The constructor does all the filtering
 * and grouping once. It keeps only period bookings of type Sonderumlage that carry an owner,
 * splits them into paid Hausgeld, demanded Hausgeld and reserve bookings, and groups them by
 * booking target (Buchungsziel). Reserves are grouped first by building account and then by
 * target. A second booking list (Erfassung) contributes only reserve groups. The public methods
 * just read these lists and sum Betrag over owner or payment filters; nothing changes them after
 * construction.
 */
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using System.Collections.Generic;
using System.Linq;

namespace Lib.Helpers
{
    public class SonderumlagenHelper
    {
        #region private Felder

        /// <summary>
        /// Groups of paid Hausgeld levy bookings, one per booking target; each group's Betrag is
        /// the total over all owners.
        /// </summary>
        private readonly List<ZielSumme> _istHausgeldZiele;
        private readonly List<ZielSumme> _sollHausgeldZiele;
        /// <summary>
        /// Reserve groups built from the period bookings; _rücklagenZieleErfassung holds the same
        /// structure built from the Erfassung bookings.
        /// </summary>
        private readonly List<KontoZiele> _rücklagenZiele;
        private readonly List<KontoZiele> _rücklagenZieleErfassung;
        private readonly List<Buchung> _istHausgeldBuchungen;
        private readonly List<Buchung> _sollHausgeldBuchungen;
        private readonly List<Buchung> _rücklagenBuchungen;

        #endregion


        #region Ctor

        public SonderumlagenHelper(Database database, List<Buchung> buchungenPeriode, List<Buchung> buchungenErfassung)
        {
            var ziele = new BuchungszieleManager(database).SelectSortiert();

            // Bookings without an EigentümerId are dropped here, so every total below covers only
            // bookings assigned to an owner.
            var umlagen = buchungenPeriode.FindAll(x => x.EigentümerId.HasValue && x.Einnahmeart == EinnahmeArt.Sonderumlage);

            // Hausgeld is split into paid and demanded at this point, while reserve bookings stay
            // together and are split into Ist and Soll later. A Hausgeld booking with neither
            // IstZahlung nor IstForderung falls into neither list.
            _istHausgeldBuchungen = umlagen.FindAll(x => x.EinnahmeartSonderumlage == EinnahmeArt.Hausgeld && x.IstZahlung);
            _sollHausgeldBuchungen = umlagen.FindAll(x => x.EinnahmeartSonderumlage == EinnahmeArt.Hausgeld && x.IstForderung);
            _rücklagenBuchungen = umlagen.FindAll(x => x.EinnahmeartSonderumlage == EinnahmeArt.Rücklage);

            _istHausgeldZiele = GetBuchungsziele(_istHausgeldBuchungen, ziele);
            _sollHausgeldZiele = GetBuchungsziele(_sollHausgeldBuchungen, ziele);
            _rücklagenZiele = GetBuchungszieleProGebäudekonto(_rücklagenBuchungen, ziele);

            var rücklagenErfassung = buchungenErfassung.FindAll(x => x.EigentümerId.HasValue && x.Einnahmeart == EinnahmeArt.Sonderumlage && x.EinnahmeartSonderumlage == EinnahmeArt.Rücklage);

            _rücklagenZieleErfassung = GetBuchungszieleProGebäudekonto(rücklagenErfassung, ziele);
        }

        #endregion

        #region öffentliche Methoden

        /// <summary>
        /// Sums one owner's bookings and all owners' bookings from the paid or demanded list. For
        /// example, if owner 7 paid 100 and the others paid 300, the result has Betrag 100 and
        /// BetragGesamt 400. Bezeichnung is left unset.
        /// </summary>
        public BenannteSumme GetHausgeld(int eigentümerId, bool istZahlung)
        {
            var buchungen = istZahlung ? _istHausgeldBuchungen : _sollHausgeldBuchungen;

            var betrag = buchungen.FindAll(x => x.EigentümerId == eigentümerId).Sum(x => x.Betrag);
            var betragGesamt = buchungen.Sum(x => x.Betrag);

            return new BenannteSumme
            {
                Betrag = betrag,
                BetragGesamt = betragGesamt
            };
        }

        /// <summary>
        /// Returns one entry per target in the order sorted by the constructor, including targets
        /// where this owner has no booking, which then show Betrag 0 beside the group total.
        /// </summary>
        public List<BenannteSumme> GetHausgeldZiele(int eigentümerId, bool istZahlung)
        {
            var result = new List<BenannteSumme>();

            var ziele = istZahlung ? _istHausgeldZiele : _sollHausgeldZiele;

            foreach (var ziel in ziele)
            {
                var betrag = ziel.Buchungen.FindAll(x => x.EigentümerId == eigentümerId).Sum(x => x.Betrag);

                var summe = new BenannteSumme
                {
                    Bezeichnung = ziel.Buchungsziel.Bezeichnung,
                    Betrag = betrag,
                    BetragGesamt = ziel.Betrag
                };

                result.Add(summe);
            }

            return result;
        }

        /// <summary>
        /// Works on all reserve bookings of the building account regardless of target, and splits
        /// the totals and the owner's shares by IstZahlung and IstForderung.
        /// </summary>
        public RücklagenSummen GetRücklage(int gebäudekontoId, int eigentümerId)
        {
            var rücklagen = _rücklagenBuchungen.FindAll(x => x.GebäudekontoId == gebäudekontoId);

            var gesamIst = rücklagen.FindAll(x => x.IstZahlung).Sum(x => x.Betrag);
            var gesamSoll = rücklagen.FindAll(x => x.IstForderung).Sum(x => x.Betrag);
            var anteilIst = rücklagen.FindAll(x => x.IstZahlung && x.EigentümerId == eigentümerId).Sum(x => x.Betrag);
            var anteilSoll = rücklagen.FindAll(x => x.IstForderung && x.EigentümerId == eigentümerId).Sum(x => x.Betrag);

            return new RücklagenSummen
            {
                GesamtIst = gesamIst,
                AnteilIst = anteilIst,
                GesamtSoll = gesamSoll,
                AnteilSoll = anteilSoll
            };
        }

        public List<RücklagenSummen> GetRücklagenZiele(int gebäudekontoId, int eigentümerId, bool istErfassung)
        {
            var result = new List<RücklagenSummen>();

            // istErfassung chooses between the groups built from the Erfassung bookings and those
            // built from the period bookings.
            var ziele = istErfassung ? _rücklagenZieleErfassung : _rücklagenZiele;

            var zielRücklage = ziele.Find(x => x.GebäudekontoId == gebäudekontoId);
            
            // An account with no reserve bookings yields an empty list instead of an error.
            if (zielRücklage != null)
            {
                foreach (var ziel in zielRücklage.Buchungsziele)
                {
                    var anteilIst = ziel.Buchungen.FindAll(x => x.EigentümerId == eigentümerId && x.IstZahlung).Sum(x => x.Betrag);
                    var anteilSoll = ziel.Buchungen.FindAll(x => x.EigentümerId == eigentümerId && x.IstForderung).Sum(x => x.Betrag);

                    var bezeichnung = $"Zuführung lt. Sonderumlage (Rücklage) {ziel.Buchungsziel.Bezeichnung}";

                    var summe = new RücklagenSummen
                    {
                        BuchungszielId = ziel.Buchungsziel.Id,
                        Bezeichnung = bezeichnung,
                        AnteilIst = anteilIst,
                        AnteilSoll = anteilSoll,
                        GesamtIst = ziel.BetragIst,
                        GesamtSoll = ziel.BetragSoll
                    };

                    result.Add(summe);
                }
            }

            return result;
        }

        /// <summary>
        /// Always reads the period groups, never the Erfassung groups. It assumes that both the
        /// building account and the target occur among the period reserve bookings, because the two
        /// Find calls are chained without checks.
        /// </summary>
        public RücklagenSummen GetRücklagenZiel(int gebäudekontoId, int eigentümerId, int buchungszielId)
        {
            var rücklagenZiel =
                _rücklagenZiele.Find(x => x.GebäudekontoId == gebäudekontoId)
                    .Buchungsziele.Find(x => x.Buchungsziel.Id == buchungszielId);

            var anteilIst = rücklagenZiel.Buchungen.FindAll(x => x.EigentümerId == eigentümerId && x.IstZahlung).Sum(x => x.Betrag);
            var anteilSoll = rücklagenZiel.Buchungen.FindAll(x => x.EigentümerId == eigentümerId && x.IstForderung).Sum(x => x.Betrag);

            // Builds the result through the positional constructor with an empty label, unlike the
            // object initializer used in GetRücklagenZiele.
            return new RücklagenSummen("", rücklagenZiel.BetragIst, anteilIst, rücklagenZiel.BetragSoll, anteilSoll);
        }
        #endregion

        #region private Methoden

        /// <summary>
        /// Groups bookings by BuchungszielId, but only for ids that exist in ziele. Bookings whose
        /// target is not in ziele belong to no group, although GetHausgeld still counts them in its
        /// totals.
        /// </summary>
        private static List<ZielSumme> GetBuchungsziele(List<Buchung> buchungen, List<Buchungsziel> ziele)
        {
            var result = new List<ZielSumme>();

            var ids = buchungen.Select(x => x.BuchungszielId).Distinct().ToList();
            var verwendeteZiele = ziele.FindAll(x => ids.Contains(x.Id)).ToList();
            // Sort uses the default comparison of Buchungsziel, so the groups follow that order
            // and not the order returned by SelectSortiert.
            verwendeteZiele.Sort();

            foreach (var buchungsziel in verwendeteZiele)
            {
                var zielBuchungen = buchungen.FindAll(x => x.BuchungszielId == buchungsziel.Id);
                var betrag = zielBuchungen.Sum(x => x.Betrag);

                result.Add(new ZielSumme
                {
                    Buchungsziel = buchungsziel,
                    Buchungen = zielBuchungen,
                    Betrag = betrag
                });
            }

            return result;
        }

        private static List<KontoZiele> GetBuchungszieleProGebäudekonto(List<Buchung> buchungen, List<Buchungsziel> ziele)
        {
            var result = new List<KontoZiele>();

            // Distinct keeps null as a separate account key.
            var kontoIds = buchungen.Select(x => x.GebäudekontoId).Distinct().ToList();

            foreach (var kontoId in kontoIds)
            {
                // Comparing with GetValueOrDefault treats a null account and account 0 as equal.
                // If both occur, kontoIds is {null, 0}, and each of the two resulting groups
                // contains the bookings of both.
                var kontoBuchungen = buchungen.FindAll(x => x.GebäudekontoId.GetValueOrDefault() == kontoId.GetValueOrDefault());

                var ids = kontoBuchungen.Select(x => x.BuchungszielId).Distinct().ToList();
                var verwendeteZiele = ziele.FindAll(x => ids.Contains(x.Id)).ToList();
                verwendeteZiele.Sort();

                var zielRücklagen = new List<ZielRücklage>();

                foreach (var buchungsziel in verwendeteZiele)
                {
                    var zielBuchungen = kontoBuchungen.FindAll(x => x.BuchungszielId == buchungsziel.Id);
                    // Each target gets separate paid (Ist) and demanded (Soll) totals over all
                    // owners on this account. GetRücklagenZiele reports these as GesamtIst and
                    // GesamtSoll.
                    var betragIst = zielBuchungen.FindAll(x => x.IstZahlung).Sum(x => x.Betrag);
                    var betragSoll = zielBuchungen.FindAll(x => x.IstForderung).Sum(x => x.Betrag);

                    zielRücklagen.Add(new ZielRücklage
                    {
                        Buchungsziel = buchungsziel,
                        Buchungen = zielBuchungen,
                        BetragIst = betragIst,
                        BetragSoll = betragSoll
                    });
                }

                var kontoZiele = new KontoZiele
                {
                    GebäudekontoId = kontoId,
                    Buchungsziele = zielRücklagen
                };

                result.Add(kontoZiele);
            }

            return result;
        }

        #endregion

        #region Hilfsklassen

        public class KontoZiele
        {
            public int? GebäudekontoId { get; set; }
            public List<ZielRücklage> Buchungsziele { get; set; }
        }

        public class ZielSumme
        {
            public Buchungsziel Buchungsziel { get; set; }
            public List<Buchung> Buchungen { get; set; }
            public double Betrag { get; set; }
        }

        public class ZielRücklage
        {
            public Buchungsziel Buchungsziel { get; set; }
            public List<Buchung> Buchungen { get; set; }
            public double BetragIst { get; set; }
            public double BetragSoll { get; set; }
        }


        public class BenannteSumme
        {
            public string Bezeichnung { get; set; }
            public double Betrag { get; set; }
            public double BetragGesamt { get; set; }
        }
        #endregion
    }
}
