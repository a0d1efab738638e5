using System;

namespace Lib.Parameters
{
  /// <summary>
  /// Holds the two cost components, one per allocation key, and sums them for the overall
  /// distribution ratio.
  /// </summary>
  public class Umlagekosten
  {
    public Umlagekosten(int umlageschlüssel1, int umlageschlüssel2)
    {
      K1 = new Kosten(umlageschlüssel1);
      K2 = new Kosten(umlageschlüssel2);
    }

    /// <summary>
    /// Kosten k1 aus UmlageMdl
    /// </summary>
    public Kosten K1 { get; set; }
    /// <summary>
    /// Kosten k2 aus UmlageMdl
    /// </summary>
    public Kosten K2 { get; set; }

    /// <summary>
    /// Gesamt zu verteilenden Betrag von K1 und K2
    /// </summary>
    public double SummeZuVerteilen
    {
      get { return K1.BetragZuVerteilen + K2.BetragZuVerteilen; }
    }

    /// <summary>
    /// Gesamt verteilter Betrag von K1 und K2
    /// </summary>
    public double SummeVerteilt
    {
      get { return K1.BetragVerteilt + K2.BetragVerteilt; }
    }

    /// <summary>
    /// Prozentuale Verteilung der beiden Kosten-UmlageKomponenten
    /// </summary>
    public double Verteilungsprozent
    {
      get
      {
        // Guards the division below: with nothing to distribute the ratio is reported as 0 instead
        // of NaN or infinity.
        if (SummeZuVerteilen.Equals(0d))
        {
          return 0d;
        }
        // Ratio, not percent: 150 distributed of 200 gives 0.75.
        return SummeVerteilt / SummeZuVerteilen;
      }
    }

    /// <summary>
    /// Zusammengefügte Schlüsselbezeichnungen
    /// </summary>
    /// <returns></returns>
    public string GetSchlüsselBezeichnung()
    {
      var bez = String.Empty;
      // K2's label is only appended when K1 has one; a K2 label alone yields an empty string.
      if (!String.IsNullOrEmpty(K1.UmlageschlüsselBezeichnung))
      {
        bez = K1.UmlageschlüsselBezeichnung;
        if (!String.IsNullOrEmpty(K2.UmlageschlüsselBezeichnung))
        {
          bez += ", " + K2.UmlageschlüsselBezeichnung;
        }
      }
      return bez;
    }

    public override string ToString()
    {
      return String.Format("k1={0}, k2={1}", K1, K2);
    }
  }
}
