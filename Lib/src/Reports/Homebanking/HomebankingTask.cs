/*
 * Turns a list of Zahlungsverkehr payment orders into data for the homebanking report: one Master
 * with one Slave per order, or no Master at all for an empty list. GetData saves what it builds
 * with SaveData, so GetTestData can read it back later without a fresh run.
 */
using System.Collections.Generic;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;
using Lib.Tasks;

namespace Lib.Reports.Homebanking
{
  public class HomebankingTask : BaseAbrechnungTask
  {
    protected override string GetFileName()
    {
      return "Homebanking.bin";
    }

    [NotNull]
    public List<Master> GetTestData()
    {
      var testdata = (List<Master>) ReadData();
      if (testdata == null)
        throw new System.ApplicationException("Bitte erst einmal den Report 'Homebanking' ausführen!");
      return testdata;
    }


    [NotNull]
    public List<Master> GetData([NotNull] List<Zahlungsverkehr> list)
    {
      var data = GetData_(list);

      SaveData(data);

      return data;
    }

    [NotNull]
    private List<Master> GetData_([NotNull] List<Zahlungsverkehr> list)
    {
      var masters = new List<Master>();
      // An empty input yields an empty list rather than a master with no rows.
      if (list.Count == 0)
        return masters;
      var slaves = new List<Slave>();
      // Slaves keep the order of the input list; no sorting takes place.
      foreach (var zahlungsverkehr in list)
        slaves.Add(new Slave(zahlungsverkehr));
      var master = new Master {Slave = slaves};
      masters.Add(master);

      return masters;
    }
  }

  #region Master & Slave

  [System.Serializable]
  public class Master
  {
    /// <summary>
    /// The currency label is fixed and not taken from the payments.
    /// </summary>
    public string Währung => "Euro";

    public List<Slave> Slave { get; set; }
  }

  [System.Serializable]
  public class Slave
  {
    /// <summary>
    /// Every property below reads straight from this object on each access, so a Slave shows the
    /// order's state at the time it is read, not when the Slave was created.
    /// </summary>
    [NotNull]
    private readonly Zahlungsverkehr _zahlungsverkehr;

    public Slave([NotNull] Zahlungsverkehr zahlungsverkehr)
    {
      _zahlungsverkehr = zahlungsverkehr;
    }

    public string Test => "Test";

    public string Auftragsart => _zahlungsverkehr.Auftragsart;

    public double Betrag => _zahlungsverkehr.Betrag;

    public string EmpfängerBlz => _zahlungsverkehr.EmpfängerBic;

    public string EmpfängerKonto => _zahlungsverkehr.EmpfängerIban;

    public string EmpfängerName => _zahlungsverkehr.EmpfängerName;

    public bool Erfolg => _zahlungsverkehr.Erfolg;

    public bool Mg4 => _zahlungsverkehr.Mg4;

    public string Status => _zahlungsverkehr.Status;

    public bool TanUsed => _zahlungsverkehr.TanUsed;
  }

  #endregion
}
