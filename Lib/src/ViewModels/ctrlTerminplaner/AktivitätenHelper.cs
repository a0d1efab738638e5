/*
 * Turns activities into calendar entries. Each activity is matched to its process by VorgangId and
 * to its activity type by AktivitätsartId, and each matched triple becomes one all-day Termin of
 * kind Aktivitäten, whose Details join the process and type names.
 */
using Lib.Enums;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lib.ViewModels.ctrlTerminplaner
{
    public static class AktivitätenHelper
    {
        public static List<Termin> GetTermine(List<Aktivität> aktivitäten, List<Vorgang> vorgänge, List<Aktivitätsart> aktivitätsarten)
        {
            var termine = new List<Termin>();
            // These are inner joins, so an activity whose process or type has no match produces no
            // entry, and a duplicate Id on the right side produces one entry per match.
            var results = aktivitäten.Join(vorgänge,
                    a => a.VorgangId,
                    vorgang => vorgang.Id,
                    (a, vorgang) => new { a, vorgang })
                .Join(aktivitätsarten,
                    a => a.a.AktivitätsartId,
                    art => art.Id,
                    (a, art) => new { a = a.a, vorgang = a.vorgang, art = art });
            foreach(var aktivität in results)
            {
                // A missing due date falls back to today, so the entry spans one day, from today
                // to tomorrow.
                var from = aktivität.a.FälligAm ?? DateTime.Today;
                var to = from.AddDays(1);

                var termin = new Termin
                {
                    OriginalId = aktivität.a.Id,
                    GebäudeId = aktivität.vorgang.GebäudeId,
                    WohnungId = aktivität.vorgang.WohnungId ?? 0,
                    Art = TerminArten.Aktivitäten,
                    Von = from,
                    Bis = to,
                    Ganztägig = true,
                    FälligAm = from,
                    ErledigtAm = aktivität.a.ErledigtAm,
                    Details = aktivität.vorgang.Bezeichnung + ": " + aktivität.art.Bezeichnung
                };
                termine.Add(termin);
            }
            return termine;
        }
    }

}
