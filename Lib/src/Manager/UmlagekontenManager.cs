/*
 * Data access for the Umlagekonten table, plus static helpers that fill loaded accounts with
 * related data held in memory. Queries are built from the base class's select SQL with a WHERE
 * clause appended and are read back through _ValuesToItem. The static Komplettiere methods take
 * lists that are already loaded, such as keys, VAT rates, bookings and stock figures, and attach
 * the matching entries to each account by Id and date. SelectByGebäudeMitSchlüsselnUndMwst shows
 * the usual order: load the accounts, load the keys and VAT rates, then complete.
 * CreateUmlagekonten only prepares copies of the global accounts, and the caller has to save them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.Manager
{
  public class UmlagekontenManager:BaseManager<Umlagekonto>
  {
    public UmlagekontenManager(Database db) : base(db)
    {}

    [NotNull]
    public List<Umlagekonto> SelectByIdList(List<int> idList)
    {
      // A null or empty list returns a new empty list without querying. Otherwise the ints are
      // joined into an IN list, so [1,5,9] becomes "WHERE Id in (1,5,9)".
      if(idList!=null && idList.Count>0)
      {
        var sql = _getSelectSQL();
        var l = string.Join(",", idList) ?? "";
        sql += " WHERE Id in ("+l+")";
        return Select(sql);
      }
      return new List<Umlagekonto>();
    }

    /// <summary>
    /// Selektiert alle Universal-Umlagekonten
    /// </summary>
    [NotNull]
    public List<Umlagekonto> SelectGlobaleKonten()
    {
      var sql = _getSelectSQL();
      sql += " WHERE GebäudeId is null";
      return Select(sql);
    }

    /// <summary>
    /// Legt von den Universal-Kontenplänen Kopien an.
    /// </summary>
    [NotNull]
    public List<Umlagekonto> CreateUmlagekonten(int gebäudeId)
    {
      // The loaded global accounts are reused as the copies. Setting the building and marking them
      // New changes them in memory only; nothing is written here.
      var list= SelectGlobaleKonten();
      foreach (var item in list)
      {
        item.GebäudeId = gebäudeId;
        item.EditState = EditState.New;
      }
      return list;
    }

    /// <summary>
    /// Holt das Brennstoffkosten Konto
    /// </summary>
    [NotNull]
    public Umlagekonto SelectBrennstoffkonto(int gebäudeId)
    {
      // The fuel-cost account is the one numbered '4500', and exactly one is expected per
      // building.
      var sql = _getSelectSQL();
      sql = $"{sql} WHERE GebäudeId={gebäudeId} AND Nummer = '4500'";
      var list=Select(sql);
      if (list.Count==1)
      {
        var res = list[0];
        if (res==null)
        {
          throw new NullReferenceException("Brennstoffkonot == null!");
        }
        return res;
      }
      else
      {
        // Zero or several matches are an error. The building is loaded only to name it in the
        // message: 0 rows gives "keine", 2 or more gives "mehrere".
        var gManager = new GebäudenManager(this.Database);
        var geb = gManager.Select(gebäudeId,false);
        if (geb==null)
        {
          throw new NullReferenceException("Das Gebäude mit Id==");
        }
        var mehrere= list.Count == 0 ? "keine" : "mehrere" ;
        throw new ApplicationException($"In Gebäude '{geb.BezeichnungMitNummer}' existieren {mehrere} Umlagekonten 4500 'Brennstoffkosten Heizanlage'. Bitte wenden Sie sich an den Support.");  
      }
    }

    [NotNull]
    public List<Umlagekonto> SelectByGebäudeSorted(int gebäudeId)
    {
      var list =SelectByGebäude(gebäudeId);
      // List.Sort() without arguments uses Umlagekonto's own default ordering.
      list.Sort();
      return list;
    }

    [NotNull]
    public List<Umlagekonto> SelectByGebäude(int gebäudeId)
    {
      Logger.Log("UmlagekontenManager.SelectByGebäude()");
      var sql = this._getSelectSQL();
      sql= $"{sql} WHERE GebäudeId={gebäudeId}";
      var res = Select(sql);
      Logger.Log("UmlagekontenManager.SelectByGebäude()-Finisch");
      return res;
    }

    public int DeleteByGebäude(int gebäudeId)
    {
      // Removes every account of the building, including ones made by CreateUmlagekonten, and
      // returns what Database.Execute returns.
      var sql = $"DELETE FROM {_GetTabName()} WHERE GebäudeId = {gebäudeId}";
      var res = this.Database.Execute(sql, CommandType.Text);
      return res;
    }

    [NotNull]
    public List<Umlagekonto> SelectByGebäudeMitSchlüsselnUndMwst(int gebäudeId, DateTime gueltigAm)
    {
      var sql = this._getSelectSQL();
      sql= $"{sql} WHERE GebäudeId={gebäudeId}";
      var list= Select(sql);
      var schlManager = new UmlageschlüsselManager(Database);
      // All keys and all VAT rates are loaded with no filter, then matched in memory to the
      // building's accounts.
      var schlList = schlManager.Select();
      var mwstManager = new MwstManager(Database);
      var mwstList = mwstManager.Select();
      KomplettiereMitSchluesselnUndMwst(list,schlList,mwstList,gueltigAm);
      return list;
    }

    /// <summary>
    /// Each non-null account gets the key objects whose Id equals UmlageschlüsselId1 or
    /// UmlageschlüsselId2, or null if none matches. Its VAT rate is then set for gueltigAm.
    /// </summary>
    public static void KomplettiereMitSchluesselnUndMwst([NotNull] List<Umlagekonto> umlagekonten, [NotNull] List<Umlageschlüssel> umlageschluesseln, [NotNull] List<Mwst> mwsts, DateTime gueltigAm)
    {
      foreach (var umlagekonto in umlagekonten.Where(x => x != null))
      {
        umlagekonto.Umlageschlüssel1 = umlageschluesseln.Find(x => x!=null && x.Id == umlagekonto.UmlageschlüsselId1);
        umlagekonto.Umlageschlüssel2 = umlageschluesseln.Find(x => x!=null && x.Id == umlagekonto.UmlageschlüsselId2);
      }
      KomplettiereMwst(umlagekonten, mwsts, gueltigAm);
    }

    /// <summary>
    /// Stellt sicher, dass Mwst-Sätze in die Umlagekonten referenziert werden.
    /// </summary>
    public static void KomplettiereMwst([NotNull] List<Umlagekonto> umlagekonten, [NotNull] List<Mwst> mwsts, DateTime gueltigAm)
    {
      foreach (var umlagekonto in umlagekonten.Where(x => x != null))
      {
        // Takes the first rate of the account's VAT type whose Von..Bis range includes gueltigAm
        // at both ends. If none matches, an empty Mwst is assigned, so Mwst is never left null
        // here.
        umlagekonto.Mwst = mwsts.Find(x => x!=null && x.MwstTypId == umlagekonto.MwstTypId && x.Von <= gueltigAm && x.Bis >= gueltigAm) ?? new Mwst();
      }
    }

    /// <summary>
    /// Select is lazy and Any stops at the first true, so keys after the first one found in use are
    /// not checked. An empty key list gives false.
    /// </summary>
    public static bool IstEinSchluesselUmgelegt([NotNull] List<int> umlageschluesselList, [NotNull] List<Umlagekonto> umlagekontos)
    {
      var a = umlageschluesselList.Select(s => IstSchluesselUmgelegt(s, umlagekontos));
      return a.Any(res => res);
    }

    /// <summary>
    /// A key counts as allocated only if some account uses it in slot 1 with Umlageprozent1 &gt; 0
    /// or in slot 2 with Umlageprozent2 &gt; 0. Slot 1 = key 3 at 0% with slot 2 = key 3 at 50%
    /// gives true, while key 3 at 0% in both slots gives false.
    /// </summary>
    public static bool IstSchluesselUmgelegt(int umlageschluessel, [NotNull] List<Umlagekonto> umlagekontos)
    {
      return umlagekontos.Any(umlagekonto => umlagekonto != null && ((umlagekonto.UmlageschlüsselId1 == umlageschluessel && umlagekonto.Umlageprozent1 > 0) || (umlagekonto.UmlageschlüsselId2 == umlageschluessel && umlagekonto.Umlageprozent2 > 0)));
    }

    public static void KomplettiereBuchungen([NotNull] List<Umlagekonto> umlagekontos, [NotNull] List<Buchung> buchungen)
    {
      foreach (var item in umlagekontos.Where(x => x != null))
      {
        // Each account gets a new list holding only its own bookings, in the input order. An
        // account with no bookings gets an empty list.
        var bm = buchungen.FindAll(b => b!=null && b.UmlagekontoId == item.Id);
        item.Buchungen = bm;
      }
    }

    /// <summary>
    /// Like the two-argument overload, but it also sorts each account's bookings with
    /// Buchung.UmlageComparer and stamps each booking with the VAT percentage valid on its
    /// BuchungsdatumMwstRelevant.
    /// </summary>
    public static void KomplettiereBuchungen([NotNull] List<Umlagekonto> umlagekontos, [NotNull] List<Buchung> buchungen, [NotNull] List<Mwst> mwstList)
    {
      foreach (var item in umlagekontos.Where(x => x != null))
      {
        var buchungList = buchungen.FindAll(b => b!=null && b.UmlagekontoId == item.Id);
        buchungList.Sort(new Buchung.UmlageComparer());
        item.Buchungen = buchungList;
        foreach (var buchung in buchungList)
        {
          var mwst = mwstList.Find(x => x!=null && x.MwstTypId == item.MwstTypId && x.Von <= buchung.BuchungsdatumMwstRelevant && x.Bis >= buchung.BuchungsdatumMwstRelevant);
          // Unlike KomplettiereMwst there is no fallback here: a missing rate stops the whole run
          // with an exception. Bookings handled before that keep the MwstSatz already set.
          if (mwst == null)
          {
            throw new ApplicationException($"Es fehlt Mehrwehrtsteuersatz für '{item.MwstTypId}' und Datum={buchung.Buchungsdatum}");
          }
          buchung.MwstSatz = mwst.Prozent;
        }
      }
    }

    public static void KomplettiereEndbestände(List<Umlagekonto> umlagekonten, List<UmlagekontoBestand> bestände,Periode periode)
    {
      // Only accounts with LagerfähigAll are passed on, and the same check is repeated inside
      // KomplettiereEndbestand for direct callers.
      foreach (var umlagekonto in umlagekonten.FindAll(x=>x.LagerfähigAll))
      {
          KomplettiereEndbestand(umlagekonto, bestände, periode);
      } 
    }

    public static void KomplettiereEndbestand(Umlagekonto umlagekonto, List<UmlagekontoBestand> bestände, Periode periode)
    {
      if (umlagekonto.LagerfähigAll)
      {
        // The stock entry must fall exactly on periode.Bis. If there is no such entry, Endbestand
        // is 0.0.
        var bestand = bestände.Find(x => x.UmlagekontoId == umlagekonto.Id && x.Datum == periode.Bis);
        umlagekonto.Endbestand = bestand?.Bestand ?? 0.0;
      }
    }

    public override int Update(Umlagekonto model)
    {
      var res= base.Update(model);
      // When a New model gets a nonzero result, that result is written back as the model's Id.
      if(res!=0 && model.EditState==EditState.New)
      {
        model.Id = res;
      }
      return res;
    }


    #region IDBContext-Member

    protected override List<TabField> _GetFields()
    {
      // The column list, the value array in _ItemToValues and the positional reads in
      // _ValuesToItem all follow one order. A new column has to go at the same position in all
      // three.
      var res = new List<TabField>
      {
        new TabField("Id", DbType.Int32, true, true, true),
        new TabField("GebäudeId", DbType.Int32),
        new TabField("UmlageschlüsselId1", DbType.Int32),
        new TabField("UmlageschlüsselId2", DbType.Int32),
        new TabField("MwstTypId", DbType.Int32),
        new TabField("BrennstoffId", DbType.Int32),
        new TabField("SteuerkategorieId", DbType.Int32),
        new TabField("Nummer", DbType.String),
        new TabField("Bezeichnung", DbType.String),
        new TabField("Standardbuchungstext", DbType.String),
        new TabField("Verbrauchseinheit", DbType.String),
        new TabField("Umlagefähig", DbType.Boolean),
        new TabField("Umlageprozent",DbType.Int32),
        new TabField("Umlageprozent1",DbType.Int32),
        new TabField("IstUnterkonto", DbType.Boolean),
        new TabField("IstRücklage", DbType.Boolean),
        new TabField("IstNebenkosten", DbType.Boolean),
        new TabField("IstWegEinnahme", DbType.Boolean),
        new TabField("Lagerfähig", DbType.Boolean),
        new TabField("SaldoVorjahr",DbType.Double),
        new TabField("WPAktJahr", DbType.Double),
        new TabField("WPVorjahr", DbType.Double),
        new TabField("Vermögensbericht", DbType.Boolean),
        new TabField("AusnahmeEigentümer", DbType.Boolean)
        };
      return res;
    }

    [NotNull]
    protected override object[] _ItemToValues([NotNull] Umlagekonto item)
    {
      var res = new object[]{
        item.Id, 
        item.GebäudeId,
        item.UmlageschlüsselId1,
        item.UmlageschlüsselId2,
        item.MwstTypId,
        item.BrennstoffId,
        item.SteuerkategorieId,
        item.Nummer,
        item.Bezeichnung,
        item.Standardbuchungstext,
        item.Verbrauchseinheit,
        item.Umlagefähig,
        item.Umlageprozent,
        item.Umlageprozent1,
        item.IstUnterkonto,
        item.IstRücklage,
        item.IstNebenkosten,
        item.IstWegEinnahme,
        item.Lagerfähig,
        item.SaldoVorjahr,
        item.WpAktJahr,
        item.WpVorjahr,
        item.Vermögensbericht,
        item.AusnahmeEigentümer
        };
      return res;
    }

    [NotNull]
    protected override Umlagekonto _ValuesToItem([NotNull] object[] values)
    {
      var res = new Umlagekonto();
      var i = 0;
      res.Id=DbTools.GetInt(values[i++]);
      res.GebäudeId = DbTools.GetIntNullable(values[i++]);
      res.UmlageschlüsselId1 = DbTools.GetIntNullable(values[i++]);
      res.UmlageschlüsselId2 = DbTools.GetIntNullable(values[i++]);
      res.MwstTypId = DbTools.GetIntNullable(values[i++]);
      res.BrennstoffId = DbTools.GetIntNullable(values[i++]);
      res.SteuerkategorieId = DbTools.GetIntNullable(values[i++]);
      res.Nummer = DbTools.GetString(values[i++]);
      res.Bezeichnung = DbTools.GetString(values[i++]);
      res.Standardbuchungstext = DbTools.GetString(values[i++]);
      res.Verbrauchseinheit = DbTools.GetString(values[i++]);
      res.Umlagefähig= DbTools.GetBoolean(values[i++]);
      res.Umlageprozent= DbTools.GetInt(values[i++]);
      res.Umlageprozent1= DbTools.GetInt(values[i++]);
      res.IstUnterkonto = DbTools.GetBoolean(values[i++]);
      res.IstRücklage = DbTools.GetBoolean(values[i++]);
      res.IstNebenkosten = DbTools.GetBoolean(values[i++]);
      res.IstWegEinnahme = DbTools.GetBoolean(values[i++]);
      res.Lagerfähig = DbTools.GetBoolean(values[i++]);
      // NULL amounts in the database are read as 0.0.
      res.SaldoVorjahr = DbTools.GetDoubleNullable(values[i++]) ?? 0.0;
      res.WpAktJahr = DbTools.GetDoubleNullable(values[i++]) ?? 0.0;
      res.WpVorjahr= DbTools.GetDoubleNullable(values[i++]) ?? 0.0;
      res.Vermögensbericht= DbTools.GetBoolean(values[i++]);
      // This is the last column, so the index is not incremented.
      res.AusnahmeEigentümer = DbTools.GetBoolean(values[i]);
      return res;
    }

    protected override string _GetTabName()
    {
      return "Umlagekonten";
    }
    #endregion
  }
}
