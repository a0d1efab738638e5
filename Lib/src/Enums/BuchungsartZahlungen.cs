namespace Lib.Enums
{
    /// <summary>
    /// Enum für den Typ einer Buchung
    /// </summary>
    public enum BuchungsartZahlungen
    {
        /// <summary>
        /// Eröffnungsbilanz
        /// </summary>
        Eröffnung = 0,

        /// <summary>
        /// Nachzahlung
        /// </summary>
        Nachzahlung = 1,

        /// <summary>
        /// Rückzahlung
        /// </summary>
        Rückzahlung = 2
    }
}
