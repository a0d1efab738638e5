/*
 * Assistant modes; UmlagekontoNeu is zero, the default when unset.
 */
namespace Lib.ViewModels.UmlagekontoAssistent
{
    public enum UmlagekontoassistentMode
    {
        UmlagekontoNeu,
        UmlagekontoUpdate,
        UmlageschlüsselNeu
    }
}
