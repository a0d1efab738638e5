/*
 * Cost details of one row for one tenant, one account key and one period. For VAT-liable tenants,
 * Gesamtkosten, Kosten and IhreKosten hold net amounts, while Brutto always holds the gross share.
 * IstCo2Zeile marks rows that come from the CO2 split of heating and hot-water costs.
 */
using Lib.Model;
using System;

namespace Lib.Reports.Mieterabrechnung
{
  [Serializable]
  public class ZeileData
  {
    public bool IstCo2Zeile { get; set; }

    public int MieterId { get; set; }

    public string Bezeichnung { get; set; }

    public Mwst MwstMax { get; set; }

    public double MwstProzent { get; set; }

    public double Gesamtkosten { get; set; }

    /// <summary>
    /// Gibt es Änderungen in den Anteilen im in den Buchungsperioden?
    /// </summary>
    public bool VeränderungAnteile { get; set; }

    public string Umlageschlüssel { get; set; }

    public int Prozent { get; set; }

    public double Kosten { get; set; }

    public double EinheitenGesamt { get; set; }

    public double IhreEinheiten { get; set; }

    public double IhreKosten { get; set; }

    public double Brutto { get; set; }

    public override string ToString()
    {
      return $"{Bezeichnung}:{Umlageschlüssel}:kosten={Kosten}, ihreKosten={IhreKosten}, Brutto:{Brutto}, MwstProz:{MwstProzent}";
    }
  }
}
