/*
 * Reads, checks and deletes document rows in the Dokumente table, each attached to an address, a
 * building or a flat through one of three nullable foreign-key columns. Queries start from the
 * base class's select statement and get a WHERE clause appended, and the resulting rows are mapped
 * back through _ValuesToItem. SelectByParent and DeleteByParent share GetParentFeld to turn an
 * InfoTyp into the matching column. InsertIfNotExists relies on DokumentExistiert, which filters
 * in SQL by the document's parent and then compares category, title and path in memory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.Constants;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.Manager {
  /// <summary>
  /// Stellt die Datenbank-Methoden für Dokument bereit. 
  /// </summary>
  public class DokumentenManager : BaseManager<Dokument> {
    public DokumentenManager( Database db ) : base( db ) {
    }

    /// <summary>
    /// Ermittelt das Dokument anhand der übergebenen Id.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public Dokument SelectById( int id )
    {
      // A unique Id should match at most one row, so a second row raises an ApplicationException
      // naming the query and the row count. No row yields null.
      string sql = _getSelectSQL();
      sql = $"{sql} WHERE Id={id}";

      List<Dokument> list = Select( sql );
      if( list.Count > 1 ) {
        throw new ApplicationException( $"Mit der sql={sql} existieren {list.Count} Einträge!" );
      }

      if( list.Count == 1 ) {
        return list[ 0 ];
      }

      return null;
    }

    /// <summary>
    ///  Erstellt eine Dokumentenliste für ein bestimmtes Element.
    /// </summary>
    /// <param name="parent">Objekttyp des übergeordneten Elements</param>
    /// <param name="parentId">Id des übergeordneten Elements</param>
    /// <returns></returns>
    [NotNull]
    public List<Dokument> SelectByParent( InfoTyp parent, int parentId )
    {
      // The start and finish log entries bracket the query, so the gap between them shows how long
      // it took.
      Logger.Log( $"DocumentManager.SelectByParent({parentId})" );
      string sqlOrg = _getSelectSQL();
      string sqlwhere = GetParentFeld( parent );
      string sqlwhere2 = $"WHERE {sqlwhere} = {parentId}";
      sqlOrg = $"{sqlOrg} {sqlwhere2}";

      List<Dokument> list = Select( sqlOrg );
      Logger.Log( $"DocumentManager.SelectByParent({parentId})-Finish" );
      return list;
    }

    /// <summary>
    /// Maps a parent type to its foreign-key column, for example InfoTyp.Gebäude to GebäudeId. Any
    /// other type throws, so callers never build a query without a column.
    /// </summary>
    private string GetParentFeld(InfoTyp parent)
    {
      switch( parent ) {
        case InfoTyp.Adresse:
          return "AdresseId";
        case InfoTyp.Gebäude:
          return "GebäudeId";
        case InfoTyp.Wohnung:
          return "WohnungId";
        default:
          throw new ApplicationException( $"Der Parenttyp {parent} ist nicht vorgesehen!" );
      }
    }

    /// <summary>
    ///  Löscht Dokumente eines bestimmten Parents
    /// </summary>
    /// <param name="parent">Objekttyp des übergeordneten Elements</param>
    /// <param name="parentId">Id des übergeordneten Elements</param>
    /// <returns></returns>
    public int DeleteByParent( InfoTyp parent, int parentId )
    {
      string sql = GetParentFeld( parent );
      // The statement is built before Database is checked, but nothing runs until Execute. The row
      // count from Execute is returned unchanged.
      string sqlDel = $"DELETE FROM {_GetTabName()} WHERE {sql} = {parentId}";

      if( Database == null ) throw new NullReferenceException( nameof(Database) );

      return Database.Execute( sqlDel, CommandType.Text );
    }

    /// <summary>
    ///  Erstellt eine Dokumentenliste für eine bestimmte Kategorie.
    /// </summary>
    /// <param name="dokumentKategorieId"></param>
    /// <returns></returns>
    [NotNull]
    public List<Dokument> SelectByKategorie( int? dokumentKategorieId )
    {
      string sql = _getSelectSQL();

      // A null category adds no WHERE clause, so all documents are returned.
      if( dokumentKategorieId != null ) {
        int kategorie = dokumentKategorieId.Value;

        // Ids below DokumentKategorieIds.Sonstige filter on exact equality. Any Id at or above it
        // selects every row with DokumentKategorieId >= 5, so those categories are grouped
        // together.
        if( kategorie < DokumentKategorieIds.Sonstige ) {
          sql = $"{sql} WHERE DokumentKategorieId={dokumentKategorieId}";
        } else {
          sql = $"{sql} WHERE DokumentKategorieId >= 5";
        }

      }

      return Select( sql );
    }

    /// <summary>
    /// Inerst eine Dokument, wenn es sich nicht bereits in der Datenbank befindet.
    /// </summary>
    /// <param name="dokument"></param>
    /// <returns></returns>
    public int InsertIfNotExists([NotNull] Dokument dokument)
    {
      // Returns 0 when a matching document already exists. Otherwise it returns whatever Update
      // returns for the new document.
      return DokumentExistiert( dokument ) ? 0 : Update( dokument );
    }

    /// <summary>
    /// Stellt fest, ob ein bestimmtes Dokument im Bestand ist.
    /// </summary>
    /// <param name="dokument"></param>
    /// <returns></returns>

    public bool DokumentExistiert([NotNull] Dokument dokument)
    {
      string sql = _getSelectSQL();

      // GetWhereByDokument narrows the query to the document's parent. It throws if the document
      // has no parent.
      sql += " WHERE " + GetWhereByDokument(dokument) + " ";

      // Equality covers category, title and path only. The Id is ignored, so the same file stored
      // under another Id still counts as existing.
      return Select( sql ).Exists( d => d != null && d.DokumentKategorieId == dokument.DokumentKategorieId && d.Bezeichnung == dokument.Bezeichnung && d.Pfad == dokument.Pfad ); 
    }

    private string GetWhereByDokument([NotNull] Dokument dokument)
    {
      // Only the first non-null parent is used, in the order AdresseId, GebäudeId, WohnungId. A
      // document with both an address and a building is matched by address alone.
      if( dokument.AdresseId != null ) {
        return $"AdresseId={dokument.AdresseId}";
      }

      if( dokument.GebäudeId != null ) {
        return $"GebäudeId={dokument.GebäudeId}";
      }

      if( dokument.WohnungId != null ) {
        return $"WohnungId={dokument.WohnungId}";
      }

      throw new ApplicationException("Dokument enthält kein Parent!");
    }

    protected override List<TabField> _GetFields()
    {
      // The column order here must match _ItemToValues and _ValuesToItem, which map values by
      // position.
      return new List<TabField>() {
        new TabField( "Id", DbType.Int32, true, true, true ),
        new TabField( "AdresseId", DbType.Int32 ),
        new TabField( "GebäudeId", DbType.Int32 ),
        new TabField( "WohnungId", DbType.Int32 ),
        new TabField( "DokumentKategorieId", DbType.Int32 ),
        new TabField( "Bezeichnung", DbType.String ),
        new TabField( "Pfad", DbType.String )
      };
    }

    protected override object[] _ItemToValues( [NotNull] Dokument item )
    {
      return new object[] {
        item.Id,
        item.AdresseId,
        item.GebäudeId,
        item.WohnungId,
        item.DokumentKategorieId,
        item.Bezeichnung,
        item.Pfad
      };
    }

    protected override Dokument _ValuesToItem( [NotNull] object[] values )
    {
      int i = 0;
      // The index advances once per column, and the last read uses values[i] without incrementing.
      // A new column has to be inserted in the same position in all three lists.
      Dokument dokument = new Dokument {
        Id               = DbTools.GetInt( values[ i++ ] ),
        AdresseId        = DbTools.GetIntNullable( values[i++] ),
        GebäudeId        = DbTools.GetIntNullable( values[ i++ ] ),
        WohnungId        = DbTools.GetIntNullable( values[ i++ ] ),
        DokumentKategorieId = DbTools.GetIntNullable( values[ i++ ] ),
        Bezeichnung      = DbTools.GetString( values[ i++ ] ),
        Pfad             = DbTools.GetString( values[ i ] )
      };
      return dokument;
    }

    protected override string _GetTabName()
    {
      return "Dokumente";
    }
  }
}
