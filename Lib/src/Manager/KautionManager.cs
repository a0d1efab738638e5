/*
 * Maps deposit records of the Kautionen table to Kaution objects and back, and selects them per
 * tenant through MieterId. The column list and both value arrays must keep the same order.
 */
using System.Collections.Generic;
using System.Data;
using Lib.DB;
using Lib.Model;
using Lib.Annotations;

namespace Lib.Manager
{
	public class KautionManager:BaseManager<Kaution>
	{
		public KautionManager(Database db)
			: base(db)

		{
		}

		/// <summary>
		/// Appends a MieterId condition to the base select; for tenant 5 the statement ends in "
		/// WHERE MieterId=5".
		/// </summary>
		[NotNull]
		public List<Kaution> SelectByMieter(int mieterId)
		{
			var sql = _getSelectSQL();
			sql = $"{sql} WHERE MieterId={mieterId}";
			return Select(sql);
		}

		protected override List<TabField> _GetFields()
		{
			return new List<TabField>
			{
				new TabField("Id", DbType.Int32, true, true, true),
				new TabField("MieterId", DbType.Int32),
				new TabField("Datum", DbType.DateTime),
				new TabField("Betrag", DbType.Double),
				new TabField("Bemerkung", DbType.String)
			};
		}

		protected override object[] _ItemToValues([NotNull] Kaution item)
		{
			return new object[]
			{
				item.Id,
				item.MieterId,
				item.Datum,
				item.Betrag,
				item.Bemerkung
			};
		}

		/// <summary>
		/// Reads five values in column order: Id, MieterId, Datum, Betrag, Bemerkung.
		/// </summary>
		protected override Kaution _ValuesToItem([NotNull] object[] values)
		{
			var item = new Kaution();

			var i = 0;
			item.Id = DbTools.GetInt(values[i++]);
			item.MieterId = DbTools.GetInt(values[i++]);
			item.Datum = DbTools.GetDateTime(values[i++]);
			item.Betrag = DbTools.GetDouble(values[i++]);
			item.Bemerkung = DbTools.GetString(values[i]);

			return item;
		}

		protected override string _GetTabName()
		{
			return "Kautionen";
		}
	}
}
