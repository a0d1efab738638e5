/*
 * Maps PersonenAdressen2016 objects to and from the ANRList table. Columns alID, AdrID, eID and
 * mID pair with Id, AdrId, EigentumerId and MieterId by position in _GetFields, _ItemToValues and
 * _ValuesToItem, so the three lists must stay in the same order.
 */
using System.Collections.Generic;
using System.Data;
using Lib.DB;
using Lib.Model;

namespace Lib.DB.Update._2016
{
	class PersonenAdressenManager2016 : BaseManager2016<PersonenAdressen2016>
	{
		public PersonenAdressenManager2016(Database db)
			: base(db)
		{
		}

		protected override System.Collections.Generic.List<Lib.Model.TabField> _GetFields()
		{
			return new List<TabField>
			{
				new TabField("alID", DbType.String, true, false, true),
				new TabField("AdrID", DbType.String),
				new TabField("eID", DbType.String),
				new TabField("mID", DbType.String)
			};
		}

		protected override object[] _ItemToValues(PersonenAdressen2016 item)
		{
			return new object[] { item.Id, item.AdrId, item.EigentumerId, item.MieterId };
		}

		protected override PersonenAdressen2016 _ValuesToItem(object[] values)
		{
			var i = new PersonenAdressen2016();
			var index = 0;
			// Positions 0 to 3 follow the column order, and the last read leaves index at 3.
			i.Id = DbTools.GetString(values[index++]);
			i.AdrId = DbTools.GetString(values[index++]);
			i.EigentumerId = DbTools.GetString(values[index++]);
			i.MieterId = DbTools.GetString(values[index]);
			return i;
		}

		protected override string _GetTabName()
		{
			return "ANRList";
		}
	}
}
