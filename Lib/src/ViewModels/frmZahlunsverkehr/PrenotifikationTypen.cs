/*
 * Pre-notification choices: Nein at zero, then standing and one-time variants, each with
 * Description text.
 */
using System.ComponentModel;

namespace Lib.ViewModels.frmZahlunsverkehr
{
    public enum PrenotifikationTypen
    {
        [Description("NEIN")]
        Nein,

        [Description("JA – Dauer-Pre-Notification")]
        JaDauer,

        [Description("JA – Einmal-Pre-Notification")]
        JaEinmal
    }
}
