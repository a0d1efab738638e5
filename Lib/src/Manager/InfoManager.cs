/*
 * Stores Info entries in the Infos table, each tied to an address, building or apartment through
 * one of three nullable key columns. Select(typ, id) picks the column for the InfoTyp through
 * GetFeldName and returns the infos of that object. Update writes a non-zero result back as the
 * entry's Id.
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
	public class InfoManager : BaseManager<Info>
	{
		public InfoManager(Database db) : base(db)
		{
		}


		[NotNull]
		public List<Info> Select(InfoTyp typ, int id)
		{
			var sql = _getSelectSQL();
			var feld = GetFeldName(typ);

			// Only Adresse, Gebäude and Wohnung are accepted; any other InfoTyp throws in
			// GetFeldName before a query runs.
			sql = $"{sql} WHERE {feld}={id}";
			
			return Select(sql);
		}


		private string GetFeldName(InfoTyp typ)
		{
			switch (typ)
			{
				case InfoTyp.Adresse:
					return "AdresseId";
				case InfoTyp.Gebäude:
					return "GebäudeId";
				case InfoTyp.Wohnung:
					return "WohnungId";
				default:
					throw new ApplicationException($"InfoTyp=={typ} ist nicht vorgesehen!");
			}
		}


		public override int Update(Info model)
		{
			var result = base.Update(model);

			// Unlike in BuchungenManager, the Id is overwritten on any non-zero result, whatever
			// the edit state.
			if (result != 0)
				model.Id = result;

			return result;
		}


		/// <summary>
		/// Field order must match _ItemToValues and _ValuesToItem.
		/// </summary>
		protected override List<TabField> _GetFields()
		{
			var result = new List<TabField>();
			result.Add(new TabField("ID", DbType.Int32, true, true, true));
			result.Add(new TabField("InfokategorieId", DbType.Int32));
			result.Add(new TabField("AdresseId", DbType.Int32));
			result.Add(new TabField("WohnungId", DbType.Int32));
			result.Add(new TabField("GebäudeId", DbType.Int32));
			result.Add(new TabField("Inhalt", DbType.String));
			return result;
		}


		protected override object[] _ItemToValues(Info item)
		{
			return new object[]
			{
				item.Id,
				item.InfokategorieId,
				item.AdresseId,
				item.WohnungId,
				item.GebäudeId,
				item.Inhalt
			};
		}


		protected override Info _ValuesToItem(object[] values)
		{
			var result = new Info();
			var i = 0;

			result.Id = DbTools.GetInt(values[i++]);
			result.InfokategorieId = DbTools.GetInt(values[i++]);
			result.AdresseId = DbTools.GetIntNullable(values[i++]);
			result.WohnungId = DbTools.GetIntNullable(values[i++]);
			result.GebäudeId = DbTools.GetIntNullable(values[i++]);
			result.Inhalt = DbTools.GetString(values[i]);
			return result;
		}

		protected override string _GetTabName()
		{
			return "Infos";
		}
	}
}
