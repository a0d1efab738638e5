/*
 * Holds process-wide static state: lazily built settings, configuration and database handles, the
 * application directory, and the GebäudeId and WohnungId selection. Most members create their
 * value on first read and keep it in a private field, and ResetSettings drops the two settings
 * objects so the next read rebuilds them. The static constructor subscribes to
 * DatabaseFactory.DatabaseChanged, so switching databases clears GebäudeId, which in turn can
 * clear WohnungId. GetMdbName picks the data file to open and falls back to the path built from
 * Settings.DatabaseName.
 */
using System;
using System.IO;
using System.Reflection;
using Lib.Annotations;
using Lib.Config;
using Lib.DB;
using Lib.Events;

namespace Lib
{
   public static class Global
   {
      #region Felder und Eigenschaften

      private static int? _gebäudeId;
      /// <summary>
      /// Reading AppSettings first forces RegSettings to load, because its Lizenz value selects
      /// what FlavourReader returns.
      /// </summary>
      public static Config.AppSettings AppSettings => _appSettings ?? (_appSettings = FlavourReader.GetSettings(RegSettings.Lizenz));
      [NotNull] private static AppSettings _appSettings;

      public static Config.RegSettings RegSettings =>
         _regSettings ?? (_regSettings = RegistryReader.GetSettings());

      [NotNull] private static Config.RegSettings _regSettings;

      private static bool? _istTestUser;

      /// <summary>
      /// Checked once per process and cached; ResetSettings does not clear it, so creating or
      /// deleting test.txt takes effect only after a restart.
      /// </summary>
      public static bool IstTestUser
      {
         get
         {
            if (_istTestUser is null)
            {
               _istTestUser = IstTestUser_();
            }

            return _istTestUser.Value;
         }
      }

      #endregion

      #region Ereignisse

      /// <summary>
      /// Public delegate field raised by ApplicationBeenden with a null sender; the flag is passed
      /// through in BoolEventArgs.
      /// </summary>
      public static EventHandler<BoolEventArgs> Shutdown;

      #endregion Ereignisse

      #region public Methoden

      static Global()
      {
         DatabaseFactory.DatabaseChanged += DatabaseFactory_DatabaseChanged;
      }

      private static void DatabaseFactory_DatabaseChanged(object sender, EventArgs e)
      {
         // Setting null also clears WohnungId, but only when a GebäudeId was set; if it was
         // already null the setter leaves WohnungId as it is.
         GebäudeId = null;
      }

      public static void ResetSettings()
      {
         _appSettings = null;
         _regSettings = null;
      }

      public static void ApplicationBeenden(bool shutdownAbort)
      {
         Shutdown?.Invoke(null, new BoolEventArgs(shutdownAbort));
      }

      private static bool IstTestUser_()
      {
         return File.Exists(Path.Combine(ApplicationPath, "test.txt"));
      }

      #endregion public Methoden

      #region Database

      /// <summary>
      /// Datenbank
      /// </summary>
      public static Database Database => DatabaseFactory.DatabaseKonstant;

      private static Database _zentralDatabase { get; set; }

      [NotNull]
      public static Database ZentralDatabase => _zentralDatabase ??= DatabaseFactory.CreateZentralDatabase();

      #endregion

      #region public Eigenschaften

      /// <summary>
      /// WindowHandle
      /// </summary>
      public static IntPtr MainHandler { get; set; }

      public static object MainWindow { get; set; }

      /// <summary>
      /// ConfigManager
      /// </summary>
      [NotNull]
      public static ConfigManager Konfig
      {
         get
         {
            if (_configManager == null)
            {
               string applicationPath = Path.Combine(ApplicationPath, @"Config.xml");
               _configManager = new ConfigManager(applicationPath);
            }

            return _configManager;
         }
      }

      private static ConfigManager _configManager;
      private static string _applicationPath;

      [NotNull]
      public static string ApplicationPath
      {
         get
         {
            // GetDirectoryName returns null for a root path, and that case is turned into an
            // exception, so a returned value is never null.
            _applicationPath ??= Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (_applicationPath is null)
            {
               throw new NullReferenceException("_applicationPath");
            }

            return _applicationPath;
         }
      }

      #endregion public Eigenschaften

      #region Methoden

      [NotNull]
      public static string GetSettingsMdbPath()
      {
         return Path.Combine(ApplicationPath, Settings.DatabaseName);
      }

      [NotNull]
      public static string GetMdbName()
      {
         Logger.Log("Global.GetMdbName()");
         // The edition check wins outright, then a non-empty LastUsedDbFile that still exists;
         // every other case uses the application directory plus Settings.DatabaseName.
         if (Settings.IsQuickimmo)
         {
            var tmp = GetSettingsMdbPath();
            Logger.Log($"   GetMdbName={tmp}");
            return tmp;
         }

         if (string.IsNullOrEmpty(Konfig.LastUsedDbFile))
         {
            var tmp = GetSettingsMdbPath();
            Logger.Log($"   GetMdbName={tmp}");
            return tmp;
         }

         var a = Konfig.LastUsedDbFile;
         if (!File.Exists(a))
         {
            a = GetSettingsMdbPath();
         }

         Logger.Log($"   GetMdbName={a}");
         return a;
      }

      public static int? GebäudeId
      {
         get => _gebäudeId;
         set
         {
            // Only a real change clears WohnungId, so assigning the same id again keeps the
            // current WohnungId.
            if (value != _gebäudeId)
            {
               _gebäudeId = value;
               WohnungId = null;
            }
         }
      }

      public static int? WohnungId { get; set; }

      #endregion
   }
}
