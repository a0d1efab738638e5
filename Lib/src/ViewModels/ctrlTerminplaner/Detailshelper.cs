/*
 * Fills the display fields of entries in place. Place, all-day flag, subject and due-date label
 * come from the kind, and then a Details text is built according to the kind. Eichfisten entries
 * show meter data, or only the calibration date for a collective entry. Vorgänge and Aktivitäten
 * keep their existing Details. All other kinds list the user, the income kind, the amount and the
 * labelled due date. The list overload applies the single-entry form to each item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lib.Enums;
using Lib.Model;

namespace Lib.ViewModels.ctrlTerminplaner
{
    public static class Detailshelper
    {
        public static void SetDetails(List<Termin> termine)
        {
            foreach(var termin in termine)
            {
                SetDetails(termin);
            }
        }

        public static void SetDetails(Termin termin)
        {
            // Every kind gets the same place, and Ganztägig is overwritten with true even if it
            // was false before.
            termin.Ort = "Verwaltung";
            termin.Ganztägig = true;
            // Subject and label are set before the text is built, because the default branch below
            // reads Fälligbezeichnung.
            termin.Betreff = GetBetreff(termin.Art);
            termin.Fälligbezeichnung = GetFälligbezeichnung(termin.Art);
            var sb = new StringBuilder();
            if (termin.Art == TerminArten.Eichfisten)
            {
                // A collective entry shows only the date, since its members may differ in meter
                // number, type and place.
                if (termin.IsSammelTermin)
                {
                    sb.Append(string.Format("Eichdatum: {0:d}", termin.FälligAm));
                }
                else
                {
                    sb.Append("Zählernummer: " + termin.Zählernummer + Environment.NewLine);
                    sb.Append("Zählertyp: " + termin.Zählertyp + Environment.NewLine);
                    sb.Append("Montageort: " + termin.Montageort + Environment.NewLine);
                    sb.Append(string.Format("Eichdatum: {0:d}", termin.FälligAm));
                }
            }
            else if (termin.Art == TerminArten.Vorgänge || termin.Art == TerminArten.Aktivitäten)
            {
                // Details is read here and written back unchanged at the end, so for these kinds
                // the text built earlier, such as the process and type names from
                // AktivitätenHelper, survives.
                sb.Append(termin.Details);
            }
            else
            {
                // A null or empty user or income kind is left out together with its line break, so
                // no blank lines appear.
                if (!string.IsNullOrEmpty(termin.Nutzer))
                {
                    sb.Append(termin.Nutzer);
                    sb.Append(Environment.NewLine);
                }
                if (!string.IsNullOrEmpty(termin.EinnahmeArt))
                {
                    sb.Append(termin.EinnahmeArt);
                    sb.Append(Environment.NewLine);
                }

                if (termin.Art != TerminArten.Eichfisten)
                {
                    // "C" formats the amount in the current culture's currency format, for example
                    // 12.5 becomes "12,50 €" in a German culture.
                    sb.Append(termin.Summe.ToString("C"));
                    sb.Append(Environment.NewLine);
                }

                // The last line joins the kind's label with the due date in the culture's short
                // date pattern, with no trailing line break.
                sb.Append(string.Format("{0}: {1:d}", termin.Fälligbezeichnung, termin.FälligAm));
            }

            termin.Details = sb.ToString();
        }


        /// <summary>
        /// Maps a kind to a singular subject. Any kind not listed, such as EigeneTermine, gets an
        /// empty string.
        /// </summary>
        private static string GetBetreff(TerminArten art)
        {
            switch (art)
            {
                case TerminArten.Lastschriften:
                    return "Lastschrift";
                case TerminArten.Überweisungen:
                    return "Überweisung";
                case TerminArten.Rechnungen:
                    return "Rechnung";
                case TerminArten.Mahnungen:
                    return "Mahnung";
                case TerminArten.Eichfisten:
                    return "Eichfrist";
                case TerminArten.Vorgänge:
                    return "Vorgang";
                case TerminArten.Aktivitäten:
                    return "Aktivität";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Payment kinds, processes and activities share one label. Unlisted kinds get an empty
        /// label, which leaves the date line starting with ": ".
        /// </summary>
        private static string GetFälligbezeichnung(TerminArten art)
        {
            switch (art)
            {
                case TerminArten.Lastschriften:
                case TerminArten.Überweisungen:
                case TerminArten.Rechnungen:
                    return "Fälligkeitsdatum";
                case TerminArten.Eichfisten:
                    return "Eichdatum";
                case TerminArten.Mahnungen:
                    return "Mahndatum";
                case TerminArten.Vorgänge:
                case TerminArten.Aktivitäten:
                    return "Fälligkeitsdatum";
                default:
                    return "";
            }
        }
    }
}
