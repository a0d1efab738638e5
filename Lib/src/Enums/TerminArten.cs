/*
 * Kinds of scheduler entries, with Unbekannt (0) as the default.
 */
using System.ComponentModel;

namespace Lib.Enums
{
    public enum TerminArten
    {
        Unbekannt = 0,
        [Description("Eichfristen")]
        Eichfisten = 1,
        [Description("Eigene Termine")]
        EigeneTermine = 2,
        [Description("Lastschriften")]
        Lastschriften = 3,
        [Description("Mahnungen")]
        Mahnungen = 4,
        [Description("Überweisungen")]
        Überweisungen = 5,
        /// <summary>
        /// Rechnungen, Vorgänge and Aktivitäten carry no Description.
        /// </summary>
        Rechnungen = 6,
        Vorgänge = 7,
        Aktivitäten = 8,
    }
}
