/*
 * Works out consumption and its cost from stock measurements and purchase lots.
 * KomplettiereMessungen gathers each stockable account's measurements and, through
 * BereichereMessungen, adds entries on the period's first and last day where missing. GetBestandAm
 * returns the stock on a date: the measurement on that date if there is one, otherwise a linear
 * interpolation between the nearest measurements around it. GetBestandFürPeriode turns the stock
 * at both ends into a used quantity, and EliminiereVerbrauch prices that quantity first-in,
 * first-out against the purchase lots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Helpers
{
    public static class VerbrauchHelper
    {
        public static Bestand GetBestandFürPeriode([Lib.Annotations.NotNull] Periode periode, [Lib.Annotations.NotNull] Periode gesamtPeriode, [Lib.Annotations.NotNull] List<UmlagekontoBestand> messungen, [Lib.Annotations.NotNull] List<Bestand> käufe)
        {
            // This is the stock on the morning of the first day, since amAbend defaults to false.
            var bestandVon = GetBestandAm(gesamtPeriode, periode.Von, messungen, käufe);

            // Purchases up to and including the first day, minus the stock still there, give what
            // was used before the period; that many units of the oldest lots are skipped.
            var mengeNichtBerücksichtigen = käufe.FindAll(x => x != null && x.Datum <= periode.Von).Sum(x => x.Menge) - bestandVon;

            // This is the stock at the evening of the last day.
            var bestandBis = GetBestandAm(gesamtPeriode, periode.Bis, messungen, käufe, true);

            var mengeZiehtVonAb = käufe.FindAll(x => x != null && x.Datum > periode.Von && x.Datum <= periode.Bis)
                .Sum(x => x.Menge);

            // Example: start stock 100, purchases of 50 inside the period and end stock 30 mean
            // 120 were used in the period.
            var mengeBerücksichtigen = bestandVon + mengeZiehtVonAb - bestandBis;
            // Lots are taken in list order, so the list must be oldest first;
            // KonvertiereZuBestände returns that order.
            var käuferImWechjahr = EliminiereVerbrauch(käufe, mengeNichtBerücksichtigen, mengeBerücksichtigen);

            var mengeBestandsperiode = käuferImWechjahr.Sum(x => x?.Menge ?? 0);
            var betragBestandsperiode = käuferImWechjahr.Sum(x => x?.Betrag ?? 0);
            var gesamtBetragBestandsperiode = käuferImWechjahr.Sum(x => x?.GesamtBetrag ?? 0);

            // The result is dated on the period's last day and holds only the used quantity with
            // its prorated amounts.
            return new Bestand(periode.Bis, mengeBestandsperiode, betragBestandsperiode, gesamtBetragBestandsperiode);
        }

        /// <summary>
        /// When no measurement lies on zielDatum, at least one must lie before it and one after it;
        /// otherwise indexing the empty list throws ArgumentOutOfRangeException.
        /// </summary>
        public static double GetBestandAm([Lib.Annotations.NotNull] Periode periode, DateTime zielDatum, [Lib.Annotations.NotNull] List<UmlagekontoBestand> pMessungen, [Lib.Annotations.NotNull] List<Bestand> käufe, bool amAbend = false)
        {
            var messungen = pMessungen.OrderBy(x => x?.Datum).ToList();
            var d = messungen.Find(x => x != null && x.Datum == zielDatum);
            if (d != null)
            {
                return d.Bestand;
            }
            else
            {
                var vorMessungen = messungen.FindAll(x => x != null && x.Datum < zielDatum);
                var nachMessungen = messungen.FindAll(x => x != null && x.Datum > zielDatum);
                var vorMessung = vorMessungen[vorMessungen.Count - 1];
                var nachMessung = nachMessungen[0];

                // Purchases on the later measurement's date are counted only when that date is the
                // period end.
                var käufeZwischenMessungen = nachMessung.Datum == periode.Bis ? käufe.FindAll(x => x != null && x.Datum > vorMessung.Datum && x.Datum <= nachMessung.Datum) : käufe.FindAll(x => x != null && x.Datum > vorMessung.Datum && x.Datum < nachMessung.Datum);

                var gesamtMenge = käufeZwischenMessungen.Sum(x => x.Menge);
                // Consumption between the two measurements, e.g. 100 at the start plus 20 bought
                // minus 40 at the end gives 80.
                var verbrauch = (vorMessung.Bestand + gesamtMenge) - nachMessung.Bestand;

                var messungsPeriode = new Periode(vorMessung.Datum, nachMessung.Datum);

                // One day fewer is counted when the later measurement falls before the period end.
                // With 10 days, the example above uses 8 per day.
                var anzahlTage = nachMessung.Datum < periode.Bis ? messungsPeriode.Tage - 1 : messungsPeriode.Tage;
                var verbrauchProTag = verbrauch / anzahlTage;

                var mengeZwischenMessungKauf = käufeZwischenMessungen.FindAll(x => x != null && x.Datum <= zielDatum).Sum(x => x.Menge);

                var zielPeriode = new Periode(vorMessung.Datum, zielDatum);
                var zielAnzahlTage = amAbend ? zielPeriode.Tage : zielPeriode.Tage - 1;
                // Continuing the example, with 20 bought by the target date and 3 days counted:
                // 100 + 20 − 3 × 8 = 96. With amAbend the target day itself is counted; otherwise
                // one day fewer.
                return vorMessung.Bestand + mengeZwischenMessungKauf - (zielAnzahlTage * verbrauchProTag);
            }
        }

        /// <summary>
        /// Skips the first mengeNichtBerücksichtigen units of the lots, then keeps the next
        /// mengeBerücksichtigen units. A partly used lot keeps its unit price. Example: with lots
        /// of 100 units for 200 and 50 for 150, skip 60 and keep 70: the first lot yields 40 units
        /// for 80 and the second 30 units for 90.
        /// </summary>
        [Lib.Annotations.NotNull]
        public static List<Bestand> EliminiereVerbrauch([Lib.Annotations.NotNull] List<Bestand> käufe, double mengeNichtBerücksichtigen, double mengeBerücksichtigen)
        {
            var resultat = new List<Bestand>();

            var mengeNichtBerücksichtigenRestlich = mengeNichtBerücksichtigen;
            var mengeBerücksichtigenRestlich = mengeBerücksichtigen;
            foreach (var kauf in käufe.Where(x => x != null))
            {
                if (mengeNichtBerücksichtigenRestlich > 0)
                {
                    if (kauf.Menge <= mengeNichtBerücksichtigenRestlich)
                    {
                        mengeNichtBerücksichtigenRestlich -= kauf.Menge;
                        continue;
                    }
                    else
                    {
                        // Menge exceeds a positive remainder here, so the per-unit division never
                        // divides by zero; the same holds for the division in the later branch.
                        var m = kauf.Menge - mengeNichtBerücksichtigenRestlich;
                        var bukg = kauf.Betrag / kauf.Menge;
                        var gbukg = kauf.GesamtBetrag / kauf.Menge;
                        if (m > mengeBerücksichtigenRestlich)
                        {
                            // The lot that ends the skipped part may also cover the whole kept
                            // quantity.
                            resultat.Add(new Bestand(kauf.Datum, mengeBerücksichtigenRestlich, mengeBerücksichtigenRestlich * bukg, mengeBerücksichtigenRestlich * gbukg));
                            mengeBerücksichtigenRestlich = 0;
                        }
                        else
                        {
                            resultat.Add(new Bestand(kauf.Datum, m, m * bukg, m * gbukg));
                            mengeBerücksichtigenRestlich -= m;
                        }

                        mengeNichtBerücksichtigenRestlich = 0;
                        continue;
                    }
                }

                if (mengeBerücksichtigenRestlich > 0)
                {
                    // Whole lots are added unchanged; once the kept quantity reaches 0, later lots
                    // add nothing.
                    if (kauf.Menge <= mengeBerücksichtigenRestlich)
                    {
                        resultat.Add(kauf);
                        mengeBerücksichtigenRestlich -= kauf.Menge;
                    }
                    else
                    {
                        var bukg = kauf.Betrag / kauf.Menge;
                        var gbukg = kauf.GesamtBetrag / kauf.Menge;
                        resultat.Add(new Bestand(kauf.Datum, mengeBerücksichtigenRestlich, mengeBerücksichtigenRestlich * bukg, mengeBerücksichtigenRestlich * gbukg));
                        mengeBerücksichtigenRestlich = 0;
                    }
                }
            }

            return resultat;
        }

        /// <summary>
        /// Sorts by Buchungsdatum and turns each non-null booking into a lot, with a missing
        /// Gesamtbetrag counted as 0.
        /// </summary>
        [Lib.Annotations.NotNull]
        public static List<Bestand> KonvertiereZuBestände([Lib.Annotations.NotNull] List<Buchung> buchungen)
        {
            var bestände = new List<Bestand>();
            foreach (var buchung in buchungen.OrderBy(x => x?.Buchungsdatum).Where(x => x != null))
            {
                bestände.Add(new Bestand(buchung.Buchungsdatum, buchung.Menge, buchung.Betrag, buchung.Gesamtbetrag.GetValueOrDefault()));
            }

            return bestände;
        }

        public static void KomplettiereMessungen([Lib.Annotations.NotNull] List<Umlagekonto> umlagekonten, [Lib.Annotations.NotNull] List<UmlagekontoBestand> bestände, [Lib.Annotations.NotNull] Periode periode)
        {
            // Only accounts with LagerfähigAll get measurements; the others keep their Messungen.
            foreach (var umlagekonto in umlagekonten.FindAll(x => x != null && x.LagerfähigAll))
            {
                KomplettiereMessungen(umlagekonto, bestände, periode);
            }
        }

        public static void KomplettiereMessungen(Umlagekonto umlagekonto, List<UmlagekontoBestand> bestände, Periode periode)
        {
            var messungen = bestände.FindAll(x => x != null && x.UmlagekontoId == umlagekonto.Id);
            // The account's purchases come from its bookings, and the end-of-period stock comes
            // from Endbestand.
            messungen = BereichereMessungen(periode, messungen, KonvertiereZuBestände(umlagekonto.Buchungen), umlagekonto.Endbestand);
            foreach (var messung in messungen)
            {
                // Entries added by BereichereMessungen carry no account id yet, so every entry is
                // stamped.
                messung.UmlagekontoId = umlagekonto.Id;
            }
            umlagekonto.Messungen = messungen;
        }

        /// <summary>
        /// Returns a new list with the input's entries, then adds any that are missing: one on
        /// periode.Von holding the quantity bought that day, and one on periode.Bis holding
        /// restBestand. The list is sorted with UmlagekontoBestand's own comparison. With both ends
        /// present, GetBestandAm finds a measurement before and after any date strictly inside the
        /// period.
        /// </summary>
        [Lib.Annotations.NotNull]
        public static List<UmlagekontoBestand> BereichereMessungen([Lib.Annotations.NotNull] Periode periode, [Lib.Annotations.NotNull] List<UmlagekontoBestand> messungen, [Lib.Annotations.NotNull] List<Bestand> käufe, double restBestand)
        {
            var ergebnis = new List<UmlagekontoBestand>();
            ergebnis.AddRange(messungen);
            if (!ergebnis.Exists(x => x != null && x.Datum == periode.Von))
            {
                var mengenVon = käufe.FindAll(x => x != null && x.Datum == periode.Von).Sum(x => x.Menge);
                ergebnis.Add(new UmlagekontoBestand { Datum = periode.Von, Bestand = mengenVon });
            }

            if (!ergebnis.Exists(x => x != null && x.Datum == periode.Bis))
            {
                ergebnis.Add(new UmlagekontoBestand { Datum = periode.Bis, Bestand = restBestand });
            }

            ergebnis.Sort();

            return ergebnis;
        }
    }
}
