/*
 * Proposes, for each bank account, the most recent date range not yet covered by stored account
 * statements, and checks a chosen range against those statements. GetData fills one
 * SammelimportItem per account with the free range from GetLetzteFreiePeriode and a message from
 * GetFehlerMessage, then passes the list to DdbacHelper.FillAndSort. Each item's PropertyChanged
 * is wired back here, so any edit re-runs the check and is forwarded through the PropertyChanged
 * field. GetData reads through _database, which only the Database constructor sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Tasks
{
  public class SammelimportHelper
  {
    public EventHandler<EventArgs> PropertyChanged;
    [NotNull]
    private readonly List<Kontoauszug> _kontoauszüge;
    private readonly Database _database;

    public SammelimportHelper([NotNull]List<Kontoauszug> kontoauszüge)
    {
      _kontoauszüge = kontoauszüge;
    }

    public SammelimportHelper(Database database)
    {
      _database = database;
      _kontoauszüge = new KontoauszugManager(database).Select();
    }

    /// <summary>
    /// Returns null when the range is acceptable, otherwise the text of the first failing rule: Bis
    /// must lie before today, Bis must not precede Von, and no stored statement of the same IBAN
    /// may share days with the range.
    /// </summary>
    public string GetFehlerMessage([NotNull]SammelimportItem item)
    {
      string message = null;
      if (item.Bis >= DateTime.Today)
        message = "Das Datum 'Bis' darf maximal bis gestern sein!";
      else if (item.Bis < item.Von)
        message = "Die Periode darf nicht negativ sein!";
      else
      {
        var perioden = GetGemeinsamePerioden(item);
        if (perioden.Count > 0)
        {
          perioden = perioden.OrderBy(x => x?.Von).ToList();
          StringBuilder sb = new StringBuilder();
          sb.Append("Die folgenden Perioden haben gemeinsame Tage mit der ausgewählten Periode:");
          int i = 0;
          foreach (var kontoauszug in perioden)
          {
            sb.Append(Environment.NewLine);
            sb.Append(kontoauszug.Periode);
            i++;
            // Overlaps are listed in order of Von; after the ninth line '...' is added and the
            // loop stops, so at most nine ranges appear.
            if (i >= 9)
            {
              sb.Append(Environment.NewLine);
              sb.Append("...");
              break;
            }
          }
          message = sb.ToString();
        }
      }
      return message;
    }

    [NotNull]
    private List<Kontoauszug> GetGemeinsamePerioden([NotNull]SammelimportItem item)
    {
      // Statements are matched on IBAN only, and an item without Bankkonto compares against a null
      // IBAN; Periode.HatGemeinsameTage decides whether days are shared.
      return _kontoauszüge.FindAll(x =>
        x != null && x.Iban == item.Bankkonto?.Iban && x.Periode != null && x.Periode.HatGemeinsameTage(item.Periode));
    }

    [NotNull]
    public List<SammelimportItem> GetData(Bankkonto bankkonto = null)
    {
      var data = GetData_(bankkonto);
      var helper = new DdbacHelper();
      return helper.FillAndSort(data);
    }

    [NotNull]
    private List<SammelimportItem> GetData_(Bankkonto bankkonto)
    {
      BankkontenManager bkMan = new BankkontenManager(_database);
      List<Bankkonto> bankkonten;
      // Without a given account, only global accounts flagged for online banking, SEPA and
      // collective import are used, ordered by DisplayText.
      if (bankkonto == null)
        bankkonten = bkMan.SelectGlobale().FindAll(x => x is { Onlinebanking: true, IstSepaFähig: true, Sammelimport: true })
          .OrderBy(x => x.DisplayText).ToList();
      else
        bankkonten = new List<Bankkonto>() {bankkonto};

      return GetData_(bankkonten);
    }

    /// <summary>
    /// Ermitteln der SammelimportItems
    /// </summary>
    [NotNull]
    private List<SammelimportItem> GetData_([NotNull]List<Bankkonto> bankkonten)
    {
      var result = new List<SammelimportItem>();
      var kontoAuszüge = new KontoauszugManager(_database).Select();
      var kontenCollection = bankkonten.Where(x => x != null);
      foreach (Bankkonto konto in kontenCollection)
      {
        var periode = GetLetzteFreiePeriode(konto.Iban, kontoAuszüge);
        var item = new SammelimportItem
          {Bankkonto = konto};
        if (periode != null)
        {
          item.Von = periode.Von;
          item.Bis = periode.Bis;
          item.FehlerMessage = GetFehlerMessage(item);
        }
        else
          item.FehlerMessage = "Für dieses Bankkonto sind schon alle Bankkontoauszüge vorhanden!";

        item.PropertyChanged += Item_PropertyChanged;
        result.Add(item);
      }

      return result;
    }

    /// <summary>
    /// Walks the IBAN's statements from the latest Bis backwards; bis is the end of the still-open
    /// range, which starts at yesterday. The first statement ending before bis leaves Bis+1..bis
    /// free. Otherwise bis moves to the day before that statement's Von. Example with yesterday as
    /// D and statements D-9..D and D-30..D-20: the first moves bis to D-10, and the second ends at
    /// D-20, so the result is D-19..D-10. An empty IBAN throws.
    /// </summary>
    public static Periode GetLetzteFreiePeriode(string iban, List<Kontoauszug> kontoauszüge)
    {
      if (string.IsNullOrEmpty(iban))
        throw new ApplicationException("Iban darf nicht leer sein bei 'GetLetzteFreiePeriode!");
      var bis = DateTime.Today.AddDays(-1);
      var von = new DateTime(2000, 1, 1);
      var periode = new Periode(von, bis);
      if (kontoauszüge != null && kontoauszüge.Count > 0)
      {
        var kas = kontoauszüge.FindAll(x => x != null && x.Iban == iban).OrderByDescending(x => x.Bis).ToList();
        if (kas.Count > 0)
        {
          for (int i = 0; i < kas.Count; i++)
          {
            var ka = kas[i];
            if (ka != null)
            {
              if (ka.Bis < bis)
              {
                periode = new Periode(ka.Bis.AddDays(1), bis);
                break;
              }

              bis = ka.Von.AddDays(-1);
              // The statements cover everything down to the fixed lower bound in von, so no free
              // range is left.
              if (bis < von)
              {
                periode = null;
                break;
              }

              if (i == kas.Count - 1 && ka.Von > von)
                periode = new Periode(von, ka.Von.AddDays(-1));
            }
          }
        }
      }

      return periode;
    }

    private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Any property change re-validates the item before it is passed on, so listeners already see
      // the updated message.
      if (sender is SammelimportItem item)
      {
        item.FehlerMessage = GetFehlerMessage(item);
        PropertyChanged?.Invoke(item, new EventArgs());
      }
    }
  }
}
