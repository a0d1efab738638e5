/*
 * Flattens a settlement into report rows, one for each owner, each tenant of that owner's flat
 * whose period overlaps the owner's, and each relevant cost account. GetRelevanteUmlagekonten
 * picks the accounts. GetData asks the cost distributor for the share over the overlapping period,
 * condenses it into one KostenPeriode, and lets GetSlave copy the figures into AbrDaten. When a
 * CO2 helper exists and its gross building amount is nonzero, hot-water or heating accounts get a
 * second row for their CO2 account. Each row carries the owner Id so callers can regroup rows by
 * owner.
 */
using Lib.Abrechnung;
using Lib.Annotations;
using Lib.Manager;
using Lib.Parameters;
using System;
using System.Linq;
using System.Collections.Generic;
using Lib.DB;
using Lib.Helpers.Co2;

namespace Lib.Reports.Gesamtabrechnung
{
  public static class GesamtabrechnungHelper
  {
    /// <summary>
    /// Balances whose magnitude is at or below 0.005 count as zero: 0.004 is dropped, 0.006 kept.
    /// </summary>
    private const double _Tolerance = 0.005;

    [NotNull]
    public static List<Slave> GetData([NotNull] BwAbrechnung abrechnung, [NotNull] List<Lib.Model.Eigentümer> eigentümers)
    {
      // relevante Umlagekonten
      var umlagekontenRelevant = GetRelevanteUmlagekonten(abrechnung);

      // Payment methods are read once, through Global.Database rather than a connection passed in.
      var zahlungsarten = new ZahlungsartenManager(Global.Database).Select();

      Co2Helper? co2Helper = abrechnung.Co2Helper;

      // <Master>
      var slaves = new List<Slave>();
      // <Eigentümer>
      foreach (Lib.Model.Eigentümer? eigentümer in eigentümers.Where(x => x != null))
      {
        // Checked inside the owner loop, so an empty owner list returns an empty list without
        // touching Wohnungen or Mieters.
        if (abrechnung.Wohnungen == null)
        {
          throw new NullReferenceException("abrechnung.Wohnungen");
        }
        // May be null when no flat matches; it is passed on unchanged into each row's Wohnung.
        var wohnung = abrechnung.Wohnungen.Find(x => x?.Id == eigentümer.WohnungId);
        if (abrechnung.Mieters == null)
        {
          throw new NullReferenceException("abrechnung.Mieters");
        }

        // <Mieter>
        foreach (var mieter in abrechnung.Mieters.FindAll(x => x?.WohnungId == eigentümer.WohnungId))
        {
          // gemTeil is the time both the owner and the tenant held the flat; tenants without
          // overlap are skipped.
          Periode? gemTeil = eigentümer.Periode.GetGemeinsamesTeil(mieter.Periode);
          if (gemTeil == null)
            continue;

          // <Umlagekonto>
          foreach (Lib.Model.Umlagekonto umlagekonto in umlagekontenRelevant)
          {
            // Tenant and flat wrappers are rebuilt for every account, so each row gets its own
            // instances.
            var mieterRep = new MieterRep(mieter, ZahlungsartenManager.GetZahlungsart(zahlungsarten, mieter.ZahlungsartId));

            var wohnungSlave = new Wohnung(wohnung, abrechnung.Periode);

            KostenPerioden kosten = abrechnung.KostenVerteiler.GetAnteilKostenInPerioden(eigentümer.WohnungId, gemTeil, umlagekonto.Id, true);

            KostenPeriode kostenZusammen = kosten.GetGesamtePeriode();

            Slave slave = GetSlave(wohnungSlave, mieterRep, umlagekonto, eigentümer.Id, kostenZusammen, abrechnung.Periode);
            slaves.Add(slave);

            // Example: a heating account with a nonzero CO2 gross amount yields two rows for the
            // same tenant, the second under the CO2 account with its own costs.
            if (co2Helper != null)
              if (!co2Helper.BetragGebäudeBrutto.Equals(0.0d) && umlagekonto.IstWwOderHk)
              {
                KostenPeriode co2KostenZusammen = co2Helper.GetKosten(kosten, umlagekonto, false).GetGesamtePeriode();
                Lib.Model.Umlagekonto co2Umlagekonto = co2Helper.GetUmlagekontoCo2(umlagekonto);

                slave = GetSlave(wohnungSlave, mieterRep, co2Umlagekonto, eigentümer.Id, co2KostenZusammen, abrechnung.Periode);
                slaves.Add(slave);
              }
          }
        }
      }

      return slaves;
    }

    /// <summary>
    /// Fills AbrDaten pairwise from kost.K1 and kost.K2. The share values are evaluated against the
    /// full settlement period passed in, not the overlap used to compute kost.
    /// </summary>
    private static Slave GetSlave(Wohnung wohnung,
      MieterRep mieter,
      Lib.Model.Umlagekonto umlagekonto,
      int eigentümerId,
      KostenPeriode kost,
      Periode periode)
    {
      var slave = new Slave
      {
        Wohnung = wohnung,
        Mieter = mieter,
        Umlagekonto = new(umlagekonto),
        EigentümerId = eigentümerId,
        Abrechnungsdaten = new AbrDaten
        {
          Ant1 = kost.K1.GetAnteile(periode),
          Ant2 = kost.K2.GetAnteile(periode),
          AntKostSchl1 = kost.K1.BetragVerteilt,
          AntKostSchl2 = kost.K2.BetragVerteilt,
          GesAnt1 = kost.K1.GetAnteileSummeSchlüssel(periode),
          GesAnt2 = kost.K2.GetAnteileSummeSchlüssel(periode),
          GesKostSchl1 = kost.K1.BetragZuVerteilen,
          GesKostSchl2 = kost.K2.BetragZuVerteilen
        }
      };

      return slave;
    }

    [NotNull]
    public static List<Lib.Model.Umlagekonto> GetRelevanteUmlagekonten([NotNull] BwAbrechnung abrechnung)
    {
      if (abrechnung.Umlagekonten == null)
      {
        throw new NullReferenceException("abrechnung.Umlagekonten");
      }

      // Keeps non-null accounts with a balance beyond the tolerance that belong neither to the
      // heating system nor to reserves.
      return abrechnung.Umlagekonten.FindAll(x => x != null && Math.Abs(x.SaldoAktJahr) > _Tolerance && !x.GehörtZuHeizanlage && !x.IstRücklage);
    }
  }
}
