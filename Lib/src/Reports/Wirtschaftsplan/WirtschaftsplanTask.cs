/*
 * Builds the economic-plan report with one Master per building. GetDetails loads the allocation
 * accounts for one building or for all, can drop those flagged WpLeer, and completes them with
 * their keys. GetData_ then splits these accounts by building, leaves out heating-system accounts,
 * wraps each account and the system data, and sets a period one year after the building's utility
 * billing period. Buildings without accounts are skipped, and the result is sorted by building
 * number.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.Wirtschaftsplan {
	using Gebäude = Lib.Model.Gebäude;

	public class Master {
		public string AppName { get; set; }
		public GebäudeBase Gebäude { get; set; }
		public Systemdata System { get; set; }

		public List<Umlagekonto> Slave { get; set; }

		public Periode Periode { get; set; }
	}

	public class WirtschaftsplanTask : BaseAbrechnungTask {

		[NotNull]
		public List<Master> GetData([NotNull] DruckOptionen druckOptionen, bool nullwerteAusblenden) {
			using (Database db = DatabaseFactory.CreateDatabase())	{
				db.Open();
				return GetData_(db, druckOptionen, nullwerteAusblenden);
			}
		}


		protected override string GetFileName() {
			return "WirtschaftsplanTask.bin";
		}


		[NotNull]
		public List<Master> GetData_(Database db, [NotNull] DruckOptionen druckOptionen, bool nullwerteAusblenden) {
			GebäudenManager gebäudenManager = new GebäudenManager(db);

			List<Gebäude> gebäude;
			if (druckOptionen.GebäudeId != null) {
				gebäude = new List<Gebäude>();
				gebäude.Add(gebäudenManager.Select(druckOptionen.GebäudeId.Value));
			} else {
				gebäude = gebäudenManager.SelectSortiertAktive();
			}

			Lib.Model.Systemdata systemdata = new SystemdataManager(db).SelectById();

			// The accounts are loaded once for every selected building and split per building in
			// the loop below.
			List<Lib.Model.Umlagekonto> umlagekonten = GetDetails(db, druckOptionen.GebäudeId, nullwerteAusblenden);
			List<Master> data = new List<Master>();
			foreach (var geb in gebäude) {
				var slaves = umlagekonten
					.Where(x => x != null && x.GebäudeId == geb.Id && !x.GehörtZuHeizanlage)
					.OrderBy(x => x.IstWwOderHk)
					.ThenBy(x => x.Nummer)
					.ToList();

				// A building with no remaining accounts gets no Master at all.
				if (slaves.Count > 0) {
					var master = new Master() {
						AppName = druckOptionen.AppName,
						System = new Systemdata(systemdata),
						Gebäude = new GebäudeBase(geb),
						Periode = new Periode(geb.AbrechnungsperiodeNebenkosten.Von.AddYears(1), geb.AbrechnungsperiodeNebenkosten.Bis.AddYears(1)),
						Slave = slaves.Select(umlagekonto => new Umlagekonto(umlagekonto)).ToList()
					};
					data.Add(master);
				}

			}

			// Sorts by building number, with the null-conditional guarding against a missing
			// Gebäude.
			return data.OrderBy(x => x.Gebäude?.Nummer).ToList();
		}


		[NotNull]
		private List<Lib.Model.Umlagekonto> GetDetails(Database db, int? gebäudeId, bool nullwerteAusblenden) {
			UmlagekontenManager manager = new UmlagekontenManager(db);
			List<Lib.Model.Umlagekonto> kosten = gebäudeId == null ? manager.Select() : manager.SelectByGebäude(gebäudeId.Value);
			if (nullwerteAusblenden) {
				// With hiding enabled, only accounts not flagged WpLeer remain.
				kosten = kosten.FindAll(x => x != null && !x.WpLeer);
			}

			List<Umlageschlüssel> schlüssel = new UmlageschlüsselManager(db).Select();
			// Completes the accounts with their keys, passing an empty VAT list and today as the
			// reference date.
			UmlagekontenManager.KomplettiereMitSchluesselnUndMwst(kosten, schlüssel, new List<Mwst>(), DateTime.Today);

			return kosten;
		}
	}
}
