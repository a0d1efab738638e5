/*
 * Computes the household-services (HND) amounts of one building. The constructor completes tenant
 * and owner addresses. VorbereiteZumKalkulierenHnd completes the data from bookings with an HND
 * type and a non-zero HND value, then validates it and computes totals. It stops if there are no
 * HND costs, sets the hot-water factor and moves heating-plant HND amounts onto the hot-water and
 * heating accounts. Last, it builds the KostenVerteiler. Calculate only delegates to that
 * distributor, so preparation must run first. Save writes the building when it has changed and
 * always writes the accounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung.Net;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Umlagekonto = Lib.Model.Umlagekonto;

namespace Lib.Abrechnung
{
	public class HndAbrechnung : BaseAbrechnungVerbrauch
	{
		/// <summary>
		/// Set only by VorbereiteZumKalkulierenHnd; Calculate uses it without a null check.
		/// </summary>
		public KostenVerteiler KostenVerteiler { get; set; }

		public HndAbrechnung([NotNull] Database database, [NotNull] Abrechnungsoptionen optionen)
			: base(database, optionen, ReportType.HaushaltsnaheDienstleistungen)
		{
			var mieterManager = new MieterManager(Database);
			mieterManager.KomplettiereAdressen(Mieters, false);

			var eigentümersManager = new EigentümerManager(Database);
			eigentümersManager.KomplettiereAdressen(Eigentümers, false);
		}

		public override bool DoWork()
		{
			if (!VorbereiteZumKalkulierenHnd())
			{
				return false;
			}

			Calculate();
			return true;
		}

		public void Save()
		{
			if (Gebäude.EditState != EditState.Unchanged)
			{
				var gebäudenManager = new GebäudenManager(Database);
				gebäudenManager.Update(Gebäude);
			}

			var umlagekontenManager = new UmlagekontenManager(Database);
			umlagekontenManager.Update(Umlagekonten);
		}

		public bool VorbereiteZumKalkulierenHnd()
		{
			KomplettiereData();
			if (!DataOk())
			{
				return false;
			}

			// Order matters: SetWwFaktor needs Gesamt, and the heating-plant split below uses the
			// WwFaktor set here.
			Gesamt = GetGesamt();
			ExamineKeineKostenHnd();

			SetWwFaktor(Gesamt);

			VerteileHeizanlageAufWwUndHeizkosten();

			KostenVerteiler = GetKostenVerteiler();

			// Preparation ends with false when this check declines to continue with accounts that
			// have no allocation key.
			if (!WeiterAuchWennUmlagekontenOhneUmlageschluessel())
			{
				return false;
			}

			return true;
		}

		public void Calculate()
		{
			KostenVerteiler.Calculate();
		}

		protected override void SetWwFaktor([NotNull] Gesamt gesamt)
		{
			Gebäude gebäude = Gebäude;
			List<Umlagekonto> umlagekonten = Umlagekonten;

			// WwFaktor is changed only when heating costs are billed, a hot-water calculation is
			// needed and heating-plant costs exist; otherwise it keeps its current value.
			if (AbrechnungMitHeizkosten() && gebäude.WwBerechnungNötig && new UmlagekontenCollection(umlagekonten).GetHeizanlagekostenMitHkWw() > 0)
			{
				WwFaktor = HeizkostenBerechnung.GetWwFactor(gebäude, BrennstoffHelper.Data.VerbrauchMenge, gesamt.Warmwasserverbrauch, gesamt.BeheizteOderGanzeFürAlle, gesamt.Wärmezähler);
			}
		}

		private KostenVerteiler GetKostenVerteiler()
		{
			// The final argument is passed as true.
			return NetWrapper.GetKostenVerteiler(Periode, Umlagekonten, Wohnungen, ZählerverbrauchHelper, true);
		}

		protected void VerteileHeizanlageAufWwUndHeizkosten()
		{
			List<Umlagekonto> umlagekonten = Umlagekonten;

			// The split runs only when heating costs are billed and heating-plant accounts carry a
			// positive HND amount.
			if (AbrechnungMitHeizkosten() && new UmlagekontenCollection(umlagekonten).GetHeizanlagekosten() > 0)
			{
				// Such amounts may be split here only when the building bills heating costs
				// itself; otherwise processing aborts.
				if (!Gebäude.HeizkostenabrechnungSelber)
				{
					throw new ApplicationException("die Verteilung der Heizanlagenkosten durch einen externen Dienstleister erfolgt, aber HND-Kosten auf die Unterkonten der Heizanlage gebucht wurden. Diese müssen durch den externen Dienstleister verteilt werden.!");
				}

				var umlagekontenCollection = new UmlagekontenCollection(umlagekonten);
				Umlagekonto wwUmlagekonto = umlagekontenCollection.GetWwKonto();
				Umlagekonto hkUmlagekonto = umlagekontenCollection.GetHkKonto();

				if (wwUmlagekonto == null)
				{
					throw new NullReferenceException("Warmwasser-Umlagekonto wurde nicht gefunden!");
				}

				if (hkUmlagekonto == null)
				{
					throw new NullReferenceException("Heizkosten-Umlagekonto wurde nicht gefunden!");
				}

				foreach (Umlagekonto uk in umlagekonten.FindAll(x => x != null && x.GehörtZuHeizanlage))
				{
					foreach (Buchung buchung in uk.Buchungen)
					{
						// A missing HndValue counts as 0. Example: an HndValue of 100 with a
						// WwFaktor of 0.3 gives 30 to hot water and 70 to heating.
						var betragWW = buchung.HndValue.GetValueOrDefault() * WwFaktor;
						var betragHK = buchung.HndValue.GetValueOrDefault() - betragWW;

						// A zero share produces no booking; copies are shallow, so they share
						// referenced objects with the source booking.
						if (!betragWW.Equals(0))
						{
							Buchung buchungWW = buchung.ShallowCopy();
							buchungWW.HndValue = betragWW;
							wwUmlagekonto.Buchungen.Add(buchungWW);
						}

						if (!betragHK.Equals(0))
						{
							Buchung buchungHK = buchung.ShallowCopy();
							buchungHK.HndValue = betragHK;
							hkUmlagekonto.Buchungen.Add(buchungHK);
						}

						// Replacing the list does not disturb the running loop, which keeps
						// enumerating the original list. The source account ends with no bookings,
						// and its HND sums are recomputed.
						uk.Buchungen = new List<Buchung>();
						UmlagekontoHelper.SetBuchungssummenHnd(uk);
					}
				}

				// Target sums are recomputed once, after all moved bookings have been added.
				UmlagekontoHelper.SetBuchungssummenHnd(wwUmlagekonto);
				UmlagekontoHelper.SetBuchungssummenHnd(hkUmlagekonto);
			}
		}

		private void ExamineKeineKostenHnd()
		{
			var collUmlagekonto = new UmlagekontenCollection(Umlagekonten);

			// Aborts when all four cost totals are zero. Heating-plant costs count only when the
			// building bills heating costs itself.
			if (collUmlagekonto.GetHeizkosten().Equals(0)
			    && collUmlagekonto.GetWwKosten().Equals(0)
			    && collUmlagekonto.GetKostenOhneHeizung().Equals(0)
			    && (collUmlagekonto.GetHeizanlagekostenMitHkWw().Equals(0) || !Gebäude.HeizkostenabrechnungSelber))
			{
				throw new ApplicationException("Es wurden keine Buchungen mit erfassten Beträgen für den Ausweis von haushaltsnahen Dienstleistungen für das Gebäude" + Gebäude.Bezeichnung + " mit der Gebäudenummer " + Gebäude.Nummer + " gefunden.\n\n Die Verarbeitung wird abgebrochen!");
			}
		}

		protected override bool KomplettiereData()
		{
			base.KomplettiereData();

			WohnungenManager.KomplettiereVerbrauche(Wohnungen, WohnungVerbräuche);

			// Only bookings with a positive HND type and a non-zero HND value reach the accounts,
			// so all later sums are HND amounts.
			List<Buchung> hndBuchungen = Buchungen.FindAll(x => x != null && x.HndType > 0 && !x.HndValue.Equals(0d)).ToList();

			UmlagekontenManager.KomplettiereBuchungen(Umlagekonten, hndBuchungen);
			UmlagekontoHelper.BuchungenSummierenHnd(Umlagekonten);

			UmlagekontoHelper.KomplettiereUmlageschlüsseln(Umlagekonten, Umlageschlüsseln);

			return true;
		}

		protected override bool DataOk()
		{
			// The extra checks run only after the base check passes; the result is the base result
			// alone.
			bool result = base.DataOk();

			if (result)
			{
				ExamineLoadedLists();
				ExamineUmlageschluesselWohnungen();
				ExamineWwZählerOk();
				ExamineHeizkontenVorhanden();
			}

			return result;
		}

		private void ExamineUmlageschluesselWohnungen()
		{
			// A null or empty message passes; any other text aborts processing with that text.
			string msg = UmlageschlüsselMessageWohnung.GetMessage(Wohnungen, Umlageschlüsseln, Gebäude.Bezeichnung);
			if (!string.IsNullOrEmpty(msg))
			{
				throw new ApplicationException(msg);
			}
		}
	}
}
