/*
 * Keeps bank statement records (Kontoauszug) in the Kontoauszüge table, each with account
 * identifiers, a covered period from Von to Bis, old and new balances and booking counts.
 * GetLetztesAbrufDatum uses the stored periods to find how far an IBAN has already been fetched.
 * DeleteKomplett passes a statement marked for deletion to the base Update.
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
  public class KontoauszugManager : BaseManager<Kontoauszug>
  {
    public KontoauszugManager(Database db) : base(db) {}

    /// <summary>
    /// Loads every statement, filters by IBAN in memory and takes the latest Bis, so of two
    /// statements the one ending later wins. An IBAN with no statements gets a fixed fallback date.
    /// </summary>
    public DateTime GetLetztesAbrufDatum(string iban)
    {
      List<Kontoauszug> fuerIban = Select().FindAll(x => x.Iban == iban);
      if (fuerIban.Count > 0)
      {
        return fuerIban.Max(x => x.Bis);
      }
      else
      {
        return new DateTime(2000, 1, 1);
      }
    }

    public void DeleteKomplett(Kontoauszug account)
    {
      // The deletion happens through Update, so the caller must set EditState to Deleted first;
      // any other state throws before Update is called.
      if (account.EditState != EditState.Deleted)
        throw new ApplicationException("Account muss im Zustand 'Deleted' sein!");
      Update(account);
    }

    protected override List<TabField> _GetFields()
    {
      return new List<TabField>
      {
        new TabField("Id", DbType.Int32, true, true),
        new TabField("Bic", DbType.String),
        new TabField("Iban", DbType.String),
        new TabField("Datum", DbType.DateTime),
        new TabField("Von", DbType.DateTime),
        new TabField("Bis", DbType.DateTime),
        new TabField("KontostandAlt", DbType.Double),
        new TabField("KontostandNeu", DbType.Double),
        new TabField("AnzahlGesamt", DbType.Int32),
        new TabField("AnzahlGebucht", DbType.Int32),
        new TabField("IstNeu", DbType.Boolean)
      };
    }

    protected override object[] _ItemToValues(Kontoauszug item)
    {
      return new object[]
      {
        item.Id, item.Bic, item.Iban, item.Datum, item.Von, item.Bis, item.KontostandAlt, item.KontostandNeu,
        item.AnzahlGesamt, item.AnzahlGebucht, item.IstNeu
      };
    }

    protected override Kontoauszug _ValuesToItem(object[] values)
    {
      var tmp = new Kontoauszug();
      var i = 0;
      tmp.Id = DbTools.GetInt(values[i++]);
      tmp.Bic = DbTools.GetString(values[i++]);
      tmp.Iban = DbTools.GetString(values[i++]);
      tmp.Datum = DbTools.GetDateTime(values[i++]);
      tmp.Von = DbTools.GetDateTime(values[i++]);
      tmp.Bis = DbTools.GetDateTime(values[i++]);
      // Both balances may be absent, so they are read as nullable doubles.
      tmp.KontostandAlt = DbTools.GetDoubleNullable(values[i++]);
      tmp.KontostandNeu = DbTools.GetDoubleNullable(values[i++]);
      tmp.AnzahlGesamt = DbTools.GetInt(values[i++]);
      tmp.AnzahlGebucht = DbTools.GetInt(values[i++]);
      tmp.IstNeu = DbTools.GetBoolean(values[i]);
      return tmp;
    }

    protected override string _GetTabName()
    {
      return "Kontoauszüge";
    }
  }
}
