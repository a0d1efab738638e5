using System.IO;
using Lib;

namespace WpfControls.Properties
{
    /// <summary>
    /// Texts this assembly shows. The data processing agreement is an RTF document kept as the file
    /// Avv.rtf beside the program; a missing file throws, so the agreement cannot be confirmed
    /// without it.
    /// </summary>
    internal static class Resources
    {
        internal static string Avv => File.ReadAllText(Path.Combine(Global.ApplicationPath, "Avv.rtf"));
    }
}
