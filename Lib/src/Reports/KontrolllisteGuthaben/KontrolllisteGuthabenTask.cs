/*
 * Builds the control list of amounts per tenant for a BwAbrechnung. It produces one Master
 * carrying the period and period type, with one Slave per non-vacant tenant holding the tenant,
 * the flat and the amount from MieterabrHelper.GetNachzahlung. Rows are ordered by flat label,
 * then by tenancy start.
 */
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung;
using Lib.Annotations;
using Lib.Manager;
using Lib.Model;
using Lib.Reports.Mieterabrechnung;

namespace Lib.Reports.KontrolllisteGuthaben
{
  public class KontrolllisteTask : BaseAbrechnungTask
  {
    /// <summary>
    /// Set by GetData on each call and kept afterwards; GetData reads both this field and its
    /// parameter, which hold the same object.
    /// </summary>
    private BwAbrechnung _abrechnung;

    [NotNull]
    public List<Master> GetData([NotNull] BwAbrechnung abrechnung)
    {
      _abrechnung = abrechnung;

      var slaves = new List<Slave>();
      var master = new Master {Von = _abrechnung.Periode.Von, Bis = _abrechnung.Periode.Bis, PeriodeTyp = (int) _abrechnung.PeriodeType};
      var masters = new List<Master> {master};

      // nur Mieter mit Leerstand=false
      var mieters = _abrechnung.Mieters.FindAll(x => x != null && x.Leerstand == false);
      // Payment types come from Global.Database rather than from a database opened here, so that
      // connection must be usable whenever GetData runs.
      var zahlungsarts = new ZahlungsartenManager(Global.Database).Select();
      foreach (var mieter in mieters)
      {
        var nachzahlung = MieterabrHelper.GetNachzahlung(mieter, abrechnung);

        var slave = new Slave();
        slave.Mieter = new MieterRep(mieter, ZahlungsartenManager.GetZahlungsart(zahlungsarts, mieter.ZahlungsartId));
        var wohnung = _abrechnung.Wohnungen.Find(x => x != null && x.Id == mieter.WohnungId);
        slave.Wohnung = new Wohnung(wohnung, abrechnung.Periode);
        slave.Betrag = nachzahlung;
        slaves.Add(slave);
      }

      // The null-conditional keys keep the sort from failing on a row without a flat or tenant;
      // such null keys sort first.
      slaves = slaves
        .OrderBy(x => x?.Wohnung?.BezeichnungMitNummer)
        .ThenBy(x => x?.Mieter?.Von)
        .ToList();

      masters[0].Slave = slaves;


      return masters;
    }

    protected override string GetFileName()
    {
      return "KontrolllisteTask.bin";
    }

    [NotNull]
    public List<Master> GetTestData()
    {
      var a = new Lib.Model.Adresse {Nachname = "nachname", Vorname = "vorname"};
      var w = new Lib.Model.Wohnung { Nummer = "nr", Bezeichnung = "wohnungBezeichnung"};
      var m = new Mieter {Adresse = a};
      // The sample has no period, so Wohnung receives null for it, and the master's dates and
      // period type stay at their defaults.
      var s = new Slave {Betrag = 123.34, Mieter = new MieterRep(m, "Lastschrift"), Wohnung = new Wohnung(w, null)};
      return new List<Master> {new Master {Slave = new List<Slave> {s} } };
    }
  }

  #region Master & Slave

  public class Master
  {
    public int PeriodeTyp { get; set; }

    public System.DateTime Von { get; set; }
    public System.DateTime Bis { get; set; }

    public Gebäude Gebäude { get; set; }

    public List<Slave> Slave { get; set; }
  }

  public class Slave
  {
    public MieterRep Mieter { get; set; }

    public Wohnung Wohnung { get; set; }

    public double Betrag { get; set; }
  }

  #endregion
}
