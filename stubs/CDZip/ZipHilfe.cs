// Stand-in for the zip component CDZipNET / CDUnZipNET: shared helpers (file lists with
// wildcards, the archive comment that System.IO.Compression on .NET Framework cannot read or write).
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

internal static class ZipHilfe
{
    /// <summary>Splits "a b" "c d" e into its items; quotes hold names with spaces.</summary>
    internal static List<string> Teile(string liste)
    {
        var teile = new List<string>();
        foreach (Match m in Regex.Matches(liste ?? "", "\"([^\"]*)\"|(\\S+)"))
        {
            teile.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
        }
        return teile;
    }

    /// <summary>DOS wildcards: "*" and "?", case-insensitive, "\" and "/" alike; "*.*" takes every name.</summary>
    internal static bool Passt(string muster, string name)
    {
        muster = muster.Replace('\\', '/');
        if (muster == "*.*") muster = "*";
        var regex = "^" + Regex.Escape(muster).Replace("\\*", ".*").Replace("\\?", ".") + "$";
        return Regex.IsMatch(name.Replace('\\', '/'), regex, RegexOptions.IgnoreCase);
    }

    /// <summary>Position of the end-of-central-directory record, or -1.</summary>
    private static long SucheEnde(FileStream fs, out byte[] puffer, out long start)
    {
        start = System.Math.Max(0, fs.Length - 22 - 65535);
        puffer = new byte[fs.Length - start];
        fs.Position = start;
        fs.Read(puffer, 0, puffer.Length);
        for (var i = puffer.Length - 22; i >= 0; i--)
        {
            if (puffer[i] == 0x50 && puffer[i + 1] == 0x4b && puffer[i + 2] == 5 && puffer[i + 3] == 6)
            {
                return i;
            }
        }
        return -1;
    }

    internal static string LeseKommentar(string zipDatei)
    {
        using (var fs = File.OpenRead(zipDatei))
        {
            var pos = SucheEnde(fs, out var puffer, out _);
            if (pos < 0) return "";
            int laenge = puffer[pos + 20] | (puffer[pos + 21] << 8);
            laenge = (int)System.Math.Min(laenge, puffer.Length - pos - 22);
            return Encoding.UTF8.GetString(puffer, (int)pos + 22, laenge);
        }
    }

    internal static void SchreibeKommentar(string zipDatei, string kommentar)
    {
        var bytes = Encoding.UTF8.GetBytes(kommentar ?? "");
        if (bytes.Length > 65535) throw new IOException("Kommentar zu lang");
        using (var fs = File.Open(zipDatei, FileMode.Open, FileAccess.ReadWrite))
        {
            var pos = SucheEnde(fs, out _, out var start);
            if (pos < 0) throw new IOException("Kein ZIP-Verzeichnis gefunden");
            fs.Position = start + pos + 20;
            fs.WriteByte((byte)(bytes.Length & 0xff));
            fs.WriteByte((byte)(bytes.Length >> 8));
            fs.Write(bytes, 0, bytes.Length);
            fs.SetLength(fs.Position);
        }
    }
}
