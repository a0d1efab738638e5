/*
 * Plain holder for building-wide totals; InfoAbrechnung gets one from
 * Abrechnungshelper.GetGesamtSummen, divides each apartment's consumption by these fields to get
 * its share, and passes Warmwasserverbrauch, BeheizteOderGanzeFürAlle and Wärmezähler to the
 * hot-water energy calculation.
 */
namespace Lib.Abrechnung
{
    public class Gesamt
    {
        public double BeheizteFläche { get; set; }
        public double Miteigentumsanteil { get; set; }
        public double Fläche { get; set; }
        public double UmbauterRaum { get; set; }
        public double AnzahlWasserzähler { get; set; }
        public double AufzugnutzerAnzahl { get; set; }
        public double HkVerbrauchseinheiten { get; set; }
        public double Stromverbrauch { get; set; }
        public double Kaltwasserverbrauch { get; set; }
        public double Warmwasserverbrauch { get; set; }
        public double Wärmezähler { get; set; }
        public double BeheizteOderGanzeFürAlle { get; set; }
    }
}
