/*
 * Ways an account's cost is distributed; Kein (0) means none.
 */
namespace Lib.Abrechnung.Net
{
    public enum Verteilungstyp
    {
        Kein = 0,
        Wohnung = 1,
        Personentage = 2,
        Verbrauch = 3,
        Gradtage = 4,
    }
}
