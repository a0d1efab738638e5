/*
 * Produces one overall-settlement Master per owner address. GetData opens a database, runs
 * GetData_ and saves the result, which GetTestData reads back or rejects when absent. GetData_
 * resolves owners through GetGemeinschaftEigentümers and groups them by address Id. It builds
 * every row once with GesamtabrechnungHelper and fills each group's Master with the first owner,
 * shared building, manager and system data, and that group's sorted rows. Masters are then ordered
 * by address Id and, when requested, given consecutive invoice numbers.
 */
using Lib.Abrechnung;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Parameters;
using Lib.Tasks;
using System;
using System.Linq;
using System.Collections.Generic;
using Lib.Annotations;

namespace Lib.Reports.Gesamtabrechnung
{
  public class GesamtabrechnungTask : BaseAbrechnungTask
  {
    protected override string GetFileName() => "Gesamtabrechnung.bin";

    [NotNull]
    public List<Master> GetTestData()
    {
      var masters = (List<Master>?) ReadData();

      if (masters == null)
      {
        throw new ApplicationException("Bitte erst einmal den Report 'Gesamtabrechnung' ausführen!");
      }

      return masters;
    }

    /// <summary>
    /// The database lives only for this call. An exception in GetData_ skips saving the test data.
    /// </summary>
    [NotNull]
    public List<Master> GetData([NotNull] DruckOptionen druckOptionen, [NotNull] BwAbrechnung abrechnung)
    {
      List<Master> masters;
      using (Database db = DatabaseFactory.CreateDatabase())
      {
        db.Open();

        masters = GetData_(db, druckOptionen, abrechnung);

        // Testdaten speichern
        base.SaveData(masters);
      }

      return masters;
    }

    [NotNull]
    private List<Master> GetData_(Database db, [NotNull] DruckOptionen druckOptionen, [NotNull] BwAbrechnung abrechnung)
    {
      var eigentümerManager = new EigentümerManager(db);
      var eigentümerOrigList = abrechnung.Eigentümers;
      if (eigentümerOrigList == null)
      {
        throw new NullReferenceException(nameof(eigentümerOrigList));
      }
      // Rows below are built from eigentümerOrigList while grouping uses this result; a row
      // reaches a Master only if its EigentümerId matches an owner in that group.
      var eigentümers = eigentümerManager.GetGemeinschaftEigentümers(eigentümerOrigList);
      List<List<Lib.Model.Eigentümer>> eigentümerList = GetEigentümerGruppiertProAdresse(eigentümers);

      var verwalterOrig = new VerwalterManager(db).SelectById();
      var systemdataOrig = new SystemdataManager(db).SelectById();
      var gebäudeOrig = abrechnung.Gebäude;
      if (gebäudeOrig == null)
      {
        throw new NullReferenceException(nameof(gebäudeOrig));
      }
      var bankkonto = GebäudeHelper.GetHauptBankkonto(db, gebäudeOrig.Id, true);
      // Total area of all flats for the settlement period; the cast selects the double overload of
      // Sum.
      var flächeZusammen = abrechnung.Wohnungen.Sum((Func<Lib.Model.Wohnung, double>)(x => x.GetFläche(abrechnung.Periode)));
      // A single Gebäude instance is shared by every Master.
      var gebäude = new Gebäude(gebäudeOrig, flächeZusammen);
      var zahlungsarten = new ZahlungsartenManager(db).Select();
      var slaves = GesamtabrechnungHelper.GetData(abrechnung, eigentümerOrigList);

      var masters = new List<Master>();
      foreach (List<Lib.Model.Eigentümer>? eigentümers_ in eigentümerList)
      {
        var master = new Master
        {
          AppName = druckOptionen.AppName,
        };

        if (eigentümers_ == null || eigentümers_.Count == 0 || eigentümers_[0] == null)
        {
          throw new NullReferenceException("Eigentümers sind nicht ausgefüllt!");
        }

        Lib.Model.Eigentümer eigentümerFirst = eigentümers_[0];
        // The first owner stands for the whole address: its Hausgeldzahlungen is overwritten with
        // the group sum, e.g. 100 and 250 give 350, on the owner object itself.
        eigentümerFirst.Hausgeldzahlungen =
          eigentümers_.FindAll(x => x != null).Sum(x => x.Hausgeldzahlungen);

        string zahlungsart = ZahlungsartenManager.GetZahlungsart(zahlungsarten, eigentümerFirst.ZahlungsartId);
        master.Eigentümer = new(eigentümerFirst, zahlungsart);
        master.Gebäude = gebäude;
        master.Verwalter = new(verwalterOrig, bankkonto);
        master.System = new(systemdataOrig);
        // Stores the numeric value of the PeriodeType enum.
        master.Abrechnungsperiode = (int)abrechnung.PeriodeType;
        if (abrechnung.Periode == null)
        {
          throw new NullReferenceException("abrechnung.Periode!");
        }
        master.AbrStart = abrechnung.Periode.Von;
        master.AbrEnde = abrechnung.Periode.Bis;

        // Rows sort by account name, then flat, then tenant start; null keys sort first with the
        // default comparers.
        master.Slave = SlavesZuEingetuemerAdresse(slaves, eigentümers_)
          .OrderBy(x => x?.Umlagekonto?.Bezeichnung)
          .ThenBy(x => x?.Wohnung?.BezeichnungMitNummer)
          .ThenBy(x => x?.Mieter?.Von).ToList();

        masters.Add(master);
      }

      // List<Master> nach .AdresseId sortieren
      masters = masters
        .OrderBy(x => x?.Eigentümer?.AdresseId)
        .ToList();

      // Each Master takes the current formatted number before the counter advances, so with a
      // start of 17 three masters get 17, 18 and 19.
      if (druckOptionen.RechnungNrDrucken)
      {
        foreach (Master master in masters)
        {
          master.Rechnungsnummer = systemdataOrig.RechnungsnummerFormatiert;
          systemdataOrig.RechnungsnummerErhoehen(); // erhöhen
        }
      }

      return masters;
    }

    /// <summary>
    /// Rows are collected owner by owner in group order; an owner listed twice would have its rows
    /// added twice.
    /// </summary>
    [NotNull]
    private List<Slave> SlavesZuEingetuemerAdresse([NotNull] List<Slave> slaves, [NotNull] List<Lib.Model.Eigentümer> eigentümers)
    {
      var list = new List<Slave>();

      foreach (Lib.Model.Eigentümer eigentümer in eigentümers.Where(x => x != null))
      {
        list.AddRange(slaves.FindAll(x => x?.EigentümerId == eigentümer.Id));
      }

      return list;
    }

    /// <summary>
    /// Owners without an Adresse form one group keyed by null. Groups follow the order of first
    /// appearance, and each group keeps the input order of its owners.
    /// </summary>
    [NotNull]
    private List<List<Lib.Model.Eigentümer>> GetEigentümerGruppiertProAdresse([NotNull] List<Lib.Model.Eigentümer> eigentümers)
    {
      var groups =
        from eigentümer in eigentümers
        where eigentümer != null
        group eigentümer by eigentümer.Adresse?.Id
        into newGroup
        select newGroup;

      var eigentümerList = new List<List<Lib.Model.Eigentümer>>();
      foreach (IGrouping<int?, Lib.Model.Eigentümer>? gruppe in groups)
      {
        eigentümerList.Add(gruppe.ToList());
      }

      return eigentümerList;
    }
  }
}
