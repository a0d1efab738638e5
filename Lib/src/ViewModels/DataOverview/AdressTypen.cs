/*
 * Address groupings: Alle at zero, then Mieter, Eigentümer, OhneVertrag.
 */
namespace Lib.ViewModels.DataOverview
{
    public enum AdressTypen
    {
        Alle,
        Mieter,
        Eigentümer,
        OhneVertrag
    }
}
