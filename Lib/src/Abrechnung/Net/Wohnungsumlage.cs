/*
 * One apartment's share for one allocation key: over its period and for a single day.
 */
namespace Lib.Abrechnung.Net
{
    public class Wohnungsumlage
    {
        public Wohnungsumlage(int umlageschlüsselId, double anteile, double anteileEinTag)
        {
            UmlageschlüsselId = umlageschlüsselId;
            Anteile = anteile;
            AnteileEinTag = anteileEinTag;
        }

        public int UmlageschlüsselId { get; }
        public double AnteileEinTag { get; }
        public double Anteile { get; }
        /// <summary>
        /// Stays 0 unless it is set after construction.
        /// </summary>
        public double AnteileGradtage { get; set; }
    }
}
