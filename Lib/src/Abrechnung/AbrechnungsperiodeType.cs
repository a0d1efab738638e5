/*
 * Kinds of settlement period: combined operating and heating costs, or either alone.
 */
namespace Lib.Abrechnung
{
    public enum AbrechnungsperiodeType
    {
        NebenUndHeizkosten = 0,
        Nebenkosten = 1,
        Heizkosten = 2,
    }
}
