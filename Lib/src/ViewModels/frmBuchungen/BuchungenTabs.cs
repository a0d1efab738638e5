/*
 * Booking tabs valued 0 to 7; TabName holds matching string constants.
 */
namespace Lib.ViewModels.frmBuchungen
{
    public enum BuchungenTabs
    {
        Ausgaben,
        Einnahmen,
        Automatik,
        Zahlungen,
        Mahngebühren,
        Sonderzahlungen,
        Bank,
        OffenePosten
    }
}
