namespace WpfElements.Enums
{
    /// <summary>
    /// Art der Rolle, die ein RollenControl zeigt. Die Reihenfolge ist die Sortierung der Tags.
    /// </summary>
    public enum RollenType
    {
        Eigentümer,
        Mieter,
        Lieferant,
        Sonstige
    }
}
