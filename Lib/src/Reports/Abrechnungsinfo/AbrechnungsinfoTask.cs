/*
 * Builds the data for the Abrechnungsinformation report. GetData opens a database and runs a
 * BwAbrechnung for the chosen period. From it, GetData_ derives building totals, an energy mix and
 * current and previous-period consumption for each user, and the list is saved so GetTestData can
 * read it back. The constructor subscribes to static manager Inserted events and Dispose removes
 * them. These events collect periods and infos created while a FrageMessage handler runs, which
 * GetVorperiode and GetAbrechnungsinfo then search. GetData_ sets _abrechnung, _periode and
 * _vorperiode, and the helper methods read them, so GetAbrechnung must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung;
using Lib.DB;
using Lib.Events;
using Lib.Manager;

namespace Lib.Reports.Abrechnungsinfo
{
	public class AbrechnungsinfoTask : BaseAbrechnungTask, IDisposable
	{
		private Periode _periode;
		private Periode _vorperiode;
		private bool _vorperiodeNotwendig;
		private BwAbrechnung _abrechnung;
		/// <summary>
		/// Filled only by the Inserted handlers and searched right after FrageMessage is raised, to
		/// pick up a period the handler created.
		/// </summary>
		private readonly List<Lib.Model.Abrechnungsperiode> _abrechnungsperioden;
		private readonly List<Lib.Model.Abrechnungsinfo> _abrechnungsinfos;

		/// <summary>
		/// Raised when a previous period or an info record is missing. The handler may create the
		/// record, set Cancel, or set DruckenOhnePeriode.
		/// </summary>
		public static event EventHandler<AbrechnungsinfoEventArgs> FrageMessage;

		public AbrechnungsinfoTask()
		{
			_abrechnungsperioden = new List<Lib.Model.Abrechnungsperiode>();
			_abrechnungsinfos = new List<Lib.Model.Abrechnungsinfo>();
			// Static events hold a reference to this instance until Dispose unsubscribes.
			AddEvents();
		}

		private void AddEvents()
		{
			BaseManager<Lib.Model.Abrechnungsperiode>.Inserted += AbrechnungsperiodenManager_Inserted;
			BaseManager<Lib.Model.Abrechnungsinfo>.Inserted += AbrechnungsinfosManager_Inserted;
		}

		private void RemoveEvents()
		{
			BaseManager<Lib.Model.Abrechnungsperiode>.Inserted -= AbrechnungsperiodenManager_Inserted;
			BaseManager<Lib.Model.Abrechnungsinfo>.Inserted -= AbrechnungsinfosManager_Inserted;
		}

		private void AbrechnungsperiodenManager_Inserted(object sender, EventArgs e)
		{
			Logger.Log("AbrechnungsinfoTask.AbrechnungsperiodenManager_Inserted()");
			// The sender is the inserted entity itself. Senders of any other type are ignored.
			Lib.Model.Abrechnungsperiode periode = sender as Lib.Model.Abrechnungsperiode;
			if (periode != null)
			{
				_abrechnungsperioden.Add(periode);
			}
		}

		private void AbrechnungsinfosManager_Inserted(object sender, EventArgs e)
		{
			Logger.Log("AbrechnungsinfoTask.AbrechnungsinfosManager_Inserted()");
			Lib.Model.Abrechnungsinfo info = sender as Lib.Model.Abrechnungsinfo;
			if (info != null)
			{
				_abrechnungsinfos.Add(info);
			}
		}

		protected override string GetFileName()
		{
			return "Abrechnungsinformation.bin";
		}

		public List<Master> GetTestData()
		{
			// A null result, or one that is not a List<Master>, means nothing has been saved yet
			// under GetFileName.
			List<Master> data = ReadData() as List<Master>;
			if (data == null)
			{
				throw new ApplicationException("Bitte erst einmal den Report 'Abrechnungsinformation' ausführen!");
			}
			return data;
		}

		public List<Master> GetData(DruckOptionen druckOptionen)
		{
			List<Master> data;
			using (Database db = DatabaseFactory.CreateDatabase())
			{
				db.Open();
				data = GetData_(db, druckOptionen);
				// Saving before returning is what lets GetTestData reuse the last result.
				SaveData(data);
			}
			return data;
		}

		private List<Master> GetData_(Database db, DruckOptionen druckOptionen)
		{
			Logger.Log("AbrechnungsinfoTask.GetData_(" + druckOptionen.Abrechnungsperiode.Bezeichnung + ")");
			Logger.IndentLevel++;

			Lib.Model.Abrechnungsperiode abrPeriode = druckOptionen.Abrechnungsperiode;
			// The flag is inverted because the parameter means a service-charge period, not a
			// heating-cost period.
			Abrechnungsoptionen optionen = GetAbrechnungsoptionen(druckOptionen.GebäudeId.GetValueOrDefault(), !druckOptionen.IstHkPeriode, abrPeriode);
			// Must come before GetRelevanteNutzer and GetGebäudedata, which read _abrechnung.
			_abrechnung = GetAbrechnung(db, optionen);
			_periode = optionen.Abrechnungsperiode.Periode;

			List<Lib.Model.IPerson> nutzer = GetRelevanteNutzer(druckOptionen);
			if (nutzer.Count == 0)
			{
				throw new ApplicationException("Es gibt keine relevante Nutzer!");
			}

			Lib.Model.Abrechnungsperiode vorAbrPeriode = null;
			Abrechnungsoptionen vorOptionen = null;
			// Previous-period data is needed only if some user started before the current period.
			_vorperiodeNotwendig = nutzer.Exists(x => x.Von < abrPeriode.Von);
			if (_vorperiodeNotwendig)
			{
				vorAbrPeriode = GetVorperiode(db, abrPeriode);
				if (vorAbrPeriode == null)
				{
					// No previous period was found and the handler allowed printing without one,
					// so no previous data is loaded.
					_vorperiodeNotwendig = false;
				}
				else
				{
					vorOptionen = GetAbrechnungsoptionen(druckOptionen.GebäudeId.GetValueOrDefault(), !druckOptionen.IstHkPeriode, vorAbrPeriode);
					_vorperiode = vorOptionen.Abrechnungsperiode.Periode;
				}
			}
			// Fallback shifts the current period back one year, so the previous-period rows still
			// get a label.
			if (_vorperiode == null)
			{
				_vorperiode = new Periode(_periode.Von.AddYears(-1), _periode.Bis.AddYears(-1));
			}

			Lib.Model.Abrechnungsinfo abrechnungsinfo = GetAbrechnungsinfo(db, druckOptionen.GebäudeId, abrPeriode);
			Lib.Model.Abrechnungsinfo vorAbrechnungsinfo = null;
			if (_vorperiodeNotwendig)
			{
				vorAbrechnungsinfo = GetAbrechnungsinfo(db, druckOptionen.GebäudeId, vorAbrPeriode);
			}

			Lib.Parameters.InfoabrechnungDaten infoDaten = _abrechnung.GetInfoabrechnungDaten();
			Gebäudedata gebäudedata = GetGebäudedata(_abrechnung, infoDaten);
			// Needs the info record found above, because its Id selects the energy carriers.
			List<Lib.Model.Energieträger> energieträger = new EnergieträgerManager(db).SelectByAbrechnungsinfo(abrechnungsinfo.Id);
			List<Lib.Model.Brennstoff> brennstoffe = _abrechnung.Brennstoffe;

			List<Energie> energiemix = new List<Energie>();
			// Building line: CO2 is the emission factor times kWh, for example 0.2 × 50000 kWh =
			// 10000.
			energiemix.Add(new Energie
			{
				LineType = 1,
				Art = gebäudedata.Brennstoff,
				Menge = gebäudedata.KwhMenge,
				Primärfaktor = abrechnungsinfo.Primärenergiefaktor,
				Co2Faktor = _abrechnung.Gebäude.Emissionsfaktor,
				Co2Emission = _abrechnung.Gebäude.Emissionsfaktor * gebäudedata.KwhMenge
			});

			// The first carrier gets LineNr 1 and all later ones get 2.
			for (int index = 0; index < energieträger.Count; index++)
			{
				Lib.Model.Energieträger träger = energieträger[index];
				// Each carrier's BrennstoffId must match a fuel from the Abrechnung.
				Lib.Model.Brennstoff brennstoff = brennstoffe.Find(x => x.Id == träger.BrennstoffId);
				energiemix.Add(new Energie
				{
					LineType = 2,
					LineNr = index == 0 ? 1 : 2,
					Anteil = träger.Anteil,
					Brennstoff = brennstoff.Bezeichnung
				});
			}

			// Only users whose end date is on or after the period start are handed to the helper.
			List<Lib.Model.IPerson> aktuelleNutzer = nutzer.FindAll(x => x.Bis >= abrPeriode.Von);
			VorpieriodeHelper vorperiodeHelper = null;
			if (_vorperiodeNotwendig)
			{
				// The helper loads or computes previous-period consumption for all these users in
				// its constructor.
				vorperiodeHelper = new VorpieriodeHelper(db, aktuelleNutzer, vorOptionen, abrPeriode.Periode);
			}

			List<Master> result = new List<Master>();
			foreach (Lib.Model.IPerson person in nutzer)
			{
				// FindAll makes a new list per user, so the added share line is not shared, while
				// the building and fuel Energie objects are shared.
				List<Energie> personEnergiemix = energiemix.FindAll(x => x != null);
				// Consumption is allocated only for the part of the period the user actually held
				// the flat.
				Periode gemeinsamePeriode = abrPeriode.Periode.GetGemeinsamesTeil(person.Periode);
				Lib.Parameters.KostenUmlageschlüssel wwAnteile = _abrechnung.KostenVerteiler.GetAnteile(person.WohnungId, gemeinsamePeriode, infoDaten.WwUmlageschlüsselId, infoDaten.WwVerteilungstyp, infoDaten.WarmwasserKwh);
				Lib.Parameters.KostenUmlageschlüssel hkAnteile = _abrechnung.KostenVerteiler.GetAnteile(person.WohnungId, gemeinsamePeriode, infoDaten.HkUmlageschlüsselId, infoDaten.HkVerteilungstyp, infoDaten.HeizungKwh);
				double verbrauchHeizung = hkAnteile.BetragVerteilt;
				double verbrauchWarmwasser = wwAnteile.BetragVerteilt;
				// Share of the building's total kWh. For example, (1000 + 3000) / 40000 = 0.1
				// becomes 10 and 10 % of the building's CO2.
				double anteil = (wwAnteile.BetragVerteilt + hkAnteile.BetragVerteilt) / infoDaten.GesamtKwh;

				personEnergiemix.Add(new Energie
				{
					LineType = 3,
					Anteil = anteil * 100d,
					Co2Emission = gebäudedata.Co2Menge * anteil
				});

				Lib.Model.Wohnung wohnung = _abrechnung.Wohnungen.Find(x => x.Id == person.WohnungId);
				Lib.Model.Periodeverbrauch vorperiodeverbrauch = null;
				// This is reassigned per person and overwrites the run-wide value. If no helper
				// exists, the ?. leaves vorperiodeverbrauch null.
				_vorperiodeNotwendig = person.Von < abrPeriode.Von;
				if (_vorperiodeNotwendig)
				{
					vorperiodeverbrauch = vorperiodeHelper?.GetPeriodekosten(person);
				}

				// Compares per-area consumption with the building reference values, using the
				// flat's area in the current period.
				List<Verbrauch> verbräuche4 = new List<Verbrauch>
				{
					new Verbrauch
					{
						Type = "Heizung",
						Periode = _periode,
						IhrVerbrauch = verbrauchHeizung,
						Fläche = wohnung.GetFläche(abrPeriode.Periode),
						Referenzverbrauch = gebäudedata.Heizung.Referenzverbrauch
					},
					new Verbrauch
					{
						Type = "Warmwasser",
						Periode = _periode,
						IhrVerbrauch = verbrauchWarmwasser,
						Fläche = wohnung.GetFläche(abrPeriode.Periode),
						Referenzverbrauch = gebäudedata.Warmwasser.Referenzverbrauch
					}
				};

				// Current row first, then previous; the previous rows carry an empty Type.
				List<Verbrauch> verbräuche5 = new List<Verbrauch>
				{
					new Verbrauch
					{
						Type = "Heizung",
						Periode = _periode,
						IhrVerbrauch = verbrauchHeizung,
						Klimafaktor = abrechnungsinfo.Klimafaktor
					},
					new Verbrauch
					{
						Type = "",
						Periode = _vorperiode,
						IhrVerbrauch = vorperiodeverbrauch?.VerbrauchHeizung,
						Klimafaktor = vorAbrechnungsinfo?.Klimafaktor
					},
					new Verbrauch
					{
						Type = "Warmwasser",
						Periode = _periode,
						IhrVerbrauch = verbrauchWarmwasser,
						Klimafaktor = abrechnungsinfo.Klimafaktor
					},
					new Verbrauch
					{
						Type = "",
						Periode = _vorperiode,
						IhrVerbrauch = vorperiodeverbrauch?.VerbrauchWarmwasser,
						Klimafaktor = vorAbrechnungsinfo?.Klimafaktor
					}
				};

				// Previous row first, then current, and every row is typed.
				List<Verbrauch> verbräuche6 = new List<Verbrauch>
				{
					new Verbrauch
					{
						Type = "Heizung",
						Periode = _vorperiode,
						IhrVerbrauch = vorperiodeverbrauch?.VerbrauchHeizung,
						Klimafaktor = vorAbrechnungsinfo?.Klimafaktor
					},
					new Verbrauch
					{
						Type = "Heizung",
						Periode = _periode,
						IhrVerbrauch = verbrauchHeizung,
						Klimafaktor = abrechnungsinfo.Klimafaktor
					},
					new Verbrauch
					{
						Type = "Warmwasser",
						Periode = _vorperiode,
						IhrVerbrauch = vorperiodeverbrauch?.VerbrauchWarmwasser,
						Klimafaktor = vorAbrechnungsinfo?.Klimafaktor
					},
					new Verbrauch
					{
						Type = "Warmwasser",
						Periode = _periode,
						IhrVerbrauch = verbrauchWarmwasser,
						Klimafaktor = abrechnungsinfo.Klimafaktor
					}
				};

				Master master = new Master();
				// Total area of all flats, the same sum that gebäudedata.Fläche holds.
				double gesamtFläche = _abrechnung.Wohnungen.Sum(x => x.GetFläche(_periode));
				master.Gebäude = new Gebäude(_abrechnung.Gebäude, gesamtFläche);
				master.Wohnung = new Wohnung(wohnung, _periode);
				master.Adresse = new Adresse(person.Adresse);
				master.Periode = _abrechnung.Periode;
				master.Vorperiode = _vorperiode;
				// Every Master shares this single Gebäudedata instance.
				master.Data = gebäudedata;
				master.Energiemix = personEnergiemix;
				master.Verbräuche4 = verbräuche4;
				master.Verbräuche5 = verbräuche5;
				master.Verbräuche6 = verbräuche6;
				result.Add(master);
			}

			// Uses Master.CompareTo, which orders by Wohnung.Original.
			result.Sort();
			Logger.IndentLevel--;
			Logger.Log("AbrechnungsinfoTask.GetData_() finisch");
			return result;
		}

		private Lib.Model.Abrechnungsinfo GetAbrechnungsinfo(Database db, int? gebäudeId, Lib.Model.Abrechnungsperiode abrPeriode)
		{
			// If no record is stored, the user is asked through FrageMessage, then records
			// inserted meanwhile are searched. It throws when none is found.
			Lib.Model.Abrechnungsinfo info = new AbrechnungsinfosManager(db).SelectByAbrechnungsperiode(abrPeriode.Id);
			if (info == null)
			{
				KeineAbrechnungsinfos(gebäudeId.GetValueOrDefault(), abrPeriode);
				info = _abrechnungsinfos.Find(x => x.AbrechnungsperiodeId == abrPeriode.Id);
				if (info == null)
				{
					throw new ApplicationException("");
				}
			}
			return info;
		}

		private BwAbrechnung GetAbrechnung(Database db, Abrechnungsoptionen optionen)
		{
			BwAbrechnung abrechnung = new BwAbrechnung(db, optionen, Lib.Enums.ReportType.Abrechnungsinformation);
			// A false result from DoWork aborts the whole report.
			if (!abrechnung.DoWork())
			{
				throw new ApplicationException("");
			}
			return abrechnung;
		}

		private Gebäudedata GetGebäudedata(BwAbrechnung abr, Lib.Parameters.InfoabrechnungDaten data)
		{
			// KwhMenge below reads the fuel helper's data, so it must exist.
			if (_abrechnung.BrennstoffHelper == null)
			{
				throw new NullReferenceException("Abrechnung-BrennstoffHelper ist null");
			}

			Gebäudedata gebäudedata = new Gebäudedata
			{
				Fläche = _abrechnung.Wohnungen.Sum(x => x.GetFläche(_periode)),
				Brennstoff = data.Brennstoff.Bezeichnung,
				IstFernwärme = data.Brennstoff.Id == Lib.Constants.BrennstoffeIds.Ferwärme,
				KwhMenge = _abrechnung.BrennstoffHelper.Data.VerbrauchMenge * _abrechnung.Gebäude.Heizwert
			};
			gebäudedata.Co2Menge = gebäudedata.KwhMenge * abr.Gebäude.Emissionsfaktor;
			gebäudedata.MesseinheitCo2 = "kg";
			gebäudedata.Heizung.KwhMenge = data.HeizungKwh;
			gebäudedata.Warmwasser.KwhMenge = data.WarmwasserKwh;
			// kWh per m² of the total area, for example 30000 / 1500 = 20. A zero area gives
			// infinity or NaN under double arithmetic.
			gebäudedata.Heizung.Referenzverbrauch = gebäudedata.Heizung.KwhMenge / gebäudedata.Fläche;
			gebäudedata.Warmwasser.Referenzverbrauch = gebäudedata.Warmwasser.KwhMenge / gebäudedata.Fläche;
			return gebäudedata;
		}

		private List<Lib.Model.IPerson> GetRelevanteNutzer(DruckOptionen opt)
		{
			// Tenants or owners, depending on the target group. Only those in a selected flat and
			// with an address are kept.
			List<Lib.Model.IPerson> personen = opt.IstZielgruppeMieter
				? _abrechnung.Mieters.ConvertAll<Lib.Model.IPerson>(x => x)
				: _abrechnung.Eigentümers.ConvertAll<Lib.Model.IPerson>(x => x);
			return personen.FindAll(x => opt.WohnungIdList.Contains(x.WohnungId) && x.Adresse != null);
		}

		private void KeineAbrechnungsinfos(int gebäudeId, Lib.Model.Abrechnungsperiode abrechnungsperiode)
		{
			Logger.Log("AbrechnungsinfoTask.KeineAbrechnungsinfos(" + abrechnungsperiode.Bezeichnung + ")");
			Logger.IndentLevel++;
			// With no subscriber nothing is asked and the caller's lookup decides. If a handler
			// sets Cancel, the report is aborted.
			if (FrageMessage != null)
			{
				AbrechnungsinfoEventArgs args = new AbrechnungsinfoEventArgs(Lib.Enums.FrageTyp.KeineAbrechnungsinfo)
				{
					GebäudeId = gebäudeId,
					Abrechnungsperiode = abrechnungsperiode
				};
				FrageMessage(this, args);
				if (args.Cancel)
				{
					throw new ApplicationException("");
				}
			}
			Logger.IndentLevel--;
			Logger.Log("AbrechnungsinfoTask.KeineAbrechnungsinfos-finisch");
		}

		private Lib.Model.Abrechnungsperiode GetVorperiode(Database db, Lib.Model.Abrechnungsperiode per)
		{
			Logger.Log("AbrechnungsinfoTask.GetVorperiode(" + per.Bezeichnung + ")");
			Logger.IndentLevel++;
			// The previous period is the one of the same kind, heating or not, that ends the day
			// before the current one starts.
			DateTime bis = per.Von.AddDays(-1d);
			Lib.Model.Abrechnungsperiode vorperiode = new AbrechnungsperiodenManager(db)
				.SelectByGebäude(per.GebäudeId, false)
				.Find(x => x.IstHeizung == per.IstHeizung && x.Bis == bis);
			if (vorperiode == null && FrageMessage != null)
			{
				AbrechnungsinfoEventArgs args = new AbrechnungsinfoEventArgs(Lib.Enums.FrageTyp.KeineAbrechnungsperiode)
				{
					GebäudeId = per.GebäudeId,
					Datum = per.Von
				};
				FrageMessage(this, args);
				// Looks among periods inserted by the handler. A null result with
				// DruckenOhnePeriode set is returned, and the caller drops the previous-period
				// data.
				vorperiode = _abrechnungsperioden.Find(x => x.IstHeizung == per.IstHeizung && x.Bis == bis);
				if (vorperiode == null && !args.DruckenOhnePeriode)
				{
					throw new ApplicationException("");
				}
			}
			Logger.IndentLevel--;
			Logger.Log("AbrechnungsinfoTask.GetVorperiode()-finisch");
			return vorperiode;
		}

		private Abrechnungsoptionen GetAbrechnungsoptionen(int gebäudeId, bool istNkPeriode, Lib.Model.Abrechnungsperiode periode)
		{
			return new Abrechnungsoptionen(gebäudeId, istNkPeriode, null, false, true)
			{
				Abrechnungsperiode = periode
			};
		}

		/// <summary>
		/// Removes the static subscriptions so the task can be collected.
		/// </summary>
		public void Dispose()
		{
			RemoveEvents();
		}
	}
}
