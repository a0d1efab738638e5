/*
 * Person filter: Alle at zero, then NurMieter and NurEigentümer.
 */
namespace Lib.ViewModels.dlgSerienbrief
{
    public enum PersonenfilterEnum 
    {
        Alle,

        NurMieter,

        NurEigentümer,
    }
}
