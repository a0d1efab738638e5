/*
 * Serializable top-level record of the resolution report: one building plus its label/content
 * rows.
 */
using System;
using System.Collections.Generic;

namespace Lib.Reports.BeschlussSammlung
{
  [Serializable]
  public class Master
  {
    // feed from BaseAbrechnung:
    public GebäudeBase? Gebäude { get; set; }
    public List<Slave>? Slave { get; set; }
  }
}
