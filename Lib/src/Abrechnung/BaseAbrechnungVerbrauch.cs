/*
 * Loads the data a consumption-based building billing needs: allocation keys, meters and readings,
 * apartment consumption, fuels with units, and the account balances of the period. DoWork then
 * completes that data, checks it and prepares the balances, in that order. KomplettiereData builds
 * the meter, fuel and degree-day helpers that later steps read. SaldenVorbereiten computes the
 * totals, and, when the building bills its own heating, it derives the hot-water share, may reduce
 * fuel postings by the CO2 amount, and splits the heating-plant accounts onto the heating and
 * hot-water accounts. It then seeds storage helpers for storable accounts and assigns VAT periods
 * and balances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung.Net;
using Lib.DB;
using Lib.Enums;
using Lib.Helpers;
using Lib.Helpers.Co2;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Umlagekonto = Lib.Model.Umlagekonto;

namespace Lib.Abrechnung
{
    public class BaseAbrechnungVerbrauch : BaseAbrechnung
    {
        #region Verbrauchsliste laden
        public List<Umlageschlüssel> Umlageschlüsseln { get; set; }
        #endregion

        #region Umlagekontobestände
        public List<UmlagekontoBestand> Umlagekontobestände { get; set; }
        #endregion

        #region Zähler laden
        public List<Zähler> Zählern { get; set; }
        public List<Zählerstand> Zählerstände { get; set; }
        #endregion

        #region Verbräuche laden
        public List<WohnungVerbrauch> WohnungVerbräuche { get; set; }
        #endregion

        #region Gesamtsummen Verbrauch holen
        /// <summary>
        /// Null until SaldenVorbereiten assigns the result of GetGesamt; SetWwFaktor reads its
        /// hot-water consumption, heated area and heat-meter totals.
        /// </summary>
        public Gesamt Gesamt { get; protected set; }
        #endregion

        #region Gradtageperiode bestimmen
        public GradtagePeriodeHelper GradtagePeriodeHelper { get; set; }
        #endregion

        #region BrennstoffHelper
        /// <summary>
        /// Assigned only when AbrechnungMitHeizkosten is true; SetWwFaktor and Co2KostenAnpassen
        /// read its Data.
        /// </summary>
        public BrennstoffHelper BrennstoffHelper { get; set; }
        #endregion

        #region Brennstoffe holen
        public List<Brennstoff> Brennstoffe { get; set; }
        #endregion

        #region Warmwasseraufbereitungskosten
        /// <summary>
        /// Share of the heating-plant costs that goes to hot water; the heating account receives 1
        /// - WwFaktor. For example, 0.3 sends 70 % to heating. It stays 0 unless the building heats
        /// water centrally.
        /// </summary>
        public double WwFaktor { get; set; }
        #endregion

        #region ZählerverbrauchHelper
        public ZählerverbrauchHelper ZählerverbrauchHelper { get; set; }
        #endregion

        #region CO2-Kosten
        /// <summary>
        /// Created only inside Co2KostenAnpassen, so it stays null when no CO2 adjustment runs.
        /// </summary>
        public Co2Helper Co2Helper { get; set; }
        #endregion

        #region Konstruktoren
        /// <summary>
        /// The base constructor runs first, so Database, Gebäude and Periode are available here.
        /// Allocation keys are loaded without a filter, meter and consumption data by building, and
        /// account balances by period.
        /// </summary>
        public BaseAbrechnungVerbrauch(Database database, Abrechnungsoptionen optionen, ReportType reportType) : base(database, optionen, reportType)
        {
            var umlageschlüsselManager = new UmlageschlüsselManager(Database);
            Umlageschlüsseln = umlageschlüsselManager.Select();

            var zählerManager = new ZählerManager(Database);
            Zählern = zählerManager.SelectByGebäude(Gebäude.Id);

            var ständeManager = new ZählerständeManager(Database);
            Zählerstände = ständeManager.SelectByGebäude(Gebäude.Id);

            var wvManager = new WohnungverbrauchManager(Database);
            WohnungVerbräuche = wvManager.SelectByGebäude(Gebäude.Id);

            var brennstoffeManager = new BrennstoffeManager(Database);
            Brennstoffe = brennstoffeManager.SelectWithEinheiten();
            Umlagekontobestände = new UmlagekontobeständeManager(Database).SelectByPeriode(Periode);
        }
        #endregion

        /// <summary>
        /// Daten vervollständigen, prüfen und die Salden vorbereiten.
        /// </summary>
        public override bool DoWork()
        {
            // The return value is ignored, but this step can throw ApplicationException when a
            // heating-cost building has no fuel-cost account.
            KomplettiereData();
            // The check runs only after the helpers are built; a false result stops before any
            // balance is prepared.
            if (!DataOk())
            {
                return false;
            }

            // Passes false for istErfassungsdatumRelevant, which is forwarded to the VAT-period
            // helpers that select postings per period.
            SaldenVorbereiten(false);
            return true;
        }

        /// <summary>
        /// Virtual so derived billings can supply their own meter helper; this version passes the
        /// building's global heat-meter flag and false.
        /// </summary>
        protected virtual ZählerverbrauchHelper GetZählerverbrauchHelper()
        {
            return new ZählerverbrauchHelper(Zählern, Zählerstände, Gebäude.BenutzeGlobalWmz, false);
        }

        protected override bool KomplettiereData()
        {
            // Base completion runs first; the steps below work on Umlagekonten and Buchungen.
            base.KomplettiereData();
            // Must be set before GetGesamt, which hands this helper to the totals calculation.
            ZählerverbrauchHelper = GetZählerverbrauchHelper();

            UmlagekontenManager.KomplettiereEndbestände(Umlagekonten, Umlagekontobestände, Periode);

            if (AbrechnungMitHeizkosten())
            {
                // Takes the first fuel-cost account; a heating-cost billing without one is aborted
                // with an exception.
                var umlagekontoBrennstoff = Umlagekonten.Find(x => x != null && x.IstBrennstoffkosten);
                if (umlagekontoBrennstoff == null)
                {
                    throw new ApplicationException(string.Format("Bei Gebäude mit Id=={0} existiert keine Brennstoff-Umlagekonto!", Gebäude.Id));
                }

                // If no fuel matches BrennstoffId, Brennstoff stays null and Co2MussAnpassen later
                // returns false.
                umlagekontoBrennstoff.Brennstoff = Brennstoffe.Find(x => x != null && x.Id == umlagekontoBrennstoff.BrennstoffId);
                // Only expense postings of the fuel account feed the fuel helper.
                var buchungenBrennstoff = Buchungen.FindAll(x => x != null && x.UmlagekontoId == umlagekontoBrennstoff.Id && x.Buchungstyp == Buchungstyp.Ausgabe);
                BrennstoffHelper = new BrennstoffHelper(Gebäude, umlagekontoBrennstoff, buchungenBrennstoff, Periode);
            }

            // Built whether or not heating costs are billed, because every storage helper created
            // later receives it.
            GradtagePeriodeHelper = new GradtagePeriodeHelper(Periode, MwstsMaxPeriode);
            return true;
        }

        /// <summary>
        /// Scales every posting of the fuel-cost account so that the CO2 amount is removed. With a
        /// fuel total of 10000 and brutto 500, faktor is 0.95; a posting of 2000 becomes 1900, and
        /// its Gesamtbetrag drops by the same 100. Nothing changes when brutto is 0 or the account
        /// has no postings. It runs after SetWwFaktor, whose value it hands to Co2Helper.
        /// </summary>
        private void Co2KostenAnpassen()
        {
            Co2Helper = new Co2Helper(Database, Gebäude);
            Co2Helper.SetVermieterAnteil();
            Co2Helper.SetWwFaktor(WwFaktor);

            var co2Konto = Umlagekonten.Find(x => x.IstBrennstoffkosten);

            double brutto = Co2Helper.BetragGebäudeBrutto;
            if (!brutto.Equals(0) && co2Konto.Buchungen.Count > 0)
            {
                double komplett = BrennstoffHelper.Data.VerbrauchBetrag;
                double faktor = (komplett - brutto) / komplett;

                // The account's list is replaced by the list GetBuchungskopien returns, and only
                // that list is scaled.
                co2Konto.Buchungen = BuchungenManager.GetBuchungskopien(co2Konto.Buchungen);
                foreach (var buchung in co2Konto.Buchungen)
                {
                    double orginalBetrag = buchung.Betrag;

                    buchung.Betrag *= faktor;
                    var correction = orginalBetrag - buchung.Betrag;
                    buchung.Gesamtbetrag = buchung.Gesamtbetrag - correction;
                }
            }
        }

        /// <summary>
        /// The order matters: totals feed the hot-water share, the share feeds the CO2 step and the
        /// split, and VAT periods are set only after all accounts hold their final postings and
        /// helpers.
        /// </summary>
        protected virtual void SaldenVorbereiten(bool istErfassungsdatumRelevant)
        {
            Logger.Log("BaseAbrechnungVerbrauch.SaldenVorbereiten()");
            Logger.IndentLevel++;

            Gesamt = GetGesamt();

            if (Gebäude.HeizkostenabrechnungSelber)
            {
                // WwFaktor must be set here, because both Co2KostenAnpassen and the split read it.
                SetWwFaktor(Gesamt);
                // The CO2 reduction comes before the split, so the heating and hot-water accounts
                // receive the reduced fuel postings.
                if (Co2MussAnpassen()) Co2KostenAnpassen();
                HeizanlagekontenAufHkWwVerteilen(WwFaktor, istErfassungsdatumRelevant);
            }

            BeständeFürLagerfähigeKontenSetzen();

            MwstPeriodenHelper.SetMwstPerioden(Umlagekonten, MwstsPeriode, istErfassungsdatumRelevant);
            MwstPeriodenHelper.SetSaldos(Umlagekonten);

            Logger.IndentLevel--;
            Logger.Log("BaseAbrechnungVerbrauch.SaldenVorbereiten()-finisch");
        }

        /// <summary>
        /// Returns true only for non-Nebenkosten periods and the four listed report types, and only
        /// when the fuel account has a fuel attached. District heating is decided by its energy
        /// carriers; any other fuel uses its own Co2Pflicht flag.
        /// </summary>
        private bool Co2MussAnpassen()
        {
            bool mussAnpassen = false;
            if (PeriodeType != AbrechnungsperiodeType.Nebenkosten)
            {
                if (ReportType == ReportType.Einzelabrechnung || ReportType == ReportType.Mieterabrechnung ||
                    ReportType == ReportType.Jahresabschluss ||
                    ReportType == ReportType.Gesamtabrechnung)
                {
                    var umlagekontoBrennstoff = Umlagekonten.Find(x => x.IstBrennstoffkosten);
                    if (umlagekontoBrennstoff?.Brennstoff != null)
                    {
                        if (umlagekontoBrennstoff.BrennstoffId == Constants.BrennstoffeIds.Ferwärme)
                        {
                            mussAnpassen = IstFernwärmeCo2Pflichtig();
                        }
                        else
                        {
                            mussAnpassen = umlagekontoBrennstoff.Brennstoff.Co2Pflicht;
                        }
                    }
                }
            }

            return mussAnpassen;
        }

        /// <summary>
        /// Finds the building's billing periods that contain the start of Periode. It picks the
        /// heating period when the building has different billing periods, otherwise the other one.
        /// It then loads that period's billing info and energy carriers, and returns true if any
        /// carrier's fuel has Co2Pflicht. A missing period or info, or no carriers, gives false.
        /// </summary>
        private bool IstFernwärmeCo2Pflichtig()
        {
            bool pflichtig = false;

            var peManager = new AbrechnungsperiodenManager(Database);
            var perioden = peManager.SelectByGebäude(Gebäude.Id, false);
            var alleIn = perioden.FindAll(x => x.Periode.IstInPeriode(Periode.Von));

            var hzp = Gebäude.DiffAbrZeiträume ? alleIn.Find(x => x.IstHeizung) : alleIn.Find(x => !x.IstHeizung);
            if (hzp != null)
            {
                var aiManager = new AbrechnungsinfosManager(Database);
                var ai = aiManager.SelectByAbrechnungsperiode(hzp.Id);

                if (ai != null)
                {
                    var etManager = new EnergieträgerManager(Database);
                    var energieträgers = etManager.SelectByAbrechnungsinfo(ai.Id);

                    foreach (var energieträger in energieträgers)
                    {
                        // The loop does not stop at the first hit; the result is the same.
                        if (Brennstoffe.Find(x => x.Id == energieträger.BrennstoffId).Co2Pflicht)
                        {
                            pflichtig = true;
                        }
                    }
                }
            }

            return pflichtig;
        }

        /// <summary>
        /// Each storable account gets two storage helpers without degree-day weighting, one per
        /// allocation share, and each is seeded with the account itself weighted by that share.
        /// </summary>
        private void BeständeFürLagerfähigeKontenSetzen()
        {
            Logger.Log("BaseAbrechnungVerbrauch.BeständeFürLagerfähigeKontenSetzen()");
            Logger.IndentLevel++;
            var lagerfähigUmlagekonten = Umlagekonten.FindAll(x => x != null && x.LagerfähigAll);
            foreach (var umlagekonto in lagerfähigUmlagekonten)
            {
                umlagekonto.Lagerhelper1 = new LagerberechnungHelper(GradtagePeriodeHelper, false);
                umlagekonto.Lagerhelper1.AddLagerKonto(umlagekonto, umlagekonto.Umlageanteil1);

                umlagekonto.Lagerhelper2 = new LagerberechnungHelper(GradtagePeriodeHelper, false);
                umlagekonto.Lagerhelper2.AddLagerKonto(umlagekonto, umlagekonto.Umlageanteil2);
            }
            Logger.IndentLevel--;
            Logger.Log("BaseAbrechnungVerbrauch.BeständeFürLagerfähigeKontenSetzen()-finisch");
        }

        /// <summary>
        /// Only runs the calculation for heating-cost billings; otherwise WwFaktor keeps its
        /// current value. Decentral hot water yields 0.
        /// </summary>
        protected virtual void SetWwFaktor(Gesamt gesamt)
        {
            Logger.Log("BaseAbrechnung.SetWwFaktor()");
            Logger.IndentLevel++;
            if (AbrechnungMitHeizkosten())
            {
                try
                {
                    double wert = 0;
                    if (Gebäude.WwAufbereitungIstZentral)
                    {
                        wert = HeizkostenBerechnung.GetWwFactor(Gebäude, BrennstoffHelper.Data.VerbrauchMenge, gesamt.Warmwasserverbrauch,
                            gesamt.BeheizteOderGanzeFürAlle, gesamt.Wärmezähler);
                    }
                    WwFaktor = wert;
                }
                catch (Exception e)
                {
                    // Any failure is rethrown as ApplicationException carrying only the original
                    // message.
                    throw new ApplicationException(e.Message);
                }
            }

            Logger.IndentLevel--;
            Logger.Log(string.Format("BaseAbrechnung.SetWwFaktor()-finisch, WwFaktor={0}", WwFaktor));
        }

        /// <summary>
        /// Runs only when both a heating account and a hot-water account exist. Heating helpers use
        /// degree days when the matching allocation key's distribution type is Gradtage; hot-water
        /// helpers never do.
        /// </summary>
        protected virtual void HeizanlagekontenAufHkWwVerteilen(double wwFaktor, bool istErfassungsdatumRelevant)
        {
            Logger.Log("BaseAbrechnungVerbrauch.HeizanlagekontenAufHkWwVerteilen()");
            Logger.IndentLevel++;
            var hkUmlagekonto = Umlagekonten.Find(x => x != null && x.IstHeizkosten);
            var wwUmlagekonto = Umlagekonten.Find(x => x != null && x.IstWarmwasseraufbereitung);

            if (hkUmlagekonto != null && wwUmlagekonto != null)
            {
                Logger.Log("Setze Lagerhelper für hk und ww-Konten");
                var lHelp1 = UmlagekontoHelper.GetVerteilungstyp(hkUmlagekonto.Umlageschlüssel1, true);
                bool lagerfähig1 = lHelp1 == Verteilungstyp.Gradtage;

                var lHelp2 = UmlagekontoHelper.GetVerteilungstyp(hkUmlagekonto.Umlageschlüssel2, true);
                bool lagerfähig2 = lHelp2 == Verteilungstyp.Gradtage;

                hkUmlagekonto.Lagerhelper1 = new LagerberechnungHelper(GradtagePeriodeHelper, lagerfähig1);
                hkUmlagekonto.Lagerhelper2 = new LagerberechnungHelper(GradtagePeriodeHelper, lagerfähig2);

                wwUmlagekonto.Lagerhelper1 = new LagerberechnungHelper(GradtagePeriodeHelper, false);
                wwUmlagekonto.Lagerhelper2 = new LagerberechnungHelper(GradtagePeriodeHelper, false);

                var heizKonten = Umlagekonten.FindAll(x => x != null && x.GehörtZuHeizanlage);
                var brennstoffKonto = heizKonten.Find(x => x != null && x.IstBrennstoffkosten);
                // Taken from the property, while the storable branch below uses the wwFaktor
                // argument. SaldenVorbereiten passes WwFaktor, so both hold the same value there.
                double kFaktor = 1 - WwFaktor;
                // A storable fuel account goes into the storage helpers instead. With WwFaktor
                // 0.25 and a share of 0.5, heating gets weight 0.375 and hot water 0.125. It is
                // then removed from heizKonten so its postings are not distributed a second time.
                if (brennstoffKonto != null && brennstoffKonto.LagerfähigAll)
                {
                    Logger.Log("brennstoffKonto.LagerfähigAll==true. Wird zu hk-ww-Konten hinzugefügt und soll nicht mehr berücksichtigt werden!!!" );
                    hkUmlagekonto.Lagerhelper1.AddLagerKonto(brennstoffKonto, kFaktor * hkUmlagekonto.Umlageanteil1);
                    hkUmlagekonto.Lagerhelper2.AddLagerKonto(brennstoffKonto, kFaktor * hkUmlagekonto.Umlageanteil2);

                    wwUmlagekonto.Lagerhelper1.AddLagerKonto(brennstoffKonto, wwFaktor * wwUmlagekonto.Umlageanteil1);
                    wwUmlagekonto.Lagerhelper2.AddLagerKonto(brennstoffKonto, wwFaktor * wwUmlagekonto.Umlageanteil2);
                    heizKonten.Remove(brennstoffKonto);
                }
                Logger.Log("Alle Heizanlage-Konten werden auf hk-ww-Konten verteilt!!!");
                // The remaining heating-plant postings, scaled by kFaktor, are joined with the
                // heating account's own unscaled postings and then summed per VAT period.
                var sourceBuchungenHk = GetBuchungenMitFaktor(heizKonten, kFaktor);
                sourceBuchungenHk.AddRange(hkUmlagekonto.Buchungen);
                BeständeVerteilen(hkUmlagekonto, sourceBuchungenHk, istErfassungsdatumRelevant);

                var sourceBuchungenWw = GetBuchungenMitFaktor(heizKonten, WwFaktor);
                sourceBuchungenWw.AddRange(wwUmlagekonto.Buchungen);
                BeständeVerteilen(wwUmlagekonto, sourceBuchungenWw, istErfassungsdatumRelevant);
            }
            Logger.IndentLevel--;
            Logger.Log("BaseAbrechnungVerbrauch.HeizanlagekontenAufHkWwVerteilen()-finisch");
        }

        /// <summary>
        /// Sums the postings once and hands the same list to both helpers, each weighted by its own
        /// allocation share.
        /// </summary>
        private void BeständeVerteilen(Umlagekonto umlagekonto, List<Buchung> buchungen, bool istErfassungsdatumRelevant)
        {
            var bestände = GetBeständeJeMwstPeriode(buchungen, istErfassungsdatumRelevant);
            umlagekonto.Lagerhelper1.AddBestände(bestände, umlagekonto.Umlageanteil1);
            umlagekonto.Lagerhelper2.AddBestände(bestände, umlagekonto.Umlageanteil2);
        }

        /// <summary>
        /// Only VAT periods of the full-rate type are used. A period without postings adds no
        /// entry, because GetSummierteBestand returns null for it.
        /// </summary>
        private List<Lib.Parameters.Bestand> GetBeständeJeMwstPeriode(List<Buchung> buchungen, bool istErfassung)
        {
            var bestände = new List<Lib.Parameters.Bestand>();
            foreach (var mwstp in MwstsPeriode.FindAll(x => x != null && x.MwstTypId == (int)MwstTypen.Voll))
            {
                var bList = MwstPeriodenHelper.GetPeriodeBuchungen(buchungen, mwstp.Periode, istErfassung);
                var summi = GetSummierteBestand(bList, mwstp.Von);
                if (summi != null)
                {
                    bestände.Add(summi);
                }
            }

            return bestände;
        }

        /// <summary>
        /// Returns null for an empty list. Otherwise the total is dated at the VAT period start,
        /// null postings are skipped and a missing Gesamtbetrag counts as 0. A list of only nulls
        /// still yields a zero total.
        /// </summary>
        private Lib.Parameters.Bestand GetSummierteBestand(List<Lib.Model.Buchung> buchungen, DateTime buchungsdatum)
        {
            Lib.Parameters.Bestand result = null;
            if (buchungen.Count > 0)
            {
                result = new Lib.Parameters.Bestand { Datum = buchungsdatum };
                foreach (var buchung in buchungen.Where(x => x != null))
                {
                    result.Betrag += buchung.Betrag;
                    result.Menge += buchung.Menge;
                    result.GesamtBetrag += buchung.Gesamtbetrag.GetValueOrDefault();
                }
            }

            return result;
        }

        /// <summary>
        /// Each posting is copied with GetNewCopy and its amounts are scaled, so the source
        /// accounts keep their values. With faktor 0.7, 1000 becomes 700. A null Gesamtbetrag stays
        /// null, and null accounts are skipped.
        /// </summary>
        protected List<Buchung> GetBuchungenMitFaktor(List<Umlagekonto> quelleList, double faktor)
        {
            Logger.Log("BaseAbrechnungVerbrauch.GetBuchungenMitFaktor()");
            Logger.IndentLevel++;

            var buchungen = new List<Buchung>();
            foreach (var uk in quelleList.Where(x => x != null))
            {
                Logger.Log("Umlagekonto:" + uk.BezeichnungMitNummer);
                foreach (var b in uk.Buchungen)
                {
                    Logger.Log(string.Format("   Add Buchung: Betrag={0}", b.Betrag));
                    Buchung bNeu = b.GetNewCopy();
                    bNeu.Betrag = b.Betrag * faktor;
                    bNeu.Gesamtbetrag = b.Gesamtbetrag * faktor;
                    buchungen.Add(bNeu);
                }
            }
            Logger.IndentLevel--;
            Logger.Log("BaseAbrechnungVerbrauch.GetBuchungenMitFaktor()-finisch");
            return buchungen;
        }

        /// <summary>
        /// Depends on ZählerverbrauchHelper, which KomplettiereData sets, so it must not be called
        /// before that step.
        /// </summary>
        protected Gesamt GetGesamt()
        {
            return Abrechnungshelper.GetGesamtSummen(Wohnungen, ZählerverbrauchHelper, Periode);
        }
    }
}
