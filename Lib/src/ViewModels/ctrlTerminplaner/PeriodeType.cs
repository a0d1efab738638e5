/*
 * Period choices, Alle at zero through NachZeitraum at 3.
 */
namespace Lib.ViewModels.ctrlTerminplaner
{
    public enum PeriodeType
    {
        Alle,
        Heute,
        AktMonat,
        NachZeitraum
    }
}
