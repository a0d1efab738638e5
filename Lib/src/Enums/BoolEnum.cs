namespace Lib.Enums
{
    /// <summary>
    /// Enum für Bool-Einstellungen, die nicht auf true/false reduziert werden dürfen
    /// </summary>
    public enum BoolEnum
    {
        /// <summary>
        /// Stored as 0 and 1 so the setting keeps its own type and is not handled as a plain bool.
        /// </summary>
        IstFalse = 0,
        IstTrue = 1
    }
}
