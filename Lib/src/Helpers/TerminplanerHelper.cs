/*
 * Returns true for two particular application flavours, or when Settings.IsQuickimmo is set and
 * the registration marks a test version.
 */
using Lib.Enums;
#pragma warning disable IDE0130 // Namensspanne entspricht nicht der Ordnerstruktur.
namespace Lib.Helpers
{
    public static class TerminplanerHelper
    {
        public static bool TerminplanerErlaubt()
        {
            return
                Global.AppSettings.Flavour == Flavour.LxhvPlus
                || Global.AppSettings.Flavour == Flavour.QuickImmoPlus
                || (Settings.IsQuickimmo && Global.RegSettings.IstTestVersion);
        }
    }
}
