using System.ComponentModel;

namespace Lib.Enums
{
    /// <summary>
    /// Aufzählungtyp für Einmalzahlungen zur Auswahl des Rundungstyps
    /// </summary>
    public enum Rundungstyp
    {
        /// <summary>
        /// 0 means no rounding, so the default leaves amounts as they are.
        /// </summary>
        [Description("nicht runden")]
        NichtRunden = 0,
        [Description("aufrunden")]
        Aufrunden = 1,
        [Description("abrunden")]
        Abrunden = 2,

        Nein = NichtRunden
    }

    /// <summary>
    /// Aufzählungstyp für Einmalzahlungen zur Auswahl der Rundungszahl
    /// </summary>
    public enum Rundungszahl
    {
        /// <summary>
        /// The numeric value equals the euro amount to round to, 1 or 5.
        /// </summary>
        [Description("1€")]
        Eins = 1,
        [Description("5€")]
        Fünf = 5
    }
}
