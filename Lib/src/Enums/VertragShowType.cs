/*
 * Choices of which contracts to show; Keine is zero and has no Description, the others do.
 */
using System.ComponentModel;

namespace Lib.Enums
{
    public enum VertragShowType
    {
        Keine,
        [Description("nur aktuelle und zukünftige Mieter/Eigentümer")]
        AktuelleUndZukunft,
        [Description("nur aktuelle Mieter/Eigentümer")]
        Aktuelle,
        [Description("alle Mieter/Eigentümer")]
        Alle,
    }
}
