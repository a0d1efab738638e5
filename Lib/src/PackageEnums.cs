/*
 * Feature package levels; Reportdesigner is an alias of Grundfunktionalitaet (0).
 */
namespace Lib.Enums
{
    public enum PlusOnly
    {
        Grundfunktionalitaet = 0,
        Reportdesigner = Grundfunktionalitaet,
        Vermieterwissen = 1,
        DigitalExtra = 2,
        MoreUnits = 3,
        Egal = 4
    }
}
