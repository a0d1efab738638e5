/*
 * Builds the allocation-account listing with one Master per building. GetData opens a database and
 * hands it to GetData_, which takes either the requested building or all active buildings in
 * sorted order. It loads every allocation key once, then for each building gets its accounts in
 * report order, attaches their two key objects by id, and wraps each account in a Slave. Slave
 * copies percentages and key names only for accounts that do not belong to the heating system.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.Reports.Umlagekonten {
	using Gebäude = Lib.Model.Gebäude;
	using Umlagekonto = Lib.Model.Umlagekonto;

	public class Master {
		public string Bezeichnung { get; set; }
		public List<Slave> Slave { get; set; }
	}

	public class Slave {

		private readonly Umlagekonto _umlagekonto;

		public Slave(Umlagekonto umlagekonto) {
			_umlagekonto = umlagekonto;

			// Accounts that belong to the heating system leave all five values unset, so the three
			// percentages and both key names stay null for those rows.
			if (!umlagekonto.GehörtZuHeizanlage) {
				Prozent1 = umlagekonto.Umlageprozent1;
				Prozent2 = umlagekonto.Umlageprozent2;
				Umlageprozent = umlagekonto.Umlageprozent;
				// A missing key is shown as an empty string instead of null.
				Schlüssel1 = umlagekonto.Umlageschlüssel1 == null ? "" : _umlagekonto.Umlageschlüssel1.Bezeichnung;
				Schlüssel2 = umlagekonto.Umlageschlüssel2 == null ? "" : _umlagekonto.Umlageschlüssel2.Bezeichnung;
			}
		}

		public string Bezeichnung {
			get {
				// Sub-accounts are indented by four spaces so they stand out under their main
				// account.
				if (_umlagekonto.IstUnterkonto) {
					return "    " + _umlagekonto.BezeichnungMitNummer;
				}
				return _umlagekonto.BezeichnungMitNummer;
			}
		}

		public string Standardbuchungstext {
			get {
				return _umlagekonto.Standardbuchungstext;
			}
		}

		public int? Umlageprozent { get; }

		public string Schlüssel1 { get; }

		public string Schlüssel2 { get; }

		public int? Prozent1 { get; }

		public int? Prozent2 { get; }

		public bool Prozent2Exists {
			get {
				// False when the second percentage is zero or less, so a report can hide the
				// second key column.
				return _umlagekonto.Umlageprozent2 > 0;
			}
		}
	}

	public class UmlagekontenTask : BaseAbrechnungTask {

		[NotNull]
		public List<Master> GetData(int? gebäudeId) {
			using (Database db = DatabaseFactory.CreateDatabase())	{
				db.Open();
				return GetData_(db, gebäudeId);
			}
		}

		protected override string GetFileName() {
			return "UmlagekontenTask.bin";
		}

		[NotNull]
		public List<Master> GetData_(Database db, int? gebäudeId) {
			List<Master> data = new List<Master>();

			GebäudenManager gebäudenManager = new GebäudenManager(db);

			List<Gebäude> gebäude;
			if (gebäudeId != null) {
				gebäude = new List<Gebäude>();
				gebäude.Add(gebäudenManager.Select(gebäudeId.Value));
			} else {
				gebäude = gebäudenManager.SelectSortiertAktive();
			}

			// All keys are loaded once and reused for every building, so there is no query per
			// account.
			List<Umlageschlüssel> schlüssels = new UmlageschlüsselManager(db).Select();


			foreach (var geb in gebäude) {
				List<Umlagekonto> umlagekonten = GetUmlagekonten(db, geb.Id);

				List<Slave> slaves = new List<Slave>();
				foreach (var umlagekonto in umlagekonten) {

					// Find returns null when no key has the id; the Slave then shows an empty key
					// name.
					umlagekonto.Umlageschlüssel1 = schlüssels.Find(x => x != null && x.Id == umlagekonto.UmlageschlüsselId1);
					umlagekonto.Umlageschlüssel2 = schlüssels.Find(x => x != null && x.Id == umlagekonto.UmlageschlüsselId2);


					slaves.Add(new Slave(umlagekonto));
				}


				var master = new Master() {
					Bezeichnung = geb.BezeichnungMitNummer,
					Slave = slaves
				};

				data.Add(master);
			}

			return data;
		}

		[NotNull]
		private List<Umlagekonto> GetUmlagekonten(Database db, int gebäudeId) {
			List<Umlagekonto> entities = new UmlagekontenManager(db).SelectByGebäude(gebäudeId);
			// The order comes from the Umlagekonto comparison, and the main and sub lists keep it.
			entities.Sort();

			List<Umlagekonto> hauptumlagekonten = entities.FindAll(x => x != null && !x.IstUnterkonto);

			List<Umlagekonto> unterumlagekonten = entities.FindAll(x => x != null && x.IstUnterkonto);

			Umlagekonto heizanlage = hauptumlagekonten.Find(x => x != null && x.IstHeizanlage);
			// Sub-accounts go right after the heating-system account. For main accounts [A, H, B]
			// with H as the heating system and subs [s1, s2], the result is [A, H, s1, s2, B]. If
			// there is no heating account, Find gives null, IndexOf gives -1, and the subs are
			// inserted at position 0.
			int index = hauptumlagekonten.IndexOf(heizanlage);
			hauptumlagekonten.InsertRange(index +1, unterumlagekonten);

			return hauptumlagekonten;

		}
	}

}
