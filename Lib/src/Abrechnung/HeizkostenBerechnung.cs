/*
 * Computes the hot-water energy of a building from its IHeizdaten settings, and only when
 * HeizkostenabrechnungSelber is true; otherwise every result is 0. GetWarmwasserKwh first runs
 * DataOk, which throws an ApplicationException naming the building when a quantity needed by the
 * chosen WwVerteilungTyp is zero. It then picks a formula: the Warmwasser types scale water volume
 * by the temperature rise over 10 °C, the Meter types scale heated area, and the two Wärmezähler
 * types pass the meter total through. Brennwertanlage variants multiply by 1.11, Fernwärme
 * variants divide by 1.15. GetWwFactor turns that kWh value into a ratio of the fuel energy.
 */
using Lib.Enums;
using Lib.Interfaces;
using System;

namespace Lib.Abrechnung
{
    public static class HeizkostenBerechnung
    {
        /// <summary>
        /// Divides the hot-water kWh by heizwert and by brennstoffverbrauch, e.g. 1000 kWh with
        /// heizwert 10 and 500 fuel units gives 1000 / 10 / 500 = 0.2. For both Fernwärme types
        /// heizwert is forced to 1, so only brennstoffverbrauch divides. Any ApplicationException
        /// from DataOk passes through to the caller.
        /// </summary>
        public static double GetWwFactor([Lib.Annotations.NotNull]IHeizdaten p, double brennstoffverbrauch, double warmwasserverbrauchGesamt, double beheitzteFläche, double wwMengenzählerGesamt)
        {
            Logger.Log($"HeizkostenBerechnung.GetWwFactor(brennstoffverbrauch={brennstoffverbrauch}, wwVerbrauch={warmwasserverbrauchGesamt}, beheizteFläche={beheitzteFläche}, wwMengenzähler={wwMengenzählerGesamt})");
            Logger.IndentLevel++;
            var result = 0.0;
            if (p.HeizkostenabrechnungSelber)
            {
                result = GetWarmwasserKwh(p, brennstoffverbrauch, warmwasserverbrauchGesamt, beheitzteFläche, wwMengenzählerGesamt);
                var heizwert = p.Heizwert;
                switch (p.WwVerteilungTyp)
                {
                    case WwVerteilungDb.WarmwasserFernwärme:
                    case WwVerteilungDb.MeterFernwärme: heizwert = 1; break;
                }

                // Skips the division when either divisor is zero, which avoids a division by zero;
                // the result then stays the undivided kWh value.
                if (!heizwert.Equals(0.0) && !brennstoffverbrauch.Equals(0.0))
                    result = result / heizwert / brennstoffverbrauch;
            }

            Logger.IndentLevel--;
            Logger.Log($"HeizkostenBerechnung.GetWwFactor()-Finisch");
            return result;
        }

        /// <summary>
        /// Returns 0 when HeizkostenabrechnungSelber is false or the type is not listed below.
        /// Example for WarmwasserHeizkessel: 100 m³ at 60 °C gives 2.5 * 100 * (60 - 10) = 12500
        /// kWh.
        /// </summary>
        public static double GetWarmwasserKwh(IHeizdaten p, double brennstoffverbrauch, double warmwasserverbrauchGesamt, double beheitzteFläche, double wwMengenzählerGesamt)
        {
            var result = 0.0;
            if (!DataOk(p, brennstoffverbrauch, beheitzteFläche)) return result;
            if (p.HeizkostenabrechnungSelber)
            {
                switch (p.WwVerteilungTyp)
                {
                    case WwVerteilungDb.WarmwasserBrennwertanlage:
                        result = WarmwasserBrennwertanlage(warmwasserverbrauchGesamt, p.Brauchwassertemperatur);
                        break;
                    case WwVerteilungDb.WarmwasserFernwärme:
                        result = WarmwasserFernwärme(warmwasserverbrauchGesamt, p.Brauchwassertemperatur);
                        break;
                    case WwVerteilungDb.WarmwasserHeizkessel:
                        result = WarmwasserHeizkessel(warmwasserverbrauchGesamt, p.Brauchwassertemperatur);
                        break;
                    case WwVerteilungDb.WärmezählerGlobal:
                    case WwVerteilungDb.WärmezählerProWohnung:
                        result = Wärmezähler(wwMengenzählerGesamt);
                        break;
                    case WwVerteilungDb.MeterHeizkessel:
                        result = MeterHeizkessel(beheitzteFläche);
                        break;
                    case WwVerteilungDb.MeterBrennwertanlage:
                        result = MeterBrennwertanlage(beheitzteFläche);
                        break;
                    case WwVerteilungDb.MeterFernwärme:
                        result = MeterFernwärme(beheitzteFläche);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks three conditions in order and throws on the first that fails, otherwise returns
        /// true; nothing is checked unless HeizkostenabrechnungSelber is set. Zero fuel consumption
        /// fails for all eight listed types. Zero Heizwert fails for every type except the two
        /// Fernwärme ones, which GetWwFactor divides by 1 instead. Zero heated area fails only for
        /// the three Meter types, whose formulas scale by area.
        /// </summary>
        private static bool DataOk([Lib.Annotations.NotNull]IHeizdaten p, double brennstoffverbrauch, double beheitzteFläche)
        {
            if (brennstoffverbrauch.Equals(0.0) && p.HeizkostenabrechnungSelber)
                switch (p.WwVerteilungTyp)
                {
                    case WwVerteilungDb.WarmwasserFernwärme:
                    case WwVerteilungDb.WarmwasserBrennwertanlage:
                    case WwVerteilungDb.MeterFernwärme:
                    case WwVerteilungDb.MeterBrennwertanlage:
                    case WwVerteilungDb.WarmwasserHeizkessel:
                    case WwVerteilungDb.MeterHeizkessel:
                    case WwVerteilungDb.WärmezählerGlobal:
                    case WwVerteilungDb.WärmezählerProWohnung:
                    {
                        var str = $@"keine Mengenangaben eingetragen worden sind." + Environment.NewLine + @"Bitte überprüfen Sie die Buchungen auf dem Umlagekonto 4500.";
                        throw new ApplicationException(GetErrorMessage(p.BezeichnungMitNummer, str));
                    }
                }

            if (p.Heizwert.Equals(0.0) && p.HeizkostenabrechnungSelber)
                switch (p.WwVerteilungTyp)
                {
                    case WwVerteilungDb.WärmezählerGlobal:
                    case WwVerteilungDb.WärmezählerProWohnung:
                    case WwVerteilungDb.WarmwasserBrennwertanlage:
                    case WwVerteilungDb.MeterBrennwertanlage:
                    case WwVerteilungDb.WarmwasserHeizkessel:
                    case WwVerteilungDb.MeterHeizkessel: { var str = GetErrorMessage(p.BezeichnungMitNummer, "der Heizwert nicht angegeben wurde!"); throw new ApplicationException(str); }
                }

            if (beheitzteFläche.Equals(0.0) && p.HeizkostenabrechnungSelber)
                switch (p.WwVerteilungTyp)
                {
                    case WwVerteilungDb.MeterFernwärme:
                    case WwVerteilungDb.MeterBrennwertanlage:
                    case WwVerteilungDb.MeterHeizkessel: { var str = GetErrorMessage(p.BezeichnungMitNummer, "keine beheitzte Fläche in m² ermittelt werden konnte!"); throw new ApplicationException(str); }
                }
            return true;
        }

        /// <summary>
        /// The message finishes a sentence ending in "da", so each caller passes a lower-case
        /// subordinate clause.
        /// </summary>
        private static string GetErrorMessage(string gebäudeBezeichnung, string message)
        {
            return "Heizkostenabrechnung für Gebäude " + gebäudeBezeichnung + " kann nicht durchgeführt werden, da " + message;
        }

        /// <summary>
        /// Durchlauferhitzer für Brennwertanlage
        /// </summary>
        /// <param name="wasserverbrauch">Kubikmeter</param>
        /// <param name="wassertemperatur">Grad Celsius</param>
        /// <returns>Warmwasser kWh</returns>
        private static double WarmwasserBrennwertanlage(double wasserverbrauch, double wassertemperatur)
        {
            // Example: 10 m³ at 60 °C gives 2.5 * 10 * 50 * 1.11 = 1387.5 kWh; temperatures below
            // 10 °C give a negative value.
            return 2.5 * wasserverbrauch * (wassertemperatur - 10) * 1.11;
        }
        /// <summary>
        /// Verbrauch Wasser und Heizkessel
        /// </summary>
        /// <param name="wasserverbrauch">Kubikmeter</param>
        /// <param name="wassertemperatur">Grad Celsius</param>
        /// <returns>Warmwasser kWh</returns>
        private static double WarmwasserHeizkessel(double wasserverbrauch, double wassertemperatur)
        {
            // Example: 10 m³ at 60 °C gives 2.5 * 10 * 50 = 1250 kWh.
            return 2.5 * wasserverbrauch * (wassertemperatur - 10);
        }
        /// <summary>
        /// Durchlauferhitzer bei Fernwärme
        /// </summary>
        /// <param name="wasserverbrauch">Kubikmeter</param>
        /// <param name="wassertemperatur">Grad Celsius</param>
        /// <returns>Warmwasser kWh</returns>
        private static double WarmwasserFernwärme(double wasserverbrauch, double wassertemperatur)
        {
            // Example: 10 m³ at 60 °C gives 1250 / 1.15 ≈ 1086.96 kWh.
            return 2.5 * wasserverbrauch * (wassertemperatur - 10) / 1.15;
        }

        /// <summary>
        /// Returns the summed meter reading unchanged; the caller passes wwMengenzählerGesamt here,
        /// not a water volume.
        /// </summary>
        private static double Wärmezähler(double wasserverbrauch)
        {
            return wasserverbrauch;
        }

        /// <summary>
        /// WW-Zusatzanteil für Brennwertanlage
        /// </summary>
        private static double MeterBrennwertanlage(double beheitzteFläche)
        {
            // Example: 100 m² gives 32 * 100 * 1.11 = 3552 kWh.
            return 32 * beheitzteFläche * 1.11;
        }

        private static double MeterHeizkessel(double beheitzteFläche)
        {
            // Example: 100 m² gives 32 * 100 = 3200 kWh.
            return 32 * beheitzteFläche;
        }

        private static double MeterFernwärme(double beheitzteFläche)
        {
            // Example: 100 m² gives 3200 / 1.15 ≈ 2782.6 kWh.
            return 32 * beheitzteFläche / 1.15;
        }
    }
}
