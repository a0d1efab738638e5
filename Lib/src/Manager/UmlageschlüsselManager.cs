/*
 * Data access for the Umlageschlüssel table. It selects the keys for a building, which includes
 * the global keys that have no building, and inserts a new key inside a transaction. The table
 * mapping turns the Verbrauchsart enum into an int and back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.Manager
{
  public class UmlageschlüsselManager : BaseManager<Umlageschlüssel>
  {
    public UmlageschlüsselManager(Database db) : base(db)
    {}

    [NotNull]
    public List<Umlageschlüssel> SelectByGebäude(int gebäudeId)
    {
      // Loads every key and filters in memory. A key with no GebäudeId is global and is returned
      // for every building.
      return Select().FindAll(x => x != null && (x.GebäudeId == gebäudeId || !x.GebäudeId.HasValue));
    }

    public int InsertKomplett([NotNull] Umlageschlüssel key)
    {
      // Only New keys are accepted, so this path always inserts.
      if(key.EditState != EditState.New)
      {
        throw new ApplicationException("Umlageschlüssel muss neu sein!");
      }

      if (Database == null)
      {
        throw new NullReferenceException(nameof(Database));
      }

      int res;
      var db=Database;
      // A transaction is opened only if none is open yet, which lets the call join a caller's
      // transaction. In that case the caller is left to commit or roll back.
      var doTransaction= !db.TransactionIsOpen();
      if(doTransaction)
      {
        db.BeginTransaction();
      }
      try
      {
        res = Update(key);

        if(doTransaction)
        {
          db.Commit();
        }
      }
      catch (Exception)
      {
        // Rolls back only a transaction opened here and still open, then rethrows the original
        // exception.
        if(doTransaction && db.TransactionIsOpen())
        {
          db.Rollback();
        }
        throw;
      }
      return res;
    }

    public override int Update(Umlageschlüssel model)
    {
      var res= base.Update(model);
      // For a New model, a nonzero result from base.Update becomes its Id.
      if(res!=0 && model.EditState==EditState.New)
      {
        model.Id = res;
      }
      return res;
    }

    #region IDBContext-Member

    protected override List<TabField> _GetFields()
    {
      var res = new List<TabField>
      {
        new TabField("Id", DbType.Int32, true, true, true),
        new TabField("GebäudeId", DbType.Int32),
        new TabField("Bezeichnung", DbType.String),
        new TabField("IstStandard", DbType.Boolean),
        new TabField("IstSystem", DbType.Boolean),
        new TabField("IstZeitabhängig",DbType.Boolean),
        new TabField("Verbrauchsart", DbType.Int32),
      };
      return res;
    }

    [NotNull]
    protected override object[] _ItemToValues([NotNull] Umlageschlüssel item)
    {
      var res = new object[]{
        item.Id,
        item.GebäudeId,
        item.Bezeichnung,
        item.IstStandard,
        item.IstSystem,
        item.IstZeitabhängig,
        (int)item.Verbrauchsart
      };
      return res;
    }

    [NotNull]
    protected override Umlageschlüssel _ValuesToItem([NotNull] object[] values)
    {
      var res = new Umlageschlüssel();
      var i = 0;

      res.Id = DbTools.GetInt(values[i++]);
      res.GebäudeId = DbTools.GetIntNullable(values[i++]);
      res.Bezeichnung=DbTools.GetString(values[i++]);
      res.IstStandard = DbTools.GetBoolean(values[i++]);
      res.IstSystem = DbTools.GetBoolean(values[i++]);
      res.IstZeitabhängig= DbTools.GetBoolean(values[i++]);
      // The enum is stored as its int value, matching the (int) cast in _ItemToValues.
      res.Verbrauchsart = (Verbrauchsart)DbTools.GetInt(values[i]);
      return res;
    }

    protected override string _GetTabName()
    {
      return "Umlageschlüssel";
    }
    #endregion
  }
}
