/*
 * Builds the deposit report for one tenant: a single Master with the tenant's name, tenancy dates
 * and flat, and one Slave per deposit entry ordered by date. GetData opens its own database and
 * passes it to GetData_. The result is not saved; instead, GetTestData returns a fixed sample
 * built in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.Kaution
{
  public class KautionTask : BaseAbrechnungTask
  {
    [NotNull]
    public List<Master> GetData(int mieterId)
    {
      List<Master> masters;

      using (var db = DatabaseFactory.CreateDatabase())
      {
        db.Open();
        masters = GetData_(db, mieterId);
      }

      return masters;
    }

    protected override string GetFileName()
    {
      return "KautionTask.bin";
    }

    [NotNull]
    public List<Master> GetData_(Database db, int mieterId)
    {
      var masters = new List<Master>();
      var mm = new MieterManager(db);
      // An unknown id raises an exception naming the id, rather than returning an empty list.
      var mieter = mm.Select(mieterId, false);
      if (mieter == null)
        throw new NullReferenceException($"Mieter mit Id={mieterId} wurde nicht gefunden!");
      mm.KomplettiereAdressen(new List<Mieter> {mieter}, false); // auch die Mieter-Adresse

      var wohnung = new WohnungenManager(db).Select(mieter.WohnungId, true);

      var master = new Master(mieter, wohnung);

      // Deposits are sorted ascending by Datum, so the oldest payment is listed first.
      var slaves = new KautionManager(db)
        .SelectByMieter(mieterId)
        .OrderBy(x => x?.Datum)
        .ToList()
        .Select(kaution => new Slave(kaution))
        .ToList();
      master.Slave = slaves;

      masters.Add(master);

      return masters;
    }

    [NotNull]
    public List<Master> GetTestData()
    {
      // The sample covers one tenant from 2000 to 3000 with one deposit of 11.12, which is enough
      // to lay out the report without a database.
      var masters = new List<Master>();
      var a = new Lib.Model.Adresse {Nachname = "Nachname", Vorname = "Vorname"};
      var m = new Mieter();
      m.Von = new DateTime(2000, 1, 1);
      m.Bis = new DateTime(3000, 1, 1);
      m.Adresse = a;
      var kaution = new Lib.Model.Kaution
      {
        Betrag = 11.12, Bemerkung = "Kautionsbemerkung",
        Datum = new DateTime(2017, 1, 1)
      };
      var w = new Lib.Model.Wohnung {Nummer = "wohnungsnummer", Bezeichnung = "Wohnungsbezeichnung"};
      var master = new Master(m, w);
      var slaves = new List<Slave> {new Slave(kaution)};
      master.Slave = slaves;
      masters.Add(master);

      return masters;
    }
  }

  #region Master & Slave

  public class Master
  {
    [NotNull]
    private readonly Mieter _mieter;
    [NotNull]
    private readonly Lib.Model.Wohnung _wohnung;

    public Master([NotNull] Mieter mieter, [NotNull] Lib.Model.Wohnung wohnung)
    {
      _mieter = mieter;
      _wohnung = wohnung;
    }

    /// <summary>
    /// Falls back to an empty string when the tenant has no address.
    /// </summary>
    public string Bezeichnung => _mieter.Adresse?.Bezeichnung ?? "";

    public DateTime Von => _mieter.Von;

    public DateTime? Bis => _mieter.Bis;

    public string Wohnungbezeichnung => _wohnung.BezeichnungMitNummer;

    public List<Slave> Slave { get; set; }
  }

  /// <summary>
  /// Wraps a single Kaution and exposes its remark, amount and date as one report row.
  /// </summary>
  public class Slave
  {
    [NotNull]
    private readonly Lib.Model.Kaution _kaution;

    public Slave([NotNull] Lib.Model.Kaution kaution)
    {
      _kaution = kaution;
    }

    public string Bemerkung => _kaution.Bemerkung;

    public double Betrag => _kaution.Betrag;

    public DateTime Datum => _kaution.Datum;
  }

  #endregion
}
