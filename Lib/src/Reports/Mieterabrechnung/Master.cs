/*
 * Header record for one tenant's statement: the flat, the tenant summary, the billing period and
 * dates, the sender and the building, with the statement's rows in Slave. Instances sort by the
 * flat's Original value and then by the tenant's start date.
 */
using Lib.Model;
using System;
using System.Collections.Generic;

namespace Lib.Reports.Mieterabrechnung
{
  [Serializable]
  public class Master : IComparable<Master>
  {
    public Master(Wohnung wohnung, MieterRepSum mieter)
    {
      Wohnung = wohnung;
      Mieter = mieter;
    }

    public string AppName { get; set; }

    public int? Abrechnungsperiode { get; set; }

    public DateTime? AbrStart { get; set; }

    public DateTime? AbrEnde { get; set; }

    public string Rechnungsnummer { get; set; }

    public bool EichfristverweisVisible { get; set; }

    public bool TitelblattDrucken { get; set; }

    public DateTime Zahlungsziel { get; set; }

    public double KostAntSchl1Var { get; set; }

    public double KostAntSchl2Var { get; set; }

    public double MwstSum { get; set; }

    public MieterRepSum Mieter { get; }

    public Wohnung Wohnung { get; }

    public Gebäude Gebäude { get; set; }

    public Absender Absender { get; set; }

    /// <summary>
    /// Returns the same object as Absender, so setting Absender changes both.
    /// </summary>
    public Absender Verwalter => Absender;

    public Systemdata System { get; set; }

    public List<Slave> Slave { get; set; }

    public int CompareTo(Master other)
    {
      int ret = Wohnung.Original.CompareTo(other.Wohnung.Original);
      if (ret == 0)
      {
        // The global:: prefix is needed because this class's System property hides the System
        // namespace at this point.
        ret = global::System.DateTime.Compare(Mieter.Von, other.Mieter.Von);
      }
      return ret;
    }
  }
}
