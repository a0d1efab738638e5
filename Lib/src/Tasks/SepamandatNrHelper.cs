using System;
using System.Globalization;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Tasks
{
  public class SepamandatNrHelper
  {
    private readonly Database _database;

    public SepamandatNrHelper(Database database)
    {
      _database = database;
    }

    /// <summary>
    /// wandelt die gefundene Nr in einen String um
    /// </summary>
    public static string NummerToMandatNr(double nr)
    {
      return nr.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Konvertiert die MandatNr in ein Double, wenn es nicht geht,
    /// wird 0 zurückgegeben
    /// </summary>
    public static double MandatNrToNummer(string mandatNr)
    {
      // NumberStyles.Number accepts thousands separators and decimals, so a reference like "1,000"
      // parses as 1000.
      if (double.TryParse(mandatNr, NumberStyles.Number, CultureInfo.InvariantCulture, out double nr))
        return nr;
      return 0;
    }

    /// <summary>
    /// gibt die nächste freie und gültige Nr, die als MandatNr genutzt werden
    /// kann zurück. Die Nr wird nach der SEPA-Regeln als XSD-Type 'tanString'
    /// erstell. Dabei dürfen die Zeichen ":/-?()+' nicht verwendet werden!
    /// </summary>
    public string GetNextReferenceNumber()
    {
      // The search starts after the stored last number; this method does not write the result
      // back.
      double lastNr = new SystemdataManager(_database).SelectById(null).LastMandatNr;
      lastNr = GetFreeReferenceNumber(lastNr);
      return lastNr.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Counts up from anfangsNr + 1 until no mandate uses the number as its reference; the start
    /// number itself is never returned.
    /// </summary>
    public double GetFreeReferenceNumber(double anfangsNr)
    {
      double nr = anfangsNr;
      var mandate = new SepamandateManager(_database).Select();
      SepaMandat mandat;
      do
      {
        nr++;
        string mandatNr = NummerToMandatNr(nr);
        mandat = mandate.Find(x => x != null && x.Referenznummer == mandatNr);
      } while (mandat != null);

      return nr;
    }
  }
}
