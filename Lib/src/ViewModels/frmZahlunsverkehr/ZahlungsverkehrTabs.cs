/*
 * Payment tabs, Rechnungen at zero through Bankauszug at 4.
 */
namespace Lib.ViewModels.frmZahlunsverkehr
{
    public enum ZahlungsverkehrTabs
    {
        Rechnungen,
        Überweisungen,
        Lastschriften,
        Ebanking,
        Bankauszug
    }
}
