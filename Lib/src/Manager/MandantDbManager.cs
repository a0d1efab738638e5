/*
 * Manages entries of the MandantenDb table, each with a Bezeichnung and a Pfad. Select returns the
 * entries sorted. The insert and update hooks reject an entry whose Bezeichnung or Pfad already
 * appears in another entry and report the reason through the message.
 */
using System.Collections.Generic;
using System.Data;
using Lib.DB;
using Lib.Model;
using System;
using System.Linq;

namespace Lib.Manager
{
	public class MandantDbManager : BaseManager<MandantDb>
	{
		public MandantDbManager(Database db)
			: base(db)

		{
		}

		/// <summary>
		/// Liefert eine aufsteigend sortierte Liste
		/// </summary>
		public override List<MandantDb> Select()
		{
			var result = base.Select();
			result.Sort();
			return result;
		}


		/// <summary>
		/// The entry being updated is left out of the comparison, so saving it with its own
		/// unchanged name and path passes.
		/// </summary>
		protected override bool IstUpdateErlaubt(MandantDb item, out string message)
		{
			var all = Select().Where(n => n.Id != item.Id).ToList();
			message = IstErlaubt(item, all);
			return message == "";
		}

		protected override bool IstInsertErlaubt(MandantDb item, out string message)
		{
			var all = Select();
			message = IstErlaubt(item, all);
			return message == "";
		}

		/// <summary>
		/// Checks Bezeichnung before Pfad and returns the first conflict found, where an empty
		/// string means allowed. The comparison is exact string equality, so names that differ only
		/// in case count as different.
		/// </summary>
		private string IstErlaubt(MandantDb item, List<MandantDb> list)
		{
			if (list.Any(n => n.Bezeichnung == item.Bezeichnung))
			{
				return "Es existiert schon ein Eintrag mit der Bezeichnung='" + item.Bezeichnung + "'";
			}

			if (list.Any(n => n.Pfad == item.Pfad))
			{
				return "Es existiert schon ein Eintrag mit dem Pfad='" + item.Pfad + "'";
			}
			
			return "";
		}

		protected override List<TabField> _GetFields()
		{
			return new List<TabField>
			{
				new TabField("Id", DbType.Int32, true, true, true),
				new TabField("Bezeichnung", DbType.String),
				new TabField("Pfad", DbType.String)
			};
		}

		protected override object[] _ItemToValues(MandantDb item)
		{
			return new object[]
			{
				item.Id,
				item.Bezeichnung,
				item.Pfad
			};
		}

		protected override MandantDb _ValuesToItem(object[] values)
		{
			var item = new MandantDb();

			int i = 0;
			item.Id = DbTools.GetInt(values[i++]);
			item.Bezeichnung = DbTools.GetString(values[i++]);
			item.Pfad = DbTools.GetString(values[i]);

			return item;
		}

		protected override string _GetTabName()
		{
			return "MandantenDb";
		}
	}
}
