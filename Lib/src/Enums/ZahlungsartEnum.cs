namespace Lib.Enums
{
    /// <summary>
    /// Ids der Zahlungsarten, wie sie die Tabelle Zahlungsarten anlegt.
    /// </summary>
    public enum ZahlungsartEnum
    {
        Bar = 1,
        Dauerauftrag = 2,
        Lastschrift = 3,
        Überweisung = 4,
        Scheck = 5,
        Sonstig = 6,
    }
}
