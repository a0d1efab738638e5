/*
 * Creates two HKLM registry keys, each at most once, because each public method returns early when
 * its key already exists and otherwise creates the key and writes fixed values. On failure each
 * method prints the exception, waits for a key press and rethrows, so the caller's handler sees it
 * as well. The first key is created with a rule giving the Everyone group full control, and it
 * stores a freshly generated GUID.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

namespace SetupAktionen
{
    internal class RegistryHelper
    {
        public static void CreateRegistryKey()
        {
            try
            {
                if (MainKeyExists())
                    return;

                // WorldSid is the well-known Everyone group, and for this SID type the domain
                // argument may be null.
                var user = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                var rule = new RegistryAccessRule(user, RegistryRights.FullControl, AccessControlType.Allow);
                var security = new RegistrySecurity();
                security.AddAccessRule(rule);
                // The security descriptor only takes effect when the key is newly created, which
                // the MainKeyExists check ensures.
                var rkMain = Registry.LocalMachine.CreateSubKey(@"Software\282F9014-29A1-471D-849E-314878F79251", RegistryKeyPermissionCheck.Default, security);

                if (rkMain != null)
                {
                    // A new GUID is generated at creation; because of the early return, later runs
                    // keep the first value.
                    rkMain.SetValue("hkey", Guid.NewGuid().ToString());
                    rkMain.Close();
                }
                else
                    throw new ApplicationException("Konnte nicht auf Registry zugreifen. Nicht genug Rechte?");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Waits for a key press so the message stays on screen, then rethrows to Main.
                Console.ReadKey();
                throw;
            }
        }

        public static void CreateKeyCallingCard()
        {
            try
            {
                if (KeyCallingCardExists())
                    return;

                // The Default permission check takes its rights from the parent key, and the key
                // returned is writable.
                var key = Registry.LocalMachine.CreateSubKey(@"Software\LogMeInRescueCallingCards\YOUR_REFERRAL_ID", RegistryKeyPermissionCheck.Default);
                if (key == null)
                    throw new ApplicationException("Konnte nicht in Registry den Schlüssel erstellen!");

                key.SetValue("CID", "YOUR_CID");
                // The DWord kind stores the value as REG_DWORD 0 rather than as a string.
                key.SetValue("CompanyID", 0, RegistryValueKind.DWord);
                key.SetValue("installername", "LogMeIn Rescue Calling Card");
                key.SetValue("params", " -d_ua");
                key.SetValue("ProductCode", "{A02C99D1-2883-C367-9BC3-E98742A74B2F}");
                key.SetValue("referralid", "YOUR_REFERRAL_ID");
                key.SetValue("WebSite", "secure.logmeinrescue.eu");

                // The version values go into a nested subkey, which is closed before its parent
                // key.
                var subKey = key.CreateSubKey("Version");
                if (subKey == null)
                    throw new ApplicationException("Konnte nicht in Registry den Subkey erstellen!");

                subKey.SetValue("ProductName", "Tallatix Remoteunterstützung");
                subKey.SetValue("SkipUpdate", 0, RegistryValueKind.DWord);
                subKey.SetValue("Terms and Conditions", "agree");
                subKey.Close();

                key.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Console.ReadKey();
                throw;
            }
        }

        /// <summary>
        /// Only the key's existence is checked, so the values of an existing key are neither
        /// verified nor rewritten.
        /// </summary>
        private static bool KeyCallingCardExists()
        {
            var key = Registry.LocalMachine.OpenSubKey(@"Software\LogMeInRescueCallingCards\YOUR_REFERRAL_ID");
            return key != null;
        }

        private static bool MainKeyExists()
        {
            var key = Registry.LocalMachine.OpenSubKey(@"Software\282F9014-29A1-471D-849E-314878F79251");
            return key != null;
        }
    }
}
