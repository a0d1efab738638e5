/*
 * Splits each Umlagekonto's totals into Mwst periods and rolls them up into balances. For each
 * non-null account, SetMwstPerioden builds one MwstPeriode per Mwst entry of type Voll. The
 * percentage comes from the entry of the account's own tax type that covers that span. The balance
 * comes either from two stock helpers or from summed payment bookings. SetSaldos then adds the
 * period balances, so it must run after SetMwstPerioden has filled MwstPerioden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Enums;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Helpers
{
    public static class MwstPeriodenHelper
    {
        public static void SetMwstPerioden([Lib.Annotations.NotNull] List<Umlagekonto> umlagekonten, [Lib.Annotations.NotNull] List<Mwst> perioden, bool istErfassungsdatumRelevant)
        {
            // Null accounts are skipped; each other account's MwstPerioden is replaced, not
            // merged.
            foreach (var umlagekonto in umlagekonten.Where(x => x != null))
            {
                umlagekonto.MwstPerioden = GetMwstPerioden(umlagekonto, perioden, istErfassungsdatumRelevant);
            }
        }

        public static void SetSaldos([Lib.Annotations.NotNull] List<Umlagekonto> umlagekonten)
        {
            foreach (var umlagekonto in umlagekonten.Where(x => x != null))
            {
                SetSaldo(umlagekonto);
            }
        }

        public static void SetSaldo([Lib.Annotations.NotNull] Umlagekonto umlagekonto)
        {
            // MwstPerioden is read without a null check, so the account must already have it. Both
            // sums are rounded to two decimals with Math.Round's default round-half-to-even rule,
            // e.g. 10.125 becomes 10.12.
            double total = 0;
            double totalGesamt = 0;
            // ReSharper disable once ForeachCanBeConvertedToQueryUsingAnotherGetEnumerator
            foreach (var mwstPeriode in umlagekonto.MwstPerioden)
            {
                total += mwstPeriode.Saldo;
                totalGesamt += mwstPeriode.SaldoGesamt;
            }
            umlagekonto.SaldoAktJahr = Math.Round(total, 2);
            umlagekonto.SaldoGesamt = Math.Round(totalGesamt, 2);
        }

        private static List<MwstPeriode> GetMwstPerioden([Lib.Annotations.NotNull] Umlagekonto umlagekonto, [Lib.Annotations.NotNull] List<Mwst> perioden, bool istErfassungsdatumRelevant)
        {
            var mwstPerioden = new List<MwstPeriode>();
            // Each Voll entry marks one period slot. Example: with Voll entries Jan–Jun and
            // Jul–Dec and an account whose tax type has one entry spanning the year, the result
            // holds two MwstPeriode, both with that entry's Prozent.
            foreach (var mwstMax in perioden.FindAll(x => x?.MwstTypId == (int)MwstTypen.Voll))
            {
                // The first entry in list order with the account's tax type whose Von..Bis range
                // encloses the slot is used. If none does, a NullReferenceException leaves this
                // account and all later ones in the loop without new periods.
                var periode = perioden.Find(x => x != null && x.MwstTypId == umlagekonto.MwstTypId && x.Von <= mwstMax.Von && x.Bis >= mwstMax.Bis);
                if (periode == null)
                {
                    throw new NullReferenceException("periode");
                }

                var mwstPeriode = GetMwstPeriode(mwstMax, periode.Prozent, umlagekonto, istErfassungsdatumRelevant);
                mwstPerioden.Add(mwstPeriode);
            }

            return mwstPerioden;
        }

        private static MwstPeriode GetMwstPeriode([Lib.Annotations.NotNull] Mwst mwstMax, double umlageProzent, [Lib.Annotations.NotNull] Umlagekonto umlagekonto, bool istErfassungsdatumRelevant)
        {
            var mwstPeriode = new MwstPeriode(mwstMax, umlageProzent);

            // With Lagerhelper1 set, the balance comes from the stock per booking period, and
            // Lagerhelper2 is then required. Only this path sets Menge.
            if (umlagekonto.Lagerhelper1 != null)
            {
                if (umlagekonto.Lagerhelper2 == null)
                    throw new NullReferenceException("umlagekonto.Lagerhelper2");
                var lagerbestand1 = umlagekonto.Lagerhelper1.GetBestandFürBuchungsperiode(mwstMax.Periode);
                var lagerbestand2 = umlagekonto.Lagerhelper2.GetBestandFürBuchungsperiode(mwstMax.Periode);

                mwstPeriode.Saldo = lagerbestand1.Betrag + lagerbestand2.Betrag;
                mwstPeriode.SaldoGesamt = lagerbestand1.GesamtBetrag + lagerbestand2.GesamtBetrag;
                mwstPeriode.Menge = lagerbestand1.Menge + lagerbestand2.Menge;
            }
            else
            {
                var firstOrDefault = GetPeriodeBuchungen(umlagekonto.Buchungen, mwstMax.Periode, istErfassungsdatumRelevant);
                // firstOrDefault holds a list of matching bookings; null entries and a missing
                // Gesamtbetrag count as 0.
                mwstPeriode.Saldo = firstOrDefault.Sum(b => b?.Betrag??0);
                mwstPeriode.SaldoGesamt = firstOrDefault.Sum(b => b?.Gesamtbetrag??0);
            }

            return mwstPeriode;
        }

        [Lib.Annotations.NotNull]
        public static List<Buchung> GetPeriodeBuchungen([Lib.Annotations.NotNull] List<Buchung> buchungen, [Lib.Annotations.NotNull] Periode periode, bool istErfassungsdatumRelevant)
        {
            // Both branches keep only non-null payment bookings of type Ausgabe. The flag only
            // chooses whether Erfassungsdatum or Buchungsdatum must fall inside the period.
            if (istErfassungsdatumRelevant)
            {
                return
                    buchungen.FindAll(
                        x => x != null && periode.IstInPeriode(x.Erfassungsdatum) && x.Buchungstyp == Enums.Buchungstyp.Ausgabe && x.IstZahlung);
            }
            else
            {
                return
                    buchungen.FindAll(
                        x => x != null && periode.IstInPeriode(x.Buchungsdatum) && x.Buchungstyp == Enums.Buchungstyp.Ausgabe && x.IstZahlung);
            }
        }
    }
}
