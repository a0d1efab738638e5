namespace Lib.Enums
{
    /// <summary>
    /// Implicit numbering 0 to 4 in the declaration order.
    /// </summary>
    public enum AlleFensterSchliessenOptionen
    {
        ManuellEntscheiden,
        AllesSpeichern,
        NichtsSpeichern,
        Abbrechen,
        NichtsAuswählen,
    }
}
