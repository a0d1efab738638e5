/*
 * Building tabs, Gebäude at zero through Statistik at 7.
 */
namespace Lib.ViewModels.frmGebäude
{
    public enum GebäudeTabs
    {
        Gebäude,
        Umlagekonten,
        Heizanlage,
        Vermögen,
        Kontakte,
        Infos,
        Dokumente,
        Statistik,

    }
}
