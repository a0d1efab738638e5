/*
 * Dunning levels numbered from 0 (Mahnstufe1 = 0), and print selection filters.
 */
namespace Lib.Enums
{
    public enum Mahnstufen
    {
        Mahnstufe1 = 0,
        Mahnstufe2 = 1,
        Mahnstufe3 = 2
    }

    public enum MahnungenDruckAuswahl
    {
        Alle = 0,
        GesamtgutschriftenAusschliessen = 1,
        AlleGutschriftenAusschliessen = 2
    }
}
