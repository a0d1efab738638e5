/*
 * Holds the fuel, calorific value and kWh totals split into hot water and heating, plus the
 * allocation key ids and distribution types used to work out each user's share.
 */
using Lib.Abrechnung.Net;

namespace Lib.Parameters
{
	public class InfoabrechnungDaten
	{
		public Model.Brennstoff Brennstoff { get; set; }
		public double Heizwert { get; set; }
		public double GesamtMenge { get; set; }
		public double GesamtKwh { get; set; }
		public double WarmwasserMenge { get; set; }
		public double WarmwasserKwh { get; set; }
		public double Verbrauch { get; set; }
		public double HeizungKwh { get; set; }
		public int WwUmlageschlüsselId { get; set; }
		public int HkUmlageschlüsselId { get; set; }
		public Verteilungstyp WwVerteilungstyp { get; set; }
		public Verteilungstyp HkVerteilungstyp { get; set; }
	}
}
