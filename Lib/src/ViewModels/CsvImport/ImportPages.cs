/*
 * Import pages from Start at zero to Fertig at 3.
 */
namespace Lib.ViewModels.CsvImport
{
    public enum ImportPages
    {
        Start,
        Spaltenformat,
        Spaltenzuordnung,
        Fertig
    }
}
