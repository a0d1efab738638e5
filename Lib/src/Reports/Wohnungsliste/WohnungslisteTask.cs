/*
 * Builds apartment-list and apartment-card data from apartments, current tenants, current owners,
 * bank accounts and amounts. GetData and GetKarteiData each open a database and take the same
 * path. GetWohnungen selects apartments by explicit id list, by building or all. With an id list,
 * the building is taken from the first apartment, and buildings are either that one or all active
 * ones. GetSlaves builds one row per apartment with its current tenant and owner, their bank
 * accounts and the newest valid amount per income type. GetData_ groups the rows into one Master
 * per building, while GetKarteiData_ puts all rows into a single Master and labels each row with
 * its building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.Wohnungsliste {
	using Bankkonto = Lib.Model.Bankkonto;
	using Gebäude = Lib.Model.Gebäude;

	public class WohnungslisteTask : BaseAbrechnungTask {

		public List<Master> GetData(DruckOptionen druckOptionen) {
			using (Database db = DatabaseFactory.CreateDatabase())	{
				db.Open();
				return GetData_(db, druckOptionen);
			}
		}

		protected override string GetFileName() {
			return "WohnungslisteTask.bin";
		}

		public List<Master> GetData_(Database db, DruckOptionen druckOptionen) {
			var data = new List<Master>();

			int? gebäudeId = druckOptionen.GebäudeId;

			GebäudenManager gebäudenManager = new GebäudenManager(db);

			List<Lib.Model.Wohnung> wohnungen = GetWohnungen(db, druckOptionen);
			// An explicit id list overrides the option's building with the first apartment's
			// building. The rows are then filtered to that one building, so apartments of other
			// buildings in the list end up in no Master.
			if (druckOptionen.WohnungIdList != null && wohnungen.Count > 0) {
				gebäudeId = wohnungen[0].GebäudeId;
			}

			List<Gebäude> gebäude;
			if (gebäudeId != null) {
				gebäude = new List<Gebäude>();
				gebäude.Add(gebäudenManager.Select(gebäudeId.Value));
			} else {
				gebäude = gebäudenManager.SelectSortiertAktive();
			}

			List<Slave> slaves = GetSlaves(db, gebäudeId, wohnungen);

			foreach (var geb in gebäude) {
				// Every selected building gets a Master, even when it has no matching rows, in
				// which case its list is empty.
				List<Slave> subSlaves = slaves.FindAll(x => x?.Wohnung != null &&  x.Wohnung.GebäudeId == geb.Id);
				Master master = new Master() {
					AppName = druckOptionen.AppName,
					Gebäude = new GebäudeBase(geb),
					Slave = subSlaves
				};
				data.Add(master);
			}

			return data;
		}

		private List<Lib.Model.Wohnung> GetWohnungen(Database db, DruckOptionen optionen) {
			WohnungenManager manager = new WohnungenManager(db);
			List<Lib.Model.Wohnung> wohnungen;
			// Precedence is id list first, then building id, then all apartments.
			if (optionen.WohnungIdList != null) {
				wohnungen = manager.SelectByIdList(optionen.WohnungIdList, true);
			} else if (optionen.GebäudeId != null) {
				wohnungen = manager.SelectByGebäude(optionen.GebäudeId.Value, true);
			} else {
				wohnungen = manager.SelectMitWohnungszahlen();
			}

			// The row order follows the Wohnung comparison, and the FindAll calls later keep it.
			wohnungen.Sort();
			return wohnungen;
		}

		public List<Master> GetKarteiData(DruckOptionen druckOptionen) {
			using (Database db = DatabaseFactory.CreateDatabase())	{
				db.Open();
				return GetKarteiData_(db, druckOptionen);
			}
		}

		private List<Master> GetKarteiData_(Database db, DruckOptionen druckOptionen) {
			var data = new List<Master>();

			int? gebäudeId = druckOptionen.GebäudeId;

			GebäudenManager gebäudenManager = new GebäudenManager(db);

			List<Lib.Model.Wohnung> wohnungen = GetWohnungen(db, druckOptionen);
			if (druckOptionen.WohnungIdList != null && wohnungen.Count > 0) {
				gebäudeId = wohnungen[0].GebäudeId;
			}

			List<Gebäude> gebäude;
			if (gebäudeId != null) {
				gebäude = new List<Gebäude>();
				gebäude.Add(gebäudenManager.Select(gebäudeId.Value));
			} else {
				gebäude = gebäudenManager.SelectSortiertAktive();
			}

			List<Slave> slaves = new List<Slave>();
			List<Slave> allSlaves = GetSlaves(db, gebäudeId, wohnungen);
			foreach (var geb in gebäude) {
				List<Slave> subSlaves = allSlaves.FindAll(x => x?.Wohnung != null && x.Wohnung.GebäudeId == geb.Id);
				foreach (var slave in subSlaves) {
					// Changes the shared row objects in place, so each row carries its building
					// label for the card layout.
					slave.GebäudeBezeichnung = geb.BezeichnungMitNummer;
				}
				slaves.AddRange(subSlaves);
			}

			// The single card Master leaves AppName and Gebäude unset.
			var master = new Master() { Slave = slaves };

			data.Add(master);

			return data;
		}


		private List<Slave> GetSlaves(Database db, int? gebäudeId, List<Lib.Model.Wohnung> wohnungen) {
			List<Bankkonto> konten = new BankkontenManager(db).Select();

			EigentümerManager eigentümerManager = new EigentümerManager(db);
			List<Eigentümer> eigentümerList = gebäudeId == null ? eigentümerManager.Select() : eigentümerManager.SelectByGebäude(gebäudeId.Value);
			// Keeps only records whose Von to Bis range includes today, with both ends inclusive.
			eigentümerList = eigentümerList.FindAll(x => x != null && x.Von <= DateTime.Today && x.Bis >= DateTime.Today);
			eigentümerManager.KomplettiereAdressen(eigentümerList);

			MieterManager mieterManager = new MieterManager(db);
			List<Mieter> mieterList = gebäudeId == null ? mieterManager.Select() : mieterManager.SelectByGebäude(gebäudeId.Value);
			mieterList = mieterList.FindAll(x => x != null && x.Von <= DateTime.Today && x.Bis >= DateTime.Today);
			mieterManager.KomplettiereAdressen(mieterList);

			// Keeps amounts already valid today and sorts them newest first, so each Find below
			// returns the latest valid amount. For example, with a Miete entry valid from an
			// earlier date and one from a later date, both already passed, the later one wins.
			List<Wohnungskosten> kosten = new WohnungskostenManager(db).Select().FindAll(x => x != null && x.GültigAb <= DateTime.Today).OrderByDescending(x => x.GültigAb).ToList();

			List<Etage> etagen = new EtagenManager(db).Select();

			List<Objekttyp> objekttypen = new ObjekttypManager(db).Select();

			List<Zahlungsart> zahlungsarten = new ZahlungsartenManager(db).Select();


			List<Slave> slaves = new List<Slave>();

			foreach (var wohnung in wohnungen.Where(x => x != null)) {

				// Missing lookups are replaced by empty default objects, so reading Bezeichnung or
				// Betrag below never dereferences null. Values that are absent then come out as
				// the type's defaults.
				Etage etage = etagen.Find(x => x != null && x.Id == wohnung.EtageId) ?? new Etage();

				Objekttyp objekttyp = objekttypen.Find(x => x != null && x.Id == wohnung.ObjekttypId) ?? new Objekttyp();

				// If several current tenants point at one apartment, the first in the list is
				// used; owners are handled the same way.
				Mieter mieter = mieterList.Find(x => x != null && x.WohnungId == wohnung.Id) ?? new Mieter();

				Eigentümer eigentümer = eigentümerList.Find(x => x != null && x.WohnungId == wohnung.Id) ?? new Eigentümer();

				string zahlungsart = ZahlungsartenManager.GetZahlungsart(zahlungsarten, eigentümer.ZahlungsartId);

				// The account is looked up only when an id is set, and with no match the value
				// stays null.
				Bankkonto mieterBankkonto = mieter.BankkontoId == null ? null : konten.Find(x => x?.Id == mieter.BankkontoId);
				Bankkonto eigentümerBankkonto = eigentümer.BankkontoId == null ? null : konten.Find(x => x?.Id == eigentümer.BankkontoId);

				// Each of the six income types is matched separately by apartment and type, and a
				// missing type falls back to an empty Wohnungskosten.
				Wohnungskosten miete = kosten.Find(x => x != null && x.WohnungId == wohnung.Id && x.Typ == EinnahmeArt.Miete) ?? new Wohnungskosten();
				Wohnungskosten nebenkosten = kosten.Find(x => x != null && x.WohnungId == wohnung.Id && x.Typ == EinnahmeArt.Nebenkosten) ?? new Wohnungskosten();
				Wohnungskosten heizkosten = kosten.Find(x => x != null && x.WohnungId == wohnung.Id && x.Typ == EinnahmeArt.Heizkosten) ?? new Wohnungskosten();
				Wohnungskosten garage = kosten.Find(x => x != null && x.WohnungId == wohnung.Id && x.Typ == EinnahmeArt.Garage) ?? new Wohnungskosten();
				Wohnungskosten hausgeld = kosten.Find(x => x != null && x.WohnungId == wohnung.Id && x.Typ == EinnahmeArt.Hausgeld) ?? new Wohnungskosten();
				Wohnungskosten rücklage = kosten.Find(x => x != null && x.WohnungId == wohnung.Id && x.Typ == EinnahmeArt.Rücklage) ?? new Wohnungskosten();

				Slave slave = new Slave() {
					Wohnung = new Wohnung(wohnung, null) { Etage = etage.Bezeichnung, Objekttyp = objekttyp.Bezeichnung },
					Mieter = new MieterRepBank(mieter, ZahlungsartenManager.GetZahlungsart(zahlungsarten, mieter.ZahlungsartId), mieterBankkonto),
					Eigentümer = new EigentümerRepBank(eigentümer, eigentümerBankkonto, zahlungsart),
					MieteBetrag = miete.Betrag,
					NkBetrag = nebenkosten.Betrag,
					HkBetrag = heizkosten.Betrag,
					GarageBetrag = garage.Betrag,
					Hausgeld = hausgeld.Betrag,
					Rücklage = rücklage.Betrag
				};


				slaves.Add(slave);
			}

			return slaves;
		}
	}

}
