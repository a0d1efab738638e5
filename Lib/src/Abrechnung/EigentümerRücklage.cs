/*
 * Plain data holder pairing a WohnungId and Bezeichnung with Soll and Ist amounts.
 */
namespace Lib.Abrechnung
{
    public class EigentümerRücklage
    {
        public string WohnungId { get; set; }
        public string Bezeichnung { get; set; }
        public double Soll { get; set; }
        public double Ist { get; set; }
    }
}
