/*
 * Records a meter's consumption for one allocation key, a degree-day value, a previous value and
 * whether anything changed within the period.
 */
namespace Lib.Parameters
{
    public class UmlageschlüsselVerbrauch
    {
        public int ZählerId { get; set; }

        public int UmlageschlüsselId { get; set; }

        public double Verbrauch { get; set; }

        public double VerbrauchGradtage { get; set; }

        public bool VeränderungInPeriode { get; set; }

        public double Alt { get; set; }

        public override string ToString()
        {
            return $"UmlKey={UmlageschlüsselId}, Verbrauch={Verbrauch}";
        }
    }
}
