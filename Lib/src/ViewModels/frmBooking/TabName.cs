/*
 * Tab name constants with the same names and order as BuchungenTabs; each value equals its name
 * except OffenePosten, which is written with a space.
 */
namespace Lib.ViewModels.frmBooking
{
    public static class TabName
    {
        public const string Ausgaben = "Ausgaben";
        public const string Einnahmen = "Einnahmen";
        public const string Automatik = "Automatik";
        public const string Zahlungen = "Zahlungen";
        public const string Mahngebühren = "Mahngebühren";
        public const string Sonderzahlungen = "Sonderzahlungen";
        public const string Bank = "Bank";
        public const string OffenePosten = "Offene Posten";
    }
}
