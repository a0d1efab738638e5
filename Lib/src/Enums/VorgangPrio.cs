namespace Lib.Enums
{
    /// <summary>
    /// Gibt die Prioritität eines Vorgangs an.
    /// </summary>
    public enum VorgangPrio
    {
        /// <summary>
        /// Numbers rise with priority, so comparing values orders Niedrig below Normal below Hoch.
        /// </summary>
        Niedrig = 0,
        Normal = 1,
        Hoch = 2
    }
}
