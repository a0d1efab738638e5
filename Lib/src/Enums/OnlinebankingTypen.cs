/*
 * Online banking choice: none or HBCI/FinTS, each with display text.
 */
using System.ComponentModel;

namespace Lib.Enums
{
    public enum OnlinebankingTypen
    {
        [Description("Nein")]
        Nein = 0,

        [Description("HBCI / FinTS")]
        Hbci = 1
    }
}
