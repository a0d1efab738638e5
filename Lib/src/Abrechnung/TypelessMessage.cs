/*
 * Produces the error text for owner or tenant bookings that have no income type. GetMeldung picks
 * the typeless bookings and narrows owners and tenants to those holding them. It writes one line
 * per booking of each such person, owners before tenants, and cuts long output to forty lines
 * followed by "...". GetMeldungKomplett puts the header from GetMessageKopf in front, but only
 * when there is something to report, so an empty result means no typeless bookings.
 */
using System.Linq;
using System.Text;
using Lib.Annotations;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using System;
using System.Collections.Generic;

namespace Lib.Abrechnung
{
    public static class TypelessMessage
    {
        public static string GetMeldungKomplett(string gebäudeBezeichnung, [NotNull] List<Wohnung> wohnungen, [NotNull] List<Eigentümer> eigentümers, [NotNull] List<Mieter> mieters, [NotNull] List<Buchung>buchungen)
        {
            string res = GetMeldung(wohnungen, eigentümers, mieters, buchungen);
            // When there are no typeless bookings, no header is added and the empty string is
            // returned unchanged.
            if (!string.IsNullOrEmpty(res))
            {
                res = GetMessageKopf(gebäudeBezeichnung) + Environment.NewLine+ res;
            }
            return res;

        }

        public static string GetMeldung([NotNull] List<Wohnung> wohnungen, [NotNull] List<Eigentümer> pEigentümers, [NotNull] List<Mieter> pMieters, [NotNull] List<Buchung> buchungen)
        {
            string res = "";
            const int maxAnzeigen = 40;
            // Null entries are skipped before IstTypeless is checked.
            List<Buchung> typeless = buchungen.Where(x => x != null && x.IstTypeless).ToList();
            if (typeless.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                List<Eigentümer> eigentümers = BookingHelper.GetEigentümersMitBuchungen(pEigentümers, typeless);
                List<Mieter> mieters = BookingHelper.GetMieterMitBuchungen(pMieters, typeless);
                // Owner lines are written before tenant lines.
                sb.Append(GetTypelessMeldung(wohnungen, eigentümers));
                sb.Append(GetTypelessMeldung(wohnungen, mieters));
                res = sb.ToString();
                if (!string.IsNullOrEmpty(res))
                {
                    // Every line ends with '\n', so the split yields one extra empty element.
                    // Forty lines give 41 elements and are cut to 40 lines plus "...", while 39
                    // lines give 40 elements and are kept whole.
                    string[] lines = res.Split('\n');
                    if (lines.Count()>maxAnzeigen)
                    {
                        StringBuilder s2 = new StringBuilder();
                        for (int i=0;i<maxAnzeigen;i++)
                        {
                            s2.Append(lines[i]);
                            s2.Append("\n");
                        }
                        s2.Append("...");
                        res = s2.ToString();
                    }
                }
            }
            return res;
        }

        public static string GetMessageKopf(string gebäudeBezeichnung)
        {
            // The header uses Environment.NewLine while the body lines end with '\n'. The building
            // designation comes last, and GetMeldungKomplett adds the line break after it.
            string meldung = "Für das folgende Gebäude konnte die Abrechnung nicht erstellt werden, da für einen oder mehrere Eigentümer" + Environment.NewLine;
            meldung += "oder Mieter Buchungen existieren, die keiner Einnahmeart zugeordnet sind." + Environment.NewLine + Environment.NewLine;
            meldung += "Bitte bearbeiten Sie diese Buchungen im Dialog 'Buchungen' -> Karteikarte 'Einnahmen' und weisen ihnen einen" + Environment.NewLine;
            meldung += "Buchungstyp zu. Alternativ gleichen Sie den dazugehörigen offenen Posten durch eine Zahlung aus." + Environment.NewLine + Environment.NewLine;
            meldung += gebäudeBezeichnung;

            return meldung;
        }

        private static string GetTypelessMeldung([NotNull] List<Wohnung> wohnungen, [NotNull] IEnumerable<Eigentümer> eigentümers)
        {
            StringBuilder res = new StringBuilder();
            foreach (var eigentümer in eigentümers.Where(x => x != null))
            {
                // Writes one line for every entry in the owner's Buchungen list.
                foreach (var buchung in eigentümer!.Buchungen)
                {
                    res.Append(GetTypelessMeldung(wohnungen, eigentümer.WohnungId, eigentümer.Bezeichnung, buchung));
                }
            }
            return res.ToString();
        }

        private static string GetTypelessMeldung([NotNull] List<Wohnung> wohnungen, [NotNull] IEnumerable<Mieter> mieters)
        {
            StringBuilder res = new StringBuilder();
            foreach (var mieter in mieters.Where(x => x != null))
            {
                // Same as for owners: one line per entry in the tenant's Buchungen list.
                foreach (var buchung in mieter!.Buchungen)
                {
                    res.Append(GetTypelessMeldung(wohnungen, mieter.WohnungId, mieter.Bezeichnung, buchung));
                }
            }
            return res.ToString();
        }

        private static string GetTypelessMeldung([NotNull] List<Wohnung> wohnungen, int wohnungId, string personBezeichnung, [NotNull] Buchung buchung)
        {
            StringBuilder sb = new StringBuilder();
            // Every person's WohnungId must match an apartment in the list. Otherwise wohnung is
            // null and reading its Bezeichnung throws.
            Wohnung wohnung = wohnungen.Find(x => x != null && x.Id == wohnungId)!;
            // The date is fixed to the dd.MM.yyyy format. The booking text is cut to its first 35
            // characters and left empty when null.
            string text = $"{wohnung.Bezeichnung} - {personBezeichnung} - Buchungsdatum: {buchung.Buchungsdatum:dd.MM.yyyy} - {(buchung.Buchungstext == null ? "" : (buchung.Buchungstext.Length > 35 ? buchung.Buchungstext.Substring(0, 35) : buchung.Buchungstext))}\n";
            sb.Append(text);
            return sb.ToString();
        }
    }
}
