/*
 * Runs one building's settlement for the chosen period. The constructor loads addresses, accounts,
 * cost records and bookings once and splits the bookings into three lists. DoWork first calls
 * VorbereiteZumKalkulierenOk, which completes and checks the data, prepares balances, builds
 * KostenVerteiler and works out the reserves. It then calls Calculate and finally checks
 * consumptions and meter readings. KostenVerteiler and RücklagenHelper are set during preparation
 * and read by later steps, so that order must be kept. Data errors abort the run by throwing
 * ApplicationException, and a declined OnFrage question makes the run return false.
 */
using Lib.Abrechnung.Net;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Lib.Reports.Einzelabrechnung;
using Lib.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Umlagekonto = Lib.Model.Umlagekonto;
using Bankkonto = Lib.Model.Bankkonto;



namespace Lib.Abrechnung
{
	/// <summary>
	/// Die Klasse stellt den Rahmen für eine Abrechnung dar.
	/// </summary>
	[Serializable]
	public class BwAbrechnung : BaseAbrechnungVerbrauch
	{
		#region constructors

		/// <summary>
		/// Relies on the base constructor having set Gebäude, Periode and Database; every list here
		/// is loaded once and is not reloaded later.
		/// </summary>
		public BwAbrechnung([NotNull] Database database, [NotNull] Abrechnungsoptionen optionen, ReportType reportType)
			: base(database, optionen, reportType)
		{
			Adressen = new AdressenManager(Database).Select();
			MieterAdressen = new MieteradressenManager(Database).Select();
			EigentümerAdressen = new EigentümeradressenManager(Database).Select();
			Gebäudekonten = new GebäudekontenManager(Database).SelectByGebäude(Gebäude!.Id, false);
			BankkontenGlobal = new BankkontenManager(Database).SelectGlobale();
			Wohnungskostens = new WohnungskostenManager(Database).SelectByGebäude(Gebäude.Id);

			// Three booking lists are kept: the unfiltered load, BuchungenAll with the balance
			// bookings for Periode removed, and Buchungen, which holds only the entries of
			// BuchungenAll whose Buchungsdatum lies in the period.
			BuchungenMitJahresabschluss = new BuchungenManager(Database).SelectByGebäude(Gebäude.Id, true);
			var buchungenAll = BuchungenManager.FiltereSaldoBuchungenRaus(BuchungenMitJahresabschluss, Periode);
			BuchungenAll = buchungenAll;
			// Null entries are dropped only from Buchungen. BuchungenAll keeps bookings from other
			// periods, so the reserve and special-levy helpers can look beyond the period.
			Buchungen = buchungenAll
				.FindAll(x => x != null && Periode.IstInPeriode(x.Buchungsdatum));
		}
		#endregion

		#region Fields

		/// <summary>
		/// Amounts whose absolute value is below 0.005 count as zero: 0.004 is treated as zero, but
		/// 0.01 is not.
		/// </summary>
		private const double _Tolerance = 0.005;

		#endregion

		#region properties

		/// <summary>
		/// Stays null until VorbereiteZumKalkulierenOk has run; Calculate throws while it is null,
		/// and GetFehlendeVerteilungenMeldung reads it directly.
		/// </summary>
		public Lib.Abrechnung.Net.KostenVerteiler? KostenVerteiler { get; private set; }

		[NotNull]
		public List<Adresse> Adressen { get; set; }

		[NotNull]
		public List<MieterAdresse> MieterAdressen { get; set; }
		[NotNull]
		public List<EigentümerAdresse> EigentümerAdressen { get; set; }

		[NotNull]
		public List<Gebäudekonto> Gebäudekonten { get; set; }

		[NotNull]
		public List<Bankkonto> BankkontenGlobal { get; set; }

		[NotNull]
		public List<Wohnungskosten> Wohnungskostens { get; set; }

		/// <summary>
		/// Set by InitializeRücklagen during preparation.
		/// </summary>
		public RücklagenHelper? RücklagenHelper { get; set; }
		/// <summary>
		/// Set only when SonderumlageHelperIni is called.
		/// </summary>
		public SonderumlagenHelper? SonderumlagenHelper { get; private set; }

		[NotNull]
		public List<Buchung> BuchungenAll { get; set; }

		public List<Buchung> BuchungenMitJahresabschluss { get; private set; }

		#endregion

		#region public methods
		/// <summary>
		/// Die Auswertung starten.
		/// </summary>
		public override bool DoWork()
		{
			// A false result means the user declined a question; data errors do not return false
			// but propagate as exceptions.
			var okToCalculate = VorbereiteZumKalkulierenOk();
			if (!okToCalculate)
			{ return false; }

			Calculate();

			// VerbrauchOk either throws or returns true, so a false result here can only come from
			// the meter-reading question.
			var ok = VerbrauchOk();
			if (ok)
			{ ok = WeiterAuchWennZählerstände(); }
			return ok;
		}

		public void Save()
		{
			// The building is written only if it was edited, while the allocation accounts are
			// always updated.
			if (Gebäude!.EditState != EditState.Unchanged)
			{ new GebäudenManager(Database).Update(Gebäude); }
			new UmlagekontenManager(Database).Update(Umlagekonten);
		}

		public bool VorbereiteZumKalkulierenOk()
		{
			// An information settlement is refused when the building uses separate periods for
			// utility and heating costs and the utility period was selected.
			if (ReportType == ReportType.Abrechnungsinformation && Gebäude!.DiffAbrZeiträume && PeriodeType == AbrechnungsperiodeType.Nebenkosten)
			{
				throw new ApplicationException("Die Abrechnungsinformation für das Gebäude " + Gebäude.BezeichnungMitNummer +
						" wird nicht erstellt, da als Abrechnungsperiode die Nebenkostenperiode gewählt wurde!");
			}

			// Order matters: DataOk checks the lists completed here, and the later steps work on
			// the completed allocation accounts.
			var ok = KomplettiereData();
			if (!ok) { return false; }

			ok = DataOk();
			if (!ok) { return false; }



			// Balances are prepared before the no-cost check and before the distributor is built,
			// because both read the account amounts.
			SaldenVorbereiten(false);

			ExamineKeineKosten();

			KostenVerteiler = GetKostenVerteiler();

			ok = WeiterAuchWennUmlagekontenOhneUmlageschluessel();
			if (!ok) { return false; }

			// Reserves are computed after the distributor is built; a negative total then leads to
			// a question.
			InitializeRücklagen();
			ok = RücklageSaldosOk();
			if (!ok) { return false; }

			return true;
		}

		public void Calculate()
		{
			if (KostenVerteiler == null)
			{
				throw new NullReferenceException(nameof(KostenVerteiler));
			}
			KostenVerteiler.Calculate();
			// After calculating, the distributor is given this instance's allocation-account list.
			KostenVerteiler.Umlagekonten = Umlagekonten;
		}

		public void SonderumlageHelperIni()
		{
			// This filter uses the entry date (Erfassungsdatum), not the booking date, so it can
			// select different bookings than Buchungen does; the helper receives both lists.
			var bookings = BuchungenAll
				.FindAll(x => Periode.IstInPeriode(x.Erfassungsdatum));

			SonderumlagenHelper = new SonderumlagenHelper(Database, this.Buchungen, bookings);
		}

		public InfoabrechnungDaten GetInfoabrechnungDaten()
		{
			var result = new InfoabrechnungDaten();
			// The fuel is taken from the first account flagged as fuel cost; if there is none,
			// Brennstoff keeps its default.
			var bs = Umlagekonten.Find(x => x.IstBrennstoffkosten);
			if (bs != null) { result.Brennstoff = bs.Brennstoff; }
			result.Heizwert = Gebäude.Heizwert;
			result.GesamtMenge = BrennstoffHelper.Data.VerbrauchMenge;
			// Example: a consumed quantity of 1000 with a heating value of 10 gives 10000 kWh;
			// with 2000 kWh for hot water, HeizungKwh becomes 8000.
			result.GesamtKwh = result.GesamtMenge * result.Heizwert;
			result.WarmwasserKwh = GetWarmwasserKwh(Gesamt);
			result.HeizungKwh = result.GesamtKwh - result.WarmwasserKwh;
			result.HkUmlageschlüsselId = Gebäude.UmlagekeyId;
			result.WwUmlageschlüsselId = GetWwUmlageschlüsselId();
			result.HkVerteilungstyp = GetVerteilungstyp(result.HkUmlageschlüsselId, true);
			result.WwVerteilungstyp = GetVerteilungstyp(result.WwUmlageschlüsselId, false);
			return result;
		}

		private Verteilungstyp GetVerteilungstyp(int umlageschlüsselId, bool istHeizkosten)
		{
			return UmlagekontoHelper.GetVerteilungstyp(Umlageschlüsseln.Find(x => x.Id == umlageschlüsselId)!, istHeizkosten);
		}

		private int GetWwUmlageschlüsselId()
		{
			// Maps the building's hot-water distribution type to a fixed allocation-key id; any
			// type not listed falls back to 5.
			return Gebäude!.WwVerteilungTyp switch
			{
				WwVerteilungDb.WärmezählerGlobal or WwVerteilungDb.WarmwasserHeizkessel or WwVerteilungDb.WarmwasserBrennwertanlage
				or WwVerteilungDb.WarmwasserFernwärme => 16,
				WwVerteilungDb.WärmezählerProWohnung => 13,  // Wasserschlüssel
				WwVerteilungDb.MeterHeizkessel or WwVerteilungDb.MeterBrennwertanlage or WwVerteilungDb.MeterFernwärme => 5,
				_ => 5,
			};
		}

		private double GetWarmwasserKwh(Gesamt gesamt)
		{
			double warmwasserkWh = 0;
			// Stays 0 unless hot water is prepared centrally, so in that case HeizungKwh equals
			// GesamtKwh.
			if (Gebäude!.WwAufbereitungIstZentral)
			{
				warmwasserkWh = HeizkostenBerechnung.GetWarmwasserKwh(Gebäude!, BrennstoffHelper.Data.VerbrauchMenge, gesamt.Warmwasserverbrauch, gesamt.BeheizteOderGanzeFürAlle, gesamt.Wärmezähler);
			}
			return warmwasserkWh;
		}

		private bool VerbrauchOk()
		{
			// KostenVerteiler.Verteilungskonto.Umlageschlüssel CalcTyp kann andere Wert als 1 und 4 sein
			// Verteilungskonto.Umlageschlüssel.Typ kann 1 und 4 sein
			// Bilanzkonten sind aber nicht aufzuführen. Ein Bilanzkonto hat auch immer Umlage% von 0,00
			//-> Deswegen reicht hier die Prüfung auf Verbräuche = 0,00 und Umlage<>0,00 bzw. Personentage

			var message = GetFehlendeVerteilungenMeldung();
			// A non-empty message always throws, so this method can only return true.
			if (!string.IsNullOrEmpty(message))
			{
				message = "Sie haben für den ersten oder für beide Umlageschlüssel keine Verbräuche angegeben:" + "\n\n" +
							  message + "\n\n" + "Die Auswertung wird abgebrochen!";
				throw new ApplicationException(message);
			}
			return true;
		}

		/// <summary>
		/// Gibt die Meldung zu den Umlageschlüsselund den Umlagekonten zurück,  
		/// zu denen keine Verbräuche gefunden wurden.
		/// </summary>
		/// <returns>Der unvollständige Text der Meldung (Kontonummer, Bezeichnung, Umlangeschlüssel)</returns>
		private string GetFehlendeVerteilungenMeldung()
		{
			//Zu allen Verteilungen, wo die Summe der Anteile 0,00 ist, aber
			//der Umlagebetrag nicht 0,00 ist, wird die Meldung erstellt.
			var sb = new StringBuilder();

			// Selects distribution accounts whose shares add up to exactly 0 but whose amount is
			// not 0, leaving out person-day distributions. For example, an amount of 120.00 with a
			// share sum of 0 produces a line.
			foreach (var konto in KostenVerteiler.Verteilungskonten.FindAll(
				x => x != null
						 && x.SummeAnteile.Equals(0)
						 && !x.Betrag.Equals(0)
						 && x.Verteilungstyp != Lib.Abrechnung.Net.Verteilungstyp.Personentage))
			{
				Umlageschlüssel umlageschlüssel = Umlageschlüsseln
					.Find(x => x is not null && x.Id == konto.UmlageschlüsselId)!;
				Umlagekonto umlagekonto = Umlagekonten.Find(x => x is not null && x.Id == konto.UmlagekontoId)!;
				// Accounts whose key or allocation account cannot be found are skipped silently.
				if (umlageschlüssel != null && umlagekonto != null)
				{
					sb.AppendLine(string.Format("{0}:{1}: Betrag={2:C}",
						umlagekonto.BezeichnungMitNummer, umlageschlüssel.Bezeichnung, konto.Betrag));
				}
			}
			return sb.ToString();
		}

		private bool WeiterAuchWennZählerstände()
		{
			bool result = true;
			// Checks only the keys of accounts that carry a balance this year, and it needs
			// ZählerverbrauchHelper to be set.
			var wm = ZählerständeHelper.GetZählerständeMeldung(
				Periode, GetRelevanteUmlageschlüssel(),
				ZählerverbrauchHelper!.Zählern!, Wohnungen, Mieters, Eigentümers);

			if (!string.IsNullOrEmpty(wm))
			{
				string frage = "Folgende Zählerstände/Anteile fehlen:" + Environment.NewLine + Environment.NewLine + wm + Environment.NewLine + Environment.NewLine +
					"Möchten Sie trotzdem weitermachen?";

				int antwort = OnFrage(frage, true);
				// Only the answers 6 or 0 let the run continue; any other answer stops it.
				result = (antwort == 6 || antwort == 0);
			}
			return result;
		}

		private bool WeiterAuchWennSonderumlagenOhneZuordnung()
		{
			bool result = true;
			// Runs during KomplettiereData, so declining this question stops the run before the
			// data is completed.
			var wm = SonderumlagenmeldungHelper.GetSonderumlagenOhneZuordnungMeldung(this);

			if (!string.IsNullOrEmpty(wm))
			{
				string frage = "Es wurden Sonderumlagen in der Abrechnungsperiode gefunden, die keiner Einnahmeart zugeordnet sind:" + Environment.NewLine + Environment.NewLine + wm + Environment.NewLine + Environment.NewLine +
					"Damit diese auf der Abrechnung gedruckt werden, gehen Sie folgendermaßen vor:" + Environment.NewLine +
					"1. Öffnen Sie den Reiter 'Sonderzahlungen/Sonderumlagen' in den 'Buchungen'." + Environment.NewLine +
					"2. Stornieren Sie bei jedem Eigentümer die Sonderumlage." + Environment.NewLine +
					"3. Buchen Sie die Sonderumlage neu mit der Zuordnung zu Hausgeld oder Rücklage." + Environment.NewLine +
					"4. Buchen Sie manuell oder über den Sonderumlage-Assistenten." +
					"Zum detaillierten Vorgehen lesen Sie unsere Online-Hilfe." + Environment.NewLine + Environment.NewLine +
					"Möchten Sie die Abrechnung trotzdem drucken?";

				int antwort = OnFrage(frage, true);
				result = (antwort == 6 || antwort == 0);
			}
			return result;
		}

		private void ExamineKeineKosten()
		{
			var umlagekontenCollection = new UmlagekontenCollection(Umlagekonten);
			var anlagenKostenTotal = umlagekontenCollection.GetHeizanlagekostenMitHkWw();
			// The run aborts when heating, hot-water and other costs are all zero, unless the
			// heating plant has costs and the building does its own heating settlement. For
			// example, with all three at 0, plant costs of 500 and own settlement switched on, the
			// run continues.
			if (Math.Abs(umlagekontenCollection.GetHeizkosten()) < _Tolerance && Math.Abs(umlagekontenCollection.GetWwKosten()) < _Tolerance
				&& Math.Abs(umlagekontenCollection.GetKostenOhneHeizung()) < _Tolerance)
			{
				if ((Math.Abs(anlagenKostenTotal) < _Tolerance) || (!Gebäude!.HeizkostenabrechnungSelber))
				{
					throw new ApplicationException("Zum Gebäude " + Gebäude.Nummer + " - " + Gebäude.Bezeichnung +
						" sind im Abrechnungszeitraum keine Kosten gebucht worden." + "\n\nDie Abrechnung wird abgebrochen!");
				}
			}
			// With own heating settlement and heating costs in the settlement, missing plant costs
			// produce only an information message, and the run continues.
			if (Gebäude!.HeizkostenabrechnungSelber && AbrechnungMitHeizkosten() && Math.Abs(anlagenKostenTotal) < _Tolerance)
			{
				var msg = "Achtung: Im Gebäude " + Gebäude.BezeichnungMitNummer + " wurden keine Kosten der Heizanlage gefunden, obwohl " +
					"in den Gebäudedaten eingestellt wurde, dass Sie die Heizkostenabrechnung selber durchführen möchten. " +
					"Bitte überprüfen Sie die Buchungsdaten und die Daten für die Heizanlage in Gebäude " + Gebäude.BezeichnungMitNummer + "!";

				OnInfoMessage(msg);
			}
		}

		private void InitializeRücklagen()
		{
			// The helper receives both booking lists, so a reserve balance can include bookings
			// from outside the period.
			RücklagenHelper = new RücklagenHelper(Gebäude!.Id, Wohnungen, Gebäudekonten, BankkontenGlobal,
				Umlagekonten, Eigentümers, BuchungenAll, Buchungen, Periode);
			RücklagenHelper.DoWork();
		}

		private bool RücklageSaldosOk()
		{
			if (RücklagenHelper == null)
			{ throw new NullReferenceException(nameof(RücklagenHelper)); }
			// A negative total reserve balance asks the user; only 6 or 0 continue.
			if (RücklagenHelper.GetGesamtSaldo() < 0)
			{
				string msg = "Bitte beachten Sie, dass bei der Berechnung ein negativer Rücklagenbestand\n" +
							"ermittelt wurde. Die Abrechnung ist somit nicht gültig, da negative\n" +
							"Rücklagenbestände lt. Rechtsprechung nicht zulässig sind." + "\n\n" +
							"Möchten Sie den Vorgang fortsetzen?";
				var test = OnFrage(msg, false);
				if (test != 6 && test != 0)
				{ return false; }
			}
			return true;
		}

		private KostenVerteiler GetKostenVerteiler()
		{
			return NetWrapper.GetKostenVerteiler(Periode, Umlagekonten, Wohnungen, ZählerverbrauchHelper!, false);
		}

		protected override bool KomplettiereData()
		{
			// Runs the base completion first, because the steps below read lists that the base
			// class provides.
			base.KomplettiereData();
			MieterManager.KomplettiereAdressen(Mieters, MieterAdressen, Adressen);
			EigentümerManager.KomplettiereAdressen(Eigentümers, EigentümerAdressen, Adressen);
			EigentümerManager.KomplettiereBuchungen(Eigentümers, Buchungen);
			// If the user declines, the method stops here, before the flat, tenant and account
			// data is completed.
			var okSonder = WeiterAuchWennSonderumlagenOhneZuordnung();
			if (!okSonder) { return false; }

			// Without splitting per owner, the owners of each flat are summed together.
			if (!Optionen.AufteilungProEigentümer) { EigentümerHelper.SummiereEigentümerProWohnung(this); }
			WohnungenManager.KomplettiereVerbrauche(Wohnungen, WohnungVerbräuche);
			MieterManager.KomplettiereBuchungen(Mieters, Buchungen, MwstsAlle);
			Abrechnungshelper.MieterBuchungenSummieren(Mieters, MwstsPeriode, PeriodeType);
			Abrechnungshelper.EigentümerBuchungenSummieren(Eigentümers);
			UmlagekontenManager.KomplettiereBuchungen(Umlagekonten, Buchungen, MwstsAlle);
			UmlagekontenManager.KomplettiereMwst(Umlagekonten, MwstsAlle, Periode.Bis);
			UmlagekontoHelper.KomplettiereUmlageschlüsseln(Umlagekonten, Umlageschlüsseln);
			VerbrauchHelper.KomplettiereMessungen(Umlagekonten, Umlagekontobestände!, Periode);
			// Must come after the allocation accounts receive their bookings, because it filters
			// those bookings.
			EliminiereRücklageUmbuchungen(Umlagekonten);
			return true;
		}

		private void EliminiereRücklageUmbuchungen([NotNull] List<Umlagekonto> umlagekonten)
		{
			// Each reserve account keeps only the bookings made on the bank account of a building
			// reserve account; if the building has no reserve accounts, the list becomes empty.
			var rücklagenkonten = umlagekonten.FindAll(x => x is { IstRücklage: true });
			var gebäudeRücklagenkonten = Gebäudekonten.FindAll(x => x?.Typ == GebäudekontoTyp.Rücklage);
			foreach (var umlagekonto in rücklagenkonten)
			{
				var buchungenGefiltert = new List<Buchung>();
				foreach (var gebäudekonto in gebäudeRücklagenkonten)
				{
					buchungenGefiltert.AddRange(umlagekonto.Buchungen.FindAll(x => x?.BankkontoId == gebäudekonto.BankkontoId));
				}
				umlagekonto.Buchungen = buchungenGefiltert;
			}
		}

		protected override bool DataOk()
		{
			// The extra checks run only when the base check passes; the checks shown here report
			// problems by throwing.
			var result = base.DataOk();
			if (result)
			{
				ExamineLoadedLists();
				VerträgeSindOk();
				ExamineTypelessBookings(Buchungen);
				ExamineUmlageschlüsselWohnungen();
				ExamineWwZählerOk();
				ExamineHeizkontenVorhanden();
				ExamineUnterkonten();
			}
			return result;
		}

		private void VerträgeSindOk()
		{
		}

		private void ExamineMieter()
		{
			// Runs only for tenant settlements and throws whenever the helper returns a message.
			if (ReportType == ReportType.Mieterabrechnung)
			{
				var message = AbrechnungMessageHelper.GetMessagerNichtAbgedeckt(Wohnungen, Mieters);
				if (message != null)
				{ throw new ApplicationException(message); }
			}
		}

		private void ExamineEigentümer()
		{
			// Runs only for individual owner settlements and throws whenever the helper returns a
			// message.
			if (ReportType == ReportType.Einzelabrechnung)
			{
				var message = AbrechnungMessageHelper.GetMessagerNichtAbgedeckt(Wohnungen, Eigentümers);
				if (message != null)
				{ throw new ApplicationException(message); }
			}
		}

		private void ExamineUnterkonten()
		{
			// Applies only with separate periods; the message names the first matching
			// sub-account.
			if (Gebäude!.DiffAbrZeiträume)
			{
				var allUnterkonten = Umlagekonten.FindAll(x => x is { IstUnterkonto: true, IstNebenkosten: true });
				if (allUnterkonten.Count > 0)
				{
					throw new ApplicationException("Sie haben unterschiedliche Abrechnungszeiträume für Neben- und Heizkosten: " +
					"Das Unterkonto der Heizanlage '" +
					allUnterkonten[0].BezeichnungMitNummer +
					"' ist den Nebenkosten zugeordnet. " +
					"Bitte ordnen Sie es den Heizkosten zu und starten Sie die Abrechnung neu.");
				}
			}
		}

		private void ExamineUmlageschlüsselWohnungen()
		{
			// Any non-empty message aborts the run.
			string msg = UmlageschlüsselMessageWohnung.GetMessage(Wohnungen, Umlageschlüsseln, Gebäude!.Bezeichnung);
			if (!string.IsNullOrEmpty(msg))
			{ throw new ApplicationException(msg); }
		}

		/// <summary>
		/// Returns the ids of keys used with a percentage above 0 by accounts whose current-year
		/// balance exceeds the tolerance, first key ids first and without duplicates. For example,
		/// account A with key 3 at 60% and key 7 at 40%, plus account B with key 3 at 100%, gives
		/// [3, 7].
		/// </summary>
		public List<int> GetRelevanteUmlageschlüssel()
		{
			var result = new List<int>();
			// nur diejenigen Umlagekonten mit Wert<>0 aus Saldorechnung berücksichtigen
			var relevanteUmlagekonten = Umlagekonten.FindAll(x => Math.Abs(x.SaldoAktJahr) > _Tolerance);
			var usl = relevanteUmlagekonten.FindAll(x => x.Umlageprozent1 > 0 && x.Umlageschlüssel1 != null).Select(x => x.Umlageschlüssel1).ToList();
			usl.AddRange(relevanteUmlagekonten.FindAll(x => x.Umlageprozent2 > 0 && x.Umlageschlüssel2 != null).Select(x => x.Umlageschlüssel2));
			result = usl.Select(x => x.Id).Distinct().ToList();
			return result;
		}

		#endregion
	}
}
