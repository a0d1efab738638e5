/*
 * Opens online help pages by starting the default handler for a help URL built from a base
 * address. The static constructor picks that base once from two global flags. Show resolves a
 * numeric help id through an alias file, which it downloads and parses on first use and keeps for
 * later calls; any failure is logged and shown in a message box instead of reaching the caller.
 * ShowHilfeStartseite and ShowBuch build their URLs directly from the base without the alias
 * table.
 */
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Extensions;
using Lib.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WpfControls
{
    public static class Hilfe
    {
        /// <summary>
        /// Base address fixed at type initialization, so changes to the settings flags afterwards
        /// have no effect on any URL.
        /// </summary>
        private static readonly string _Root;
        /// <summary>
        /// Alias table from help id to page path relative to _Root; null until LoadAlias first
        /// runs.
        /// </summary>
        private static Dictionary<int, string> _einträge;

        static Hilfe()
        {
            _Root = GetRootVerzeichnis();
        }

        private static string GetRootVerzeichnis()
        {
            // The product setting selects the content folder used in either host form below.
            string content = Lib.Settings.IsQuickimmo ? "produkt-eins" : "produkt-zwei";
            // Test users get a separate documentation host with the content as a path segment;
            // everyone else gets a product-specific host.
            string root = Lib.Global.IstTestUser ? "https://test.docs.example/" + content + "/" : "https://medien." + content + ".example/";
            // Every help URL, including the alias file itself, lies under this fixed subfolder.
            root += "2025/";
            return root;
        }

        public static void Show(HilfeId hilfeId)
        {
            Lib.Logger.Log($"Hilfe.Show({hilfeId})");
            Lib.Logger.IndentLevel++;
            try
            {
                // Loaded lazily; if the load throws, the table may stay null and the next call
                // tries again.
                if (_einträge == null)
                {
                    LoadAlias();
                }

                if (_einträge != null)
                {
                    if (_einträge.ContainsKey((int)hilfeId))
                    {
                        string value = _einträge[(int)hilfeId];

                        string url = _Root + value;
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
                    }
                    else
                    {
                        // Caught by the handler below, so an unknown id ends in a message box, not
                        // an exception for the caller.
                        throw new ApplicationException( $"Die HilfeId '{(int)hilfeId}' existiert in der Alias-Datei nicht!" );
                    }
                }
            }
            catch (Exception e)
            {
                Lib.Logger.LogException(e);

                // Passed null as owner, so the message box has no owning window.
                WpfElements.MessageBoxEx.Show(null, e.GetMessage());
            }
            finally
            {
                Lib.Logger.IndentLevel--;

                Lib.Logger.Log("Hilfe.Show-finisch");
                Lib.Logger.WriteLogs();
            }
        }

        public static void ShowHilfeStartseite()
        {
            string url = _Root + "Startseite.htm";
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
        }

        public static void ShowBuch(string buch)
        {
            string url = "Schnelleinstieg_Benutzerhandbuecher/";
            // The book name is appended as given, with no escaping.
            url = _Root + url + buch;
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
        }

        private static void LoadAlias()
        {
            Logger.Log("Hilfe.LoadAlias()");
            Logger.IndentLevel++;
            try
            {
                string url = _Root + "Alias.h";
                string content = WebHelper.GetInhaltFree(url, true);

                // A null result gets its own message naming the URL, which the catch below logs
                // and rethrows.
                if (content == null) throw new ApplicationException("Konnte von dem Link '" + url + "' keine Inhalte bekommen!");

                Logger.Log(content);

                // Only CRLF separates lines, so a file with bare LF line ends yields a single
                // line.
                string[] alias = content.Split(new[] { "\r\n" }, System.StringSplitOptions.None);

                // The table is assigned before parsing, so an exception in a later line leaves it
                // non-null and partly filled, and Show then uses it without reloading.
                _einträge = new Dictionary<int, string>();
                foreach (var a in alias)
                {
                    if (a.Contains("="))
                    {
                        // With a limit of two parts, a line like "12=Ordner/Seite.htm" maps key 12
                        // to everything after the first '=', even if it has more '='.
                        var split = a.Split(new[] { '=' }, 2);
                        // A non-numeric key throws a FormatException and a repeated key makes Add
                        // throw, and either ends the load.
                        var key = Convert.ToInt32(split[0]);
                        Logger.Log($"key={key}, value={split[1]}");
                        _einträge.Add(key, split[1]);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);

                // A 404 is recognised only by its message text and rewrapped with a readable
                // message; every other exception is rethrown unchanged.
                if (e.Message != null && e.Message.Contains("404"))
                {
                    throw new ApplicationException("Hilfe ist nicht gefunden!" + Environment.NewLine + Environment.NewLine + e.Message);
                }

                throw;
            }
            finally
            {
                Logger.IndentLevel--;

                Logger.Log("Hilfe.LoadAlias()-finisch");
            }
        }
    }
}
