/*
 * Produces the data for the heating cost report from an existing HkAbrechnung. The result is at
 * most one Master holding the heating settlement, the building with its summed floor area, and
 * system data. GetData opens its own database, delegates to GetData_ and saves the result with
 * SaveData, which GetTestData later reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.Heizkosten
{
  public class HeizkostenTask : BaseAbrechnungTask
  {
    protected override string GetFileName()
    {
      return "Heizkosten.bin";
    }

    [NotNull]
    public List<Master> GetData([NotNull] DruckOptionen druckOptionen ,[NotNull] HkAbrechnung abr)
    {
      List<Master> masters;
      using (var db = DatabaseFactory.CreateDatabase())
      {
        db.Open();
        masters = GetData_(db, druckOptionen, abr);
        SaveData(masters);
      }
      return masters;
    }

    [NotNull]
    public List<Master> GetTestData()
    {
      // Reads back what GetData last saved; null means no run has saved data yet, and that is
      // reported as an error.
      var testdata = (List<Master>)ReadData();
      if (testdata == null)
        throw new ApplicationException("Bitte erst einmal die ein Heizkostenabrechnung-Report durchführen!");
      return testdata;
    }

    [NotNull]
    public List<Master> GetData_(Database db, [NotNull] DruckOptionen druckOptionen, [NotNull] HkAbrechnung abr)
    {
      var masters = new List<Master>();
      // Without a heating settlement the list stays empty, so the report gets no master at all.
      if (abr.Heizkostenabrechnung != null)
      {
        // Total area is the sum of each Wohnung's area for the settlement period, e.g. flats of 60
        // and 80 give 140.
        var gesamtfläche = abr.Wohnungen.Sum(x => x.GetFläche(abr.Periode));
        var master = new Master
          {  AppName = druckOptionen.AppName,
            Heizung = abr.Heizkostenabrechnung,
            Gebäude = new Gebäude(abr.Gebäude, gesamtfläche ),
            System = new Systemdata(new SystemdataManager(db).SelectById(null)),
        };
        masters.Add(master);
      }
      return masters;
    }
  }

  #region Master & Slave

  [System.Serializable]
  public class Master
  {
    public string AppName { get; set; }

    public Gebäude Gebäude { get; set; }

    public Systemdata System { get; set; }

    public Heizkostenabrechnung Heizung { get; set; }
  }

  #endregion
}
