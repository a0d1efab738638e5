/*
 * Reads building accounts that link a building to a bank account, with a type and a main-account
 * flag, from the Gebäudekonten table. Queries filter by one or more building Ids, with or without
 * a type. When komplettiert is set, the referenced bank accounts are loaded in one batch and
 * attached by Komplettiere. Results are always sorted by Gebäudekonto's default comparer before
 * being returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.Manager {

  ///  <summary>
  /// Stellt die Datenbank-Methoden für Gebäudekonten bereit.
  /// </summary>
  public class GebäudekontenManager : BaseManager<Gebäudekonto>{

    #region Constructor

    public GebäudekontenManager(Database db) : base(db) {
    }

    #endregion


    [NotNull]
    public List<Gebäudekonto> SelectByGebäude(int gebäudeId, GebäudekontoTyp typ, bool komplettiert = false)
    {
      Logger.Log($"GebäudekontenManager.SelectByGebäude(gebid={gebäudeId}, typ={typ})");

      // A single building is wrapped in a one-element list so that the multi-building query
      // handles it.
      List<int> gebäudeIdList = new List<int>{ gebäudeId };
      return SelectByGebäuden( gebäudeIdList, typ, komplettiert );
    }




    [NotNull]
    public List<Gebäudekonto> SelectByGebäuden(
      [NotNull] List<int> gebäudeIdList,
                GebäudekontoTyp typ,
                bool komplettiert = false)
    {
      string sql = _getSelectSQL();
      string gebäudeIdsStr = string.Join(",", gebäudeIdList ) ?? "";
      // The type enum is stored as an int. Buildings [2, 5] of a type with value 1 give "WHERE
      // Typ=1 AND GebäudeId in (2,5)".
      sql = $"{sql} WHERE Typ={(int) typ} AND GebäudeId in ({gebäudeIdsStr})";

      List<Gebäudekonto> gebäudekontos = Select( sql );

      if( komplettiert && gebäudekontos.Count> 0) {
        // A null entry contributes bank account Id 0. All Ids are fetched in one SelectByIdList
        // call rather than once per account.
        List<int> bankkontoIdList = gebäudekontos.Select( x => x?.BankkontoId ?? 0 ).ToList();
        List<Bankkonto> bankkontos = new BankkontenManager(Database).SelectByIdList( bankkontoIdList );
        Komplettiere( gebäudekontos, bankkontos );
      }
      // Sorting happens after the bank accounts are attached, so the comparer can see them.
      gebäudekontos.Sort();

      return gebäudekontos;
    }





    [NotNull]
    public List<Gebäudekonto> SelectByGebäude(long gebäudeId, bool komplettiert = false) {
      string sql = _getSelectSQL();
      sql = $"{sql} WHERE GebäudeId={gebäudeId}";

      List<Gebäudekonto> gebäudekontos = Select( sql );

      if( komplettiert && gebäudekontos.Count > 0 ) {
        List<int> bankkontoIdList = gebäudekontos.Select(x => x?.BankkontoId ?? 0).ToList();
        List<Bankkonto> bankkontos = new BankkontenManager(Database).SelectByIdList( bankkontoIdList );
        Komplettiere( gebäudekontos, bankkontos );
      }

      gebäudekontos.Sort();

      return gebäudekontos;
    }

    
    public void Komplettiere(
      [NotNull] List<Gebäudekonto> gebäudekontos,
      [NotNull] List<Bankkonto>    bankkontos)
    {
      foreach(var x in gebäudekontos ) {
        if( x != null ) {
          // An account whose bank account was not loaded gets a null Bankkonto.
          x.Bankkonto = bankkontos.Find( y => y != null && y.Id == x.BankkontoId );
        }
      }
    }

    protected override List<TabField> _GetFields()
    {
      return new List<TabField>() {
        new TabField( "Id", DbType.Int32, true, true, true ),
        new TabField( "GebäudeId", DbType.Int32, false, false, false ),
        new TabField( "BankkontoId", DbType.Int32, false, false, false ),
        new TabField( "Bezeichnung", DbType.String ),
        new TabField( "Typ", DbType.Int32, false, false, false ),
        new TabField( "IstHauptkonto", DbType.Boolean )
      };
    }

    protected override object[] _ItemToValues([NotNull] Gebäudekonto item)
    {
      // Typ is written as its int value, and the Hauptkonto property fills the IstHauptkonto
      // column by position.
      return new object[] { item.Id, item.GebäudeId, item.BankkontoId, item.Bezeichnung,
        (int)item.Typ, item.Hauptkonto };
    }

    protected override Gebäudekonto _ValuesToItem([NotNull] object[] values)
    {
      int i = 0;
      // The reads follow the same column order as _GetFields. Typ is cast back from int to
      // GebäudekontoTyp.
      Gebäudekonto gebäudekonto = new Gebäudekonto
      {
        Id = DbTools.GetInt(values[i++]),
        GebäudeId = DbTools.GetInt(values[i++]),
        BankkontoId = DbTools.GetInt(values[i++]),
        Bezeichnung = DbTools.GetString(values[i++]),
        Typ = (GebäudekontoTyp)DbTools.GetInt(values[i++]),
        Hauptkonto = DbTools.GetBoolean(values[i])
      };

      return gebäudekonto;
    }

    protected override string _GetTabName()
    {
      return "Gebäudekonten";
    }

  }
}
