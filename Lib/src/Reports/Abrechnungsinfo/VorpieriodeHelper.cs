/*
 * Supplies each user's heating and hot-water consumption for the previous period. The constructor
 * looks up a stored Periodeverbrauch per flat. Where none exists, it computes one from a
 * BwAbrechnung of the previous period, built lazily once and reused for later users.
 * GetPeriodekosten then only matches the precomputed records by person id.
 */
using System;
using System.Collections.Generic;
using Lib.Abrechnung;
using Lib.DB;
using Lib.Manager;

namespace Lib.Reports.Abrechnungsinfo
{
	public class VorpieriodeHelper
	{
		private readonly Abrechnungsoptionen _abrechnungsoptionen;
		private readonly Periode _aktuellePeriode;
		private readonly Database _database;
		private readonly List<Lib.Model.Periodeverbrauch> _periodekostens;
		/// <summary>
		/// Stays null until the first user without a stored record needs it.
		/// </summary>
		private BwAbrechnung _abrechnung;

		public VorpieriodeHelper(Database database, List<Lib.Model.IPerson> personen, Abrechnungsoptionen opt, Periode aktuellePeriode)
		{
			_database = database;
			_abrechnungsoptionen = opt;
			_aktuellePeriode = aktuellePeriode;
			_periodekostens = GetPeriodekosten(database, personen, opt.Abrechnungsperiode.Id);
		}

		/// <summary>
		/// Filled from the Abrechnung on the first computed user and reused afterwards. If it is
		/// set beforehand, that lookup is skipped.
		/// </summary>
		public Lib.Parameters.InfoabrechnungDaten InfoabrechnungDaten { get; set; }

		public Lib.Model.Periodeverbrauch GetPeriodekosten(Lib.Model.IPerson person)
		{
			// Returns null for a person not passed to the constructor or with no data.
			return _periodekostens.Find(x => x.Person.Id == person.Id);
		}

		private BwAbrechnung GetAbrechnung()
		{
			// Built once. An ApplicationException is wrapped in an InfoException naming the
			// building and both periods, with the original as inner exception.
			if (_abrechnung == null)
			{
				try
				{
					_abrechnung = new BwAbrechnung(_database, _abrechnungsoptionen, Lib.Enums.ReportType.Abrechnungsinformation);
					_abrechnung.DoWork();
				}
				catch (ApplicationException ex)
				{
					Logger.Log(ex.ToString());
					Lib.Model.Gebäude gebäude = new GebäudenManager(_database).Select(_abrechnungsoptionen.GebäudeId, false);
					throw new InfoException(
						"Die ergänzende Abrechnungsinformation für Gebäude '" + gebäude.BezeichnungMitNummer +
						"' während der Abrechnungsperiode " + _aktuellePeriode.Bezeichnung +
						" kann nicht erstellt werden, da die Verbrauchsdaten Vorjahres '" + _abrechnungsoptionen.Abrechnungsperiode.Periode.Bezeichnung +
						"' fehlen." + Environment.NewLine +
						"Um den Bericht zu generieren, haben Sie zwei Optionen:" + Environment.NewLine + Environment.NewLine +
						" 1. Tragen Sie die Verbrauchsinformationen manuell in den jeweiligen Wohnungen ein." + Environment.NewLine +
						" 2. Alternativ können Sie die Heizkostenabrechnung für das Vorjahr erstellen, sofern alle Daten vorhanden sind." + Environment.NewLine + Environment.NewLine +
						"Original Meldung:" + Environment.NewLine + ex.Message,
						ex);
				}
			}
			return _abrechnung;
		}

		private List<Lib.Model.Periodeverbrauch> GetPeriodekosten(Database database, List<Lib.Model.IPerson> personen, int periodeId)
		{
			List<Lib.Model.Periodeverbrauch> result = new List<Lib.Model.Periodeverbrauch>();
			PeriodenverbrauchManager manager = new PeriodenverbrauchManager(database);
			foreach (Lib.Model.IPerson person in personen)
			{
				Lib.Model.Periodeverbrauch verbrauch = manager.Select(periodeId, person.WohnungId);
				if (verbrauch != null)
				{
					// Attaching the person lets GetPeriodekosten match stored records by person
					// id.
					verbrauch.Person = person;
				}
				else
				{
					verbrauch = GetPeriodekostenAusAbrechnung(person);
				}
				if (verbrauch != null)
				{
					result.Add(verbrauch);
				}
			}
			return result;
		}

		private Lib.Model.Periodeverbrauch GetPeriodekostenAusAbrechnung(Lib.Model.IPerson person)
		{
			Lib.Model.Periodeverbrauch verbrauch = new Lib.Model.Periodeverbrauch
			{
				Person = person,
				WohnungId = person.WohnungId
			};
			BwAbrechnung abrechnung = GetAbrechnung();
			if (InfoabrechnungDaten == null)
			{
				InfoabrechnungDaten = abrechnung.GetInfoabrechnungDaten();
			}
			Lib.Parameters.InfoabrechnungDaten daten = InfoabrechnungDaten;
			// Overlap of the previous period with the user's own period. Without an overlap, the
			// returned record has no consumption set.
			Periode gemeinsamePeriode = abrechnung.Periode.GetGemeinsamesTeil(person.Periode);
			if (gemeinsamePeriode != null)
			{
				// Same allocation as for the current period in the task, but using the previous
				// period's kWh and keys.
				Lib.Parameters.KostenUmlageschlüssel wwAnteile = _abrechnung.KostenVerteiler.GetAnteile(person.WohnungId, gemeinsamePeriode, daten.WwUmlageschlüsselId, daten.WwVerteilungstyp, daten.WarmwasserKwh);
				double verbrauchHeizung = _abrechnung.KostenVerteiler.GetAnteile(person.WohnungId, gemeinsamePeriode, daten.HkUmlageschlüsselId, daten.HkVerteilungstyp, daten.HeizungKwh).BetragVerteilt;
				double verbrauchWarmwasser = wwAnteile.BetragVerteilt;
				verbrauch.VerbrauchHeizung = verbrauchHeizung;
				verbrauch.VerbrauchWarmwasser = verbrauchWarmwasser;
			}
			return verbrauch;
		}
	}
}
