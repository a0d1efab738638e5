/*
 * Turns dated Wohnungszahl entries of one type, each with an Ab start date and an Anzahl, into
 * consecutive WohnungszahlPeriode spans covering a requested Periode, and sums those spans by days
 * or degree-days. GetZahlPerioden and GetZahlPeriodeAktuell filter by type, VerfollständigeList
 * fixes the count in effect at the period start, and KonvertiereZuZahlPerioden closes each span
 * the day before the next begins.
 */
using Lib.Enums;
using Lib.Model;
using Lib.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lib.Helpers
{

    public static class WohnungszahlenHelper
    {
        /// <summary>
        /// Average over the period: the summed Summe of all spans divided by periode.Tage.
        /// </summary>
        public static double GetZahlProTag(List<Wohnungszahl> zahlen, WohnungszahlTyp typ, Periode periode)
        {
            return GetZahlTage(zahlen, typ, periode) / periode.Tage;
        }

        public static double GetZahlTage(List<Wohnungszahl> zahlen, WohnungszahlTyp typ, Periode periode)
        {
            return GetZahlPerioden(zahlen, typ, periode).Sum(x => x.Summe);
        }

        public static double GetZahlGradtage(List<Wohnungszahl> zahlen, WohnungszahlTyp typ, Periode periode)
        {
            return GetZahlPerioden(zahlen, typ, periode).Sum(x => x.GetGradtageSumme());
        }

        public static List<WohnungszahlPeriode> GetZahlPerioden(List<Wohnungszahl> zahlen, WohnungszahlTyp typ, Periode periode)
        {
            if (zahlen == null)
            {
                throw new NullReferenceException(nameof(zahlen));
            }

            // FindAll returns a new list, so the start entry added during completion never reaches
            // the caller's list.
            List<Wohnungszahl> gefiltert = zahlen.FindAll(x => x.Typ == typ);
            return KonvertiereZuZahlPerioden(gefiltert, typ, periode);
        }

        public static WohnungszahlPeriode GetZahlPeriodeAktuell(List<Wohnungszahl> zahlen, WohnungszahlTyp typ)
        {
            List<Wohnungszahl> gefiltert = zahlen.FindAll(x => x.Typ == typ);
            // With Von equal to Bis no later entry can fall inside the range, so the list holds
            // only the entry in effect today.
            List<WohnungszahlPeriode> gefilterteListe = KonvertiereZuZahlPerioden(gefiltert, typ, new Periode(DateTime.Today, DateTime.Today));
            if (gefilterteListe.Count == 1)
            {
                return gefilterteListe[0];
            }
            return new WohnungszahlPeriode();
        }

        // für Zeitpunkte vor Mietbeginn werden 1 Person angesetzt
        private static List<Wohnungszahl> VerfollständigeList(List<Wohnungszahl> list, WohnungszahlTyp typ, Periode periode)
        {
            List<Wohnungszahl> result = new List<Wohnungszahl>();
            // A start entry at DateTime.MinValue ensures gef1 below is never empty; it carries 1
            // for Personentage and 0 for every other type.
            if (!list.Exists(x => x.Ab == DateTime.MinValue))
            {
                int anzahl = typ == WohnungszahlTyp.Personentage ? 1 : 0;
                list.Add(new Wohnungszahl { Ab = DateTime.MinValue, Anzahl = anzahl });
            }

            list.Sort();
            List<Wohnungszahl> gef1 = list.FindAll(x => x.Ab <= periode.Von);
            // After sorting, the last entry at or before periode.Von is taken as the count in
            // effect at the start and re-dated to periode.Von.
            Wohnungszahl z = gef1.ElementAt(gef1.Count - 1);
            result.Add(new Wohnungszahl { Ab = periode.Von, Anzahl = z.Anzahl });

            List<Wohnungszahl> gef2 = list.FindAll(x => x.Ab > periode.Von && x.Ab <= periode.Bis);
            result.AddRange(gef2);
            return result;
        }

        private static List<WohnungszahlPeriode> KonvertiereZuZahlPerioden(List<Wohnungszahl> list, WohnungszahlTyp typ, Periode periode)
        {
            List<WohnungszahlPeriode> result = new List<WohnungszahlPeriode>();
            List<Wohnungszahl> vollständigeList = VerfollständigeList(list, typ, periode);
            for (int i = 0; i < vollständigeList.Count; i++)
            {
                DateTime start = vollständigeList[i].Ab;
                // Each span ends the day before the next entry starts, and the last ends at
                // periode.Bis; e.g. entries starting on day 1 and day 60 of a period ending on day
                // 365 give spans 1–59 and 60–365.
                DateTime end = i == vollständigeList.Count - 1 ? periode.Bis : vollständigeList[i + 1].Ab.AddDays(-1);
                result.Add(new WohnungszahlPeriode
                {
                    Anzahl = vollständigeList[i].Anzahl,
                    Periode = new Periode(start, end)
                });
            }
            return result;
        }
    }
}
