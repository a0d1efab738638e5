/*
 * One statement row: Typ 10 rows carry cost details in Data, while Typ 90 rows carry only a label
 * in Bezeichnung1 and an amount in Sum11.
 */
using Lib.Model;
using System;

namespace Lib.Reports.Mieterabrechnung
{
  [Serializable]
  public class Slave
  {
    public int Typ { get; set; }

    public int Untertyp { get; set; }

    public string Bezeichnung1 { get; set; }

    public double? Sum11 { get; set; }

    public Umlagekonto Umlagekonto { get; set; }

    public ZeileData Data { get; set; }

    public Zeile Zeile { get; set; }

    public override string ToString()
    {
      return $"Typ:{Typ}-{Untertyp}: {Zeile.Feld1}";
    }
  }
}
