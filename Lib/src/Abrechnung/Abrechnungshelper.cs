/*
 * Static helpers that turn apartment, meter and booking data into the sums a settlement needs.
 * GetGesamtSummen adds areas, shares and counts of the non-null apartments for one period, then
 * adds meter consumption by allocation key. MieterBuchungenSummieren splits each tenant's incoming
 * payments into VAT periods through GetBuchungsperioden and GetBuchungsperiode, stores the periods
 * on the tenant and totals its advance payments. EigentümerBuchungenSummieren sums owners'
 * house-money bookings and then copies the totals over all owners onto each owner.
 * GetWwZählerMeldung and GetAbrechnungsartVorschlag only build message texts from settings and
 * change no data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Enums;
using Lib.Extensions;
using Lib.Helpers;
using Lib.Model;
using Lib.Parameters;
using Umlageschlüsselart = Lib.Constants.UmlageschlüsselIds;

namespace Lib.Abrechnung
{
    public static class Abrechnungshelper
    {
        /// <summary>
        /// Builds a new Gesamt for the period; null apartments are skipped. The area flag is
        /// computed before the loop because it decides, for every apartment, which area goes into
        /// BeheizteOderGanzeFürAlle.
        /// </summary>
        public static Gesamt GetGesamtSummen(List<Wohnung> wohnungs, ZählerverbrauchHelper verbrauchHelper, Periode periode)
        {
            Logger.Log("Abrechnungshelper.GetGesamtSummen()");
            Logger.IndentLevel++;

            var gesamt = new Gesamt();
            // True when any non-null entry with IstWohnung has a heated area of zero, within
            // 0.00001. Then every apartment adds its full area instead of its heated area.
            // Example: heated 50 and 0, full 60 and 40, both IstWohnung, gives 100 instead of 50.
            var beheizteOderGanzeFürAlle = wohnungs.Exists(x => x != null && Math.Abs(x.GetFlächeBeheizt(periode)) < 0.00001 && x.IstWohnung);
            foreach (var wohnung in wohnungs.Where(x => x != null))
            {
                // BeheizteFläche always gets the heated area, whatever the flag says.
                gesamt.BeheizteFläche += wohnung.GetFlächeBeheizt(periode);
                gesamt.BeheizteOderGanzeFürAlle += beheizteOderGanzeFürAlle ? wohnung.GetFläche(periode) : wohnung.GetFlächeBeheizt(periode);
                gesamt.Miteigentumsanteil += wohnung.GetMiteigentumsanteil(periode);
                gesamt.Fläche += wohnung.GetFläche(periode);
                gesamt.UmbauterRaum += wohnung.GetUmbauterRaum(periode);
                // The number of water meters is not read for the period; the stored count is added
                // as it is.
                gesamt.AnzahlWasserzähler += wohnung.AnzahlWasserzähler;
                gesamt.AufzugnutzerAnzahl += wohnung.GetAufzug(periode);
            }

            // The consumption entries come from the helper for the same period; each one adds to
            // the total of its key.
            var verbräuche = verbrauchHelper.GetVerbräuche(periode);
            foreach (var verbrauch in verbräuche)
            {
                // Only the five listed keys add to the totals; any other key is skipped through
                // default.
                switch (verbrauch.UmlageschlüsselId)
                {
                    case Umlageschlüsselart.HeizkostenVerbrauchseinheiten:
                        gesamt.HkVerbrauchseinheiten += verbrauch.Verbrauch;
                        break;
                    case Umlageschlüsselart.Stromverbrauch:
                        gesamt.Stromverbrauch += verbrauch.Verbrauch;
                        break;
                    case Umlageschlüsselart.WasserverbrauchKalt:
                        gesamt.Kaltwasserverbrauch += verbrauch.Verbrauch;
                        break;
                    case Umlageschlüsselart.WasserverbrauchWarm:
                        gesamt.Warmwasserverbrauch += verbrauch.Verbrauch;
                        break;
                    case Umlageschlüsselart.Wärmezähler:
                        gesamt.Wärmezähler += verbrauch.Verbrauch;
                        break;
                    default:
                        continue;
                }
            }

            Logger.IndentLevel--;
            Logger.Log("Abrechnungshelper.GetGesamtSummen()-Finisch");
            return gesamt;
        }

        /// <summary>
        /// For each non-null tenant, Buchungsperioden and the four advance totals are rebuilt from
        /// its bookings, replacing any earlier values.
        /// </summary>
        public static void MieterBuchungenSummieren(List<Mieter> mieters, List<Mwst> perioden, AbrechnungsperiodeType abrType)
        {
            // Only VAT rows of the full rate (Voll) define the periods. Each one yields one period
            // entry per tenant, even when it has no bookings.
            var mwstPerioden = perioden.FindAll(x => x?.MwstTypId == (int)MwstTypen.Voll);
            foreach (var mieter in mieters.Where(x => x != null))
            {
                // Only income bookings that are payments count. The tenant's Buchungen must not be
                // null here, or FindAll throws.
                var buchungen = mieter.Buchungen.FindAll(x => x != null && x.Buchungstyp == Buchungstyp.Einnahme && x.IstZahlung);
                mieter.Buchungsperioden = GetBuchungsperioden(buchungen, mwstPerioden, abrType);
                // Null periods count as 0, although GetBuchungsperioden never adds one.
                mieter.HkVorauszahlung = mieter.Buchungsperioden.Sum(x => x?.HkVorauszahlung ?? 0);
                mieter.HkVorauszahlungNetto = mieter.Buchungsperioden.Sum(x => x?.HkVorauszahlungNetto ?? 0);
                mieter.NkVorauszahlung = mieter.Buchungsperioden.Sum(x => x?.NkVorauszahlung ?? 0);
                mieter.NkVorauszahlungNetto = mieter.Buchungsperioden.Sum(x => x?.NkVorauszahlungNetto ?? 0);
            }
        }

        /// <summary>
        /// Returns one entry per non-null period, in list order, even when no booking falls in it.
        /// An empty period list gives an empty result.
        /// </summary>
        public static List<BuchungsperiodeMieter> GetBuchungsperioden(List<Buchung> buchungen, List<Mwst> perioden, AbrechnungsperiodeType abrType)
        {
            var buchungsperioden = new List<BuchungsperiodeMieter>();

            foreach (var p in perioden.Where(x => x != null))
            {
                var buchungsperiode = GetBuchungsperiode(p, buchungen, abrType);
                buchungsperioden.Add(buchungsperiode);
            }

            return buchungsperioden;
        }

        public static BuchungsperiodeMieter GetBuchungsperiode(Mwst mwst, List<Buchung> buchungen, AbrechnungsperiodeType abrType)
        {
            var buchungsperiode = new BuchungsperiodeMieter(mwst);
            // Both bounds are inclusive: a booking dated exactly on Von or Bis counts in this
            // period.
            foreach (var buchung in buchungen.FindAll(x => x != null && x.Buchungsdatum >= mwst.Von && x.Buchungsdatum <= mwst.Bis))
            {
                // Only Nebenkosten and Heizkosten add to the period; other income kinds are
                // ignored. The gross Betrag and the Netto are summed separately.
                switch (buchung.Einnahmeart)
                {
                    case EinnahmeArt.Nebenkosten:
                        buchungsperiode.NkVorauszahlung += buchung.Betrag;
                        buchungsperiode.NkVorauszahlungNetto += buchung.Netto;
                        break;
                    case EinnahmeArt.Heizkosten:
                        buchungsperiode.HkVorauszahlung += buchung.Betrag;
                        buchungsperiode.HkVorauszahlungNetto += buchung.Netto;
                        break;
                }
            }
            // Vorauszahlung takes the advance that matches the settlement type. For
            // NebenUndHeizkosten both are added, so NK 300 and HK 200 give 500. Any other type
            // leaves Vorauszahlung as the constructor set it.
            switch (abrType)
            {
                case AbrechnungsperiodeType.Heizkosten:
                    buchungsperiode.Vorauszahlung = buchungsperiode.HkVorauszahlung;
                    buchungsperiode.VorauszahlungNetto = buchungsperiode.HkVorauszahlungNetto;
                    break;
                case AbrechnungsperiodeType.Nebenkosten:
                    buchungsperiode.Vorauszahlung = buchungsperiode.NkVorauszahlung;
                    buchungsperiode.VorauszahlungNetto = buchungsperiode.NkVorauszahlungNetto;
                    break;
                case AbrechnungsperiodeType.NebenUndHeizkosten:
                    buchungsperiode.Vorauszahlung = buchungsperiode.NkVorauszahlung + buchungsperiode.HkVorauszahlung;
                    buchungsperiode.VorauszahlungNetto = buchungsperiode.NkVorauszahlungNetto + buchungsperiode.HkVorauszahlungNetto;
                    break;
            }
            return buchungsperiode;
        }

        /// <summary>
        /// For each non-null owner, Hausgeld income bookings are summed into payments (IstZahlung)
        /// and claims (IstForderung). After that, the totals over all owners are written onto every
        /// owner.
        /// </summary>
        public static void EigentümerBuchungenSummieren(List<Eigentümer> eigentümers)
        {
            foreach (var e in eigentümers.Where(x => x != null))
            {
                var buchungen = e.Buchungen.FindAll(x => x.Buchungstyp == Buchungstyp.Einnahme);

                e.Hausgeldzahlungen = buchungen.FindAll(x => x.Einnahmeart == EinnahmeArt.Hausgeld && x.IstZahlung).Sum(x => x.Betrag);
                e.Hausgeldforderungen = buchungen.FindAll(x => x.Einnahmeart == EinnahmeArt.Hausgeld && x.IstForderung).Sum(x => x.Betrag);
            }

            // This must follow the first loop, because it reads the per-owner sums that loop has
            // just set. Example: payments of 100 and 250 give each owner a HausgeldzahlungenGesamt
            // of 350.
            var bigSumz = eigentümers.Where(x => x != null).Sum(x => x.Hausgeldzahlungen);
            var bigSumf = eigentümers.Where(x => x != null).Sum(x => x.Hausgeldforderungen);

            foreach (var e in eigentümers.Where(x => x != null))
            {
                e.HausgeldzahlungenGesamt = bigSumz;
                e.HausgeldforderungenGesamt = bigSumf;
            }
        }

        /// <summary>
        /// Returns a warning text when a building-wide heat meter is active (globalWmz) and an
        /// account still uses the Wärmezähler key; otherwise it returns an empty string. A null
        /// list throws ArgumentNullException.
        /// </summary>
        public static string GetWwZählerMeldung(List<Umlagekonto> umlagekontos, string gebäudeNr, string gebäudeBezeichnung, bool globalWmz)
        {
            if (umlagekontos == null)
                throw new ArgumentNullException(nameof(umlagekontos));

            // The check only runs when some account prepares hot water; without one the result is
            // empty, even with globalWmz set.
            var wwk = umlagekontos.Find(x => x != null && x.IstWarmwasseraufbereitung);
            if (wwk == null)
                return "";

            if (globalWmz)
            {
                // Both key slots of every account are checked, not only those of the hot-water
                // account.
                var wwkWmz = umlagekontos.Exists(x => x?.UmlageschlüsselId1 == Umlageschlüsselart.Wärmezähler || x?.UmlageschlüsselId2 == Umlageschlüsselart.Wärmezähler);
                if (wwkWmz)
                    return $"Im Gebäude {gebäudeNr} - {gebäudeBezeichnung}{Environment.NewLine}" +
                    "ist die Verwendung des objektbezogenen Wärmezähler aktiviert." + Environment.NewLine +
                    "Aus diesem Grund darf kein Umlagekonto den Umlageschlüssel 'Wärmezähler' besitzen." + Environment.NewLine +
                    "Bitte kontrollieren Sie die Einstellungen in den Umlagekonten." + Environment.NewLine + Environment.NewLine +
                    "Die Abrechnung wird abgebrochen.";
            }

            return "";
        }

        /// <summary>
        /// Item1 is the method to use and Item2 the question to show. For periods starting in 2009
        /// or later whose method has a replacement, Item1 is the replacement and Item2 the prompt.
        /// In every other case the input method comes back with a null text. Example: Prozentual in
        /// such a period gives QuadratmeterHkvo plus the prompt.
        /// </summary>
        public static Tuple<Abrechnungsart, string> GetAbrechnungsartVorschlag(Abrechnungsart abrechnungsart, DateTime von)
        {
            if (von.Year >= 2009)
            {
                var alternativeAbrechnungsart = AlternativeAbrechnungsart(abrechnungsart);
                if (alternativeAbrechnungsart != abrechnungsart)
                {
                    var meldung = $"Hinweis:{Environment.NewLine}" +
                                  $"Bitte beachten Sie, dass derzeit als Abrechnungsart '{EnumHelper.GetDescription(abrechnungsart)}' im Gebäude eingestellt ist.{Environment.NewLine}{Environment.NewLine}" +
                                  $"Durch die Novelle der Heizkostenverordnung ist diese Aufteilung für alle Abrechnungen ab dem 01.01.2009 ungültig geworden.{Environment.NewLine}{Environment.NewLine}" +
                                  $"Soll die Verteilung auf die nun gültige Abrechnungsart '{EnumHelper.GetDescription(alternativeAbrechnungsart)}' umgestellt werden?";
                    return new Tuple<Abrechnungsart, string>(alternativeAbrechnungsart, meldung);
                }
            }

            return new Tuple<Abrechnungsart, string>(abrechnungsart, null);
        }

        /// <summary>
        /// Maps three legacy methods to their replacements. Every other value maps to itself, which
        /// GetAbrechnungsartVorschlag reads as "no change".
        /// </summary>
        private static Abrechnungsart AlternativeAbrechnungsart(Abrechnungsart abrechnungsart)
        {
            switch (abrechnungsart)
            {
                case Abrechnungsart.HkVerordnungAlt:
                    return Abrechnungsart.HkVerordnung;
                case Abrechnungsart.FernwärmeAlt:
                    return Abrechnungsart.Fernwärme;
                case Abrechnungsart.Prozentual:
                    return Abrechnungsart.QuadratmeterHkvo;
                default:
                    return abrechnungsart;
            }
        }
    }
}
