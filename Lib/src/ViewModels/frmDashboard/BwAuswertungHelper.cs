/*
 * Builds per-building income and expense totals for the dashboard. GetBwAuswertungen loads the
 * sorted active buildings and the active non-heating periods. It pairs each building with the
 * first period whose GebäudeId matches and evaluates it through GetAuswertung. GetBwAuswertung
 * does the same for one building id. GetAuswertung raises ProgressBezeichnung, runs the accounting
 * calculation and splits its entries by Typ into two sums; any exception is logged and the result
 * is still returned without those totals assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Abrechnung;
using Lib.Annotations;
using Lib.DB;
using Lib.Events;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.frmDashboard
{
  /// <summary>
  /// Computes income and expenses per building from the active non-heating accounting period.
  /// </summary>
  public class BwAuswertungHelper
  {
    /// <summary>
    /// Raised synchronously once per evaluated building, on whatever thread calls the helper,
    /// carrying the building's label.
    /// </summary>
    public EventHandler<StringEventArgs> ProgressBezeichnung;

    private readonly Database _database;
    private List<BwAuswertung> _list;

    public BwAuswertungHelper(Database database)
    {
      Logger.Log($"BwAuswertungHelper.Constructor, db={database.PathToDatabase}, id={database.Id}");
      _database = database;
    }

    public ObservableCollection<BwAuswertung> GetBwAuswertungen()
    {
      _list = GetAuswertungen();
      return new ObservableCollection<BwAuswertung>(_list);
    }

    public BwAuswertung GetBwAuswertung(int gebäudeId)
    {
      var gebäudenManager = new GebäudenManager(_database);
      Gebäude gebäude = gebäudenManager.Select(gebäudeId, false);

      var abrechnungsperiodenManager = new AbrechnungsperiodenManager(_database);
      // Only the active non-heating period is used, matching the full list; with none, periode is
      // null.
      Abrechnungsperiode periode = abrechnungsperiodenManager.SelectByGebäude(gebäudeId, false).Find(x => x.IstAktiv && !x.IstHeizung);

      return GetAuswertung(gebäude, periode);
    }
    private List<BwAuswertung> GetAuswertungen()
    {
      Logger.Log("BwAuswertungHelper.BerechneAuswertungen()");
      Logger.IndentLevel++;

      var liste = new List<BwAuswertung>();

      var gebäudenmanager = new GebäudenManager(_database);
      List<Gebäude> gebäude = gebäudenmanager.SelectSortiertAktive();

      var perioden = new AbrechnungsperiodenManager(_database);
      // Nur Abrechnungsperioden ohne Heizung
      List<Abrechnungsperiode> periode = perioden.SelectAktive().FindAll(x => x.IstHeizung == false);

      foreach(Gebäude g in gebäude)
      {
        // Ends early when disposal was requested, returning a partial list.
        if (_database.DisposePlease)
        {
           break;
        }

        // With no active non-heating period for this building, p is null and the calculation still
        // runs with a null period; with several, Find takes the first.
        Abrechnungsperiode p = periode.Find(x => x.GebäudeId == g.Id);
        BwAuswertung bwa = GetAuswertung(g, p);
        
        liste.Add(bwa);
      }

      Logger.IndentLevel--;
      return liste;
    }

    private BwAuswertung GetAuswertung(Gebäude gebäude, Abrechnungsperiode periode)
    {
      // The matching decrement sits in finally so later log lines keep their indentation even when
      // the calculation throws.
      Logger.IndentLevel++;

      var bwaAuswertung = new BwAuswertung(gebäude);

      try
      {
        ProgressBezeichnung?.Invoke(this, new StringEventArgs(gebäude.BezeichnungMitNummer));

        var abrechnungsoptionen = new Abrechnungsoptionen(gebäude.Id, true, null)
        {
          Abrechnungsperiode = periode
        };

        var bw = new Lib.Abrechnung.BwAuswertung(_database, abrechnungsoptionen);

        bw.DoWork();

        List<Bwa> bewegungsdaten = bw.Abrechnungsdaten;

        // Entries of Typ 0 count as expenses, all other types as income.
        List<Bwa> ausgaben = bewegungsdaten.FindAll(x => x.Typ == 0);
        List<Bwa> einnahmen = bewegungsdaten.FindAll(x => x.Typ != 0);
        // Example: Typ 0 entries with Saldo 100 and 50 and one Typ 2 entry with 300 give Ausgaben
        // 150 and Einnahmen 300.
        double gesamtAusgaben = ausgaben.Sum(x => x.Saldo);
        double gesamtEinnahmen = einnahmen.Sum(x => x.Saldo);

        // Convert.ToDecimal throws OverflowException for NaN or values outside the decimal range;
        // the catch below logs it, leaving both totals unassigned if this first conversion fails.
        bwaAuswertung.Ausgaben = Convert.ToDecimal(gesamtAusgaben);
        bwaAuswertung.Einnahmen = Convert.ToDecimal(gesamtEinnahmen);


      }
      catch (Exception ex)
      {
        Logger.Log(ex.ToString());
      }
      finally
      {
        Logger.IndentLevel--;
      }
      return bwaAuswertung;
    }
  }
}
