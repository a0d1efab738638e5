/*
 * Bundles a building with its addresses, accounts, allocation keys, bookings, dwellings, tenants,
 * owners and meters into one object that is passed around as a unit.
 */
using System.Collections.Generic;
using Lib.Model;

namespace Lib.Parameters
{
    public class Abrechnungsdata
    {
        /// <summary>
        /// Every property starts as null! only to satisfy nullable checks, so each one must be
        /// assigned before it is read; nothing here creates the lists.
        /// </summary>
        public Gebäude Gebäude { get; set; } = null!;

        public List<Adresse> Adressen { get; set; } = null!;

        public List<MieterAdresse> MieterAdressen { get; set; } = null!;

        public List<EigentümerAdresse> EigentümerAdressen { get; set; } = null!;


        public List<Umlagekonto> Umlagekonten { get; set; } = null!;

        public List<Umlageschlüssel> Umlageschlüsseln { get; set; } = null!;
        public List<Buchung> BuchungenAll { get; set; } = null!;

        public List<Wohnung> Wohnungen { get; set; } = null!;

        public List<Mieter> Mieters { get; set; } = null!;

        public List<Eigentümer> Eigentümers { get; set; } = null!;

        public List<Zähler> Zählern { get; set; } = null!;

        public List<Gebäudekonto> Gebäudekonten { get; set; } = null!;

        public List<Bankkonto> Bankkonten { get; set; } = null!;

    }
}
