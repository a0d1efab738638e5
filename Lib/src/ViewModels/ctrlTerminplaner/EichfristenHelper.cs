/*
 * Turns meter calibration expiry dates into all-day calendar entries. Meters are inner-joined with
 * allocation keys by UmlageschlüsselId, so a meter without a matching key is dropped. Meters
 * without an expiry date are skipped. Each remaining meter yields one Termin, labelled with the
 * key's Bezeichnung.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Enums;
using Lib.Model;

namespace Lib.ViewModels.ctrlTerminplaner
{
    public static class EichfristenHelper
    {
        public static List<Termin> GetTermine(List<Zähler> zählers, List<Umlageschlüssel> umlageschlüsseln)
        {
            var result = new List<Termin>();
            var heute = DateTime.MaxValue.Date;

            var zählerUmlageschlüssels = zählers.Join(umlageschlüsseln,
                z => z.UmlageschlüsselId,
                uml => uml.Id,
                (z, uml) => new
                {
                    z,
                    uml
                });
            foreach (var item in zählerUmlageschlüssels)
            {
                if (item.z.EichfristAblauf == null)
                    continue;

                var eichAblauf = item.z.EichfristAblauf.Value;
                // An expiry falling on DateTime.MaxValue.Date is moved back one day, because Bis =
                // Von plus one day would otherwise throw ArgumentOutOfRangeException.
                if (eichAblauf == heute)
                    eichAblauf = eichAblauf.AddDays(-1);

                var z = item.z;

                // Meters not tied to a flat get WohnungId 0. Von, Bis and FälligAm all use the
                // adjusted date.
                var termin = new Termin
                {
                    GebäudeId = z.GebäudeId,
                    WohnungId = z.WohnungId ?? 0,
                    Art = TerminArten.Eichfisten,
                    Von = eichAblauf,
                    Bis = eichAblauf.AddDays(1),
                    Ganztägig = true,
                    Zählernummer = z.Nummer,
                    Zählertyp = item.uml.Bezeichnung,
                    Montageort = z.Montageort,
                    FälligAm = eichAblauf
                };
                result.Add(termin);
            }

            return result;
        }
    }
}
