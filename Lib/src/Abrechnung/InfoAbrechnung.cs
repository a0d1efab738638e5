/*
 * Computes energy information for one building and period. The constructor loads everything from
 * Database: building, period, fuel account with its expense bookings, fuel, apartments, tenants
 * and owners overlapping the period, meters, readings, account balances and addresses, and it
 * throws when building, period or fuel account is missing. DoWork comes next: it checks that the
 * needed meters exist, builds the helpers and building totals, splits the total fuel kWh into hot
 * water and heating, and asks through the static FrageMessage event whether to go on despite
 * missing readings. GetAnteil, GetHeizungKwh and GetWarmwasserKwh then scale those sums by each
 * apartment's consumption share and depend on _gesamt and ZählerverbrauchHelper, which only DoWork
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Constants;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Abrechnung
{
    public class InfoAbrechnung
    {
        /// <summary>
        /// Building-wide totals set in VorbereiteZumKalkulieren; they are the denominators of every
        /// per-apartment share.
        /// </summary>
        private Gesamt _gesamt;
        /// <summary>
        /// Static, so a handler receives questions from every instance; with no handler attached
        /// OnFrage returns 0, which counts as continuing.
        /// </summary>
        public static event EventHandler<FrageEventArgs> FrageMessage;

        public Database Database { get; }
        public Abrechnungsoptionen Optionen { get; }
        /// <summary>
        /// Brennstoff is set in the constructor; the energy figures are set in FillData.
        /// </summary>
        public Daten Data { get; }
        public Gebäude Gebäude { get; }
        public AbrechnungsperiodeType PeriodeType { get; }
        public Umlagekonto Brennstoffkonto { get; }
        public Periode Periode { get; }
        public List<Wohnung> Wohnungen { get; }
        public List<Mieter> Mieters { get; }
        public List<Eigentümer> Eigentümers { get; }
        public List<Zähler> Zählern { get; }
        public List<Zählerstand> Zählerstände { get; }
        public List<UmlagekontoBestand> Umlagekontobestände { get; }
        public List<Adresse> Adressen { get; set; }
        public List<MieterAdresse> MieterAdressen { get; set; }
        public List<EigentümerAdresse> EigentümerAdressen { get; set; }

        /// <summary>
        /// Created in KomplettiereData and needed by GetGesamtSummen, GetVerbrauch and the readings
        /// check.
        /// </summary>
        public ZählerverbrauchHelper ZählerverbrauchHelper { get; set; }

        public BrennstoffHelper BrennstoffHelper { get; private set; }

        /// <summary>
        /// The order matters: Gebäude must load before PeriodeType and HkPeriodeOk, and Periode
        /// before the bookings, tenants, owners and balances, which are all filtered by it.
        /// </summary>
        public InfoAbrechnung(Database database, Abrechnungsoptionen optionen)
        {
            Data = new Daten();
            Database = database;
            Optionen = optionen;
            Gebäude = new GebäudenManager(Database).Select(Optionen.GebäudeId, false) ?? throw new NullReferenceException("Gebäude");
            PeriodeType = GetAbrechnungsperiodeType(Gebäude.DiffAbrZeiträume, optionen.IstNebenkostenPeriode);
            HkPeriodeOk();

            Periode = GetPeriode(optionen);
            Brennstoffkonto = new UmlagekontenManager(Database).SelectBrennstoffkonto(Optionen.GebäudeId);
            if (Brennstoffkonto == null)
                throw new ApplicationException($@"Bei Gebäude mit Id=={Gebäude.Id} existiert keine Brennstoff-Umlagekonto!");

            // Replaces the account's bookings with only those of type Ausgabe in the period, which
            // BrennstoffHelper later reads.
            Brennstoffkonto.Buchungen = GetBuchungen(Brennstoffkonto.Id).FindAll(x => x.Buchungstyp == Buchungstyp.Ausgabe);
            var brennstoffId = Brennstoffkonto.BrennstoffId;
            if (brennstoffId == null)
                throw new NullReferenceException(@"BrennstoffId bei Umlagekonto ist null");

            Data.Brennstoff = new BrennstoffeManager(Database).Select(brennstoffId.Value, false);
            Wohnungen = GetWohnungen();
            Mieters = GetMieters(Periode);
            Eigentümers = GetEigentümers(Periode);
            Zählern = new ZählerManager(Database).SelectByGebäude(Gebäude.Id);
            Zählerstände = new ZählerständeManager(Database).SelectByGebäude(Gebäude.Id);
            Umlagekontobestände = new UmlagekontobeständeManager(Database).SelectByPeriode(Periode);
            Adressen = new AdressenManager(Database).Select();
            MieterAdressen = new MieteradressenManager(Database).Select();
            EigentümerAdressen = new EigentümeradressenManager(Database).Select();
        }

        /// <summary>
        /// Loads all units of the building, completes their object types, then keeps only those
        /// where IstWohnung holds; the other units get no shares and no meter checks.
        /// </summary>
        private List<Wohnung> GetWohnungen()
        {
            var wohnungenManager = new WohnungenManager(Database);
            var wohnungens = wohnungenManager.SelectByGebäude(Gebäude.Id, true);
            wohnungenManager.KomplettiereObjekttypen(wohnungens);
            return wohnungens.FindAll(x => x.IstWohnung);
        }

        /// <summary>
        /// Returns false only when readings are missing and the answer is neither 6 nor 0; a
        /// missing meter throws an InfoException instead of returning false.
        /// </summary>
        public bool DoWork()
        {
            bool result = false;
            if (DataOk())
            {
                VorbereiteZumKalkulieren();
                FillData();
                result = WeiterAuchWennZählerstände();
            }

            return result;
        }

        /// <summary>
        /// Example: HeizungKwh 8000 and WarmwasserKwh 2000 make GesamtKwh 10000; an apartment with
        /// heating share 0.1 and hot-water share 0.25 gets (800 + 500) / 10000 = 0.13. A GesamtKwh
        /// of 0 yields NaN or infinity.
        /// </summary>
        public double GetAnteil(int wohnungId)
        {
            return (GetHeizungKwh(wohnungId) + GetWarmwasserKwh(wohnungId)) / Data.GesamtKwh;
        }

        public double GetHeizungKwh(int wohnungId)
        {
            return Data.HeizungKwh * GetHeizungAnteil_(wohnungId);
        }

        public double GetWarmwasserKwh(int wohnungId)
        {
            return Data.WarmwasserKwh * GetWarmwasserAnteil_(wohnungId);
        }

        /// <summary>
        /// Chooses the share by distribution type: key 16 consumption over total hot water for the
        /// Warmwasser types and WärmezählerGlobal, key 13 consumption over the heat meter total for
        /// WärmezählerProWohnung, and heated area over total heated area for the Meter types. An
        /// unknown apartment id or unlisted type gives 0.
        /// </summary>
        private double GetWarmwasserAnteil_(int wohnungId)
        {
            var anteil = 0.0;
            var wohnung = Wohnungen.Find(x => x.Id == wohnungId);
            if (wohnung != null)
                switch (Gebäude.WwVerteilungTyp)
                {
                    case WwVerteilungDb.WärmezählerGlobal:
                    case WwVerteilungDb.WarmwasserHeizkessel:
                    case WwVerteilungDb.WarmwasserBrennwertanlage:
                    case WwVerteilungDb.WarmwasserFernwärme:
                        anteil = GetVerbrauch(wohnungId, 16) / _gesamt.Warmwasserverbrauch;
                        break;
                    case WwVerteilungDb.WärmezählerProWohnung:
                        anteil = GetVerbrauch(wohnungId, 13) / _gesamt.Wärmezähler;
                        break;
                    case WwVerteilungDb.MeterHeizkessel:
                    case WwVerteilungDb.MeterBrennwertanlage:
                    case WwVerteilungDb.MeterFernwärme:
                        anteil = wohnung.GetFlächeBeheizt(Periode) / _gesamt.BeheizteFläche;
                        break;
                }

            return anteil;
        }

        /// <summary>
        /// Meter types need no readings, so they add no key to the missing-readings check.
        /// </summary>
        private int? GetRelevantesWarmwasserkeyId()
        {
            switch (Gebäude.WwVerteilungTyp)
            {
                case WwVerteilungDb.WärmezählerGlobal:
                case WwVerteilungDb.WärmezählerProWohnung:
                    return 13;
                case WwVerteilungDb.WarmwasserBrennwertanlage:
                case WwVerteilungDb.WarmwasserFernwärme:
                case WwVerteilungDb.WarmwasserHeizkessel:
                    return 16;
                default: return null;
            }
        }

        /// <summary>
        /// Heating share is the apartment's key 6 consumption over the building's
        /// HkVerbrauchseinheiten total, e.g. 120 of 1200 units gives 0.1.
        /// </summary>
        private double GetHeizungAnteil_(int wohnungId)
        {
            return GetVerbrauch(wohnungId, 6) / _gesamt.HkVerbrauchseinheiten;
        }

        /// <summary>
        /// Adds up all consumption records of the apartment in Periode with the given key, so
        /// several meters of one kind add together; none gives 0.
        /// </summary>
        private double GetVerbrauch(int wohnungId, int umlageschlüsselId)
        {
            return ZählerverbrauchHelper.GetVerbräuche(wohnungId, Periode, false).FindAll(x => x.UmlageschlüsselId == umlageschlüsselId).Sum(x => x.Verbrauch);
        }

        /// <summary>
        /// KomplettiereData must run first because it creates the ZählerverbrauchHelper that
        /// GetGesamtSummen reads.
        /// </summary>
        private void VorbereiteZumKalkulieren()
        {
            KomplettiereData();
            _gesamt = Abrechnungshelper.GetGesamtSummen(Wohnungen, ZählerverbrauchHelper, Periode);
        }

        /// <summary>
        /// Each check throws an InfoException on the first problem, so this returns true whenever
        /// it returns at all.
        /// </summary>
        private bool DataOk()
        {
            HeizkostenverbrauchseinheitenVorhanden();
            WarmwasserzählerVorhanden();
            return true;
        }

        private void HeizkostenverbrauchseinheitenVorhanden()
        {
            var zählerns = Zählern.FindAll(x => x.UmlageschlüsselId == UmlageschlüsselIds.HeizkostenVerbrauchseinheiten);
            ThrowExceptionWennNotOk(zählerns, @"Heizkosten-Verbrauchseinheiten");
        }

        /// <summary>
        /// Collects every apartment that has no meter in the given list, one name per line, and
        /// throws once naming all of them; if every apartment has a meter, or there are none,
        /// nothing is thrown.
        /// </summary>
        private void ThrowExceptionWennNotOk(List<Zähler> zählern, string zählertyp)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var wohnung in Wohnungen)
            {
                if (!zählern.Exists(x => x.WohnungId == wohnung.Id))
                    sb.AppendLine(wohnung.BezeichnungMitNummer);
            }

            if (sb.ToString().Length > 0)
            {
                var message = @"Es wurden keine " + zählertyp + @" erfasst." + Environment.NewLine + @"Dies betrifft folgende Wohnung(en):" + Environment.NewLine +
                                   Environment.NewLine + sb + Environment.NewLine + @"Erfassen Sie " + zählertyp + @"  in den" + Environment.NewLine + @"genannten Wohnungen für die Berechnung des" + Environment.NewLine + @"Energieverbrauchs.";
                throw new InfoException(message, @"Keine " + zählertyp, InfoException.MessageBoxImage.Information);
            }
        }

        private void WarmwasserzählerVorhanden()
        {
            // A global heat meter is one with the Wärmezähler key and no WohnungId.
            if (Gebäude.WwVerteilungTyp == WwVerteilungDb.WärmezählerGlobal)
            {
                if (Zählern.Find(x => x.UmlageschlüsselId == UmlageschlüsselIds.Wärmezähler && x.WohnungId == null) == null)
                    throw new InfoException(@"Es wurde kein globaler Wärmezähler im Gebäude erfasst." + Environment.NewLine + @"Erfassen Sie einen globalen Wärmezähler für die Berechnung des Energieverbrauchs.", @"Kein globaler Wärmezähler", InfoException.MessageBoxImage.Information);
            }

            if (Gebäude.WwVerteilungTyp == WwVerteilungDb.WärmezählerProWohnung)
            {
                var zählerns = Zählern.FindAll(x => x.UmlageschlüsselId == UmlageschlüsselIds.Wärmezähler && x.WohnungId != null);
                ThrowExceptionWennNotOk(zählerns, "Wärmezähler");
            }

            // WärmezählerGlobal also needs per-apartment warm-water meters, because its shares use
            // key 16 consumption.
            if (Gebäude.WwVerteilungTyp == WwVerteilungDb.WarmwasserBrennwertanlage || Gebäude.WwVerteilungTyp == WwVerteilungDb.WarmwasserFernwärme || Gebäude.WwVerteilungTyp == WwVerteilungDb.WarmwasserHeizkessel || Gebäude.WwVerteilungTyp == WwVerteilungDb.WärmezählerGlobal)
            {
                var zählerns = Zählern.FindAll(x => x.UmlageschlüsselId == UmlageschlüsselIds.WasserverbrauchWarm);
                ThrowExceptionWennNotOk(zählerns, @"Warmwasserzähler");
            }
        }

        /// <summary>
        /// Needs BrennstoffHelper and _gesamt from VorbereiteZumKalkulieren. Example: 1000 fuel
        /// units at Heizwert 10 give 10000 kWh; with 2000 kWh of hot water, heating gets 8000 kWh.
        /// </summary>
        private void FillData()
        {
            Data.Heizwert = Gebäude.Heizwert;
            Data.GesamtMenge = BrennstoffHelper.Data.VerbrauchMenge;
            Data.GesamtKwh = Data.GesamtMenge * Gebäude.Heizwert;
            Data.WarmwasserMenge = _gesamt.Warmwasserverbrauch;
            Data.WarmwasserKwh = GetWarmwasserKwh(_gesamt);
            Data.HeizungKwh = Data.GesamtKwh - Data.WarmwasserKwh;
        }

        /// <summary>
        /// An empty report means nothing is missing and the run goes on without asking; otherwise
        /// an answer of 6 or 0 continues.
        /// </summary>
        private bool WeiterAuchWennZählerstände()
        {
            var result = true;
            var stadtReport = ZählerständeHelper.GetZählerständeMeldung(Periode, GetRelevanteUmlageschlüssel(), ZählerverbrauchHelper.Zählern, Wohnungen, Mieters, Eigentümers);
            if (!string.IsNullOrEmpty(stadtReport))
            {
                var message = @"Folgende Zählerstände/Anteile fehlen:" + Environment.NewLine + Environment.NewLine + stadtReport + Environment.NewLine + Environment.NewLine + "Möchten Sie trotzdem weitermachen?";
                var x = OnFrage(message, true);
                result = x == 6 || x == 0;
            }

            return result;
        }

        /// <summary>
        /// Key 6 is always checked; the hot-water key is added only for types that have one.
        /// </summary>
        private List<int> GetRelevanteUmlageschlüssel()
        {
            var lst = new List<int>();
            lst.Add(6);
            var key = GetRelevantesWarmwasserkeyId();
            if (key != null)
                lst.Add(key.Value);

            return lst;
        }

        /// <summary>
        /// Handlers run synchronously and write their answer into IntResult, which is read after
        /// the call returns.
        /// </summary>
        private int OnFrage(string message, bool ausrufezeichen)
        {
            var result = 0;
            if (FrageMessage != null)
            {
                var e = new FrageEventArgs(message, null, ausrufezeichen);
                FrageMessage(this, e);
                result = e.IntResult;
            }

            return result;
        }

        /// <summary>
        /// Hot water that is not prepared centrally counts as 0 kWh, so FillData assigns all fuel
        /// energy to heating. Gebäude is passed as IHeizdaten, so its DataOk checks may throw an
        /// ApplicationException here.
        /// </summary>
        private double GetWarmwasserKwh(Gesamt gesamt)
        {
            var result = 0.0;
            if (Gebäude.WwAufbereitungIstZentral)
            {
                result = HeizkostenBerechnung.GetWarmwasserKwh(Gebäude, BrennstoffHelper.Data.VerbrauchMenge,
                    gesamt.Warmwasserverbrauch, gesamt.BeheizteOderGanzeFürAlle, gesamt.Wärmezähler);
            }

            return result;
        }

        /// <summary>
        /// Rejects an information run over the Nebenkosten period when the building keeps separate
        /// accounting periods.
        /// </summary>
        private void HkPeriodeOk()
        {
            if (Gebäude.DiffAbrZeiträume && PeriodeType == AbrechnungsperiodeType.Nebenkosten)
                throw new ApplicationException(@"Die Abrechnungsinformation für das Gebäude " + Gebäude.BezeichnungMitNummer + @" wird nicht erstellt, da als Abrechnungsperiode die Nebenkostenperiode gewählt wurde!");
        }

        /// <summary>
        /// Adresses are attached to owners and tenants, fuel account measurements are completed for
        /// the period, and the BrennstoffHelper is built last from the completed account.
        /// </summary>
        private void KomplettiereData()
        {
            EigentümerManager.KomplettiereAdressen(Eigentümers, EigentümerAdressen, Adressen);
            MieterManager.KomplettiereAdressen(Mieters, MieterAdressen, Adressen);
            VerbrauchHelper.KomplettiereMessungen(Brennstoffkonto, Umlagekontobestände, Periode);
            ZählerverbrauchHelper = new ZählerverbrauchHelper(Zählern, Zählerstände, Gebäude.BenutzeGlobalWmz, false);
            BrennstoffHelper = GetBrennstoffHelper();
        }

        /// <summary>
        /// The end balance is completed for the period before the helper is built, so the helper
        /// sees the updated account.
        /// </summary>
        private BrennstoffHelper GetBrennstoffHelper()
        {
            UmlagekontenManager.KomplettiereEndbestand(Brennstoffkonto, Umlagekontobestände, Periode);
            return new BrennstoffHelper(Gebäude, Brennstoffkonto, Brennstoffkonto.Buchungen, Periode);
        }

        /// <summary>
        /// Example: without separate periods the result is NebenUndHeizkosten whatever the option
        /// says; with separate periods and nebenkostenPeriode true it is Nebenkosten, which
        /// HkPeriodeOk then rejects.
        /// </summary>
        private AbrechnungsperiodeType GetAbrechnungsperiodeType(bool diffAbrZeiträume, bool nebenkostenPeriode)
        {
            if (!diffAbrZeiträume)
                return AbrechnungsperiodeType.NebenUndHeizkosten;
            return !nebenkostenPeriode ? AbrechnungsperiodeType.Heizkosten : AbrechnungsperiodeType.Nebenkosten;
        }

        /// <summary>
        /// Abrechnungsperiode must be set even when a BenutzerdefiniertePeriode overrides it.
        /// </summary>
        private static Periode GetPeriode(Abrechnungsoptionen optionen)
        {
            if (optionen.Abrechnungsperiode == null)
                throw new ApplicationException("In die Abrechnung wurde keine Abrechnungsperiode übergegeben!");

            return optionen.BenutzerdefiniertePeriode ?? optionen.Abrechnungsperiode.Periode;
        }

        /// <summary>
        /// Loads the account's bookings within the period and drops the saldo bookings.
        /// </summary>
        private List<Buchung> GetBuchungen(int umlagekontoId)
        {
            return BuchungenManager.FiltereSaldoBuchungenRaus(new BuchungenManager(Database).SelectByKontoUndPeriode(BuchungskontoType.Umlagekonto, umlagekontoId, Periode), Periode);
        }

        /// <summary>
        /// Keeps tenants whose tenancy overlaps the period, including one that only touches a
        /// boundary day; null entries are dropped.
        /// </summary>
        private List<Mieter> GetMieters(Periode periode)
        {
            return new MieterManager(Database).SelectByGebäude(Gebäude.Id).FindAll(x => x != null && x.Von <= periode.Bis && x.Bis >= periode.Von);
        }

        private List<Eigentümer> GetEigentümers(Periode periode)
        {
            return new EigentümerManager(Database).SelectByGebäude(Gebäude.Id).FindAll(x => x != null && x.Von <= periode.Bis && x.Bis >= periode.Von);
        }

        /// <summary>
        /// Result figures of one run; HeizungKwh is always GesamtKwh minus WarmwasserKwh.
        /// </summary>
        public class Daten
        {
            public Brennstoff Brennstoff { get; set; }
            public double Heizwert { get; set; }
            public double GesamtMenge { get; set; }
            public double GesamtKwh { get; set; }
            public double WarmwasserMenge { get; set; }
            public double WarmwasserKwh { get; set; }
            public double Verbrauch { get; set; }
            public double HeizungKwh { get; set; }
        }
    }
}
