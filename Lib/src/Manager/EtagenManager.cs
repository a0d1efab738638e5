/*
 * Reads and writes floor records, each consisting of an Id and a label, in the Etagen table.
 * Alongside the row mapping it offers a sorted list and an Update that stores the new Id in the
 * model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.Manager {
  /// <summary>
  /// Stellt die Datenbank-Methoden für Etage bereit.
  /// </summary>
  public class EtagenManager : BaseManager<Etage> {

    #region Constructor

    public EtagenManager( Database db ) : base( db ) {
    }

    #endregion

    /// <summary>
    /// Liefert alle Etagen sortiert.
    /// </summary>
    [NotNull]
    public List<Etage> SelectSortiert()
    {
      List<Etage> retList = Select();
      // Sort uses Etage's default comparer, so the order is whatever Etage defines.
      retList.Sort();
      return retList;
    }



    public override int Update( Etage model )
    {
      // When a new floor gets a nonzero Id back from base.Update, the Id is copied into the model.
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
        new TabField( "Id", DbType.Int32, true, true, true ),
        new TabField( "Bezeichnung", DbType.String )
      };
    }

    protected override object[] _ItemToValues([NotNull] Etage item)
    {
      return new object[]{ item.Id, item.Bezeichnung };
    }

    protected override Etage _ValuesToItem([NotNull] object[] values)
    { int i = 0;
      Etage etage = new Etage {
        Id = DbTools.GetInt(values[i++]),
        Bezeichnung = DbTools.GetString(values[i]),
      };
      return etage;
    }

    protected override string _GetTabName()
    {
      return "Etagen";
    }
  }
}
