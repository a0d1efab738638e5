/*
 * Maps Bankkonto2016 objects to and from the fifteen-column BankKonten table and adds two lookups
 * on top of the base select. Both lookups append a WHERE clause to the SQL from _getSelectSQL,
 * doubling single quotes in the caller's text, and run it through Select. The Update override
 * gives a new account a GUID text key before the base save. The field list, the value array and
 * the row reader must all keep the same column order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.DB.Update._2016
{
	class BankkontenManager2016 : BaseManager2016<Bankkonto2016>
	{
		public BankkontenManager2016(Database db)
			: base(db)
		{
		}

		/// <summary>
		/// Returns the single account whose bkID matches. With nullErlaubt false, any count other
		/// than one throws; with nullErlaubt true, zero or several matches give null.
		/// </summary>
		public Bankkonto2016 SelectById(string id, bool nullErlaubt = false)
		{
			var sql = _getSelectSQL();
			// Quotes are doubled so the value stays inside the literal, e.g. a'b becomes WHERE
			// bkID='a''b'; a null id yields WHERE bkID=''.
			var where = "WHERE bkID='" + id?.Replace("'", "''") + "'";
			sql += " " + where;
			var bankkonten = Select(sql);
			if (bankkonten.Count != 1 && !nullErlaubt)
				throw new ApplicationException($"Mit der sql={sql} existieren {bankkonten.Count} Einträge!");
			return bankkonten.Count == 1 ? bankkonten[0] : null;
		}


		public List<Bankkonto2016> SelectFuerGebäudeRücklagen(string gebäudeId)
		{
			var sql = _getSelectSQL();
			// Returns every account without a parent plus the virtual accounts whose parent is
			// this building. The parentheses keep the Virtual test bound to the building match
			// only.
			var where = "WHERE bkParentID is NULL OR (bkParentID='" + gebäudeId?.Replace("'", "''") + "' AND Virtual=true)";
			sql += " " + where;
			return Select(sql);
		}

		public override int Update(Bankkonto2016 model)
		{
			// Only a new account that has no text key gets one, so a key already set by the caller
			// is kept.
			if (model.EditState == EditState.New && string.IsNullOrEmpty(model.StringId)) // in AppTools wird beim Hinzufügen ein neuer EditState gesetzt
				model.StringId = Guid.NewGuid().ToString();
			return base.Update(model);
		}

		protected override System.Collections.Generic.List<Lib.Model.TabField> _GetFields()
		{
			return new List<TabField>
			{
				new TabField("Id", DbType.Int64, true, true, true),
				new TabField("bkID", DbType.String),
				new TabField("bkBLZ", DbType.String),
				new TabField("bkKonto", DbType.String),
				new TabField("Bic", DbType.String),
				new TabField("Iban", DbType.String),
				new TabField("bkBank", DbType.String),
				new TabField("bkInhaber", DbType.String),
				new TabField("Onlinebanking", DbType.Int32),
				new TabField("onlinebankingid", DbType.String),
				new TabField("bkParentID", DbType.String),
				new TabField("Virtual", DbType.Boolean),
				new TabField("bkSaldo", DbType.Double),
				new TabField("CreditorId", DbType.String),
				new TabField("Sammelimport", DbType.Boolean) //ab V10.7.0 Tabelle BankKonten erweitert um Felder Iban, Bic, Sammelimport, CreditorId
			};
		}

		protected override object[] _ItemToValues(Bankkonto2016 item)
		{
			return new object[]
				   {
					   item.Id,
					   item.StringId,
					   item.Blz,
					   item.Kontonummer,
					   item.Bic,
					   item.Iban,
					   item.Institut,
					   item.Kontoinhaber,
					   item.Onlinebanking,
					   item.Benutzerkennung,
					   item.ParentId,
					   item.Virtual,
					   item.Saldo,
					   item.GläubigerId,
					   item.Sammelimport
				   };
		}

		protected override Bankkonto2016 _ValuesToItem(object[] values)
		{
			var i = new Bankkonto2016();
			var index = 0;
			i.Id = DbTools.GetInt(values[index++]);
			i.StringId = DbTools.GetString(values[index++]);
			i.Blz = DbTools.GetString(values[index++]);
			i.Kontonummer = DbTools.GetString(values[index++]);
			i.Bic = DbTools.GetString(values[index++]);
			i.Iban = DbTools.GetString(values[index++]);
			i.Institut = DbTools.GetString(values[index++]);
			i.Kontoinhaber = DbTools.GetString(values[index++]);
			// A null Onlinebanking value becomes 0, since the property is a plain int.
			i.Onlinebanking = DbTools.GetIntNullable(values[index++]) ?? 0;
			i.Benutzerkennung = DbTools.GetString(values[index++]);
			i.ParentId = DbTools.GetString(values[index++]);
			i.Virtual = DbTools.GetBoolean(values[index++]);
			i.Saldo = DbTools.GetDouble(values[index++]);
			i.GläubigerId = DbTools.GetString(values[index++]);
			i.Sammelimport = DbTools.GetBoolean(values[index]);
			return i;
		}

		protected override string _GetTabName()
		{
			return "BankKonten";
		}
	}
}
