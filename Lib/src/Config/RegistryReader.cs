/*
 * Reads and writes the installation id, licence, trial end, lock date and last transfer date, all
 * kept as values of one HKEY_LOCAL_MACHINE key opened for writing. Dates are stored as
 * "dd.MM.yyyy" text encrypted with CryptHelper. GetSettings fills a RegSettings from these values,
 * first seeding the trial end and lock date when the key holds only the installation id, so that
 * the later reads of those required values succeed. A missing or unparsable required value ends in
 * an ApplicationException rather than a default.
 */
using System;
using Lib.Annotations;
using Lib.Helpers;
using Microsoft.Win32;

namespace Lib.Config
{
    public static class RegistryReader
    {
        #region Constants

        private const string _InstallId = "hkey";
        private const string _Testperiode = "hkey2";
        private const string _Sperrdatum = "hkey3";
        private const string _LizenzKey = "hkey4";
        private const string _VorjahrQi = "hkey5";
        private const string _LetzteÜbertragung = "hkey6";

        #endregion

        #region Public Methods

        [NotNull]
        public static RegSettings GetSettings()
        {
            Logger.Log("RegistryReader.GetSettings()");
            Logger.IndentLevel++;
            var settings = new RegSettings();
            var main = GetMain();
            Logger.Log("main.ValueCount=" + main.ValueCount);

            // A key holding only the installation id marks a first run: the trial is set to end 30
            // days after the online date and the lock date to FreeDate. GetInstallationId throws
            // unless the id has 36 characters, so the length test cannot fail once it is reached.
            if (main.ValueCount == 1 && GetInstallationId(main).Length > 0)
            {
                var onlineDatum = RegSettings.GetOnlineDatum();
                SetTestperiode(main, onlineDatum.AddDays(30));
                SetSperrdatum(main, RegSettings.FreeDate);
            }

            settings.InstallationId = GetInstallationId(main);
            settings.Lizenz = GetLizenz(main);
            settings.TestperiodeBis = GetTestperiodeEnde(main);
            // Without a readable licence, the trial end is capped at 30 days past the online date:
            // a stored end 60 days ahead is rewritten to 30 days ahead and read back.
            if (settings.Lizenz == null)
            {
                var onlineDatum = RegSettings.GetOnlineDatum();
                if (settings.TestperiodeBis > onlineDatum.AddDays(30))
                {
                    SetTestperiode(main, onlineDatum.AddDays(30));
                    settings.TestperiodeBis = GetTestperiodeEnde(main);
                }
            }

            settings.Sperrdatum = GetSperrdatum(main);
            settings.LetzteÜbertragung = GetLetzteÜbertragung(main);

            Logger.IndentLevel--;
            Logger.Log("RegistryReader.GetSettings()-finisch");
            return settings;
        }

        public static void SetLizenz(string lizenz)
        {
            var main = GetMain();
            SetLizenz(main, lizenz);
            // Setting a licence also lifts any lock by writing FreeDate.
            SetSperrdatum(main, RegSettings.FreeDate);
        }

        public static void SetSperrdatum(DateTime sperrdatum)
        {
            SetSperrdatum(GetMain(), sperrdatum);
        }

        public static void SetLetzteÜbertragung(DateTime datum)
        {
            SetLetzteÜbertragung(GetMain(), datum);
        }

        #endregion

        #region Private Methods

        [NotNull]
        private static RegistryKey GetMain()
        {
            Logger.Log("RegistryReader.GetMain()");

            if (Registry.LocalMachine == null)
            {
                throw new NullReferenceException("Registry.LocalMachine == null!");
            }

            // The key is opened writable because the setters write through it; a missing key is
            // reported as a damaged installation.
            var key = Registry.LocalMachine.OpenSubKey(@"Software\282F9014-29A1-471D-849E-314878F79251", true);
            if (key == null)
            {
                throw new ApplicationException("Installation ist beschädigt. Installieren Sie das Programm neu!");
            }

            Logger.Log("RegistryReader.GetMain()-finisch");

            return key;
        }

        private static string GetLizenz([NotNull] RegistryKey main)
        {
            Logger.Log("RegistryReader.GetLizenz()");
            string lizenz = null;
            var obj = main.GetValue(_LizenzKey);
            if (obj != null)
            {
                try
                {
                    // A value that fails to decrypt counts as no licence, which GetSettings
                    // handles like a trial installation.
                    lizenz = CryptHelper.Decrypt(obj.ToString());
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.ToString());
                    lizenz = null;
                }

            }
            return lizenz;
        }

        private static void SetLizenz([NotNull] RegistryKey main, string lizenz)
        {
            // An empty or null licence is stored as an empty string without encryption.
            var cryptedLizenz = string.IsNullOrEmpty(lizenz) ? "" : CryptHelper.Crypt(lizenz);
            main.SetValue(_LizenzKey, cryptedLizenz);
        }

        [NotNull]
        private static string GetInstallationId([NotNull] RegistryKey main)
        {
            var obj = main.GetValue(_InstallId);
            if (obj == null)
            {
                throw new ApplicationException("InstallationId ist nicht gesetzt!");
            }

            var installationId = obj.ToString();
            // Only the length is checked, not the content.
            if (installationId.Length != 36)
            {
                throw new ApplicationException("InstallationId ist korrupt!");
            }

            return installationId;
        }

        private static DateTime GetTestperiodeEnde([NotNull] RegistryKey main)
        {
            var obj = main.GetValue(_Testperiode);
            if (obj != null)
            {
                return GetDatumAusObj(obj, "Testperiode-Ende");
            }

            throw new ApplicationException("Ende der Testperiode ist nicht gesetzt!");
        }

        private static void SetTestperiode([NotNull] RegistryKey main, DateTime datum)
        {
            // The fixed pattern lets GetDatumAusObj parse the value exactly; FreeDate is written
            // as "31.12.9999" and reads back equal to FreeDate because only the date part is kept.
            var cryptedData = CryptHelper.Crypt(datum.ToString("dd.MM.yyyy"));
            main.SetValue(_Testperiode, cryptedData);
        }

        private static DateTime? GetLetzteÜbertragung([NotNull] RegistryKey main)
        {
            DateTime? datum = null;
            var obj = main.GetValue(_LetzteÜbertragung);
            if (obj != null)
            {
                var text = CryptHelper.Decrypt(obj.ToString());
                // Unlike the other dates, this uses culture-dependent TryParse and yields null
                // instead of throwing when the text does not parse; an exception from Decrypt is
                // not caught here.
                if (DateTime.TryParse(text, out DateTime outDate))
                {
                    datum = outDate;
                }
            }

            return datum;
        }

        private static void SetLetzteÜbertragung([NotNull] RegistryKey main, DateTime datum)
        {
            var cryptedData = CryptHelper.Crypt(datum.ToString("dd.MM.yyyy"));
            main.SetValue(_LetzteÜbertragung, cryptedData);
        }

        private static DateTime GetSperrdatum([NotNull] RegistryKey main)
        {
            var obj = main.GetValue(_Sperrdatum);
            if (obj != null)
            {
                return GetDatumAusObj(obj, "Sperrdatum");
            }

            throw new ApplicationException("Sperrdatum ist nicht gesetzt!");
        }

        private static void SetSperrdatum([NotNull] RegistryKey main, DateTime datum)
        {
            var cryptedData = CryptHelper.Crypt(datum.ToString("dd.MM.yyyy"));
            main.SetValue(_Sperrdatum, cryptedData);
        }

        private static DateTime GetDatumAusObj([NotNull] object obj, string bezeichnung)
        {
            var text = CryptHelper.Decrypt(obj.ToString());

            // Only the two-digit day, two-digit month and four-digit year form written by the
            // setters is accepted, whatever the machine's culture.
            if (DateTime.TryParseExact(text, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out DateTime datum))
            {
                return datum;
            }
            else
            {
                throw new ApplicationException("Kann nicht '" + text + "' für " + bezeichnung + " als Datum interpretieren!");
            }
        }

        #endregion

        /// <summary>
        /// CreateSubKey creates this HKEY_CURRENT_USER key when it is absent. A missing or
        /// non-string value gives null, and so does any exception, which is logged.
        /// </summary>
        public static string GetVorjahresQiInstallPath()
        {
            Logger.Log("BlGlobal.GetVorjahresQiInstallPath()");
            string qiPath = null;
            try
            {
                var key = Registry.CurrentUser;
                if (key != null)
                {
                    key = key.CreateSubKey(@"Software\A931B8AB-9769-40EE-A3BB-3581A4D61E1F");
                    if (key != null)
                        qiPath = key.GetValue(_VorjahrQi) as string;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception:" + ex);
            }
            return qiPath;
        }
    }
}
