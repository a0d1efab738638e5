/*
 * Works out a building's CO2 cost for the heating billing period and how it is split between
 * landlord and tenants. The constructor does the groundwork once: fuel consumption times calorific
 * value gives energy, times the emission factor gives CO2, and divided by living area gives CO2
 * per square metre. It then loads VAT rates and computes net, VAT and gross cost through
 * SetNewMwstTypId. Callers must set the landlord share (SetVermieterAnteil) and the hot-water
 * factor (SetWwFaktor) before GetKosten or GetUmlagekontoCo2, because both read these values,
 * which otherwise stay 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung;
using Lib.Constants;
using Lib.DB;
using Lib.Extensions;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Helpers.Co2
{
    public class Co2Helper
    {
        private readonly Database _database;

        private readonly Gebäude _gebäude;
        private readonly Periode _periode;
        private double _wwFaktor;
        private Mwst _mwst;

        public Co2Helper(Database database, Gebäude gebäude)
        {
            Logger.Log("Co2Helper.Constructor");
            Logger.IndentLevel++;

            _database = database;

            _gebäude = gebäude;
            _periode = _gebäude.AbrechnungsperiodeHeizkosten.Periode;

            Emissionsfaktor = _gebäude.Emissionsfaktor;
            // Example: 10,000 units of fuel × calorific value 10 × emission factor 0.2 gives
            // 20,000 kg CO2, and over 1,000 m² that is 20 kg/m².
            double brennstoffVerbrauch = GetBrennstoffVerbrauch(_database, _gebäude);
            Energiegehalt = (brennstoffVerbrauch * _gebäude.Heizwert);
            Wohnfläche = GetWohnfläche();
            Co2Ausstoß = Energiegehalt * Emissionsfaktor;
            // A zero living area makes this infinite, or NaN if the CO2 is also 0; both land in
            // the top 95 % band of the landlord table.
            Co2ProMeter = Co2Ausstoß / Wohnfläche;

            // Must be loaded before SetNewMwstTypId, because GetMwst reads MwstList.
            MwstList = new MwstManager(_database).Select();

            SetNewMwstTypId(_gebäude.MwstTypId);

            IstFernwärme = IstFernwärme_(database, gebäude.Id);

            Logger.IndentLevel--;
            Logger.Log("Co2Helper.Constructor - finisch");
        }

        public List<Mwst> MwstList { get; }

        public Gebäude Gebäude => _gebäude;

        public bool IstFernwärme { get; }

        public double Emissionsfaktor { get; }
        public double Energiegehalt { get; }
        public double Co2Ausstoß { get; }
        public double Wohnfläche { get; }
        public double Co2ProMeter { get; }

        /// <summary>
        /// Settable, but SetNewMwstTypId recomputes all four amounts together, overwriting manual
        /// values.
        /// </summary>
        public double BetragGebäudeNetto { get; set; }
        public double MwstProzent { get; set; }
        public double MwstBetrag { get; set; }
        public double BetragGebäudeBrutto { get; set; }
        public double VermieterAnteil { get; set; }

        public double MieterAnteil => 1.0 - VermieterAnteil;

        /// <summary>
        /// Convert.ToInt32 rounds half to even, so a share of 0.125 gives 12 % to the landlord and
        /// 88 % to the tenants.
        /// </summary>
        public int VermieterAnteilProzent => Convert.ToInt32(VermieterAnteil * 100);
        public int MieterAnteilProzent => 100 - VermieterAnteilProzent;

        /// <summary>
        /// Only the landlord amount is rounded to cents; tenants get the remainder of the gross
        /// instead of a separately rounded share, e.g. gross 10.00 at 0.3 gives 3.00 and 7.00.
        /// </summary>
        public double BetragAlleVermieter => (BetragGebäudeBrutto * VermieterAnteil).Round();

        public double BetragAlleMieter => BetragGebäudeBrutto - BetragAlleVermieter;

        /// <summary>
        /// Fraction of the amount that goes to the hot-water account; GetNewBetragKosten gives the
        /// rest to heating.
        /// </summary>
        public void SetWwFaktor(double wwFaktor)
        {
            _wwFaktor = wwFaktor;
        }

        /// <summary>
        /// Recomputes the whole cost chain for another VAT type: the rate, the per-period net CO2
        /// costs, VAT rounded to cents and the gross, e.g. net 900 at 19 % gives 171 VAT and 1,071
        /// gross.
        /// </summary>
        public void SetNewMwstTypId(int mwstTypId)
        {
            _mwst = GetMwst(mwstTypId);
            MwstProzent = _mwst.Prozent;

            List<Co2Periode> co2Perioden = GetCo2Perioden(_periode, Co2Ausstoß, MwstProzent);

            BetragGebäudeNetto = GetCo2KostenGesamt(co2Perioden);

            MwstBetrag = (BetragGebäudeNetto * MwstProzent / 100.0).Round();
            BetragGebäudeBrutto = (BetragGebäudeNetto + MwstBetrag);
        }

        /// <summary>
        /// Takes the first entry of the requested VAT type among those valid in the billing period.
        /// If there is none, a default-constructed Mwst is returned instead of failing.
        /// </summary>
        private Mwst GetMwst(int mwstTypId)
        {
            List<Mwst> mwstPerioden = BaseAbrechnung.GetMwstPerioden(MwstList, _periode);

            List<Mwst> mwstsPeriode = mwstPerioden.FindAll(x => x.MwstTypId == mwstTypId);
            if (mwstsPeriode.Count > 0)
            {
                return mwstsPeriode[0];
            }

            return new Mwst();
        }

        /// <summary>
        /// Builds an unsaved account for the CO2 share: id -1 for heating and -2 for hot water. It
        /// keeps the original keys and key percentage, and its allocation percentage is the
        /// tenants' share, so the landlord share must be set first.
        /// </summary>
        public Umlagekonto GetUmlagekontoCo2(Umlagekonto umlagekonto)
        {
            Umlagekonto umlageCo2 = new Umlagekonto
            {
                Id = umlagekonto.IstHeizkosten ? -1 : -2,
                Bezeichnung = umlagekonto.IstHeizkosten ? "CO2-Kosten (Heizkosten)" : "CO2-Kosten (Warmwasseraufbereitung)",
                Umlageschlüssel1 = umlagekonto.Umlageschlüssel1,
                Umlageschlüssel2 = umlagekonto.Umlageschlüssel2,
                Umlageprozent = MieterAnteilProzent,
                Umlageprozent1 = umlagekonto.Umlageprozent1
            };

            return umlageCo2;
        }

        public void SetVermieterAnteil(int vermieterAnteilInProzent)
        {
            // A whole percentage, e.g. 30 becomes 0.3.
            VermieterAnteil = (vermieterAnteilInProzent / 100.0);
        }

        public void SetVermieterAnteil()
        {
            VermieterAnteil = GetVermieterAnteil();
        }

        /// <summary>
        /// Builds a new cost period for each existing one, whose two allocation keys carry rescaled
        /// amounts (see GetKostenUmlageschlüssel) together with the original shares, share changes
        /// and VAT period. The CO2 VAT rate replaces the account's rate.
        /// </summary>
        public KostenPerioden GetKosten(KostenPerioden kostenPerioden, Umlagekonto umlagekonto, bool istMieter)
        {
            List<KostenPeriode> newKostenPerioden = new List<KostenPeriode>();
            foreach (KostenPeriode p in kostenPerioden.List)
            {
                double newBetragZuVerteilen = GetNewBetragKosten(umlagekonto,
                                                                 p.PeriodeMwstMax.Periode,
                                                                 istMieter);

                KostenUmlageschlüssel k1 = GetKostenUmlageschlüssel(p.K1,
                                                                    newBetragZuVerteilen,
                                                                    p.SummeUmlagekonto);
                KostenUmlageschlüssel k2 = GetKostenUmlageschlüssel(p.K2,
                                                                    newBetragZuVerteilen,
                                                                    p.SummeUmlagekonto);

                k1.VeränderungAnteileInPeriode = p.K1.VeränderungAnteileInPeriode;
                k2.VeränderungAnteileInPeriode = p.K2.VeränderungAnteileInPeriode;

                KostenPeriode newKostenPeriode = new KostenPeriode {K1 = k1, K2 = k2};

                newKostenPeriode.PeriodeMwstMax = p.PeriodeMwstMax;
                newKostenPeriode.MwstProzentUmlagekonto = _mwst.Prozent;

                // The period total is the sum of both keys' new amounts.
                newKostenPeriode.SummeGesamtUmlagekonto = newKostenPeriode.K1.BetragZuVerteilen +
                                                          newKostenPeriode.K2.BetragZuVerteilen;
                newKostenPerioden.Add(newKostenPeriode);
            }

            return new KostenPerioden(newKostenPerioden);
        }

        public double GetVermieterAnteilBerechnet()
        {
            return GetVermieterAnteilBerechnet(_gebäude.IstGewerbe,
                                               _gebäude.HeizanlageVerbessert,
                                               _gebäude.EnergetischVerbessert,
                                               _gebäude.FernwärmeAb2023);
        }

        /// <summary>
        /// Checked in this order: district heating from 2023 means the landlord pays nothing; both
        /// heating system and building improved also means nothing; commercial with one improvement
        /// pays 25 %; other commercial pays 50 %. Residential uses the CO2-per-m² table, halved if
        /// one improvement applies, e.g. 20 kg/m² gives 0.2, halved to 0.1.
        /// </summary>
        public double GetVermieterAnteilBerechnet(bool istGewerbe,
                                                  bool heizanlageVerbessert,
                                                  bool energetischVerbessert,
                                                  bool fernwärmeAb2023)
        {
            if (fernwärmeAb2023)
            {
                return 0;
            }

            if (heizanlageVerbessert & energetischVerbessert)
            {
                return 0;
            }

            if (istGewerbe && (heizanlageVerbessert | energetischVerbessert))
            {
                return 0.25;
            }

            if (istGewerbe)
            {
                return 0.5;
            }

            double vermieterAnteil = GetVermieterAnteilNachCo2Ausstoß(Co2ProMeter);
            if (heizanlageVerbessert | energetischVerbessert)
            {
                vermieterAnteil /= 2;
            }

            return vermieterAnteil;
        }

        /// <summary>
        /// Spreads the total CO2 evenly by day over the price slices of the billing period, e.g.
        /// 3,650 kg over 365 days is 10 kg a day, so a 92-day slice gets 920 kg.
        /// </summary>
        private static List<Co2Periode> GetCo2Perioden(Periode periode, double co2, double mwstProzent)
        {
            List<Co2Periode> perioden = Co2Periode.GetCo2Perioden(periode);

            double perioCo2 = co2 / periode.Tage;
            foreach (Co2Periode p in perioden)
            {
                p.Mwst = mwstProzent;
                p.Co2Kg = perioCo2 * p.Periode.Tage;
            }

            return perioden;
        }

        private double GetNewBetragKosten(Umlagekonto umlagekonto, Periode periode, bool istMieter)
        {
            // The base is the gross amount, cut to the tenants' share when istMieter is true.
            double basisBetragZuVerteilen = BetragGebäudeBrutto;
            if (istMieter)
            {
                basisBetragZuVerteilen = basisBetragZuVerteilen * MieterAnteil;
            }

            //Annahme: Wärme% ist leer bei Brennstoff
            double anteilFaktor = umlagekonto.IstWarmwasseraufbereitung ? _wwFaktor : 1 - _wwFaktor;
            // Example: gross 1,000, tenant share 0.7 and hot-water factor 0.2 give a hot-water
            // account 1000 × 0.7 × 0.2 = 140 and a heating account 1000 × 0.7 × 0.8 = 560.
            return basisBetragZuVerteilen * anteilFaktor;
        }


        /// <summary>
        /// Copies the key's shares and settings, then scales its unrounded amounts by
        /// newBetragZuVerteilen / summeUmlagekonto. For example, a key that had 300 of an account
        /// sum of 1,000 gets 300 × 140 / 1000 = 42 when 140 is to be distributed.
        /// </summary>
        private KostenUmlageschlüssel GetKostenUmlageschlüssel(KostenUmlageschlüssel orig,
                                                               double newBetragZuVerteilen,
                                                               double summeUmlagekonto)
        {
            KostenUmlageschlüssel kostenUmlageschlüssel =
                new KostenUmlageschlüssel(orig.UmlageschlüsselId)
                {
                    Anteile = orig.Anteile,
                    AnteileSummeSchlüssel = orig.AnteileSummeSchlüssel,
                    UmlageprozentUmlagekonto = MieterAnteilProzent,
                    UmlageprozentKey = orig.UmlageprozentKey
                };

            // A key with nothing to distribute keeps zero amounts and skips the scaling.
            if (!orig.BetragZuVerteilen.Equals(0))
            {
                double factor = newBetragZuVerteilen / summeUmlagekonto;
                kostenUmlageschlüssel.BetragZuVerteilen = orig.BetragZuVerteilenNichtGerundet * factor;
                kostenUmlageschlüssel.BetragVerteilt = orig.BetragVerteiltNichtGerundet * factor;
            }

            return kostenUmlageschlüssel;
        }

        private static double GetCo2KostenGesamt(List<Co2Periode> co2Perioden)
        {
            return co2Perioden.Sum(x => x.Co2KostenNetto);
        }

        /// <summary>
        /// Sums every flat's floor area as it applies in the billing period.
        /// </summary>
        private double GetWohnfläche()
        {
            return new WohnungenManager(_database).SelectByGebäude(_gebäude.Id, true).Sum(x => x.GetFläche(_periode));
        }

        /// <summary>
        /// Consumption comes from the fuel balance: opening stock and price, purchases, and the
        /// closing stock recorded on the fuel account at the period end, all passed to
        /// BrennstoffBerechnung.
        /// </summary>
        private static double GetBrennstoffVerbrauch(Database database, Gebäude gebäude)
        {
            HeizanlageHelper heizanlageHelper = new HeizanlageHelper(database, gebäude);

            Parameters.BrennstoffBestand anfangsBestand = heizanlageHelper.GetBrennstoffAnfangsBestand();

            List<ViewModels.BuchungViewModel> käufe = heizanlageHelper.GetEinkäufe();

            double endbestand = GetEndbestand(database, gebäude.Id, gebäude.AbrechnungsperiodeHeizkosten.Bis);

            DateTime gebäudeVon = gebäude.AbrechnungsperiodeHeizkosten?.Von ?? DateTime.MinValue;
            BrennstoffBerechnung bb = new BrennstoffBerechnung(anfangsBestand.Preis,
                                                               anfangsBestand.Menge,
                                                               käufe,
                                                               endbestand,
                                                               gebäudeVon);
            return bb.Verbrauchmenge;
        }

        /// <summary>
        /// The closing stock is the fuel account balance dated exactly at the period end, and 0
        /// when no such entry exists. A building without a fuel account throws here.
        /// </summary>
        private static double GetEndbestand(Database database, int gebäudeId, DateTime periodeEnde)
        {
            Umlagekonto umlagekontoBrennstoff =
                new UmlagekontenManager(database).SelectBrennstoffkonto(gebäudeId);

            if (umlagekontoBrennstoff == null)
            {
                throw new NullReferenceException("umlagekontoBrennstoff == null");
            }

            return new UmlagekontobeständeManager(database)
                   .SelectByUmlagekonto(umlagekontoBrennstoff.Id)
                   .Find(x => x.Datum == periodeEnde)
                  ?.Bestand
                ?? 0;
        }

        /// <summary>
        /// A stored value, including 0, is used as is, e.g. 40 becomes 0.4; only a missing value is
        /// calculated.
        /// </summary>
        private double GetVermieterAnteil()
        {
            double vermieterAnteil;
            if (_gebäude.Co2AnteilVermieter != null)
            {
                //Wenn null, dann berechnen,
                //sonst DB-Eintrag nehmen
                vermieterAnteil = _gebäude.Co2AnteilVermieter.Value / 100.0;
            }
            else
            {
                vermieterAnteil = GetVermieterAnteilBerechnet();
            }

            return vermieterAnteil;
        }

        /// <summary>
        /// Bands of 5 kg/m² starting at 12: below 12 gives 0, and each further band adds 10 %, up
        /// to 80 % below 52; 52 or more gives 95 %. For example, 27.0 is not below 27 but is below
        /// 32, so it gives 0.4. NaN fails every test and also gives 0.95.
        /// </summary>
        private static double GetVermieterAnteilNachCo2Ausstoß(double co2ProMeter)
        {
            double vermieterAnteil = co2ProMeter;

            if (vermieterAnteil < 12)
            {
                return 0;
            }

            if (vermieterAnteil < 17)
            {
                return 0.1;
            }

            if (vermieterAnteil < 22)
            {
                return 0.2;
            }

            if (vermieterAnteil < 27)
            {
                return 0.3;
            }

            if (vermieterAnteil < 32)
            {
                return 0.4;
            }

            if (vermieterAnteil < 37)
            {
                return 0.5;
            }

            if (vermieterAnteil < 42)
            {
                return 0.6;
            }

            if (vermieterAnteil < 47)
            {
                return 0.7;
            }

            if (vermieterAnteil < 52)
            {
                return 0.8;
            }

            return 0.95;
        }

        /// <summary>
        /// True only if the building has a fuel account whose fuel id is the district-heating id. A
        /// missing account yields false rather than an exception.
        /// </summary>
        private static bool IstFernwärme_(Database database, int gebäudeId)
        {
            bool istFernwärme = false;

            Umlagekonto umlagekontoBrennstoff = new UmlagekontenManager(database).SelectBrennstoffkonto(gebäudeId);
            if (umlagekontoBrennstoff != null)
            {
                istFernwärme = umlagekontoBrennstoff.BrennstoffId == BrennstoffeIds.Ferwärme;
            }

            return istFernwärme;
        }
    }
}
