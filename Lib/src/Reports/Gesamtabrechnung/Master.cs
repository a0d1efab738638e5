/*
 * Serializable per-address record of the overall settlement: header data, invoice number, owner,
 * building, manager, system data and the sorted rows.
 */
using System;
using System.Collections.Generic;
using Lib.Abrechnung;

namespace Lib.Reports.Gesamtabrechnung
{
  [Serializable]
  public class Master
  {
    /// <summary>
    /// null! suppresses the nullable warning; GesamtabrechnungTask always assigns it.
    /// </summary>
    public string AppName { get; set; } = null!;

    public int? Abrechnungsperiode { get; set; }
    public DateTime? AbrStart { get; set; }
    public DateTime? AbrEnde { get; set; }

    // feed from BaseAbrechnung:
    public string? Rechnungsnummer { get; set; }
    public EigentümerRepSum? Eigentümer { get; set; }
    public Gebäude? Gebäude { get; set; }
    public Verwalter? Verwalter { get; set; }
    public Systemdata? System { get; set; }
    public List<Slave>? Slave { get; set; }
  }
}
