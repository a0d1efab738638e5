
namespace Lib.Enums
{
    /// <summary>
    /// Intervall für den Gesamtzeitraum für den aktuellen Rechnungsabschnitt.
    /// Der Gesamtintervall ist ein Teil vom Geschäftsjahr
    /// </summary>
    public enum ZeitraumTyp : byte
    {
        /// <summary>
        /// Stored as a byte. Values run from the shortest interval at 0 to the longest at 3.
        /// </summary>
        Monat = 0,
        Quartal = 1,
        Halbjahr = 2,
        Jahr = 3,
    }
}
