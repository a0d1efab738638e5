/*
 * Contract filter: alle at zero, then nurAktive and nurInaktive.
 */
namespace Lib.ViewModels.Serienbriefe
{
    public enum VertragFilter
    {
        alle,

        nurAktive,

        nurInaktive

    }
}
