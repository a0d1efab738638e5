using System.ComponentModel;

namespace Lib.Enums
{
    /// <summary>
    /// Aufzählungstyp mit allen in Tallatix zur Verfügung stehenden MwSt-Arten
    /// </summary>
    public enum MwstTypen
    {
        /// <summary>
        /// Starts at 1, so the value 0 names no VAT type.
        /// </summary>
        [Description("keine MwSt")] Keine = 1,

        [Description("reduzierter MwSt-Satz")] Reduziert = 2,

        [Description("voller MwSt-Satz")] Voll = 3
    }
}
