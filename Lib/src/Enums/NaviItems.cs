/*
 * Navigation entries numbered 0 to 27 without gaps, grouped as master data, cockpit, archive,
 * privacy and booking.
 */
namespace Lib.Enums
{
    /// <summary>
    /// Einträge in der Navigation
    /// </summary>
    public enum NaviItems
    {
        Adressen = 0,
        Gebäuden = 1,
        Zähler = 2,
        Kostenumlagen = 3,
        Umlagekonten = 4,
        Bankverbindungen = 5,
        SepaMandate = 6,
        Verwalterdaten = 7,
        Dashboard = 8,
        Terminplaner = 9,

        /// <summary>
        /// The cockpit run 10 to 13 follows Terminplaner 9 directly.
        /// </summary>
        CockpitAktuelles = 10,
        CockpitArbeitshilfen = 11,
        CockpitFeedback = 12,
        CockpitKontakt = 13,

        /// <summary>
        /// The archive run spans 14 to 19, with ArchivAlleDokumente last.
        /// </summary>
        ArchivHeizkostenabrechnungen = 14,
        ArchivAbrechungen = 15,
        ArchivWirtschaftspläne = 16,
        ArchivMahnungen = 17,
        ArchivSonstige = 18,
        ArchivAlleDokumente = 19,

        DatenschutzEinwilligung = 20,
        DatenschutzVerschwiegenheit = 21,
        DatenschutzAuskunft = 22,
        DatenschutzLöschen = 23,

        /// <summary>
        /// The booking entries 24 to 27 close the range.
        /// </summary>
        BuchungenErfassen = 24,
        OffenePosten = 25,
        Vorgänge = 26,
        Zahlungsverkehr = 27
    }
}
