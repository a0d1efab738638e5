/*
 * Loads and saves owner records of flats and enriches them with addresses, flats or bookings.
 * Owners are queried by Id list, by flat, or by building through a join on Wohnungen, optionally
 * filtered to a period. The Komplett methods first load owners and then attach addresses through
 * the EigentümerAdresse link table; the static overloads let callers reuse link and address lists
 * they have already loaded. InsertKomplett keeps ownership periods of one flat from overlapping by
 * shortening neighbouring periods inside a transaction. Rows map to Eigentümer objects through
 * three positional lists that must stay in the same column order.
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

  public class EigentümerManager : BaseManager<Eigentümer> {

    public EigentümerManager( Database db ) : base( db ) {
    }

    [NotNull]
    public List<Eigentümer> SelectByIdList( List<int> idList, bool mitWohnungen = false )
    {
      // A null or empty list skips the database and returns a new empty list. Ids [3, 7] produce
      // "WHERE Id in (3,7)".
      if( idList != null && idList.Count > 0 ) {
        string sql = _getSelectSQL();

        string idListStr = string.Join( ",", idList ) ?? "" ;
        sql = $"{sql} WHERE Id in ({idListStr})";
        List<Eigentümer> eigentümerList = Select( sql );

        // Flats are filled in one extra step through WohnungenManager on the list already loaded.
        if( mitWohnungen ) {
          WohnungenManager wm = new WohnungenManager( Database );
          wm.FillWohnungen( eigentümerList );
        }

        return eigentümerList;
      }

      return new List<Eigentümer>();
    }

    
    /// <summary>
    /// Select Eigentümer by Wohnung
    /// </summary>
    /// <param name="wohnungId"></param>
    /// <returns></returns>
    [NotNull]
    public List<Eigentümer> SelectByWohnung( int wohnungId ) {
      string sql = _getSelectSQL();
      sql = $"{sql} WHERE WohnungId={wohnungId}";
      return Select( sql );
    }

    /// <summary>
    /// Select Eigentümer by Gebäude
    /// </summary>
    /// <param name="gebäudeId"></param>
    /// <returns></returns>
    [NotNull]
    public List<Eigentümer> SelectByGebäude( int gebäudeId )
    {
      string sql = _getSelectSQL();
      // Prefixes these columns with the Eigentümer table so that, after the join with Wohnungen,
      // they are read from the owner rows. The replacements depend on the exact text of the base
      // select, such as the leading space in " Id,".
      sql = sql.Replace(" Id,", " Eigentümer.Id,")
        .Replace("Nummer,", "Eigentümer.Nummer,")
        .Replace("Von,", "Eigentümer.Von,")
        .Replace("Bis,", "Eigentümer.Bis,");
      sql = $"{sql} INNER JOIN Wohnungen ON Eigentümer.WohnungId=Wohnungen.Id WHERE Wohnungen.GebäudeId={gebäudeId}";
      return Select( sql );
    }

    [NotNull]
    public List<Eigentümer> SelectByGebäude(int gebäudeId, [NotNull] Periode periode)
    {
      Logger.Log("EigentümerManager.SelectByGebäudeUndPeriode()");
      // Keeps owners whose period overlaps the given period: Von on or before periode.Bis and Bis
      // on or after periode.Von. An owner from day 10 to day 50 overlaps a period from day 40 to
      // day 90, but not one from day 60 to day 90.
      List<Eigentümer> ergList = SelectByGebäude( gebäudeId ).FindAll( x => x != null && x.Von <= periode.Bis && x.Bis >= periode.Von );
      Logger.Log("EigentümerManager.SelectByGebäudeUndPeriode()-fertig");
      return ergList;
    }


    /// <summary>
    /// Alle Eigentümer aus der Datenbank mit der dazugehörigen Adresse.
    /// </summary>
    /// <returns></returns>
    [NotNull]
    public List<Eigentümer> SelectKomplett()
    {
      List<Eigentümer> eigentümerList = Select();
      KomplettiereAdressen( eigentümerList );
      return eigentümerList;
    }




    public Eigentümer SelectKomplett( int eigentümerId ) {
      // Only the first linked address is attached. An owner without links keeps its address unset,
      // and an unknown Id returns null.
      Eigentümer eigentümer = Select(eigentümerId, false);

      if( eigentümer != null ) {
        EigentümeradressenManager eigentümeradressenManager = new EigentümeradressenManager(Database);
        List<EigentümerAdresse> eigentümerAdresses = eigentümeradressenManager.SelectByEigentümer(eigentümerId);
        if( eigentümerAdresses.Count > 0 && eigentümerAdresses[0] != null ) {
          int adresseId = eigentümerAdresses[0].AdresseId;

          AdressenManager adressenManager = new AdressenManager(Database);
          eigentümer.Adresse = adressenManager.Select( adresseId, false);
        }
      }

      return eigentümer;
    }


    /// <summary>
    /// Select Eigentümer mit Adresse by Wohnung 
    /// </summary>
    /// <param name="wohnungId"></param>
    /// <returns></returns>
    [NotNull]
    public List<Eigentümer> SelectByWohnungKomplett( int wohnungId )
    {
      List<Eigentümer> eigentümer = SelectByWohnung( wohnungId );
      KomplettiereAdressen( eigentümer );
      return eigentümer;
    }

    [NotNull]
    public List<Eigentümer> SelectByGebäudeKomplett( int gebäudeId )
    {
      List<Eigentümer> eigentümerList = SelectByGebäude( gebäudeId );
      KomplettiereAdressen( eigentümerList );
      return eigentümerList;
    }
    
    
    public void DeleteKomplett( [NotNull] Eigentümer eigentümer)
    {
      // Deletion goes through Update, so the owner must already be marked Deleted. Any other state
      // throws before anything is written.
      if( eigentümer.EditState != EditState.Deleted ) {
        throw new ApplicationException("Eigentümer muss im Zustand 'Deleted' sein!");
      }
      Update( eigentümer );
    }

    public int InsertKomplett( [NotNull] Eigentümer neu )
    {
      if( neu.EditState != EditState.New ) {
        throw new ApplicationException("Eigentümer muss neu sein!");
      }

      if( Database == null ) throw new NullReferenceException( nameof(Database) );

      int ergId;

      // A transaction is only opened, committed and rolled back here if none was open on entry.
      // When a caller's transaction is already open, control of it stays with that caller.
      bool startTransaction = !Database.TransactionIsOpen();
      if( startTransaction ) {
        Database.BeginTransaction();
      }

      try {
        // Existing owners of the same flat are processed newest first. When an existing period
        // contains neu.Von, the new owner inherits its end and the old one ends the day before.
        // Example: old owner from day 1 to day 100 and new owner from day 40, so new Bis is 100
        // and old Bis becomes 39. An old owner starting after neu.Von and ending within neu.Bis
        // instead cuts neu.Bis to the day before its start.
        List<Eigentümer> alte = SelectByWohnung( neu.WohnungId ).OrderByDescending( x => x?.Von ).ToList();
        foreach( Eigentümer alt in alte ) {

          if( alt.Periode.IstInPeriode( neu.Von ) ) {
            neu.Bis = alt.Bis;
            alt.Bis = neu.Von.AddDays( -1 );
            Update( alt );
          } else if( alt.Von > neu.Von && alt.Bis <= neu.Bis ) {
            neu.Bis = alt.Von.AddDays( -1 );
          }
        }
        ergId = Update( neu );

        if( startTransaction ) {
          Database.Commit();
        }
      } catch( Exception ) {
        // Rollback is guarded by TransactionIsOpen so an already closed transaction is not rolled
        // back again. The exception is rethrown in every case.
        if( startTransaction && Database.TransactionIsOpen() ) 
          Database.Rollback();
        throw;
      }
      
      return ergId;
    }

    [NotNull]
    public List<Adresse> GetAdressenByEigenümer( int eigentümerId )
    {
      List<Adresse> adressen = new List<Adresse>();

      // One address query runs per link row, so an owner with three links causes three Select
      // calls.
      List<EigentümerAdresse> eigenAdr = new EigentümeradressenManager( Database ).SelectByEigentümer( eigentümerId );
      AdressenManager adrm = new AdressenManager( Database );

      foreach( EigentümerAdresse ea in eigenAdr ) {
        Adresse a = adrm.Select( ea.AdresseId , false);
        adressen.Add( a );
      }

      return adressen;
    }

    [NotNull]
    public List<Eigentümer> GetGemeinschaftEigentümers([NotNull] List<Eigentümer> eigentümerList)
    {
      // All addresses and all link rows are loaded once up front, so the loop below only searches
      // lists in memory.
      List<Adresse> adressenGes = new AdressenManager( Database ).Select( true );
      List<EigentümerAdresse> gemAdressen = new EigentümeradressenManager( Database ).Select();
      List<Eigentümer> ergList = new List<Eigentümer>();

      foreach( var x in eigentümerList ) {
        if( x != null ) {
          // A deleted owner yields a single copy carrying the deleted-address placeholder. Other
          // owners yield one shallow copy per linked address, for example two links give two
          // entries, and owners without links yield none.
          if( x.IstGelöscht ) {
            Eigentümer gelöschterEigentümer = x.ShallowCopy();
            gelöschterEigentümer.Adresse = Adresse.GetAdresseGelöscht();
            ergList.Add( gelöschterEigentümer );
          } else {
            foreach( var ga in gemAdressen.FindAll( y => y != null && y.EigentümerId == x.Id ) ) {
              if( ga != null ) {
                Eigentümer z = x.ShallowCopy();
                z.Adresse = adressenGes.Find( a => a != null && a.Id == ga.AdresseId );
                ergList.Add( z );
              }
            }
          }
        }
      }

      return ergList;
    }



    public void KomplettiereAdressen( [NotNull] List<Eigentümer> eigentümerList, bool mitAnreden = false )
    {
      // Returning early on an empty list avoids loading the full link and address tables.
      if( eigentümerList.Count == 0 ) {
        return;
      }

      List<EigentümerAdresse> eigentümerAdressen = new EigentümeradressenManager( Database ).Select();

      AdressenManager am = new AdressenManager( Database );
      List<Adresse> adressen = am.Select();
      if( mitAnreden ) {
        // Salutations are filled on the address list before it is handed to the static overload,
        // so the owners receive addresses that already carry them.
        am.KomplettiereAnreden( adressen ); 
      }

      KomplettiereAdressen( eigentümerList, eigentümerAdressen, adressen );
    }

    public static void KomplettiereAdressen(
      [NotNull] List<Eigentümer>        eigentümers,
      [NotNull] List<EigentümerAdresse> eigentümerAdressen,
      [NotNull] List<Adresse>           adressen)
    {
      foreach( var eigentümer in eigentümers ) {
        if( eigentümer != null ) {
          // Deleted owners always get the placeholder address, whatever links exist. The others
          // get the address from GetAdresse, which may be null.
          eigentümer.Adresse = eigentümer.IstGelöscht ?
            Adresse.GetAdresseGelöscht() : GetAdresse( eigentümer.Id, eigentümerAdressen, adressen );
        }
      }
    }




    public static Adresse GetAdresse( 
      int                               eigentümerId, 
      [NotNull] List<EigentümerAdresse> eigentümerAdressen, 
      [NotNull] List<Adresse>           adressen)
    {
      // Only the first link for the owner counts. The result is null when the owner has no link or
      // the linked address is missing from the list.
      EigentümerAdresse eigentümerAdresse = eigentümerAdressen.Find( x => x != null && x.EigentümerId == eigentümerId );

      return eigentümerAdresse != null ? adressen.Find( x => x != null && x.Id == eigentümerAdresse.AdresseId ) : null;
    }





    public static void KomplettiereBuchungen(
      [NotNull] List<Eigentümer> eigentümers, 
      [NotNull] List<Buchung>    buchungs )
    {
      foreach( var eigentümer in eigentümers ) {
        if( eigentümer != null ) {
          // Every owner's Buchungen list is replaced. An owner without matching bookings gets an
          // empty list, not its previous one.
          List<Buchung> buchungenFürEigentümer = buchungs.FindAll( b => b.EigentümerId == eigentümer.Id );
          eigentümer.Buchungen = buchungenFürEigentümer;
        }
      }
    }

    public override int Update( Eigentümer model )
    {
      // When base.Update returns a nonzero value and the model is still marked New, that value is
      // written back as the model's Id. Later calls then see the stored Id.
      int id = base.Update( model );
      if( id != 0 ) {
        if( model.EditState == EditState.New ) {
          model.Id = id;
        }
      }

      return id;
    }

    protected override List<TabField> _GetFields()
    {
      return new List<TabField>() {
        new TabField( "Id"        , DbType.Int32, true, true, true ),
        new TabField( "WohnungId" , DbType.Int32 ),
        new TabField( "BankkontoId" , DbType.Int32 ),
        new TabField( "ZahlungsartId" , DbType.Int32 ),
        new TabField( "ZahlungsweiseId", DbType.Int32 ),
        new TabField( "Nummer"    , DbType.String ),
        new TabField( "Von"       , DbType.DateTime ),
        new TabField( "Bis"       , DbType.DateTime ),
        new TabField( "IstUmsatzsteuer", DbType.Boolean ),
        new TabField( "IstMahnwesen", DbType.Boolean ),
        new TabField( "MieterBerücksichtigen", DbType.Boolean ),
        new TabField( "Zahlungsmonat", DbType.Int32 ),
        new TabField( "Zahlungstag", DbType.Int32 ),
        new TabField( "IstGelöscht", DbType.Boolean )
      };
    }

    protected override object[] _ItemToValues( [NotNull] Eigentümer item )
    {
      // Zahlungsweise is stored as its int value, and the Umsatzsteuer and Mahnwesen properties
      // fill the IstUmsatzsteuer and IstMahnwesen columns by position.
      return new object[] {
        item.Id,
        item.WohnungId,
        item.BankkontoId,
        item.ZahlungsartId,
        (int) item.Zahlungsweise,
        item.Nummer,
        item.Von,
        item.Bis,
        item.Umsatzsteuer,
        item.Mahnwesen,
        item.MieterBerücksichtigen,
        item.Zahlungsmonat,
        item.Zahlungstag,
        item.IstGelöscht
      };
    }

    protected override Eigentümer _ValuesToItem( [NotNull] object[] values )
    {
      int i = 0;
      // Null Von and Bis values become fixed early and late fallback dates, so the period checks
      // in this class can compare them without null handling.
      Eigentümer eigentümer = new Eigentümer {
        Id                     = DbTools.GetInt( values[ i++ ] ),
        WohnungId              = DbTools.GetInt( values[ i++ ] ),
        BankkontoId            = DbTools.GetIntNullable( values[ i++ ] ),
        ZahlungsartId          = DbTools.GetIntNullable( values[ i++ ] ),
        Zahlungsweise          = (Zahlungsweise) DbTools.GetInt( values[ i++ ] ),
        Nummer                 = DbTools.GetString( values[ i++ ] ),
        Von                    = DbTools.GetDateTimeNullable( values[ i++ ] ) ?? new DateTime( 1900, 1, 1 ),
        Bis                    = DbTools.GetDateTimeNullable( values[ i++ ] ) ?? new DateTime( 3000, 12, 31 ),
        Umsatzsteuer           = DbTools.GetBoolean( values[ i++ ] ),
        Mahnwesen              = DbTools.GetBoolean( values[ i++ ] ),
        MieterBerücksichtigen  = DbTools.GetBoolean( values[ i++ ] ),
        Zahlungsmonat          = DbTools.GetInt( values[ i++ ] ),
        Zahlungstag            = DbTools.GetInt( values[ i++ ] ),
        IstGelöscht = DbTools.GetBoolean( values[ i ] )
      };

      return eigentümer;
    }

    protected override string _GetTabName()
    {
      return "Eigentümer";
    }


  }
}
