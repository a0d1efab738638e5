/*
 * Members run from 1 to 5, so an unset value of 0 matches none; each has a Description, the first
 * two for claims, the next two for liabilities.
 */
using System.ComponentModel;

namespace Lib.Enums
{
    /// <summary>
    /// Typ von Vermögensgegenständen und Schulden des Vermieters
    /// </summary>
    public enum Vermögentyp
    {
        [Description("Forderungen ggü. Kreditinstituten")]
        ForderungenKreditinstitute = 1,
        [Description("Forderungen ggü. Dritten")]
        ForderungenDritte = 2,
        [Description("Verbindlichkeiten ggü. Kreditinstituten")]
        VerbindlichkeitenKreditinstitute = 3,
        [Description("Verbindlichkeiten ggü. Dritten")]
        VerbindlichkeitenDritte = 4,
        [Description("Sonstige Vermögensgegenstände")]
        Sonstige = 5,
    }
}
