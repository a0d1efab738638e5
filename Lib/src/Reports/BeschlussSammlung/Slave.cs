/*
 * One report row: a label, its content, and a Type where 1 marks a resolution heading.
 */
using System;

namespace Lib.Reports.BeschlussSammlung
{
  [Serializable]
  public class Slave
  {
    public string? Bezeichnung { get; set; }
    public string? Inhalt { get; set; }

    public int Type { get; set; }
  }
}
