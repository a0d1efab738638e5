/*
 * Builds a KostenVerteiler for one period. The model cost accounts are first converted by
 * CreateUmlagekonten.DoWork and added one by one. Then each non-null apartment is added and given
 * its allocation shares in a fixed order: one per recorded consumption, one apartment-count entry,
 * and eight entries read from its Wohnungszahlen. Each share carries a value for the apartment's
 * active period and a value for the period's first day alone.
 */
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung.Net;
using Lib.Constants;
using Lib.Enums;
using Lib.Helpers;
using Lib.Model;

namespace Lib.Abrechnung.Net
{
    public static class NetWrapper
    {
        /// <summary>
        /// The returned distributor holds the given period, booking-level flag and meter helper,
        /// and gets its accounts before its apartments.
        /// </summary>
        public static KostenVerteiler GetKostenVerteiler(Periode periode, List<Model.Umlagekonto> umlagekonten,
            List<Model.Wohnung> wohnungen, ZählerverbrauchHelper zählerHelper, bool buchungsebene)
        {
            // Kostenverteilung initialisieren
            var kostenVerteiler = new KostenVerteiler(periode, buchungsebene, zählerHelper);

            // Umlagekonten-Objekte inkl. Lager-Objekte für die Umlage der Wohnungen erstellen
            UmlagenÜbergeben(kostenVerteiler, umlagekonten);

            // Umlageschlüssel (Wohnungszahlen) ermitteln und je Wohnung übergeben
            WohnungenÜbergeben(kostenVerteiler, wohnungen, periode);

            return kostenVerteiler;
        }

        private static void WohnungenÜbergeben(KostenVerteiler verteiler, List<Model.Wohnung> wohnungen,
            Periode abrPeriode)
        {
            // Null entries are skipped, and an empty list leaves the distributor without
            // apartments.
            foreach (var wohnung in wohnungen.Where(x => x != null)) 
                WohnungÜbergeben(verteiler, wohnung, abrPeriode);
        }

        private static void WohnungÜbergeben(KostenVerteiler verteiler, Model.Wohnung wohnung, Periode abrPeriode)
        {
            var wohnungSimple = verteiler.AddWohnung(wohnung);

            // Consumption keys pass the same value as both Anteile and AnteileEinTag. A key
            // repeated in Verbräuche yields two entries, since AddUmlage does not merge them.
            foreach (var verb in wohnung.Verbräuche)
                wohnungSimple.AddUmlage(verb.UmlageschlüsselId, verb.Verbrauch, verb.Verbrauch);

            // Only real apartments count here. One active for 365 days yields (365, 1), while a
            // unit with IstWohnung false yields (0, 0) and takes no share of this key.
            var tageVerteilt = wohnung.IstWohnung ? wohnung.AktivePeriode.Tage : 0;
            var anzahlVerteilt = wohnung.IstWohnung ? 1 : 0;
            wohnungSimple.AddUmlage(UmlageschlüsselIds.AnzahlWohnungen, tageVerteilt, anzahlVerteilt);

            // The eight Wohnungszahl keys follow in this fixed order, each handled by the helper
            // below.
            AddUmlage(wohnungSimple, UmlageschlüsselIds.BeheizteFläche, wohnung.Wohnungszahlen,
                WohnungszahlTyp.BeheizteFläche, wohnung.AktivePeriode, abrPeriode);
            AddUmlage(wohnungSimple, UmlageschlüsselIds.Miteigentumsanteil, wohnung.Wohnungszahlen,
                WohnungszahlTyp.Miteigentumsanteil, wohnung.AktivePeriode, abrPeriode);
            AddUmlage(wohnungSimple, UmlageschlüsselIds.Wohnfläche, wohnung.Wohnungszahlen,
                WohnungszahlTyp.Wohnfläche, wohnung.AktivePeriode, abrPeriode);
            AddUmlage(wohnungSimple, UmlageschlüsselIds.UmbauterRaum, wohnung.Wohnungszahlen,
                WohnungszahlTyp.UmbauterRaum, wohnung.AktivePeriode, abrPeriode);
            AddUmlage(wohnungSimple, UmlageschlüsselIds.AnzahlHkvZähler, wohnung.Wohnungszahlen,
                WohnungszahlTyp.AnzahlHkvZähler, wohnung.AktivePeriode, abrPeriode);
            AddUmlage(wohnungSimple, UmlageschlüsselIds.AnzahlWasserzähler, wohnung.Wohnungszahlen,
                WohnungszahlTyp.AnzahlWasserzähler, wohnung.AktivePeriode, abrPeriode);
            AddUmlage(wohnungSimple, UmlageschlüsselIds.Aufzugnutzer, wohnung.Wohnungszahlen,
                WohnungszahlTyp.Aufzug, wohnung.AktivePeriode, abrPeriode);
            AddUmlage(wohnungSimple, UmlageschlüsselIds.Personentage, wohnung.Wohnungszahlen,
                WohnungszahlTyp.Personentage, wohnung.AktivePeriode, abrPeriode);
        }
        
        private static void AddUmlage(Wohnung wohnung, int umlageschlüsselId, List<Wohnungszahl> zahlen,
            WohnungszahlTyp typ, Periode aktivePeriode, Periode abrPeriode)
        {
                // anteile is read over the apartment's active period. anteileEinTag uses a period
                // from abrPeriode.Von to abrPeriode.Von, so it covers only the settlement period's
                // first day.
                var anteile = WohnungszahlenHelper.GetZahlTage(zahlen, typ, aktivePeriode);
                var anteileEinTag = WohnungszahlenHelper.GetZahlTage(zahlen, typ, new Periode(abrPeriode.Von, abrPeriode.Von));
                var wohnungsUmlage =  wohnung.AddUmlage(umlageschlüsselId, anteile, anteileEinTag);

                // Only these two keys get AnteileGradtage, and for the other six it stays 0.
                if (typ == WohnungszahlTyp.BeheizteFläche || typ == WohnungszahlTyp.UmbauterRaum)
                    wohnungsUmlage.AnteileGradtage = WohnungszahlenHelper.GetZahlGradtage(zahlen, typ, aktivePeriode);
        }

        private static void UmlagenÜbergeben(KostenVerteiler kostenVerteiler, List<Model.Umlagekonto> umlagekonten)
        {
            // The converted accounts, not the model accounts, are what reach AddKonto.
            var umlagekontenZ8 = CreateUmlagekonten.DoWork(umlagekonten);
            foreach (var umlagekonto in umlagekontenZ8) 
                kostenVerteiler.AddKonto(umlagekonto);
        }
    }
}
