/*
 * Three separator kinds, with Tabstop at zero and default.
 */
namespace Lib.ViewModels.CsvImport
{
    public enum TrennzeichenTypen
    {
        Tabstop,

        Semikolon,

        Leerzeichen
    }
}
