/*
 * Reads and writes a building's fuel stock bookings through the database managers. It finds,
 * creates and reports the opening-balance booking at the start of the heating billing period, and
 * lists the purchases within that period. For a building whose Id is 0, no booking is looked up
 * and the purchase list is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Lib.ViewModels;

namespace Lib.Helpers
{
	public class HeizanlageHelper
	{
		[NotNull]
		private readonly Database _database;

		[NotNull]
		private readonly Gebäude _gebäude;

		public HeizanlageHelper([NotNull] Database database, [NotNull] Gebäude gebäude)
		{
			Logger.Log("HeizanlageHelper.Constructor()");
			// Both dependencies are checked once here, so the other members use them without null
			// checks.
			_database = database ?? throw new ArgumentNullException(nameof(database));
			_gebäude = gebäude ?? throw new ArgumentNullException(nameof(gebäude));
		}

		[NotNull]
		public Database Database => _database;

		private Buchung GetAnfangsbestandBuchung()
		{
			Logger.Log("HeizanlageHelper.GetAnfangsbestandBuchung()");

			Buchung anfangsbestandBuchung = null;
			// An Id of 0 skips the query, and the method returns null.
			if (_gebäude.Id != 0)
			{
				// Brennstoffkonto von Gebäude holen
				Umlagekonto brennstoffkonto = new UmlagekontenManager(_database).SelectBrennstoffkonto(_gebäude.Id);

				// Die Anfangsbestand Buchung von Broennstoffkonto mit Buchungsdatum Periode.Von suchen
				anfangsbestandBuchung = new BuchungenManager(_database).SelectAnfangsbestandBuchungByUmlage(brennstoffkonto.Id, _gebäude.AbrechnungsperiodeHeizkosten.Von);
			}

			Logger.Log("HeizanlageHelper.GetAnfangsbestandBuchung()-finish");
			return anfangsbestandBuchung;
		}

		public bool AnfangsbestandbuchungExistiert()
		{
			return GetAnfangsbestandBuchung() != null;
		}

		/// <summary>
		/// Diese Methode wird benutzt um die Anfangsbestand Buchung des Brennstoff für den Gebäude zu erstellen.
		/// Diese wird nur einmal am Anfang des Jahrs erstellt.
		/// </summary>
		/// <param name="gebäudeId">Die Id des Gebäude</param>
		/// <param name="menge">
		///  Die bestehende Menge das brennstoff zu anfang des Jahres
		///  <param name="betrag">
		///   Summe des Werts insgeamt
		///  </param>
		/// </param>
		public void CreateAnfangsbestandBuchung(int gebäudeId, double menge, double betrag)
		{
			Logger.Log("HeizanlageHelper.CreateAnfangsbestandBuchung()");

			// Das Brennstoffumlagekonto holen
			UmlagekontenManager umlagekontenManager = new UmlagekontenManager(_database);
			Umlagekonto umlagekonto = umlagekontenManager.SelectBrennstoffkonto(gebäudeId);
			if (umlagekonto == null)
			{
				throw new ApplicationException(string.Format("Für Gebäude mit Id={0} existiert keine Brennstoff-Umlagekonto!", gebäudeId));
			}

			// Die AnfangsstandBuchung erstellen.

			Buchung buchung = new Buchung
			{
				GebäudeId = gebäudeId,
				Beleg = "SALDO",
				IstForderung = false,
				Betrag = betrag,
				Gesamtbetrag = betrag,
				Buchungstyp = Buchungstyp.Ausgabe,
				Einnahmeart = EinnahmeArt.Sonstiges,
				Buchungsdatum = _gebäude.AbrechnungsperiodeHeizkosten.Von,
				Erfassungsdatum = DateTime.Today,
				UmlagekontoId = umlagekonto.Id,
				Buchungstext = Buchung.AutomaticAnfangsstandText,
				Menge = menge
			};

			// gebäudeId selects the account, but the date is the start of the heating period of
			// the building given to the constructor. The type Ausgabe and that date matter because
			// BrennstoffHelper keeps only expense bookings and accepts an opening balance only on
			// the period start.
			BuchungenManager manager = new BuchungenManager(_database);
			manager.Update(buchung);
		}

		[NotNull]
		public BrennstoffBestand GetBrennstoffAnfangsBestand()
		{
			Logger.Log("HeizanlageHelper.GetBrennstoffAnfangsBestand()");

			BrennstoffBestand erg = new BrennstoffBestand();
			var buchung = GetAnfangsbestandBuchung();
			// Without an opening booking the returned BrennstoffBestand keeps its default Menge
			// and Betrag.
			if (buchung != null)
			{
				erg.Menge = buchung.Menge;
				erg.Betrag = buchung.Betrag;
			}

			return erg;
		}

		public List<BuchungViewModel> GetEinkäufe()
		{
			Logger.Log("HeizanlageHelper.GetEinkäufe()");
			// Indents the log lines written during the lookup; the indent is lowered again before
			// the closing log line.
			Logger.IndentLevel++;

			List<BuchungViewModel> erg = null;
			if (_gebäude.Id != 0)
			{
				// Brennstoffkonto von Gebäude holen
				List<Umlagekonto> umlagen = new UmlagekontenManager(_database).SelectByGebäude(_gebäude.Id);
				Umlagekonto brennstoffkonto = umlagen.Find(x => x != null && x.IstBrennstoffkosten);
				if (brennstoffkonto == null)
				{
					// Unlike GetAnfangsbestandBuchung, a missing fuel account is reported with an
					// explicit exception.
					throw new ApplicationException($"Bei Gebäude mit Id=={_gebäude.Id} existiert keine Brennstoff-Umlagekonto!");
				}
				Periode periode = _gebäude.AbrechnungsperiodeHeizkosten.Periode;
				// Keeps only expenses dated inside the period, excludes the automatic opening
				// balance and balance transfers, and sorts by date.
				List<Buchung> buchungenOhneAnfangsbestandbuchung = new BuchungenManager(_database)
					.SelectByKonto(BuchungskontoType.Umlagekonto, brennstoffkonto.Id, true)
					.FindAll(x =>
						x != null
						&& periode.IstInPeriode(x.Buchungsdatum)
						&& x.Buchungstyp == Buchungstyp.Ausgabe
						&& !x.IstAutomaticAnfangsstand
						&& !x.IstSaldenübertrag
					).OrderBy(x => x.Buchungsdatum).ToList();
				erg = BuchungViewModel.GetList(buchungenOhneAnfangsbestandbuchung);
			}
			Logger.IndentLevel--;
			Logger.Log("HeizanlageHelper.GetEinkäufe()-finisch");

			return erg;
		}
	}
}
