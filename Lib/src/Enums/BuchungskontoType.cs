namespace Lib.Enums
{
    /// <summary>
    /// Buchungskonto-Typen zur Speicherung des Typs des Kontos.
    /// </summary>
    public enum BuchungskontoType
    {
        /// <summary>
        /// The numbers are set explicitly. Do not renumber them.
        /// </summary>
        Mieter = 0,
        Eigentümer = 1,
        Umlagekonto = 2
    }
}
