using System;

namespace Lib.Enums
{
    /// <summary>
    ///     Bearbeitungsstatus einer Daten-Zeile
    /// </summary>
    [Serializable]
    public enum EditState
    {
        /// <summary>
        /// Starts at 1, so default(EditState) 0 is not a named state.
        /// </summary>
        New = 1,
        Unchanged = 2,
        Modified = 3,
        Deleted = 4
    }
}
