/*
 * Maps Briefart records to and from the Briefarten table for the generic BaseManager.
 */
using System.Collections.Generic;
using System.Data;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;
using Lib.Model.Serienbirefe;

namespace Lib.Manager.Serienbriefe
{
	public class BriefartenManager : BaseManager<Briefart>
	{
		public BriefartenManager([NotNull] Database db)
			: base(db)
		{
		}

		protected override List<TabField> _GetFields()
		{
			return new List<TabField>
					{
						new TabField("Id", DbType.Int32, true, true, true),
						new TabField("Bezeichnung", DbType.String),
						new TabField("Beschreibung", DbType.String),
					};
		}

		/// <summary>
		/// The value order must stay aligned with _GetFields, since _ValuesToItem reads the same
		/// positions back: Id, Bezeichnung, Beschreibung.
		/// </summary>
		protected override object[] _ItemToValues(Briefart item)
		{
			return new object[]
					{
						item.Id,
						item.Bezeichnung,
						item.Beschreibung,
					};
		}

		protected override Briefart _ValuesToItem(object[] values)
		{
			var x = new Briefart();
			var cnt = 0;
			x.Id = DbTools.GetInt(values[cnt++]);
			x.Bezeichnung = DbTools.GetString(values[cnt++]);
			x.Beschreibung = DbTools.GetString(values[cnt]);

			return x;
		}

		protected override string _GetTabName()
		{
			return "Briefarten";
		}
	}
}
