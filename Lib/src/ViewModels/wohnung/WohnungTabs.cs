/*
 * Tabs that IMainMenu.ShowWohnung takes, valued 0 to 6.
 */
namespace Lib.ViewModels.wohnung
{
    public enum WohnungTabs
    {
        Wohnung,
        Eigentümer,
        Mieter,
        Kosten,
        Infos,
        SpezSchlüssel,
        Dokumente
    }
}
