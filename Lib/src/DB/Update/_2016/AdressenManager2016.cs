/*
 * Maps Adresse2016 objects to and from rows of the Adressen table for BaseManager2016. _GetFields
 * lists seven columns, _ItemToValues returns the item's values in that same order, and
 * _ValuesToItem reads a row array back by position. A column added or moved in one of the three
 * must therefore be mirrored in the other two.
 */
using System.Collections.Generic;
using System.Data;
using Lib.DB;
using Lib.Model;

namespace Lib.DB.Update._2016
{
	class AdressenManager2016 : BaseManager2016<Adresse2016>
	{
		public AdressenManager2016(Database db)
			: base(db)
		{
		}

		protected override System.Collections.Generic.List<Lib.Model.TabField> _GetFields()
		{
			return new List<TabField>
			{
				new TabField("AdrId", DbType.String, true, false, true),
				new TabField("salID", DbType.String),
				new TabField("sal2ID", DbType.String),
				new TabField("Vorname", DbType.String),
				new TabField("Name", DbType.String),
				new TabField("bkID1", DbType.String),
				new TabField("bkID2", DbType.String)
			};
		}

		protected override object[] _ItemToValues(Adresse2016 item)
		{
			return new object[]
				   {
					   item.Id,
					   item.AnredeId,
					   item.BriefanredeId,
					   item.Vorname,
					   item.Nachname,
					   item.BankkontoId1,
					   item.BankkontoId2
				   };
		}

		protected override Adresse2016 _ValuesToItem(object[] values)
		{
			var a = new Adresse2016();
			var index = 0;
			// Reads run in column order, from position 0 (AdrId) to position 6 (bkID2), and the
			// last read uses index without incrementing it.
			a.Id = DbTools.GetString(values[index++]);
			a.AnredeId = DbTools.GetString(values[index++]);
			a.BriefanredeId = DbTools.GetString(values[index++]);
			a.Vorname = DbTools.GetString(values[index++]);
			a.Nachname = DbTools.GetString(values[index++]);
			a.BankkontoId1 = DbTools.GetString(values[index++]);
			a.BankkontoId2 = DbTools.GetString(values[index]);
			return a;
		}

		protected override string _GetTabName()
		{
			return "Adressen";
		}
	}
}
