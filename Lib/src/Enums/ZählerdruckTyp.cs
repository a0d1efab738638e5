namespace Lib.Enums
{
    /// <summary>
    /// Um eine Eingrenzung auf Wohnung/Mieter/Eigentümer in der Klasse <see cref="DruckZählererfassung"/> zu ermöglichen.
    /// </summary>
    public enum ZählerdruckTyp
    {
        /// <summary>
        /// Wohnung is 0 and therefore the default value of this type.
        /// </summary>
        Wohnung,
        Mieter,
        Eigentümer,

    }
}
