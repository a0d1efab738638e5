/*
 * Computes a building's fuel consumption for a billing period from the bookings of its fuel
 * account. Both constructors end in Ini, which resets Data and splits the bookings into one
 * opening-balance booking and a date-sorted purchase list. It then passes these, the account's
 * Endbestand and the period start to BrennstoffBerechnung and copies the results and the relevant
 * ids into Data, which callers read afterwards.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lib.Enums;
using Lib.Model;
using Lib.Manager;
using Lib.Parameters;

namespace Lib.Helpers
{
	public class BrennstoffHelper
	{
		private Gebäude _gebäude;
		private Periode _periode;
		private Umlagekonto _umlagekontoBrennstoff;
		private Buchung _anfangsbestandBuchung;
		private List<Buchung> _zukäufe;

		private List<BrennstoffBestand> _verbräuche;

		public BrennstoffData Data { get; private set; }

		public BrennstoffHelper(Gebäude gebäude, Periode periode, Umlagekonto umlagekontoBrennstoff, List<Buchung> pBuchungen)
		{
			_periode = periode;
			// Only expense bookings of the fuel account are kept here; the other constructor
			// expects its caller to have filtered already.
			List<Buchung> buchungen = pBuchungen.FindAll(x => x.UmlagekontoId == umlagekontoBrennstoff.Id && x.Buchungstyp == Buchungstyp.Ausgabe);
			Ini(gebäude, umlagekontoBrennstoff, buchungen, periode);
		}

		public BrennstoffHelper(Gebäude gebäude, Umlagekonto umlagekontoBrennstoff, List<Buchung> umlagekontoBuchungen, Periode periode = null)
		{
			Ini(gebäude, umlagekontoBrennstoff, umlagekontoBuchungen, periode);
		}

		public void Ini(Gebäude gebäude, Umlagekonto umlagekontoBrennstoff, List<Buchung> umlagekontoBuchungen, Periode periode)
		{
			Data = new BrennstoffData();
			_gebäude = gebäude ?? throw new ArgumentNullException(nameof(gebäude));
			// A null period falls back to the building's heating billing period, so the second
			// constructor can omit it.
			_periode = periode ?? gebäude.AbrechnungsperiodeHeizkosten.Periode;
			_umlagekontoBrennstoff = umlagekontoBrennstoff ?? throw new ApplicationException(string.Format("Bei Gebäude mit Id=={0} existiert keine Brennstoff-Umlagekonto!", _gebäude.Id));

			// Must run before the calculation, because it fills Data.Anfangsmenge,
			// Data.Anfangsbetrag and _zukäufe, which the calculation reads.
			IniBuchungen(umlagekontoBuchungen);

			// berechne die verbräuche
			BrennstoffBerechnung berechnung = new BrennstoffBerechnung(Data.Anfangsbetrag, Data.Anfangsmenge, _zukäufe, _umlagekontoBrennstoff.Endbestand, _periode.Von);
			_verbräuche = berechnung.Verbräuche;
			Data.VerbrauchMenge = berechnung.Verbrauchmenge;
			Data.VerbrauchBetrag = berechnung.VerbrauchBetrag;

			FillDataKomponente();
		}

		private void FillDataKomponente()
		{
			Data.GebäudeId = _gebäude.Id;
			Data.PeriodeBis = _periode.Bis;
			Data.UmlagekontobrennstoffId = _umlagekontoBrennstoff.Id;
			Data.AnfangsbestandbuchungDatum = _anfangsbestandBuchung?.Buchungsdatum;
			Data.Verbräuche = _verbräuche;
			Data.Zukäufe = _zukäufe;
			Data.RestMenge = _umlagekontoBrennstoff.Endbestand;
		}

		private void IniBuchungen(List<Buchung> buchungen)
		{
			// Reached only when neither the argument nor the building supplied a period.
			if (_periode == null)
			{
				throw new NullReferenceException(nameof(_periode));
			}

			// anfangsbestand suchen
			_anfangsbestandBuchung = buchungen.Find(x => x != null && x.IstAutomaticAnfangsstand && x.Buchungsdatum == _periode.Von);
			// sortierte List der zukäufe
			_zukäufe = buchungen.FindAll(x => x != null && !x.IstAutomaticAnfangsstand).OrderBy(x => x.Buchungsdatum).ToList();
			// An automatic opening booking counts only if it is dated exactly on the period start.
			// One with another date belongs to neither the opening balance nor the purchases.
			// Without a match the opening values stay as a new BrennstoffData has them.
			if (_anfangsbestandBuchung != null)
			{
				Data.Anfangsmenge = _anfangsbestandBuchung.Menge;
				Data.Anfangsbetrag = _anfangsbestandBuchung.Betrag;
			}
			// With no purchases the purchase totals likewise keep their initial values.
			if (_zukäufe.Count > 0)
			{
				Data.ZukaufMenge = _zukäufe.Sum(x => x?.Menge ?? 0);
				Data.ZukaufBetrag = _zukäufe.Sum(x => x?.Betrag ?? 0);
			}
		}
	}
}
