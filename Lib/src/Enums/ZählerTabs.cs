/*
 * Meter tabs, Heizung through Freidefinierbar, valued 0 to 4.
 */
namespace Lib.Enums
{
    public enum ZählerTabs
    {
        Heizung,
        Wmz,
        Wasser,
        Strom,
        Freidefinierbar
    }
}
