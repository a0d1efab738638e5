/*
 * Runs setup steps from the console. It starts the installer executable beside this program when
 * the library's installed product version is older than 5, 10, 5, 0. It then writes an
 * AllowConversion value under the Applets registry key and hands two machine-wide registry entries
 * to RegistryHelper. Each step reports its progress on the console. An exception rethrown by
 * RegistryHelper ends the run and is printed by the outer handler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace SetupAktionen
{
    internal class SetupTasks
    {
        [STAThread]
        private static void Main()
        {
            // This handler also receives the exceptions that RegistryHelper rethrows, so a failure
            // in CreateRegistryKey means CreateKeyCallingCard never runs.
            try
            {
                // The installer is looked up next to the running assembly, not in the current
                // working directory.
                var currentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (currentPath != null)
                {
                    Console.WriteLine(currentPath);
                    var ddbacEXE = Path.Combine(currentPath, "DDBACSilent.EXE");
                    if (File.Exists(ddbacEXE))
                    {
                        var installierteVersion = GetInstallierteDdbacVersion();
                        // If the library is missing, the version is null, which CompareOrdinal
                        // treats as older, so the installer starts. For example, "5, 10, 4, 2" is
                        // decided at the third part (4 < 5) and also starts it.
                        if (CompareOrdinal(installierteVersion, "5, 10, 5, 0") < 0)
                        {
                            Console.WriteLine("Starte DDBAC");
                            // Process.Start returns without waiting, so the registry steps below
                            // may run while the installer is still working.
                            Process.Start(new ProcessStartInfo(ddbacEXE));
                        }
                        else
                        {
                            Console.WriteLine($"Installierte Version ist '{installierteVersion}'");
                        }
                    }
                    else
                    {
                        Console.WriteLine($"'{ddbacEXE}' existiert nicht!");
                    }

                    Console.Write("* ");
                }

                // This runs even when currentPath is null or the installer file is absent.
                FixWordConversion();
                RegistryHelper.CreateRegistryKey();
                RegistryHelper.CreateKeyCallingCard();
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        private static string GetInstallierteDdbacVersion()
        {
            // CommonProgramFiles depends on the bitness of the process: for a 32-bit process on
            // 64-bit Windows it points to the x86 common files folder.
            var fileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) +
                           @"\DataDesign\DDBAC\ddBAC.dll";
            if (File.Exists(fileName))
            {
                var fi = FileVersionInfo.GetVersionInfo(fileName);
                // ProductVersion can be null when the file has no version resource, and
                // CompareOrdinal treats that the same as a missing file.
                return fi.ProductVersion;
            }

            return null;
        }

        /// <summary>
        /// Compares comma-separated integer parts by position and returns -1, 0 or 1. Only as many
        /// parts as aktuell has are checked, so "5, 10, 5, 0, 7" equals "5, 10, 5, 0", while an
        /// installed string with fewer parts counts as older.
        /// </summary>
        private static int CompareOrdinal(string installiert, string aktuell)
        {
            if (string.IsNullOrWhiteSpace(installiert))
            {
                return -1;
            }
            
            var vInst = installiert.Split(',');
            var vAkt = aktuell.Split(',');

            if (vInst.Length < vAkt.Length)
                return -1;

            for (int i = 0; i < vAkt.Length; i++)
            {
                // Convert.ToInt32 throws on a non-numeric part. The exception reaches the handler
                // in Main, and all remaining setup steps are skipped.
                var akt = Convert.ToInt32(vAkt[i].Trim());
                var inst = Convert.ToInt32(vInst[i].Trim());
                if (inst < akt)
                    return -1;
                if (inst > akt)
                    return 1;
            }

            return 0;
        }

        private static void FixWordConversion()
        {
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine("Update Serienbrieffunktionalität");
            Console.Write("*");

            // The flag keeps the success message from appearing after a caught failure; the
            // closing asterisk is written either way.
            bool error = false;
            try
            {
                var keyName = GetRegAppletsPath(Has64BitSubKey());

                // Opening this key writable under HKLM needs administrative rights, and without
                // them the exception is caught and reported below.
                RegistryKey appletsKey = Registry.LocalMachine.OpenSubKey(keyName, true);
                if (appletsKey != null)
                {
                    RegistryKey newKey = appletsKey.CreateSubKey("Wordpad");
                    if (newKey != null)
                        newKey.SetValue("AllowConversion", 1);
                }
            }
            catch (Exception eX)
            {
                Console.WriteLine("Fehler beim Update der Serienbrieffunktionalität\n\n" + eX.Message);
                error = true;
            }
            finally
            {
                if (!error)
                {
                    Console.WriteLine("Update Serienbrieffunktionalität OK");
                }
                Console.Write("*");
            }
        }

        private static string GetRegAppletsPath(bool p64Bit)
        {
            return p64Bit
                ? @"Software\Wow6432Node\microsoft\Windows\CurrentVersion\Applets"
                : @"Software\Microsoft\Windows\CurrentVersion\Applets";
        }

        /// <summary>
        /// Treats the presence of the Wow6432Node key as the sign of 64-bit Windows, which makes
        /// GetRegAppletsPath choose the redirected 32-bit Applets path.
        /// </summary>
        private static bool Has64BitSubKey()
        {
            var software64Key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node");
            return software64Key != null;
        }
    }
}
