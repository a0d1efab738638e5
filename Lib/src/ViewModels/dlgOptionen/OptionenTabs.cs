/*
 * Option tabs Allgemein, Mahnwesen and Mieterabrechnung, valued 0 to 2.
 */
namespace Lib.ViewModels.dlgOptionen
{
    public enum OptionenTabs
    {
        Allgemein,
        Mahnwesen,
        Mieterabrechnung
    }
}
