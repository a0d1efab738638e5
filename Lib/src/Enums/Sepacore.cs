/*
 * SEPA direct debit format versions and sequence types, each with display text.
 */
using System.ComponentModel;

namespace Lib.Enums
{
    public enum Sepacore
    {
        [Description("Version 2.9 CORE (ALT)")]
        CoreAlt = 0, // ab 30.10.2009

        [Description("Version 3.0 CORE (NEU)")]
        CoreNeu = 1,  // ab 02.11.2013

        /// <summary>
        /// NichtAngegeben is 2, not 0, so a default Sepacore value is CoreAlt.
        /// </summary>
        [Description("nicht angegeben")]
        NichtAngegeben = 2
    }

    public enum Lastschrifttypen
    {
        [Description("einmalig")]
        OOFF = 0,  // einmalig
        [Description("erstmalig")]
        FRST = 1,  // erstmalig
        [Description("wiederholt")]
        RCUR = 2   // wiederholt

    }
}
