using System;
using System.Globalization;

namespace Lib
{
   public static class Settings
   {
      public const string VersionJahr = "2025";
      public const string VersionAssembly = "25.03.02";
      public const string VersionFürTitle = "2025 SP3";
      public const string CopyrightDate = "Copyright(c) 1998-2024";
      public const string Company = "Lannetra-Tallatix Real Estate AG";
      public const string Copyright = "Lannetra-Tallatix Real Estate AG";
      public const string SupportPhoneNumber = "0800 - 123 45 6789";

      public const string LicenseCharJaltador = "Y";
      public const string LicenseCharJaltadorPlus = "Q";
      public const string LicenseCharQiStandard = "W";
      public const string LicenseCharQiPlus = "G";
      public const string LicenseCharQiStart = "H";

      public const string PriviousQiLicenseRegKey = "A931B8AB-9769-40EE-A3BB-3581A4D61E1F";

      private const Flavour _Flavour = Flavour.QuickImmo;

      public static Flavour Flavour
      {
         get
         {
            return _Flavour;
         }
      }

      public const string AssemblyTitle = "QuickImmobilie 2025 SP3";
      public const string AssemblyProduct = "QuickImmobilie";
      public const string LicenseRegKey = "282F9014-29A1-471D-849E-314878F79251";

      public const string DatabaseName = "QIHausverwaltung.hvd";
      public static bool IsQuickimmo
      {
         get
         {
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            return _Flavour == Flavour.QuickImmo;
         }
      }

      /// <summary>
      /// GetCultureInfo returns a cached read-only culture, so repeated reads are cheap and the
      /// result cannot be modified.
      /// </summary>
      public static CultureInfo CultureDe => CultureInfo.GetCultureInfo("de-DE");

      // ReSharper disable once ConvertToConstant.Global
      public static string VersionNumber = "25.03.02";

      /// <summary>
      /// Like VersionNumber above, a static field rather than a constant, so it can be assigned at
      /// run time.
      /// </summary>
      public static DateTime VersionValidUntil = new DateTime(2025, 06, 30);
   }
}
