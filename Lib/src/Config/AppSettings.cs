/*
 * Holds application settings as plain get/set properties, with no defaults or validation.
 */
namespace Lib.Config
{
	public class AppSettings
	{
		public Flavour Flavour { get; set; }
		public string AppName { get; set; }
		public string FragebogenUrl { get; set; }
		public string MaterialNr { get; set; }
		public int MaxUnitCount { get; set; }
		public string ShopLinkUrl { get; set; }
	}
}
