/*
 * Stores info categories in the Infokategorien table, each with an Id, a name and an integer type,
 * and reads them back by type. Select(typ) filters on the Typ column by the enum's integer value.
 * The field list, the value array and the read order share one sequence.
 */
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.Manager
{
	/// <summary>
	/// Manager von Infokategorien
	/// </summary>
	public class InfokategorienManager : BaseManager<InfoKategorie>
	{
		public InfokategorienManager(Database db)
			: base(db)
		{ }


		[NotNull]
		public List<InfoKategorie> Select(InfoTyp typ)
		{
			var sql = _getSelectSQL();
			// The enum is cast to int so that the clause compares numbers.
			sql = string.Format("{0} WHERE Typ={1}", sql, (int)typ);
			return Select(sql);
		}


		protected override List<TabField> _GetFields()
		{
			var result = new List<TabField>();
			result.Add(new TabField("Id", DbType.Int32, true, true, true));
			result.Add(new TabField("Bezeichnung", DbType.String));
			result.Add(new TabField("Typ", DbType.Int32));

			return result;
		}


		protected override object[] _ItemToValues(InfoKategorie item)
		{
			return new object[]
					{
					    item.Id,
					    item.Bezeichnung,
					    item.Typ
					};
		}


		protected override InfoKategorie _ValuesToItem(object[] values)
		{
			var result = new InfoKategorie();

			var i = 0;
			result.Id = DbTools.GetInt(values[i++]);
			result.Bezeichnung = DbTools.GetString(values[i++]);
			// Typ is read as a plain int and is not cast to InfoTyp here.
			result.Typ = DbTools.GetInt(values[i]);

			return result;
		}


		protected override string _GetTabName()
		{
			return "Infokategorien";
		}
	}
}
