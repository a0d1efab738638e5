/*
 * Lifecycle states of a SEPA mandate, with Kein (0) as the default.
 */
namespace Lib.Enums
{
    /// <summary>
    /// Status eines SEPA-Lastschriftenmandats
    /// </summary>
    public enum SepamandatState
    {
        Kein = 0,
        
        Wartend = 1,

        Aktiv = 2,

        Ungültig = 3,

        Inaktiv = 4,

        Abgelaufen = 5,

        Widersprochen = 6
    }
}
