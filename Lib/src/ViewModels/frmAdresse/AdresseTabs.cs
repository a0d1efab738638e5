/*
 * Address tabs, Adresse at zero through Objekte at 5.
 */
namespace Lib.ViewModels.frmAdresse
{
    public enum AdresseTabs
    {
        Adresse,
        Datenschutz,
        Bankverbindungen,
        Infos,
        Dokumente,
        Objekte
    }
}
