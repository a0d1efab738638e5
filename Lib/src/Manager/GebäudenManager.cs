/*
 * Reads and writes buildings in the Gebäuden table and assembles them with related data from other
 * managers. Single and bulk selects attach each building's active heating and non-heating billing
 * periods. The sorted selects build on those, and further selects hang apartments, documents or
 * allocation accounts onto the sorted active buildings. Field order in _GetFields, _ItemToValues
 * and _ValuesToItem must match position by position. Deletion uses a transaction it opens itself
 * only when none is already open, and Update writes a returned key back into new buildings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;
using Lib.Abrechnung;

namespace Lib.Manager
{
	public class GebäudenManager : BaseManager<Gebäude>
	{
		public GebäudenManager(Database db)
			: base(db)

		{
		}

		/// <summary>
		/// Loads the building, then fetches its billing periods and keeps those flagged IstAktiv.
		/// It assigns the first non-heating and the first heating period, and either may be null
		/// when no such period exists. When the building is missing, the period lookup is skipped.
		/// </summary>
		public override Gebäude Select(int id, bool mustExists = false)
		{
			var gebäude = base.Select(id, mustExists);
			if (gebäude != null)
			{
				var abrManager = new AbrechnungsperiodenManager(Database);
				var List = abrManager.SelectByGebäude(id).FindAll(x => x.IstAktiv);
				gebäude.SetAbrechnungsperiodeNebenkosten(List.Find(x => !x.IstHeizung));
				gebäude.SetAbrechnungsperiodeHeizkosten(List.Find(x => x.IstHeizung));
			}
			return gebäude;
		}
		public override List<Gebäude> Select()
		{
			var all = base.Select();
			// One query returns all periods from SelectAktive, and they are matched to each
			// building in memory by GebäudeId instead of querying once per building.
			var alleAbrPe = new AbrechnungsperiodenManager(Database).SelectAktive();
			foreach (var gebäude in all)
			{
				gebäude.SetAbrechnungsperiodeNebenkosten(alleAbrPe.Find(x => x.GebäudeId == gebäude.Id && !x.IstHeizung));
				gebäude.SetAbrechnungsperiodeHeizkosten(alleAbrPe.Find(x => x.GebäudeId == gebäude.Id && x.IstHeizung));
			}

			return all;
		}

		/// <summary>
		/// Es werden nur nicht deaktivierte Gebäude, diese aufsteigent nach Bezeichnung sortiert, zurückgegeben
		/// </summary>
		[NotNull]
		public List<Gebäude> SelectSortiertAktive()
		{
			// Calls the overriding Select, so the buildings already carry their billing periods
			// before deactivated ones are filtered out.
			var result = Select().FindAll(gebäude => !gebäude.Deaktiviert);
			result.Sort();
			return result;
		}

		/// <summary>
		/// Alle Gebäude, diese aufsteigent nach Bezeichnung sortiert, zurückgegeben
		/// </summary>
		[NotNull]
		public List<Gebäude> SelectSortiert()
		{
			var result = Select();
			result.Sort();
			return result;
		}

		[NotNull]
		public List<Gebäude> SelectByIdList(List<int> idList)
		{
			// A null or empty list returns an empty list without querying. For ids 3 and 7 the
			// statement ends in " WHERE Id in (3,7)".
			if (idList is {Count: > 0})
			{
				var sql = _getSelectSQL();
				var ids = string.Join(",", idList) ?? "";
				sql += " WHERE Id in (" + ids + ")";
				return Select(sql);
			}

			return new List<Gebäude>();
		}

		[NotNull]
		public List<Gebäude> SelectMitDokuments(int? dokumentKategorieId)
		{
			
			// Apartments receive their documents first, matched by WohnungId. The same apartment
			// objects are then grouped under their building, so the documents travel with them.
			var gebäuden = SelectSortiertAktive();
			var wohnungen = new WohnungenManager(Database).Select();
			var alleDokumente = new DokumentenManager(Database).SelectByKategorie(dokumentKategorieId);
			foreach (var wohnung in wohnungen)
			{
				var dokus = alleDokumente.Where(x => x != null && x.WohnungId == wohnung.Id).ToList();
				wohnung.Documents = new List<Dokument>(dokus);
			}

			foreach (var geb in gebäuden)
			{
				var dflt = wohnungen.Where(x => x != null && x.GebäudeId == geb.Id).ToList();
				var dokus = alleDokumente.Where(x => x != null && x.GebäudeId == geb.Id).ToList();
				// A placeholder apartment without an Id goes at index 0 of each building and
				// carries the documents tied to the building rather than to an apartment. It is
				// marked Unchanged and passed through Constructed.
				var wohng = new Wohnung { GebäudeId = geb.Id, Bezeichnung = "Wohnungsübergreifende Dokumente", Documents = dokus, EditState = EditState.Unchanged };
				wohng.Constructed();
				dflt.Insert(0, wohng);
				geb.Wohnungen = new List<Wohnung>(dflt);
			}

			return gebäuden;
		}

		/// <summary>
		/// Trims the given buildings in place: each keeps only apartments whose document list is
		/// non-empty, and only buildings left with at least one such apartment are returned. Null
		/// buildings and buildings without an apartment list are skipped, and dropped buildings
		/// keep their original list.
		/// </summary>
		public static List<Gebäude> FiltereGebäudeMitDokumenten([NotNull]List<Gebäude> alle)
		{
			var result = new List<Gebäude>();
			foreach (var geb in alle)
			{
				if (geb?.Wohnungen != null)
				{
					var wohnungen = new List<Wohnung>();
					foreach (var wohnung in geb.Wohnungen)
					{
						if (wohnung.Documents != null && wohnung.Documents.Count > 0)
						{
							wohnungen.Add(wohnung);
						}
					}

					if (wohnungen.Count > 0)
					{
						geb.Wohnungen = wohnungen;
						result.Add(geb);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Es werden nur nicht deaktivierte Gebäude, diese aufsteigent nach Bezeichnung sortiert, zurückgegeben
		/// Die Wohnungen werden auch gleich mit eingelesen.
		/// </summary>
		[NotNull]
		public List<Gebäude> SelectKomplett(VertragShowType showType, bool nurAktiveWohnungen)
		{

			// Apartments come from WohnungenManager.SelectKomplett with the given filters and are
			// sorted per building before being attached.
			var gebäuden = SelectSortiertAktive();
			var wohnungen = new WohnungenManager(Database).SelectKomplett(showType, nurAktiveWohnungen);

			foreach (var geb in gebäuden)
			{
				var woh = wohnungen.Where(x => x != null && x.GebäudeId == geb.Id).ToList();
				woh.Sort();
				geb.Wohnungen = new List<Wohnung>(woh);
			}

			return gebäuden;
		}

		public List<Gebäude> SelectMitUmlagekonten([NotNull] List<Umlageschlüssel> umlageschlüsseln)
		{
			var gebäuden = SelectSortiertAktive();
			var alleUlk = new UmlagekontenManager(Database).Select();
			// Every account from UmlagekontenManager.Select goes through the helper together with
			// the given keys before the accounts are grouped.
			UmlagekontoHelper.KomplettiereUmlageschlüsseln(alleUlk, umlageschlüsseln);

			//Die allgemeinen Konten, welches an keinem Gebäude hängen
			var geba = new Gebäude {Bezeichnung = "Standardkontenplan"}; // ohne ID
			// Accounts without a GebäudeId belong to the pseudo-building, and each real building
			// gets the accounts carrying its Id, both ordered by Nummer.
			var dflt = alleUlk.Where(x => x != null && !x.GebäudeId.HasValue).OrderBy(x => x.Nummer).ToList();
			geba.Umlagekonten = dflt;
			geba.EditState = EditState.Unchanged;
			geba.Constructed();

			foreach (var geb in gebäuden)
			{
				var ukls = alleUlk.Where(x => x != null && x.GebäudeId == geb.Id).OrderBy(x => x.Nummer).ToList();
				geb.Umlagekonten = ukls;
			}

			// The result is the pseudo-building followed by the sorted active buildings.
			gebäuden.Insert(0,geba); // diese am besten als letztes hinzufügen, da UmlageId sonst verschoben wird!
			return gebäuden;
		}

		/// <summary>
		/// Returns kWh for both district-heating distribution types. Otherwise it returns the unit
		/// name of the fuel referenced by the building's fuel account, which is null if that fuel
		/// has no unit.
		/// </summary>
		public string GetVerbrauchseinheit([NotNull]Gebäude gebäude)
		{
			var result = "";
			if (gebäude.WwVerteilungTyp == WwVerteilungDb.WarmwasserFernwärme || gebäude.WwVerteilungTyp == WwVerteilungDb.MeterFernwärme)
			{
				result = "kWh";
			}
			else
			{
				// If no fuel account exists, this may return null, and then no fuel is found and
				// the result stays empty.
				var ulkBrennstoff = new UmlagekontenManager(Database).SelectBrennstoffkonto(gebäude.Id);

				var brennstoff = new BrennstoffeManager(Database).SelectWithEinheiten()
					.Find(x => x != null && x.Id == ulkBrennstoff?.BrennstoffId.GetValueOrDefault());
				if (brennstoff != null)
				{
					result = brennstoff.Verbrauchseinheit?.Bezeichnung;
				}
			}
			
			return result;
		}

		/// <summary>
		/// Throws ApplicationException while apartments still belong to the building, unless it is
		/// a template (IstMuster). Otherwise the building is marked Deleted and handed to Update.
		/// If a caller already holds a transaction, commit and rollback stay with that caller;
		/// otherwise this method opens, commits or rolls back its own. Returns 1 on success.
		/// </summary>
		public int DeleteKomplett([NotNull] Gebäude gebäude)
		{
			if (Database == null) throw new NullReferenceException("Database");
			var transactionIsOpen = Database.TransactionIsOpen();
			if (!transactionIsOpen)
			{
				Database.BeginTransaction();
			}
			try
			{
				var wohnungen = new WohnungenManager(Database).SelectByGebäude(gebäude.Id);
				if (!gebäude.IstMuster && wohnungen.Count > 0)
				{
					throw new ApplicationException("Es existieren noch Wohnungen für dieses Gebäude!");
				}
				gebäude.EditState = EditState.Deleted;
				Update(gebäude);
			}
			catch (Exception) 
			{
				if (!transactionIsOpen)
				{
					Database.Rollback();
				}
				// Rethrows so the caller sees the original failure, including when an outer
				// transaction is left to the caller to undo.
				throw;
			}
			
			if (!transactionIsOpen)
			{
				Database.Commit();
			}
			return 1;
		}

		/// <summary>
		/// For a New building, a nonzero result from the base update is stored as its Id, so
		/// callers can use the model right after inserting.
		/// </summary>
		public override int Update(Gebäude model)
		{
			var res = base.Update(model);
			if (res != 0)
			{
				if (model.EditState == EditState.New)
				{
					model.Id = res;
				}
			}

			return res;
		}

		/// <summary>
		/// This column order defines the order of the value arrays in _ItemToValues and
		/// _ValuesToItem, so adding or moving a field means changing all three alike.
		/// </summary>
		protected override List<TabField> _GetFields()
		{
			return new List<TabField>
			{
				new TabField("Id", DbType.Int32, true, true, true),
				new TabField("MwstTypId", DbType.Int32),
				new TabField("UmlagekeyId", DbType.Int32),
				new TabField("Nummer", DbType.String),
				new TabField("Bezeichnung", DbType.String),
				new TabField("Strasse", DbType.String),
				new TabField("Plz", DbType.String),
				new TabField("Ort", DbType.String),
				new TabField("Baujahr", DbType.Int32),
				new TabField("DiffAbrZeiträume", DbType.Boolean),
				new TabField("HeizkostenabrechnungSelber", DbType.Boolean),
				new TabField("WwAufbereitungIstZentral", DbType.Boolean),
				new TabField("WwVerteilungTyp", DbType.Int32),
				new TabField("Heizwert", DbType.Double),
				new TabField("Brauchwassertemperatur", DbType.Double),
				new TabField("Brauchwasser", DbType.Int32),
				new TabField("IstGewerbe", DbType.Boolean),
				new TabField("HeizanlageVerbessert", DbType.Boolean),
				new TabField("EnergetischVerbessert", DbType.Boolean),
				new TabField("FernwärmeAb2023", DbType.Boolean),
				new TabField("Co2AnteilVermieter", DbType.Int32),
				new TabField("Emissionsfaktor", DbType.Double),
				new TabField("Notiz", DbType.String),
				new TabField("IstMuster", DbType.Boolean),
				new TabField("Deaktiviert", DbType.Boolean)
			};
		}

		protected override object[] _ItemToValues([NotNull] Gebäude item)
		{
			return new object[]
			{
				item.Id,
				item.MwstTypId,
				item.UmlagekeyId,
				item.Nummer,
				item.Bezeichnung,
				item.Strasse,
				item.Plz,
				item.Ort,
				item.Baujahr,
				item.DiffAbrZeiträume,
				item.HeizkostenabrechnungSelber,
				item.WwAufbereitungIstZentral,
				item.WwVerteilungTyp,
				item.Heizwert,
				item.Brauchwassertemperatur,
				item.Brauchwasser,
				item.IstGewerbe,
				item.HeizanlageVerbessert,
				item.EnergetischVerbessert,
				item.FernwärmeAb2023,
				item.Co2AnteilVermieter,
				item.Emissionsfaktor,
				item.Notiz,
				item.IstMuster,
				item.Deaktiviert
			};
		}

		protected override Gebäude _ValuesToItem([NotNull] object[] values)
		{
			var item = new Gebäude();

			var i = 0;
			item.Id = DbTools.GetInt(values[i++]);
			item.MwstTypId = DbTools.GetInt(values[i++]);
			item.UmlagekeyId = DbTools.GetInt(values[i++]);
			item.Nummer = DbTools.GetString(values[i++]);
			item.Bezeichnung = DbTools.GetString(values[i++]);
			item.Strasse = DbTools.GetString(values[i++]);
			item.Plz = DbTools.GetString(values[i++]);
			item.Ort = DbTools.GetString(values[i++]);
			// A null Baujahr is read as 1900, while Co2AnteilVermieter below stays nullable.
			item.Baujahr = DbTools.GetIntNullable(values[i++]) ?? 1900;
			item.DiffAbrZeiträume = DbTools.GetBoolean(values[i++]);
			item.HeizkostenabrechnungSelber = DbTools.GetBoolean(values[i++]);
			item.WwAufbereitungIstZentral = DbTools.GetBoolean(values[i++]);
			item.WwVerteilungTyp = (WwVerteilungDb)DbTools.GetInt(values[i++]);
			item.Heizwert = DbTools.GetDouble(values[i++]);
			item.Brauchwassertemperatur = DbTools.GetDouble(values[i++]);
			item.Brauchwasser = DbTools.GetInt(values[i++]);
			item.IstGewerbe = DbTools.GetBoolean(values[i++]);
			item.HeizanlageVerbessert = DbTools.GetBoolean(values[i++]);
			item.EnergetischVerbessert = DbTools.GetBoolean(values[i++]);
			item.FernwärmeAb2023 = DbTools.GetBoolean(values[i++]);
			item.Co2AnteilVermieter = DbTools.GetIntNullable(values[i++]);
			item.Emissionsfaktor = DbTools.GetDouble(values[i++]);
			item.Notiz = DbTools.GetString(values[i++]);
			item.IstMuster = DbTools.GetBoolean(values[i++]);
			// Reads the 25th value, index 24, as the last column.
			item.Deaktiviert = DbTools.GetBoolean(values[i]);

			return item;
		}

		protected override string _GetTabName()
		{
			return "Gebäuden";
		}
	}
}
