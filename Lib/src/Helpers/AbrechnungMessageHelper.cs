/*
 * Builds a German warning that lists, per apartment, the stretches of its active period that no
 * tenant or owner contract covers. The public overloads only convert their list to IPerson and
 * choose the contract kind named in the header. The private pair collects one line per gap for
 * each Wohnung and returns null when no apartment has a gap.
 */
using Lib.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lib.Helpers
{
  public static class AbrechnungMessageHelper
  {
    /// <summary>
    /// Passing true makes the header name Mietverträge; the Eigentümer overload passes false.
    /// </summary>
    public static string GetMessagerNichtAbgedeckt(List<Wohnung> wohnungen, List<Mieter> list)
    {
      return GetMessageNichtAbgedeckt(wohnungen, list.ToList<IPerson>(), true);
    }

    public static string GetMessagerNichtAbgedeckt(List<Wohnung> wohnungen, List<Eigentümer> list)
    {
      return GetMessageNichtAbgedeckt(wohnungen, list.ToList<IPerson>(), false);
    }

    private static string GetMessageNichtAbgedeckt(List<Wohnung> wohnungen, List<IPerson> personen, bool mieters)
    {
      // Stays null when no gap line was collected, so callers get null rather than an empty string
      // when every period is covered.
      string result = null;
      StringBuilder stringBuilder = new StringBuilder();
      foreach (Wohnung wohnung in wohnungen)
      {
        stringBuilder.Append(GetMessageNichtAbgedeckt(wohnung, personen));
      }
      string lücken = stringBuilder.ToString();
      if (lücken.Length > 0)
      {
        string vertragsart = (mieters ? "Mietverträge" : "Eigentümerverträge");
        result = string.Concat(new string[] { "Für den von Ihnen gewählten Abrechnungszeitraum liegen die ", vertragsart, " nicht vollständig vor.", Environment.NewLine, " Zu den folgenden Zeiträumen fehlen Vertragsdaten:", Environment.NewLine, Environment.NewLine, lücken });
      }
      return result;
    }

    private static string GetMessageNichtAbgedeckt(Wohnung wohnung, List<IPerson> personen)
    {
      IEnumerable<IPerson> ls = from x in personen
                                where x.WohnungId == wohnung.Id
                                select x;
      // Only persons whose WohnungId matches this apartment count, and their active periods are
      // checked against the apartment's own active period.
      List<Periode> perioden = (from x in ls
                                select x.AktivePeriode).ToList<Periode>();
      List<Periode> nichtAbgedecktePerioden = wohnung.AktivePeriode.GetNichtAbgedecktePerioden(perioden);
      StringBuilder stringBuilder = new StringBuilder();
      foreach (Periode nichtAbgedecktePeriode in nichtAbgedecktePerioden)
      {
        stringBuilder.AppendLine(string.Format("- Wohnungsnummer {0}: Zeitraum {1}", wohnung.Nummer, nichtAbgedecktePeriode));
      }
      return stringBuilder.ToString();
    }
  }
}
