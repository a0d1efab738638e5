/*
 * For tenants and for owners, picks those that have at least one booking in the given list,
 * attaches their bookings to them and returns them in input order; null entries are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Abrechnung
{
    public static class BookingHelper
    {
        [NotNull]
        public static List<Mieter> GetMieterMitBuchungen([NotNull] List<Mieter> mieters, [NotNull] List<Buchung> buchungen)
        {
            var mieterMitBuchungen = new List<Mieter>();
            foreach (var mieter in mieters.Where(x => x != null))
            {
                // Bookings are matched by id, and the whole booking list is scanned once for each
                // person.
                var buchungs = buchungen.FindAll(x => x != null && x.MieterId == mieter.Id);
                if (buchungs.Count <= 0)
                    continue;

                // Buchungen is overwritten on the passed-in object itself. Persons without
                // bookings are left out of the result and keep their previous Buchungen.
                mieter.Buchungen = buchungs;
                mieterMitBuchungen.Add(mieter);
            }

            return mieterMitBuchungen;
        }

        [NotNull]
        public static List<Eigentümer> GetEigentümersMitBuchungen([NotNull] List<Eigentümer> eigentümers, [NotNull] List<Buchung> buchungen)
        {
            var eigentümerMitBuchungen = new List<Eigentümer>();
            foreach (var eigentümer in eigentümers.Where(x => x != null))
            {
                var buchungs = buchungen.FindAll(x => x != null && x.EigentümerId == eigentümer.Id);
                if (buchungs.Count <= 0)
                    continue;

                eigentümer.Buchungen = buchungs;
                eigentümerMitBuchungen.Add(eigentümer);
            }

            return eigentümerMitBuchungen;
        }
    }
}
