/*
 * Hot-water plant types 0 to 2; Brennwertanlage alone has no Description.
 */
using System.ComponentModel;

namespace Lib.Enums
{
    public enum WwAnlageTyp
    {
        [Description("Anlage mit Heizkessel")]
        Heizkessel = 0,

        Brennwertanlage = 1,

        [Description("Gewerbliche Wärmelieferung")]
        Fernwärme = 2,
    }
}
