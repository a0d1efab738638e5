/*
 * Static builders for year-end bookings and for rolling settlement periods forward. Balance
 * carry-overs come in pairs: one entry on the last day of the period cancels the balance, and an
 * opposite entry on the following day reopens it. Open-item claims are booked at the end of the
 * item's month. The period methods pick the active period to close and then find or create the
 * following one. SetNeuesWirtschaftsjahr resets SaldoAktJahr, which GetÜbertrag reads, so
 * carry-over bookings must be built before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Enums;
using Lib.Model;
using Lib.Annotations;

namespace Lib.Abrechnung
{
    public class JahresabschlussHelper
    {
        /// <summary>
        /// Narrows the open items to the kinds matching the period type, keeps those dated before
        /// the period end, and books each one with its amount negated and linked to the item's
        /// tenant or owner.
        /// </summary>
        [NotNull]
        public static List<Buchung> CreateForderungenNkHk(
            int gebäudeId, [NotNull] Periode periode, AbrechnungsperiodeType periodeType,
            [NotNull] List<OffenePosten> offenePostens)
        {
            #region local [NotNull]

            bool gft(OffenePosten x)
            {
                // Strictly before: an item whose month date equals the period end is not booked.
                return x != null && x.MonatDatum < periode.Bis;
            }

            #endregion

            Logger.Log("JahresabschlussHelper.CreateForderungenNkHk()");
            Logger.IndentLevel++;
            var buchungen = new List<Buchung>();
            var list = GetPostenzuPeriodeType(offenePostens, periodeType);
            var data = list.FindAll(gft);
            foreach (var item in data)
            {
                var buchung = new Buchung
                {
                    GebäudeId = gebäudeId,
                    Beleg = "SALDO",
                    Betrag = -item.Betrag,
                    IstForderung = true,
                    Buchungstyp = item.Einnahmeart == EinnahmeArt.Sonstiges
                        ? Buchungstyp.Sonderbuchung
                        : Buchungstyp.Einnahme,
                    Einnahmeart = item.Einnahmeart,
                    Buchungsdatum = item.MonatDatum.AddMonths(1).AddDays(-1),
                    Erfassungsdatum = DateTime.Today,
                    MieterId = item.MieterId,
                    EigentümerId = item.EigentümerId,
                    Buchungstext = "Jahresabschluss",
                    BankkontoId = null,
                    Menge = 0
                };
                Logger.Log(buchung.GetString());
                buchungen.Add(buchung);
            }

            Logger.IndentLevel--;
            Logger.Log("JahresabschlussHelper.CreateForderungenNkHk()");
            return buchungen;
        }

        [NotNull]
        public static List<Buchung> CreateSaldenübertragungBuchungen([NotNull] List<Umlagekonto> umlagekonten,
            [NotNull] Periode periode)
        {
            Logger.Log("JahresabschlussHelper.CreateSaldenübertragungBuchungen()");
            Logger.IndentLevel++;
            var buchungen = new List<Buchung>();
            // Only accounts with LagerfähigAll get carry-over pairs; null entries are skipped.
            var data = umlagekonten.FindAll(x => x != null && x.LagerfähigAll);
            foreach (var uk in data)
            {
                var list = CreateSaldenübertragung(uk, periode);
                buchungen.AddRange(list);
            }

            Logger.IndentLevel--;
            Logger.Log("JahresabschlussHelper.CreateSaldenübertragungBuchungen()-finisch");
            return buchungen;
        }

        /// <summary>
        /// Always returns two bookings that cancel each other: a negative closing on the period end
        /// and a positive opening the next day, both rounded to cents. For example, 1234.567 gives
        /// -1234.57 and +1234.57.
        /// </summary>
        [NotNull]
        public static List<Buchung> CreateRücklagenSaldoübertragung(int gebäudeId, double betrag,
            [NotNull] Periode periode)
        {
            Logger.Log("JahresabschlussHelper.CreateRücklagenSaldoübertragung()");
            var buchungen = new List<Buchung>();
            var buchung = new Buchung
            {
                GebäudeId = gebäudeId,
                Beleg = "SALDO",
                Betrag = -Math.Round(betrag, 2),
                Gesamtbetrag = -Math.Round(betrag, 2),
                IstForderung = false,
                Buchungstyp = Buchungstyp.Einnahme,
                Einnahmeart = EinnahmeArt.Rücklage,
                Buchungsdatum = periode.Bis,
                Erfassungsdatum = DateTime.Today,
                Buchungstext = "Saldenvortrag Rücklage",
                Menge = 0
            };
            Logger.Log(buchung.GetString());
            buchungen.Add(buchung);
            buchung = new Buchung
            {
                GebäudeId = gebäudeId,
                Beleg = "SALDO",
                Betrag = Math.Round(betrag, 2),
                Gesamtbetrag = Math.Round(betrag, 2),
                IstForderung = false,
                Buchungstyp = Buchungstyp.Einnahme,
                Einnahmeart = EinnahmeArt.Rücklage,
                Buchungsdatum = periode.Bis.AddDays(1),
                Erfassungsdatum = DateTime.Today,
                Buchungstext = "Anfangsbestand Rücklage",
                Menge = 0
            };
            Logger.Log(buchung.GetString());
            buchungen.Add(buchung);
            return buchungen;
        }

        /// <summary>
        /// Sums reserve payments, counting expense-type bookings negatively, then subtracts
        /// SaldoAktJahr of each reserve account. For example, 1000 paid in, 200 spent and a reserve
        /// account at 300 give 1000 - 200 - 300 = 500.
        /// </summary>
        public static double GetRücklagenSaldo([NotNull] List<Buchung> buchungen, [NotNull] List<Umlagekonto> umlagekonten)
        {
            var buch = buchungen.FindAll(x => x != null && x.Einnahmeart == EinnahmeArt.Rücklage && x.IstZahlung);
            var summe = buch.Sum(b => (b.Buchungstyp == Buchungstyp.Ausgabe ? -b.Betrag : b.Betrag));
            var list = umlagekonten.FindAll(x => x != null && x.IstRücklage);
            foreach (var uk in list)
            {
                summe -= uk.SaldoAktJahr;
            }

            return summe;
        }

        /// <summary>
        /// Nebenkosten and NebenUndHeizkosten select the first active non-heating period, and
        /// Heizkosten selects the first active heating period. The selected period is flagged as
        /// closed. Any other type returns an empty list.
        /// </summary>
        public static List<Abrechnungsperiode> GetAlteAbrechnungsperioden([NotNull] Gebäude gebäude,
            AbrechnungsperiodeType abrechnungsperiodeType, List<Abrechnungsperiode> abrechnungsperioden)
        {
            var neueAp = new List<Abrechnungsperiode>();
            if (abrechnungsperiodeType == AbrechnungsperiodeType.Nebenkosten || abrechnungsperiodeType == AbrechnungsperiodeType.NebenUndHeizkosten)
            {
                var ap = abrechnungsperioden.Find(x => x.IstAktiv && !x.IstHeizung);
                ap.JahresabschlussDurchgeführt = true;
                neueAp.Add(ap);
            }

            if (abrechnungsperiodeType == AbrechnungsperiodeType.Heizkosten)
            {
                var ap = abrechnungsperioden.Find(x => x.IstAktiv && x.IstHeizung);
                ap.JahresabschlussDurchgeführt = true;
                neueAp.Add(ap);
            }

            return neueAp;
        }

        /// <summary>
        /// The new period starts the day after the building's current period end and ends one year
        /// after that end, so a Bis of 31 December gives 1 January to 31 December of the next year.
        /// A listed period with the same start and heating flag is reused; otherwise a new one is
        /// created.
        /// </summary>
        public static List<Abrechnungsperiode> GetNeueAbrechnungsperioden([NotNull] Gebäude gebäude,
            AbrechnungsperiodeType abrechnungsperiodeType, List<Abrechnungsperiode> abrechnungsperioden)
        {
            var neueAp = new List<Abrechnungsperiode>();
            if (abrechnungsperiodeType == AbrechnungsperiodeType.Nebenkosten ||
                abrechnungsperiodeType == AbrechnungsperiodeType.NebenUndHeizkosten)
            {
                var von = gebäude.AbrechnungsperiodeNebenkosten.Bis.AddDays(1);
                var bis = gebäude.AbrechnungsperiodeNebenkosten.Bis.AddYears(1);

                var ap = abrechnungsperioden.Find(x => x.IstHeizung == false && x.Von == von)
                         ?? Abrechnungsperiode.GetNewAbrechnungsperiode(gebäude.Id, von, bis, false);
                neueAp.Add(ap);
            }

            if (abrechnungsperiodeType == AbrechnungsperiodeType.Heizkosten)
            {
                var von = gebäude.AbrechnungsperiodeHeizkosten.Bis.AddDays(1);
                var bis = gebäude.AbrechnungsperiodeHeizkosten.Bis.AddYears(1);
                var ap = abrechnungsperioden.Find(x => x.IstHeizung && x.Von == von)
                         ?? Abrechnungsperiode.GetNewAbrechnungsperiode(gebäude.Id, von, bis, true);
                neueAp.Add(ap);
            }

            return neueAp;
        }

        /// <summary>
        /// Copying has to come before overwriting. With Saldo 80 and Wp 50, the result is
        /// SaldoVorjahr 80, WpVorjahr 50, WpAktJahr 80 and SaldoAktJahr 0.
        /// </summary>
        public static void SetNeuesWirtschaftsjahr([NotNull] List<Umlagekonto> umlagekontos)
        {
            var data = umlagekontos.Where(x => x != null);
            foreach (var uk in data)
            {
                uk.SaldoVorjahr = uk.SaldoAktJahr;
                uk.WpVorjahr = uk.WpAktJahr;
                uk.WpAktJahr = uk.SaldoAktJahr;
                uk.SaldoAktJahr = 0;
            }
        }

        /// <summary>
        /// Heizkosten keeps heating items, and Nebenkosten keeps Nebenkosten and Hausgeld items.
        /// Any other type, NebenUndHeizkosten included, keeps all three kinds. Null entries fail
        /// every comparison and are dropped.
        /// </summary>
        [NotNull]
        private static List<OffenePosten> GetPostenzuPeriodeType([NotNull] List<OffenePosten> posten, AbrechnungsperiodeType type)
        {
            if (type == AbrechnungsperiodeType.Heizkosten)
            {
                return posten.FindAll(x => x?.Einnahmeart == EinnahmeArt.Heizkosten);
            }

            if (type == AbrechnungsperiodeType.Nebenkosten)
            {
                return posten.FindAll(x => x?.Einnahmeart == EinnahmeArt.Nebenkosten ||
                                           x?.Einnahmeart == EinnahmeArt.Hausgeld);
            }

            return posten.FindAll(x => x != null &&
                                       (x.Einnahmeart == EinnahmeArt.Nebenkosten ||
                                        x.Einnahmeart == EinnahmeArt.Hausgeld ||
                                        x.Einnahmeart == EinnahmeArt.Heizkosten));
        }

        /// <summary>
        /// Accounts whose transfer is within 0.0001 get no bookings. Otherwise the closing entry on
        /// the period end carries -transfer and -Endbestand as quantity, and the opening entry the
        /// next day carries +transfer and +Endbestand, both rounded to cents.
        /// </summary>
        [NotNull]
        private static List<Buchung> CreateSaldenübertragung(
            [NotNull] Umlagekonto umlagekonto, [NotNull] Periode periode)
        {
            Logger.Log("JahresabschlussHelper.CreateSaldenübertragung(" + umlagekonto.BezeichnungMitNummer + ")");
            var buchungen = new List<Buchung>();
            var sumWp = GetÜbertrag(umlagekonto);
            if (Math.Abs(sumWp) > .0001)
            {
                var buchung = new Buchung
                {
                    GebäudeId = umlagekonto.GebäudeId ?? 0,
                    Beleg = "SALDO",
                    Betrag = Math.Round(-sumWp, 2),
                    Gesamtbetrag = Math.Round(-sumWp, 2),
                    IstForderung = false,
                    Buchungstyp = Buchungstyp.Ausgabe,
                    Einnahmeart = EinnahmeArt.Sonstiges,
                    Buchungsdatum = periode.Bis,
                    Erfassungsdatum = DateTime.Today,
                    UmlagekontoId = umlagekonto.Id,
                    Buchungstext = "Saldenübertrag",
                    BankkontoId = null,
                    Menge = -umlagekonto.Endbestand
                };
                Logger.Log(buchung.GetString());
                buchungen.Add(buchung);
                buchung = new Buchung
                {
                    GebäudeId = umlagekonto.GebäudeId ?? 0,
                    Beleg = "SALDO",
                    Betrag = Math.Round(sumWp, 2),
                    Gesamtbetrag = Math.Round(sumWp, 2),
                    IstForderung = false,
                    Buchungstyp = Buchungstyp.Ausgabe,
                    Einnahmeart = EinnahmeArt.Sonstiges,
                    Buchungsdatum = periode.Bis.AddDays(1),
                    Erfassungsdatum = DateTime.Today,
                    UmlagekontoId = umlagekonto.Id,
                    Buchungstext = Buchung.AutomaticAnfangsstandText,
                    BankkontoId = null,
                    Menge = umlagekonto.Endbestand
                };
                Logger.Log(buchung.GetString());
                buchungen.Add(buchung);
            }

            Logger.Log("JahresabschlussHelper.CreateSaldenübertragung()-finsch");
            return buchungen;
        }

        #region [PrivateMethods]
        /// <summary>
        /// Sums Betrag over the account's expense payments and subtracts SaldoAktJahr, so 900 paid
        /// and a balance of 600 give 300.
        /// </summary>
        private static double GetÜbertrag([NotNull] Umlagekonto umlagekonto)
        {
            var buchungen = umlagekonto.Buchungen.FindAll(x => x != null &&
                                                               x.Buchungstyp == Buchungstyp.Ausgabe &&
                                                               x.IstZahlung);
            double sumWp = buchungen.Sum(b => b.Betrag);
            sumWp -= umlagekonto.SaldoAktJahr;
            return sumWp;
        }
        #endregion
    }
}
