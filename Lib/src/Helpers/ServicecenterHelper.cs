/*
 * Opens a URL or file with the shell's default handler; if that throws for any reason, it retries
 * by starting iexplore.exe with the same string.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Lib.Helpers
{
    public class ServicecenterHelper
    {
        public static void StartExplorer(String url)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(url);

            try
            {
                Process.Start(startInfo);
            }
            catch
            {   
                Process.Start("iexplore.exe",startInfo.FileName);
            }
        }
    }
}
