/*
 * Maps Wohnungskosten2016 records to the Wohnungskosten table and selects a building's records by
 * joining through the Wohnung table. The three mapping methods list the same seven columns in the
 * same order.
 */
using Lib.Enums;

namespace Lib.DB.Update._2016
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using Lib.Model;

	#nullable disable

	internal class WohnungskostenManager2016 : BaseManager2016<Wohnungskosten2016>
	{
		public WohnungskostenManager2016(Database db) : base(db)
		{
		}

		public List<Wohnungskosten2016> SelectByGebaude(string gebaudeId)
		{
			var sql = _getSelectSQL();

			// Spalten
			var pos = sql.IndexOf("FROM", StringComparison.Ordinal);
			// Keeps only the column list before FROM. The select text must contain FROM, because
			// IndexOf returns -1 otherwise and Substring throws.
			sql = sql.Substring(0, pos);
			// Qualifies WngID with the table name because the joined Wohnung table has a WngID
			// column too, and an unqualified name would be ambiguous.
			sql = sql.Replace("WngID", _GetTabName() + ".WngID");

			// Umschlüsseln
			var from = "FROM Wohnung INNER JOIN " + _GetTabName() + " ON Wohnung.WngID = " + _GetTabName() + ".wngID";
			// Rows are filtered by the building id stored on Wohnung; single quotes in the id are
			// doubled.
			var where = "WHERE Wohnung.GebID='" + gebaudeId?.Replace("'", "''") + "'";

			sql = sql + " " + from + " " + where;
			return Select(sql);
		}

		public override int Update(Wohnungskosten2016 model)
		{
			if (model.EditState == EditState.New && string.IsNullOrEmpty(model.StringId))
			{
				model.StringId = Guid.NewGuid().ToString();
			}
			return base.Update(model);
		}

		protected override List<TabField> _GetFields()
		{
			return new List<TabField>
			{
				new TabField("Id", DbType.Int32, true, true, true),
				new TabField("wkID", DbType.String),
				new TabField("WngID", DbType.String),
				new TabField("wkTyp", DbType.Int32),
				new TabField("wkBetrag", DbType.Double),
				new TabField("wkDatumAb", DbType.DateTime),
				new TabField("GebaudekontoId", DbType.Int32)
			};
		}

		protected override object[] _ItemToValues(Wohnungskosten2016 item)
		{
			return new object[]
			{
				item.Id,
				item.StringId,
				item.WohnungId,
				(int)item.Typ,
				item.Betrag,
				item.GültigAb,
				item.GebäudekontoId
			};
		}

		protected override Wohnungskosten2016 _ValuesToItem(object[] values)
		{
			var i = 0;
			// Typ is stored as the int value of EinnahmeArt, and a null wkBetrag reads as 0.
			var result = new Wohnungskosten2016
			{
				Id = DbTools.GetInt(values[i++]),
				StringId = DbTools.GetString(values[i++]),
				WohnungId = DbTools.GetString(values[i++]),
				Typ = (EinnahmeArt)DbTools.GetInt(values[i++]),
				Betrag = DbTools.GetDoubleNullable(values[i++]) ?? 0,
				GültigAb = DbTools.GetDateTime(values[i++]),
				GebäudekontoId = DbTools.GetIntNullable(values[i])
			};
			return result;
		}

		protected override string _GetTabName()
		{
			return "Wohnungskosten";
		}
	}
}
