using Lib.Annotations;
using Lib.Helpers;

namespace Lib.Config
{
	/// <summary>
	/// Gives the settings of an edition. The edition of a licence is the one its last character
	/// names, if LizenzHelper accepts the licence for it and it belongs to the product family of
	/// this build; an empty or unknown licence gives the settings of the build's own edition, the
	/// unlicensed copy.
	/// </summary>
	public static class FlavourReader
	{
		[NotNull]
		public static AppSettings GetSettings(string lizenz)
		{
			var flavour = GetFlavour(lizenz);
			if (flavour == Flavour.Unknown
			    || IstQuickImmo(flavour) != Settings.IsQuickimmo
			    || !LizenzHelper.IstLizensnummerOk(lizenz, flavour))
			{
				flavour = Settings.Flavour;
			}

			return GetSettings(flavour);
		}

		[NotNull]
		public static AppSettings GetSettings(Flavour flavour)
		{
			var settings = new AppSettings { Flavour = flavour };
			switch (flavour)
			{
				case Flavour.Jaltador:
					settings.AppName = "Tallatix Hausverwaltung";
					settings.MaterialNr = "LXHV";
					settings.MaxUnitCount = int.MaxValue;
					settings.ShopLinkUrl = "https://shop.tallatix.example/hausverwaltung";
					break;
				case Flavour.JaltadorPlus:
					settings.AppName = "Tallatix Hausverwaltung plus";
					settings.MaterialNr = "LXHVPLUS";
					settings.MaxUnitCount = int.MaxValue;
					settings.ShopLinkUrl = "https://shop.tallatix.example/hausverwaltung";
					break;
				case Flavour.QuickImmoDemo:
					settings.AppName = Settings.AssemblyProduct + " Demo";
					settings.MaterialNr = "QIDEMO";
					settings.MaxUnitCount = 5;
					settings.ShopLinkUrl = "https://shop.tallatix.example/immobilien-verwaltung";
					break;
				case Flavour.QuickImmoStart:
					settings.AppName = Settings.AssemblyProduct + " Start";
					settings.MaterialNr = "QISTART";
					settings.MaxUnitCount = 10;
					settings.ShopLinkUrl = "https://shop.tallatix.example/immobilien-verwaltung";
					break;
				case Flavour.QuickImmoPlus:
					settings.AppName = Settings.AssemblyProduct + " Plus";
					settings.MaterialNr = "QIPLUS";
					settings.MaxUnitCount = 250;
					settings.ShopLinkUrl = "https://shop.tallatix.example/immobilien-verwaltung";
					break;
				default:
					settings.AppName = Settings.AssemblyProduct;
					settings.MaterialNr = "QI";
					settings.MaxUnitCount = 50;
					settings.ShopLinkUrl = "https://shop.tallatix.example/immobilien-verwaltung";
					break;
			}

			settings.FragebogenUrl = "https://www.tallatix.example/umfrage/" + settings.MaterialNr;
			return settings;
		}

		/// <summary>
		/// The last character of a 30-character licence names the edition.
		/// </summary>
		private static Flavour GetFlavour(string lizenz)
		{
			if (string.IsNullOrEmpty(lizenz) || lizenz.Length != 30)
				return Flavour.Unknown;

			switch (lizenz[29].ToString())
			{
				case Settings.LicenseCharJaltador:
					return Flavour.Jaltador;
				case Settings.LicenseCharJaltadorPlus:
					return Flavour.JaltadorPlus;
				case Settings.LicenseCharQiStandard:
					return Flavour.QuickImmo;
				case Settings.LicenseCharQiPlus:
					return Flavour.QuickImmoPlus;
				case Settings.LicenseCharQiStart:
					return Flavour.QuickImmoStart;
				default:
					return Flavour.Unknown;
			}
		}

		private static bool IstQuickImmo(Flavour flavour)
		{
			return flavour >= Flavour.QuickImmoDemo && flavour <= Flavour.QuickImmoPlus;
		}
	}
}
