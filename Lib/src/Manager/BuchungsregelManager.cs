/*
 * Stores booking rules (Buchungsregel) in the Buchungsregeln table, together with their
 * distributions, which BuchungsregelverteilungenManager keeps. UpdateKomplett writes a rule and
 * replaces its stored distributions with the ones on the object, inside a transaction it opens
 * itself only when none is open yet. SelectKomplett loads one rule or all rules and attaches their
 * distributions to Verteilungen.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;

namespace Lib.Manager
{
	public class BuchungsregelManager : BaseManager<Buchungsregel>
	{
		public BuchungsregelManager(Database db)
			: base(db)
		{ }


		public void UpdateKomplett([NotNull] Buchungsregel regel)
		{
			// A closed database throws ApplicationException before any transaction is touched.
			if (!Db.IsOpen())
				throw new ApplicationException("Update aufgerufen aber die Datenbank ist nicht geöffnet!");

			// Captured once, so that Commit and Rollback run only for a transaction begun here; a
			// caller's transaction is left for the caller to finish.
			var workNotOpen = !Db.TransactionIsOpen();

			try
			{
				if (workNotOpen)
					Db.BeginTransaction();

				// An unchanged rule is not written, but its distributions are still replaced
				// below.
				if (regel.EditState != EditState.Unchanged)
					Update(regel);

				var manager = new BuchungsregelverteilungenManager(Db);
				// The stored distributions are marked Deleted and handed to Update first; then
				// every entry of regel.Verteilungen is stamped with the rule's Id, marked New and
				// handed over, so existing entries are written again rather than edited in place.
				var buchungsregelverteilungen = manager.SelectByRegel(regel.Id);
				foreach (var buchungsregelverteilung in buchungsregelverteilungen)
				{
					buchungsregelverteilung.EditState = EditState.Deleted;
				}

				manager.Update(buchungsregelverteilungen);

				foreach (var buchungsregelverteilung in regel.Verteilungen)
				{
					buchungsregelverteilung.BuchungsregelId = regel.Id;
					buchungsregelverteilung.EditState = EditState.New;
				}
				manager.Update(regel.Verteilungen);


				if (workNotOpen)
					Db.Commit();
			}
			catch
			{
				// Only an own transaction is rolled back, a caller's transaction stays open;
				// the exception is passed on to the caller.
				if (workNotOpen && Db.TransactionIsOpen())
					Db.Rollback();
				throw;
			}
		}


		[NotNull]
		public Buchungsregel SelectKomplett(int id)
		{
			var regel = Select(id);
			// A missing Id throws NullReferenceException instead of returning null, in line with
			// the NotNull contract.
			if (regel == null)
				throw new System.NullReferenceException($"Buchungsregel mit Id={id} wurde nicht gefunden!");

			var buchungsregelverteilungen = new BuchungsregelverteilungenManager(Db).SelectByRegel(id);
			regel.Verteilungen = buchungsregelverteilungen;

			return regel;
		}


		[NotNull]
		public List<Buchungsregel> SelectKomplett()
		{
			// Loads all rules and all distributions in two queries and matches them in memory with
			// a group join; a rule without distributions gets an empty list.
			var regeln = Select();
			var verteilungen = new BuchungsregelverteilungenManager(Database).Select();

			foreach (var vertgroup in from reg in regeln
				join vert in verteilungen on reg.Id equals vert.BuchungsregelId into vertGroup
				select new { regel = reg, gruppe = vertGroup })
			{
					vertgroup.regel.Verteilungen = vertgroup.gruppe.ToList();
			}

			return regeln;
		}


		/// <summary>
		/// Field order must match _ItemToValues and _ValuesToItem.
		/// </summary>
		protected override List<TabField> _GetFields()
		{
			return new List<TabField>
			{
				new TabField("Id", DbType.Int32, true, true, true),
				new TabField("GebäudeId", DbType.Int32),
				new TabField("Bezeichnung", DbType.String),
				new TabField("Iban", DbType.String),
				new TabField("IbanRelevanz", DbType.Int32),
				new TabField("Bic", DbType.String),
				new TabField("BicRelevanz", DbType.Int32),
				new TabField("Inhaber", DbType.String),
				new TabField("InhaberRelevanz", DbType.Int32),
				new TabField("Betreff", DbType.String),
				new TabField("BetreffRelevanz", DbType.Int32),
				new TabField("Betrag", DbType.Double),
				new TabField("BetragRelevanz", DbType.Int32),
				new TabField("MitSplit", DbType.Boolean)
			};
		}


		protected override object[] _ItemToValues(Buchungsregel item)
		{
			return new object[]
				{
				    item.Id,
				    item.GebäudeId,
				    item.Bezeichnung,
				    item.Iban,
				    (int)item.IbanRelevanz,
				    item.Bic,
				    (int)item.BicRelevanz,
				    item.Inhaber,
				    (int)item.InhaberRelevanz,
				    item.Betreff,
				    (int)item.BetreffRelevanz,
				    item.Betrag,
				    (int)item.BetragRelevanz,
				    item.MitSplit
				};
		}


		protected override Buchungsregel _ValuesToItem(object[] values)
		{
			var result = new Buchungsregel();

			var i = 0;
			result.Id = DbTools.GetInt(values[i++]);
			result.GebäudeId = DbTools.GetInt(values[i++]);
			result.Bezeichnung = DbTools.GetString(values[i++]);
			result.Iban = DbTools.GetString(values[i++]);
			// A NULL relevance column becomes enum value 0 through GetValueOrDefault.
			result.IbanRelevanz = (BuchungsvorschriftRelevanz)DbTools.GetIntNullable(values[i++]).GetValueOrDefault();
			result.Bic = DbTools.GetString(values[i++]);
			result.BicRelevanz = (BuchungsvorschriftRelevanz)DbTools.GetIntNullable(values[i++]).GetValueOrDefault();
			result.Inhaber = DbTools.GetString(values[i++]);
			result.InhaberRelevanz = (BuchungsvorschriftRelevanz)DbTools.GetIntNullable(values[i++]).GetValueOrDefault();
			result.Betreff = DbTools.GetString(values[i++]);
			result.BetreffRelevanz = (BuchungsvorschriftRelevanz)DbTools.GetIntNullable(values[i++]).GetValueOrDefault();
			result.Betrag = DbTools.GetDoubleNullable(values[i++]);
			result.BetragRelevanz = (BuchungsvorschriftRelevanz)DbTools.GetIntNullable(values[i++]).GetValueOrDefault();
			result.MitSplit = DbTools.GetBoolean(values[i]);
			return result;
		}

		protected override string _GetTabName()
		{
			return "Buchungsregeln";
		}
	}
}
