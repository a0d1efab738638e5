/*
 * Vorgang tabs valued 0 to 2 in declared order.
 */
namespace Lib.ViewModels.Vorgänge
{
    public enum VorgangTabs
    {
        Vorgang,
        Aktivitäten,
        Beteiligten
    }
}
