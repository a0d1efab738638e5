/*
 * Merges entries for display. Entries of the same kind that share a start time and building become
 * one collective entry, which keeps the merged originals in Termine. EigeneTermine pass through
 * unmerged. The other kinds are handled one after another in a fixed order, so the result is
 * ordered by kind rather than by input order. An entry whose kind is not named here is left out of
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Enums;
using Lib.Extensions;
using Lib.Model;

namespace Lib.ViewModels.ctrlTerminplaner
{
    public class SammeltermineHelper
    {
        /// <summary>
        /// Gruppiert nach TerminArten und Datum
        /// </summary>
        public static List<Termin> GetSammeltermine(List<Termin> termine)
        {
            var requests = new List<Termin>();
            requests.AddRange(termine.FindAll(x => x.Art == TerminArten.EigeneTermine));
            requests.AddRange(GetGruppe(termine, TerminArten.Eichfisten));
            requests.AddRange(GetGruppe(termine, TerminArten.Lastschriften));
            requests.AddRange(GetGruppe(termine, TerminArten.Überweisungen));
            requests.AddRange(GetGruppe(termine, TerminArten.Rechnungen));    
            requests.AddRange(GetGruppe(termine, TerminArten.Mahnungen));
            requests.AddRange(GetGruppe(termine, TerminArten.Vorgänge));
            requests.AddRange(GetGruppe(termine, TerminArten.Aktivitäten));
            return requests;
        }

        private static List<Termin> GetGruppe(List<Termin> pTermine, TerminArten art)
        {
            var requests = new List<Termin>();
            var termine = pTermine.FindAll(x => x.Art == art);
            // The key compares the exact Von value, time included, plus GebäudeId. All-day entries
            // starting at midnight on the same day and in the same building therefore fall into
            // one group.
            var group = termine.GroupBy(t => new { t.Von, t.GebäudeId });
            foreach (var g in group.Select(example => new
            {
                example.Key.Von,
                example.Key.GebäudeId,
                Termine = example.ToList()
            })
            )
            {
                // A group of one returns the original object unchanged. Only two or more members
                // produce a new collective entry.
                if (g.Termine.Count > 1)
                {
                    var gruppierteTermine = g.Termine;

                    // The first member in group order supplies the subject, the label and the
                    // displayed due date for the collective entry.
                    var t = gruppierteTermine[0];
                    if (art == TerminArten.Vorgänge || art == TerminArten.Aktivitäten)
                    {
                        // Processes and activities show only the label and date, with no sum and
                        // no place.
                        var text = string.Format("{0}: {1:d}", t.Fälligbezeichnung, t.FälligAm);
                        var sammeltermin = new Termin
                        {
                            GebäudeId = g.GebäudeId,
                            Details = text,
                            Betreff = t.Betreff,
                            Art = t.Art,
                            Von = g.Von,
                            Bis = g.Von.AddDays(1),
                            Ganztägig = true,
                            Termine = gruppierteTermine
                        };

                        requests.Add(sammeltermin);
                    }
                    else
                    {
                        // The members' amounts are summed before Round. For example, 10 and 15.5
                        // give 25.5.
                        var summe = gruppierteTermine.Sum(x => x.Summe).Round();
                        // A sum of exactly zero drops the currency line, leaving only the label
                        // and date.
                        var text = summe == 0 ? "" : string.Format("{0:C}", summe) + Environment.NewLine;
                        text += string.Format("{0}: {1:d}", t.Fälligbezeichnung, t.FälligAm);

                        var sammeltermin = new Termin
                        {
                            GebäudeId = g.GebäudeId,
                            Details = text,
                            Betreff = t.Betreff,
                            Ort = t.Ort,
                            Art = t.Art,
                            Von = g.Von,
                            Bis = g.Von.AddDays(1),
                            Ganztägig = true,
                            Termine = gruppierteTermine
                        };

                        requests.Add(sammeltermin);
                    }
                }
                else
                {
                    // The single member is reused as is, so its own Details and OriginalId stay
                    // intact.
                    requests.Add(g.Termine[0]);
                }
            }
            return requests;
        }
    }
}
