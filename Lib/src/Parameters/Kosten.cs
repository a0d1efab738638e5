/*
 * Holds one allocation key's share, key total and distributed versus to-be-distributed amounts,
 * converting shares to per-day values when the key counts days.
 */
using Lib.Constants;
using Lib.Extensions;

namespace Lib.Parameters
{
    public class Kosten
    {
        public Kosten(int umlageschlüsselId)
        {
            UmlageschlüsselId = umlageschlüsselId;
        }

        public int UmlageschlüsselId { get; }

        /// <summary>
        /// die Anteile pro Tag
        /// </summary>
        public double AnteileProTag { get; set; }

        public double Anteile { get; set; }

        /// <summary>
        /// Summe der Anteile des Umlageschlüssels anteileGesamt
        /// </summary>
        public double AnteileSummeSchlüssel { get; set; }

        /// <summary>
        /// When UmlageschlüsselIds.TageBerücksichtigen marks the key as day-based, the sum is
        /// divided by the period's Tage, e.g. 3650 over 365 days gives 10; other keys return it
        /// unchanged.
        /// </summary>
        public double GetAnteileSummeSchlüssel(Periode periode)
        {
            if (!UmlageschlüsselIds.TageBerücksichtigen(UmlageschlüsselId))
            {
                return AnteileSummeSchlüssel;
            }

            return AnteileSummeSchlüssel / periode.Tage;
        }

        /// <summary>
        /// Follows the same day rule as GetAnteileSummeSchlüssel, so share and key total stay
        /// comparable.
        /// </summary>
        public double GetAnteile(Periode periode)
        {
            if (!UmlageschlüsselIds.TageBerücksichtigen(UmlageschlüsselId))
            {
                return Anteile;
            }

            return Anteile / periode.Tage;
        }

        public double BetragVerteilt { get; set; }

        public double BetragZuVerteilen { get; set; }

        /// <summary>
        /// Rounded through the Round extension on each read; BetragVerteilt itself keeps its
        /// unrounded value.
        /// </summary>
        public double SummeVerteiltGerundet => BetragVerteilt.Round();

        public string? UmlageschlüsselBezeichnung { get; set; }

        public override string ToString()
        {
            return $"Ant={Anteile}, antGes={AnteileSummeSchlüssel}, sumVert={BetragVerteilt}, sumZuVert={BetragZuVerteilen}";
        }
    }
}
