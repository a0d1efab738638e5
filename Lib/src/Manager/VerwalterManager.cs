/*
 * Reads the single property-manager record kept in the System table under the fixed key "SYSTEM".
 * Its columns, such as VBüro and VName, map onto the Verwalter fields. When the registry settings
 * mark a test version, fixed sample data is returned instead and the database is not touched.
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
  public class VerwalterManager : BaseManager<Verwalter>
  {
    private readonly string _id;
    public VerwalterManager(Database db) : base(db)
    {
      // The fixed key of the one row this manager reads.
      _id = "SYSTEM";
    }

    [NotNull]
    public Verwalter SelectById()
    {
      // A null Global.RegSettings counts as a full version and leads to the database query.
      if (Global.RegSettings != null && Global.RegSettings.IstTestVersion)
      {
        return GetDataFürTestVersion();
      }
      var sql = _getSelectSQL();
      sql = $"{sql} WHERE ID='{_id}'";
      var list= Select(sql);
      // An empty result or a null first row is reported as a NullReferenceException. More than one
      // row falls through to the ApplicationException below.
      if (list.Count == 0 || list[0] == null)
      {
        throw new NullReferenceException("Es muss mindestens ein Eintrag da sein!");
      }

      if(list.Count==1)
      {
        return list[0];
      }
      throw new ApplicationException("Datensatz mit dem Schlüssel='"+_id+"' soll ein Datensatz haben!");
    }

    [NotNull]
    private Verwalter GetDataFürTestVersion()
    {
      // Sample record built in memory. Its EditState is Unchanged, and Constructed() is called on
      // it before it is returned.
      var verwalter = new Verwalter
      {
        Firma = "Musterhausverwaltung",
        Vorname = "Peter",
        Nachname = "Mustermann",
        Strasse = "Musterweg 47",
        Plz = "04711",
        Ort = "Musterstadt",
        Telefon = "(0800) 1234567",
        Telefax = "(0800) 1234567",
        Mobilfunk = "1234567",
        Email = "mail@ihredomain.example",
        Homepage = "www.ihredomain.example",
        Steuernummer = "ihre steuernummer",
        EditState = EditState.Unchanged
      };
      verwalter.Constructed();
      return verwalter;
    }

    #region IDBContext-Member

    protected override List<TabField> _GetFields()
    {
      var res = new List<TabField>{
        new TabField("ID",DbType.String,true,false,true),
        new TabField("VBüro",DbType.String),
        new TabField("VVorname",DbType.String),
        new TabField("VName",DbType.String),
        new TabField("VStrasse",DbType.String),
        new TabField("VPLZ",DbType.String),
        new TabField("VOrt",DbType.String),
        new TabField("VTelefon",DbType.String),
        new TabField("VTelefax",DbType.String),
        new TabField("VMobilfunk",DbType.String),
        new TabField("VEMail",DbType.String),
        new TabField("VWeb",DbType.String),
        new TabField("Verw_Steuernr",DbType.String)};
      return res;
    }

    [NotNull]
    protected override object[] _ItemToValues([NotNull] Verwalter item)
    {
      var res = new object[]
      {
        item.StringId,
        item.Firma,
        item.Vorname,
        item.Nachname,
        item.Strasse,
        item.Plz,
        item.Ort,
        item.Telefon,
        item.Telefax,
        item.Mobilfunk,
        item.Email,
        item.Homepage,
        item.Steuernummer
      };
      return res;
    }

    [NotNull]
    protected override Verwalter _ValuesToItem([NotNull] object[] values)
    {
      var res = new Verwalter();
      var i = 0;
      res.StringId = DbTools.GetString(values[i++]);
      res.Firma = DbTools.GetString(values[i++]);
      res.Vorname= DbTools.GetString(values[i++]);
      res.Nachname= DbTools.GetString(values[i++]);
      res.Strasse= DbTools.GetString(values[i++]);
      res.Plz = DbTools.GetString(values[i++]);
      res.Ort= DbTools.GetString(values[i++]);
      res.Telefon= DbTools.GetString(values[i++]);
      res.Telefax= DbTools.GetString(values[i++]);
      res.Mobilfunk = DbTools.GetString(values[i++]);
      res.Email= DbTools.GetString(values[i++]);
      res.Homepage= DbTools.GetString(values[i++]);
      // This is the last column, so the index is not incremented.
      res.Steuernummer = DbTools.GetString(values[i]);
      return res;
    }

    protected override string _GetTabName()
    {
      return "System";
    }
    #endregion
  }
}
