/*
 * Builds the heating-cost statement for one building. DoWork first rejects the Nebenkosten period
 * for buildings with separate billing periods. It then completes the loaded data and validates it.
 * Next it prepares the heating and hot-water account balances. Finally it copies the period, the
 * hot-water consumption, building parameters, the fuel quantity and the current-year balances into
 * the Heizkostenabrechnung object. That object is created once in the constructor and filled in
 * place, so callers read it after DoWork returns true. Save writes the building back only when its
 * edit state has changed.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;

namespace Lib.Abrechnung
{
	public class HkAbrechnung : BaseAbrechnungVerbrauch
	{
		/// <summary>
		/// Filled in two stages: SaldenVorbereiten sets the direct and heating-plant costs, and
		/// FillHeizkostenabrechnung sets the rest.
		/// </summary>
		[NotNull]
		public Heizkostenabrechnung Heizkostenabrechnung { get; private set; }

		public HkAbrechnung([NotNull] Database database, [NotNull] Abrechnungsoptionen optionen)
			: base(database, optionen, ReportType.HeizkostenAbrechnung)
		{
			Heizkostenabrechnung = new Heizkostenabrechnung();
		}

		public override bool DoWork()
		{
			// Filling must come after this preparation, because it reads the SaldoAktJahr values
			// that the preparation sets.
			if (!VorbereiteZumKalkulierenOk())
			{
				return false;
			}

			FillHeizkostenabrechnung();

			return true;
		}

		/// <summary>
		/// Never returns false: the one rejected case, separate billing periods combined with the
		/// Nebenkosten period, ends in an exception.
		/// </summary>
		private bool HkPeriodeOk()
		{
			if (Gebäude.DiffAbrZeiträume && PeriodeType == AbrechnungsperiodeType.Nebenkosten)
			{
				throw new ApplicationException("Die Heizkostenabrechnung für das Gebäude " + Gebäude.BezeichnungMitNummer + " wird nicht erstellt, da als Abrechnungsperiode die Nebenkostenperiode gewählt wurde!");
			}

			return true;
		}

		/// <summary>
		/// Picks which total counts as hot-water consumption. The three meter types use the
		/// heated-or-whole total, the two heat-meter types use the Wärmezähler total, Kein gives 0,
		/// and any other value falls back to Warmwasserverbrauch.
		/// </summary>
		private double GetVerbrauch(WwVerteilungDb verteilungTyp, [NotNull] Gesamt gesamt)
		{
			switch (verteilungTyp)
			{
				case WwVerteilungDb.MeterHeizkessel:
				case WwVerteilungDb.MeterBrennwertanlage:
				case WwVerteilungDb.MeterFernwärme:
					return gesamt.BeheizteOderGanzeFürAlle;

				case WwVerteilungDb.WärmezählerGlobal:
				case WwVerteilungDb.WärmezählerProWohnung:
					return gesamt.Wärmezähler;

				case WwVerteilungDb.Kein:
					return 0;

				default:
					return gesamt.Warmwasserverbrauch;
			}
		}

		public void Save()
		{
			if (Gebäude.EditState != EditState.Unchanged)
			{
				var gebäudenManager = new GebäudenManager(Database);
				gebäudenManager.Update(Gebäude);
			}
		}

		public bool VorbereiteZumKalkulierenOk()
		{
			if (!HkPeriodeOk())
			{
				return false;
			}

			// Completion runs before DataOk so the checks see the completed lists, and the
			// balances are prepared only after the data has passed.
			KomplettiereData();
			if (!DataOk())
			{
				return false;
			}

			SaldenVorbereiten();

			return true;
		}

		protected void SaldenVorbereiten()
		{
			var collumlagekonto = new UmlagekontenCollection(Umlagekonten);
			// VAT periods and balances are set only on heating and hot-water accounts; the
			// property patterns also skip null entries.
			List<Umlagekonto> mwstKonten = Umlagekonten.FindAll(x => x is {IstHeizkosten: true} || x is {IstWarmwasseraufbereitung: true});

			MwstPeriodenHelper.SetMwstPerioden(mwstKonten, MwstsPeriode, false);
			MwstPeriodenHelper.SetSaldos(mwstKonten);

			// Order matters: the direct heating and hot-water costs are read before
			// base.SaldenVorbereiten(false) runs, and the heating-plant costs after it.
			Heizkostenabrechnung.HeizkostenDirekt = collumlagekonto.GetHeizkosten();
			Heizkostenabrechnung.WwKostenDirekt = collumlagekonto.GetWwKosten();
			base.SaldenVorbereiten(false);
			Heizkostenabrechnung.Heizanlage = collumlagekonto.GetHeizanlagekosten();
		}

		private void FillHeizkostenabrechnung()
		{
			Heizkostenabrechnung heizkostenabrechnung = Heizkostenabrechnung;

			heizkostenabrechnung.Von = Periode.Von;
			heizkostenabrechnung.Bis = Periode.Bis;
			heizkostenabrechnung.WwVerbrauch = GetVerbrauch(Gebäude.WwVerteilungTyp, Gesamt);
			heizkostenabrechnung.Heizwert = Gebäude.Heizwert;
			heizkostenabrechnung.BrauchwasserTemperatur = Gebäude.Brauchwassertemperatur;
			heizkostenabrechnung.BrauchwasserProzent = Gebäude.Brauchwasser;
			// Stores the enum's integer value, not the consumption chosen above.
			heizkostenabrechnung.Typ = (int)Gebäude.WwVerteilungTyp;
			heizkostenabrechnung.Brennstoffverbrauch = BrennstoffHelper.Data.VerbrauchMenge;

			// Finds the first hot-water account; if there is none, filling stops with an
			// exception.
			Umlagekonto wwUmlagekonto = Umlagekonten.Find(x => x is {IstWarmwasseraufbereitung: true});
			if (wwUmlagekonto == null)
			{
				throw new NullReferenceException("Umlagekonto für Warmwasseraufbereitung ist nicht gefunden!");
			}

			heizkostenabrechnung.WwKosten = wwUmlagekonto.SaldoAktJahr;

			Umlagekonto heizungsUmlagekonto = Umlagekonten.Find(x => x is {IstHeizkosten: true});
			heizkostenabrechnung.Heizkosten = heizungsUmlagekonto.SaldoAktJahr;
		}

		protected override bool KomplettiereData()
		{
			// Bookings are attached to tenants and owners before they are summed. Account VAT is
			// resolved up to Periode.Bis, and meter readings are taken for the whole Periode.
			base.KomplettiereData();

			WohnungenManager.KomplettiereVerbrauche(Wohnungen, WohnungVerbräuche);
			MieterManager.KomplettiereBuchungen(Mieters, Buchungen, MwstsAlle);
			EigentümerManager.KomplettiereBuchungen(Eigentümers, Buchungen);

			Abrechnungshelper.MieterBuchungenSummieren(Mieters, MwstsAlle, PeriodeType);
			Abrechnungshelper.EigentümerBuchungenSummieren(Eigentümers);

			UmlagekontenManager.KomplettiereBuchungen(Umlagekonten, Buchungen, MwstsAlle);
			UmlagekontenManager.KomplettiereMwst(Umlagekonten, MwstsAlle, Periode.Bis);

			UmlagekontoHelper.KomplettiereUmlageschlüsseln(Umlagekonten, Umlageschlüsseln);

			VerbrauchHelper.KomplettiereMessungen(Umlagekonten, Umlagekontobestände, Periode);

			return true;
		}

		protected override bool DataOk()
		{
			// The extra checks run only when the base check passes, and the returned value is the
			// base result alone.
			bool result = base.DataOk();

			if (result)
			{
				ExamineLoadedLists();
				ExamineTypelessBookings(Buchungen);
				ExamineUmlageschluesselWohnungen();
				ExamineWwZählerOk();
				ExamineHeizkontenVorhanden();
			}

			return result;
		}

		private void ExamineUmlageschluesselWohnungen()
		{
			// A null or empty message means every flat is covered; any other text aborts with that
			// text.
			string msg = UmlageschlüsselMessageWohnung.GetMessage(Wohnungen, Umlageschlüsseln, Gebäude.Bezeichnung);
			if (!string.IsNullOrEmpty(msg))
			{
				throw new ApplicationException(msg);
			}
		}
	}
}
