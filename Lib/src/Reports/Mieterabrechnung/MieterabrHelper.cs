/*
 * Builds the rows of the tenant statement. GetData makes detail rows for each relevant account and
 * tenant, and for heating and hot-water accounts it adds an extra row set from the CO2 split.
 * GetSummen takes one tenant's rows and appends that tenant's totals block and footnotes. Tenants
 * liable to VAT get rows and totals per VAT period in net amounts; other tenants get gross rows
 * for the whole period. GetNachzahlung recomputes the balance from the cost distributor rather
 * than from the rows. The instance field _mwstSumme sums up over GetSummenPeriode calls, so
 * GetZeileGesamtSumme has to run after all of a tenant's periods.
 */
using Lib.Abrechnung;
using Lib.Annotations;
using Lib.Enums;
using Lib.Extensions;
using Lib.Helpers;
using Lib.Helpers.Co2;
using Lib.Model;
using Lib.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lib.Reports.Mieterabrechnung
{
  using Umlagekonto = Lib.Model.Umlagekonto;

  public class MieterabrHelper
  {
    /// <summary>
    /// Amounts with an absolute value of at most half a cent count as zero when accounts are
    /// selected.
    /// </summary>
    private const double _Tolerance = .005;
    /// <summary>
    /// Running total of the balance VAT from GetSummenPeriode, read by GetZeileGesamtSumme; it only
    /// grows, across every call on this instance.
    /// </summary>
    private double _mwstSumme;

    /// <summary>
    /// Keeps accounts that are passed on to tenants (Umlageprozent above zero) and whose
    /// current-year balance is beyond the tolerance, leaving out heating-plant and reserve
    /// accounts. A balance of 0.004 is dropped and a balance of 0.006 is kept.
    /// </summary>
    public static List<Umlagekonto> GetRelevanteUmlagekonten(BwAbrechnung abrechnung)
    {
      return abrechnung.Umlagekonten.FindAll(x => x != null && x.Umlageprozent > 0 && Math.Abs(x.SaldoAktJahr) > _Tolerance && !x.GehörtZuHeizanlage && !x.IstRücklage);
    }

    /// <summary>
    /// Accounts in the chosen sort order form the outer loop and tenants the inner loop, so the
    /// result mixes all tenants; GetSummen filters it later by MieterId. It throws if no tenant of
    /// the given flats has an address, or if a tenant's first key has no units for an account.
    /// </summary>
    public static List<Slave> GetData(BwAbrechnung abrechnung, List<int> wohnungIdList, SortierungUmlagekonten sortierung)
    {
      List<Slave> data = new List<Slave>();
      var mieterList = abrechnung.Mieters.Where(x => x != null && wohnungIdList.Contains(x.WohnungId) && x.Adresse != null).ToList();
      if (mieterList.Count == 0)
      {
        throw new ApplicationException("Es gibt keine relevante Mieter!");
      }
      List<Umlagekonto> relevanteUmlagekonten = UmlagekontenSortHelper.GetSortiert(GetRelevanteUmlagekonten(abrechnung), sortierung);

      foreach (Umlagekonto umlagekonto in relevanteUmlagekonten)
      {
        foreach (Mieter mieter in mieterList)
        {
          KostenPerioden kost = abrechnung.KostenVerteiler.GetAnteilKostenInPerioden(mieter.WohnungId, mieter.AktivePeriode, umlagekonto.Id, false);
          // A zero sum of units for the first key means the account cannot be split, so the whole
          // evaluation stops at this point.
          if (kost.List.FindAll(x => x != null).Sum(x => x.K1.AnteileSummeSchlüssel).Equals(0d))
          {
            throw new ApplicationException("Das Umlagekonto " + umlagekonto.BezeichnungMitNummer + " des Gebäudes " + abrechnung.Gebäude.Bezeichnung + " kann nicht korrekt umgelegt werden. Sie haben für den ersten Umlageschlüssel keine Verbräuche angegeben.\n\nDie Auswertung wird abgebrochen!");
          }
          // VAT-liable tenants get one row set for each VAT period, and others get a single set
          // for the whole period.
          data.AddRange(mieter.Umsatzsteuer ? GetListGewerblich(umlagekonto, mieter, kost, abrechnung.Periode) : GetList(umlagekonto, mieter, kost, abrechnung.Periode));

          Co2Helper co2Helper = abrechnung.Co2Helper;
          if (co2Helper != null)
          {
            if (!co2Helper.BetragGebäudeBrutto.Equals(0) && umlagekonto.IstWwOderHk)
            {
              // Below 100 percent, the shares are fetched again with the last argument true and
              // with mieter.Periode instead of AktivePeriode; at exactly 100 the shares already
              // fetched are reused.
              KostenPerioden anteilKostenInPerioden = umlagekonto.Umlageprozent != 100 ? abrechnung.KostenVerteiler.GetAnteilKostenInPerioden(mieter.WohnungId, mieter.Periode, umlagekonto.Id, true) : kost;
              data.AddRange(GetCo2List(abrechnung.Co2Helper, anteilKostenInPerioden, umlagekonto, mieter, abrechnung.Periode));
            }
          }
        }
      }
      return data;
    }

    /// <summary>
    /// Passes the shares through the CO2 helper, formats them under the CO2 account just like
    /// normal rows, and then flags each resulting row as a CO2 row.
    /// </summary>
    private static List<Slave> GetCo2List(Co2Helper helper, KostenPerioden kost, Umlagekonto umlagekonto, Mieter mieter, Periode abrPeriode)
    {
      List<Slave> ret = new List<Slave>();
      KostenPerioden kosten = helper.GetKosten(kost, umlagekonto, true);
      Umlagekonto co2Konto = helper.GetUmlagekontoCo2(umlagekonto);
      ret.AddRange(mieter.Umsatzsteuer ? GetListGewerblich(co2Konto, mieter, kosten, abrPeriode) : GetList(co2Konto, mieter, kosten, abrPeriode));

      foreach (Slave slave in ret)
      {
        slave.Data.IstCo2Zeile = true;
      }
      return ret;
    }

    /// <summary>
    /// Picks this tenant's rows out of GetData's output and builds the totals block from them. It
    /// then appends one footnote row (Typ 90, Untertyp 7) for each flag that is set, in the order
    /// *), **), ***), matching the markers in the row labels.
    /// </summary>
    public List<Slave> GetSummen(Mieter mieter, BwAbrechnung abrechnung, List<Slave> data, bool personenHinweis, bool lagerHinweis, bool änderungHinweis)
    {
      List<Slave> mieterData = data.FindAll(x => x?.Data?.MieterId == mieter.Id);
      var ret = mieter.Umsatzsteuer ? GetZeilenSummenGewerbe(mieter, mieterData, abrechnung) : GetZeilenSummenNormal(mieter, mieterData);
      if (personenHinweis)
      {
        Slave slave = new Slave
        {
          Typ = 90,
          Untertyp = 7,
          Bezeichnung1 = "*) Der Einheiten-Wert für die Personentage berechnet sich tagesgenau nach der Anzahl der Bewohner während des Abrechnungszeitraums. Wohnten beispielsweise in den ersten 3 Monaten des Abrechnungszeitraums (90 Tage) 2 Personen in einer Wohnung, in den nächsten 9 Monaten (275 Tage) nur noch 1 Person, so beträgt der Einheiten-Wert für die Personenzahl 2 Personen x 90 Tage + 1 Person x 275 Tage = 455 Personentage."
        };
        ret.Add(slave);
      }

      if (lagerHinweis)
      {
        Slave slave = new Slave
        {
          Typ = 90,
          Untertyp = 7,
          Bezeichnung1 = "**) Hierbei handelt es sich um ein lagerfähiges Konto. Die Berechnung erfolgte aufgrund der eingetragenen Lagerbestände."
        };
        ret.Add(slave);
      }

      if (änderungHinweis)
      {
        Slave slave = new Slave
        {
          Typ = 90,
          Untertyp = 7,
          Bezeichnung1 = "***) Die Gesamteinheit zu diesem Umlageschlüssel hat sich im Laufe des Abrechnungsjahres (bspw. durch Umbau- oder Ausbaumaßnahmen) verändert, wodurch ein Mittelwert ermittelt wurde." + Environment.NewLine + "Rechenweg = Einheit : Gesamttage x Einheitentage" + Environment.NewLine + " Beispiel = 1,0000 : 365 x 306 = 0,8383"
        };
        ret.Add(slave);
      }
      return ret;
    }

    /// <summary>
    /// Returns prepayments minus costs, so a positive result is money back to the tenant. For
    /// example, 1200.00 prepaid against 1000.50 in costs gives 199.50.
    /// </summary>
    public static double GetNachzahlung(Mieter mieter, BwAbrechnung abrechnung)
    {
      double vorauszahlung = GetVorauszahlung(mieter);
      double kosten = GetKosten(mieter, abrechnung);
      return vorauszahlung - kosten;
    }

    [NotNull]
    private static List<Slave> GetZeilenSummenNormal(Mieter mieter, List<Slave> data)
    {
      List<Slave> ret = new List<Slave>();
      // The gross amounts are summed from the rows already built, not recomputed from the
      // distributor.
      double gesamtBrutto = data.Sum(x => x?.Data?.Brutto ?? 0d).Round();
      double vorauszahlung = mieter.Buchungsperioden.Sum(x => x?.Vorauszahlung ?? 0d).Round();

      Slave slave = new Slave
      {
        Typ = 90,
        Untertyp = 6,
        Bezeichnung1 = "Ihre Gesamtkosten:",
        Sum11 = gesamtBrutto
      };
      ret.Add(slave);

      bool showAusfall = false;
      double ausfall = 0;
      if (mieter.Umlageausfallwagnis.HasValue)
      {
        if (!mieter.Umlageausfallwagnis.Value.Equals(0))
        {
          slave = new Slave
          {
            Typ = 90,
            Untertyp = 6,
            Bezeichnung1 = $"+ Umlageausfallwagnis {mieter.Umlageausfallwagnis.Value}%:"
          };
          // The surcharge is a percentage of the gross total, for example 3 % of 1000.00 gives
          // 30.00.
          ausfall = (gesamtBrutto * mieter.Umlageausfallwagnis.Value / 100d).Round();
          slave.Sum11 = ausfall;
          ret.Add(slave);
          showAusfall = true;
        }
      }

      if (!vorauszahlung.Equals(0))
      {
        slave = new Slave
        {
          Typ = 90,
          Untertyp = 6,
          Bezeichnung1 = "./. Vorauszahlungen:",
          Sum11 = vorauszahlung
        };
        ret.Add(slave);
      }

      // The balance line appears only if a surcharge or prepayment line was shown. For example,
      // 1000.00 + 30.00 against 900.00 prepaid gives Nachzahlung 130.00, and against 1100.00
      // prepaid gives Rückzahlung 70.00.
      if (showAusfall || !vorauszahlung.Equals(0))
      {
        double nachzahlung = gesamtBrutto + ausfall;
        slave = new Slave
        {
          Typ = 90,
          Untertyp = 6,
          Bezeichnung1 = nachzahlung >= vorauszahlung ? "Nachzahlung:" : "Rückzahlung:",
          Sum11 = Math.Abs(nachzahlung - vorauszahlung).Round()
        };
        ret.Add(slave);
      }
      return ret;
    }

    /// <summary>
    /// Each booking period gets its own block; a grand-total line is added only when there are two
    /// or more periods.
    /// </summary>
    private List<Slave> GetZeilenSummenGewerbe(Mieter mieter, List<Slave> data, BwAbrechnung abrechnung)
    {
      Logger.Log("MieterabrHelper.GetZeilenSummenGewerbe()");
      Logger.IndentLevel++;

      List<Slave> ret = new List<Slave>();
      foreach (BuchungsperiodeMieter periode in mieter.Buchungsperioden)
      {
        ret.AddRange(GetSummenPeriode(periode, data));
      }
      if (mieter.Buchungsperioden.Count > 1)
      {
        ret.Add(GetZeileGesamtSumme(mieter, abrechnung));
      }

      Logger.IndentLevel--;
      Logger.Log("MieterabrHelper.GetZeilenSummenGewerbe()-finisch");

      return ret;
    }

    /// <summary>
    /// The label follows the sign of GetNachzahlung: a positive value (more prepaid than owed)
    /// reads as Rückzahlung. The VAT shown is the absolute value of _mwstSumme as it stands after
    /// the earlier GetSummenPeriode calls.
    /// </summary>
    private Slave GetZeileGesamtSumme(Mieter mieter, BwAbrechnung abrechnung)
    {
      double nachzahlung = GetNachzahlung(mieter, abrechnung);

      Slave slave = new Slave
      {
        Typ = 90,
        Untertyp = 5
      };
      string kategorie = nachzahlung > 0 ? "Rückzahlung" : "Nachzahlung";
      double mwst = Math.Abs(_mwstSumme);
      string gesamtMwst = $"{kategorie} gesamt (inkl. {mwst:C} MwSt):";
      slave.Bezeichnung1 = gesamtMwst;
      slave.Sum11 = Math.Abs(nachzahlung);
      return slave;
    }

    private static double GetKosten(Mieter mieter, BwAbrechnung abrechnung)
    {
      return mieter.Umsatzsteuer ? GetKostenGewerblich(mieter, abrechnung) : GetKostenNormal(mieter, abrechnung);
    }

    /// <summary>
    /// Recomputes gross costs for a VAT-liable tenant. Each period's gross shares are turned into
    /// net amounts with the account's VAT rate, grouped by the period's highest full rate, and then
    /// VAT is added per group. For example, 119.00 gross at 19 becomes 100.00 net, which gets 19.00
    /// VAT and counts as 119.00.
    /// </summary>
    private static double GetKostenGewerblich(Mieter mieter, BwAbrechnung abrechnung)
    {
      double ret = 0d;
      List<Umlagekonto> relevanteUmlagekonten = GetRelevanteUmlagekonten(abrechnung);
      List<Mwst> mwsts = abrechnung.MwstsPeriode.FindAll(x => x?.MwstTypId == (int)MwstTypen.Voll);
      Dictionary<int, double> cumulated = new Dictionary<int, double>();
      foreach (Mwst mwst in mwsts)
      {
        // Creates one entry for each full-rate VAT of the period; the += below needs every
        // PeriodeMwstMax.Id to be one of these keys, or the lookup throws.
        cumulated[mwst.Id] = 0d;
      }

      foreach (Umlagekonto umlagekonto in relevanteUmlagekonten.Where(x => x != null))
      {
        foreach (KostenPeriode periode in abrechnung.KostenVerteiler.GetAnteilKostenInPerioden(mieter.WohnungId, mieter.Periode, umlagekonto.Id, false).List)
        {
          double wert1 = (periode.K1.BetragVerteilt / (100 + periode.MwstProzentUmlagekonto) * 100).Round();
          cumulated[periode.PeriodeMwstMax.Id] += wert1;

          double wert2 = (periode.K2.BetragVerteilt / (100 + periode.MwstProzentUmlagekonto) * 100).Round();
          cumulated[periode.PeriodeMwstMax.Id] += wert2;
        }
      }

      foreach (var pair in cumulated)
      {
        double prozent = mwsts.Find(x => x?.Id == pair.Key)?.Prozent ?? 0d;
        double mwst = (pair.Value * prozent / 100).Round();
        double wert = (pair.Value + mwst).Round();
        ret += wert;
      }

      ret += GetMieterKostenCo2(abrechnung, mieter);
      return ret.Round();
    }

    /// <summary>
    /// Adds the whole-period gross shares of both keys, each rounded first, plus the CO2 costs, and
    /// then puts the risk surcharge on that rounded total.
    /// </summary>
    private static double GetKostenNormal(Mieter mieter, BwAbrechnung abrechnung)
    {
      double ret = 0d;
      List<Umlagekonto> relevanteUmlagekonten = GetRelevanteUmlagekonten(abrechnung);
      foreach (Umlagekonto umlagekonto in relevanteUmlagekonten)
      {
        KostenPeriode anteilKostenInPerioden = abrechnung.KostenVerteiler.GetAnteilKostenInPerioden(mieter.WohnungId, mieter.Periode, umlagekonto.Id, false).GetGesamtePeriode();
        ret += anteilKostenInPerioden.K1.BetragVerteilt.Round() + anteilKostenInPerioden.K2.BetragVerteilt.Round();
      }

      ret += GetMieterKostenCo2(abrechnung, mieter);

      if (mieter.Umlageausfallwagnis != null)
      {
        if (!mieter.Umlageausfallwagnis.Value.Equals(0d))
        {
          double ausfallWagnis = ret * mieter.Umlageausfallwagnis.Value / 100;
          ret += ausfallWagnis.Round();
        }
      }

      return ret.Round();
    }

    /// <summary>
    /// Adds up the CO2-split costs of the heating and hot-water accounts, grouped by net VAT rate
    /// for VAT-liable tenants. The result is zero when there is no helper or the building's gross
    /// amount is zero. Unlike GetData, it takes every account with IstWwOderHk, not only the
    /// relevant ones, and always fetches with the flag true.
    /// </summary>
    public static double GetMieterKostenCo2(BwAbrechnung abrechnung, Mieter mieter)
    {
      double ret = 0d;
      Co2Helper co2Helper = abrechnung.Co2Helper;
      if (co2Helper != null)
      {
        if (!co2Helper.BetragGebäudeBrutto.Equals(0))
        {
          foreach (Umlagekonto umlagekonto in abrechnung.Umlagekonten.FindAll(x => x.IstWwOderHk))
          {
            KostenPerioden anteilKostenInPerioden = abrechnung.KostenVerteiler.GetAnteilKostenInPerioden(mieter.WohnungId, mieter.Periode, umlagekonto.Id, true);
            KostenPerioden kosten = co2Helper.GetKosten(anteilKostenInPerioden, umlagekonto, true);
            if (mieter.Umsatzsteuer)
            {
              ret += GetSummeGewerblich(abrechnung, kosten);
            }
            else
            {
              ret += GetSumme(kosten);
            }
          }
        }
      }
      return ret;
    }

    private static double GetSumme(KostenPerioden kostenPerioden)
    {
      KostenPeriode anteilKostenInPerioden2 = kostenPerioden.GetGesamtePeriode();
      double ret = anteilKostenInPerioden2.K1.BetragVerteilt.Round() + anteilKostenInPerioden2.K2.BetragVerteilt.Round();
      return ret;
    }

    /// <summary>
    /// Uses the same net grouping by rate as GetKostenGewerblich, but creates each group the first
    /// time it is used. A group id that is not among the full rates gets 0 % VAT through the ??
    /// fallback.
    /// </summary>
    private static double GetSummeGewerblich(BwAbrechnung abrechnung, KostenPerioden kostenPerioden)
    {
      double ret = 0d;
      List<Mwst> mwsts = abrechnung.MwstsPeriode.FindAll(x => x?.MwstTypId == (int)MwstTypen.Voll);
      Dictionary<int, double> cum = new Dictionary<int, double>();

      foreach (KostenPeriode kostenPeriode in kostenPerioden.List)
      {
        double wert1 = (kostenPeriode.K1.BetragVerteilt / (100 + kostenPeriode.MwstProzentUmlagekonto) * 100).Round();
        if (!cum.ContainsKey(kostenPeriode.PeriodeMwstMax.Id))
        {
          cum[kostenPeriode.PeriodeMwstMax.Id] = 0d;
        }

        cum[kostenPeriode.PeriodeMwstMax.Id] += wert1;

        double wert2 = (kostenPeriode.K2.BetragVerteilt / (100 + kostenPeriode.MwstProzentUmlagekonto) * 100).Round();
        cum[kostenPeriode.PeriodeMwstMax.Id] += wert2;
      }

      foreach (var pair in cum)
      {
        double prozent = mwsts.Find(x => x?.Id == pair.Key)?.Prozent ?? 0d;
        double mwst = (pair.Value * prozent / 100).Round();
        double wert = (pair.Value + mwst).Round();
        ret += wert;
      }
      return ret.Round();
    }

    private static double GetVorauszahlung(Mieter mieter)
    {
      double ret = mieter.Buchungsperioden.Sum(x => x?.Vorauszahlung ?? 0d);
      return ret.Round();
    }

    /// <summary>
    /// Builds one period's lines: the net sum of rows whose MwstMax matches this period, the VAT on
    /// that sum, and the gross amount, followed by prepayment and balance lines if there was a
    /// prepayment. For example, 500.00 net at 19 % gives 95.00 VAT and 595.00 gross. With 600.00
    /// prepaid, the balance is -5.00, shown as Rückzahlung 5.00, with VAT of -5 / 119 × 19 ≈ -0.80.
    /// </summary>
    [NotNull]
    private List<Slave> GetSummenPeriode(BuchungsperiodeMieter periode, List<Slave> mieterData)
    {
      Logger.Log("MieterabrHelper.GetSummenPeriode()");
      Logger.IndentLevel++;

      List<Slave> ret = new List<Slave>();
      var wert = mieterData.FindAll(x => x?.Data?.MwstMax?.Id == periode.Mwst.Id).Sum(x => x.Data?.IhreKosten ?? 0d).Round();
      double mwst = (wert * periode.Mwst.Prozent / 100).Round();
      double brutto = wert + mwst;

      Slave slave = new Slave
      {
        Typ = 90,
        Untertyp = 1,
        Bezeichnung1 = $"Ihre Gesamtkosten ({periode.Mwst.Von:d} - {periode.Mwst.Bis:d}) (netto):",
        Sum11 = wert
      };
      ret.Add(slave);

      slave = new Slave();
      slave.Typ = 90;
      slave.Untertyp = 3;
      slave.Bezeichnung1 = $"zzgl. {periode.Mwst.Prozent}% Mehrwertsteuer:";
      slave.Sum11 = mwst;
      ret.Add(slave);

      slave = new Slave();
      slave.Typ = 90;
      slave.Untertyp = 2;
      slave.Bezeichnung1 = "Ihre Gesamtkosten (brutto):";
      slave.Sum11 = brutto;
      ret.Add(slave);

      if (!periode.Vorauszahlung.Equals(0))
      {
        slave = new Slave
        {
          Typ = 90,
          Untertyp = 3
        };
        string mwstVorauszahlung = periode.MwstVorauszahlung.ToString("C");
        slave.Bezeichnung1 = "./. Vorauszahlungen (inkl. " + mwstVorauszahlung + " MwSt):";
        slave.Sum11 = periode.Vorauszahlung;
        ret.Add(slave);
      }

      double wert2 = brutto - periode.Vorauszahlung;
      double mwst2 = (wert2 / (100 + periode.Mwst.Prozent) * periode.Mwst.Prozent).Round();
      // This is added to the instance total even when no balance line is shown.
      _mwstSumme += mwst2;
      if (!periode.Vorauszahlung.Equals(0))
      {
        slave = new Slave();
        slave.Typ = 90;
        slave.Untertyp = 2;
        slave.Sum11 = Math.Abs(wert2);
        string kategorie = wert2 >= 0 ? "Nachzahlung" : "Rückzahlung";
        var gesamtMwst = $"{kategorie} (inkl. {mwst2:C} MwSt):";
        slave.Bezeichnung1 = gesamtMwst;
        ret.Add(slave);
      }

      // Retags the last two lines as Untertyp 4 and 3, whichever lines those are: the balance and
      // prepayment lines, or the gross and VAT lines when there is no prepayment.
      ret[ret.Count - 1].Untertyp = 4;
      ret[ret.Count - 2].Untertyp = 3;

      Logger.IndentLevel--;
      Logger.Log("MieterabrHelper.GetSummenPeriode()-finisch");

      return ret;
    }

    [NotNull]
    private static List<Slave> GetList(Umlagekonto umlagekonto, Mieter mieter, KostenPerioden kost, Periode abrPeriode)
    {
      // One row set for the whole period, marked as both the first and the last period.
      return GetZeilen(kost.GetGesamtePeriode(), mieter, umlagekonto, true, true, abrPeriode);
    }

    /// <summary>
    /// Makes one row set for each non-empty cost period. Only the first set shows the account name,
    /// and only the last gets a Last row type.
    /// </summary>
    [NotNull]
    private static List<Slave> GetListGewerblich(Umlagekonto umlagekonto, Mieter mieter, KostenPerioden kost, Periode abrPeriode)
    {
      List<Slave> ret = new List<Slave>();

      List<KostenPeriode> list = kost.List.FindAll(x => x != null && !x.Empty);
      int count = list.Count;
      for (int i = 0; i < count; i++)
      {
        KostenPeriode periode = list[i];
        ret.AddRange(GetZeilen(periode, mieter, umlagekonto, i == 0, i == count - 1, abrPeriode));
      }
      return ret;
    }

    /// <summary>
    /// Makes up to two rows, one for each key with an amount to distribute. Both are skipped if the
    /// tenant's units for the two keys add up to zero. The account name appears only on the first
    /// shown row of the first period, and "**)" marks storable accounts to match the footnote added
    /// in GetSummen.
    /// </summary>
    [NotNull]
    private static List<Slave> GetZeilen(KostenPeriode kost, Mieter mieter, Umlagekonto umlagekonto, bool firstPeriode, bool lastPeriode, Periode abrPeriode)
    {
      List<Slave> ret = new List<Slave>();
      double totalAnteile = kost.K1.Anteile + kost.K2.Anteile;
      bool show1 = Math.Abs(kost.K1.BetragZuVerteilen) > 0 && Math.Abs(totalAnteile) > 0;
      bool show2 = Math.Abs(kost.K2.BetragZuVerteilen) > 0 && Math.Abs(totalAnteile) > 0;

      string konto = umlagekonto.Bezeichnung;

      if (umlagekonto.Lagerfähig)
      {
        konto += " **)";
      }

      if (show1)
      {
        ZeileData data = GetZeile(mieter, firstPeriode ? konto : "", umlagekonto.Umlageschlüssel1.Bezeichnung, kost.PeriodeMwstMax, kost.MwstProzentUmlagekonto, kost.K1, kost.SummeGesamtUmlagekonto, abrPeriode);
        // If a second-key row follows, this row is ErsteVonZwei; otherwise whether the period is
        // the last one decides.
        ZeileTyp zeileTyp = show2 ? ZeileTyp.ErsteVonZwei : lastPeriode ? ZeileTyp.AlleineLast : ZeileTyp.AlleineNotLast;

        Slave slave = new Slave
        {
          Typ = 10,
          Untertyp = (int)zeileTyp,
          Data = data,
          Umlagekonto = new Lib.Reports.Umlagekonto(umlagekonto)
        };
        ret.Add(slave);
      }

      if (show2)
      {
        string konto2 = show1 ? "" : firstPeriode ? konto : "";
        ZeileData data = GetZeile(mieter, konto2, umlagekonto.Umlageschlüssel2.Bezeichnung, kost.PeriodeMwstMax, kost.MwstProzentUmlagekonto, kost.K2, kost.SummeGesamtUmlagekonto, abrPeriode);
        ZeileTyp zeileTyp = show1 ? (lastPeriode ? ZeileTyp.ZweiteLast : ZeileTyp.ZweiteNotLast) : (lastPeriode ? ZeileTyp.AlleineLast : ZeileTyp.AlleineNotLast);

        Slave slave = new Slave
        {
          Typ = 10,
          Untertyp = (int)zeileTyp,
          Data = data
        };
        ret.Add(slave);
      }

      return ret;
    }

    /// <summary>
    /// For VAT-liable tenants, the total, amount to distribute and share are turned from gross into
    /// net with the account's rate, so 238.00 at 19 becomes 200.00; Brutto always stays gross. The
    /// key "Personentage" gets the *) marker that the GetSummen footnote explains.
    /// </summary>
    private static ZeileData GetZeile(Mieter mieter, string umlagekontoBezeichnung, string umlageschlüsselBezeichnung, Mwst mwstMax, double mwstUmlagekontoProzent, KostenUmlageschlüssel kost, double summeGesamt, Periode abrPeriode)
    {
      Logger.IndentLevel++;

      string umlageschlüssel = umlageschlüsselBezeichnung;
      if (umlageschlüssel == "Personentage")
      {
        umlageschlüssel += " *)";
      }

      ZeileData ret = new ZeileData
      {
        MwstMax = mwstMax,
        MwstProzent = mwstUmlagekontoProzent,
        MieterId = mieter.Id,
        Bezeichnung = umlagekontoBezeichnung,
        VeränderungAnteile = kost.VeränderungAnteileInPeriode,
        Gesamtkosten = mieter.Umsatzsteuer ? (summeGesamt / (100 + mwstUmlagekontoProzent) * 100).Round() : summeGesamt.Round(),
        Umlageschlüssel = umlageschlüssel,
        Prozent = kost.UmlageprozentKey,
        Kosten = mieter.Umsatzsteuer ? (kost.BetragZuVerteilen / (100 + mwstUmlagekontoProzent) * 100).Round() : kost.BetragZuVerteilen.Round(),
        IhreKosten = mieter.Umsatzsteuer ? (kost.BetragVerteilt / (100 + mwstUmlagekontoProzent) * 100).Round() : kost.BetragVerteilt.Round(),
        Brutto = kost.BetragVerteilt.Round(),
        EinheitenGesamt = kost.GetAnteileSummeSchlüssel(abrPeriode),
        IhreEinheiten = kost.GetAnteile(abrPeriode)
      };

      Logger.Text($"Zeile={ret}");

      Logger.IndentLevel--;
      return ret;
    }

    /// <summary>
    /// These values, 1 to 5, are stored in Untertyp of the detail rows (Typ 10).
    /// </summary>
    private enum ZeileTyp
    {
      ErsteVonZwei = 1,
      AlleineLast,
      AlleineNotLast,
      ZweiteLast,
      ZweiteNotLast
    }
  }
}
