/*
 * Holds one allocation key's result for a period: shares, key total, amount to distribute and
 * amount distributed, with both amounts rounded whenever set. KostenPeriode pairs two such keys,
 * and KostenPerioden sums them across periods.
 */
using Lib.Constants;
using Lib.Extensions;

namespace Lib.Parameters
{
    public class KostenUmlageschlüssel
    {
        private double _betragZuVerteilen;
        private double _betragVerteilt;

        public KostenUmlageschlüssel(int umlageschlüsselId)
        {
            UmlageschlüsselId = umlageschlüsselId;
        }

        public int UmlageschlüsselId { get; }

        public double Anteile { get; set; }

        public bool VeränderungAnteileInPeriode { get; set; }

        public double AnteileSummeSchlüssel { get; set; }

        /// <summary>
        /// For keys that UmlageschlüsselIds.TageBerücksichtigen marks as day-based, divides by the
        /// period's Tage, e.g. 730 over 365 days gives 2; otherwise returns the stored total.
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
        /// Uses the same day rule as GetAnteileSummeSchlüssel, so the share-to-total ratio matches
        /// in both forms.
        /// </summary>
        public double GetAnteile(Periode periode)
        {
            if (!UmlageschlüsselIds.TageBerücksichtigen(UmlageschlüsselId))
            {
                return Anteile;
            }

            return Anteile / periode.Tage;
        }

        public double BetragZuVerteilen
        {
            get { return _betragZuVerteilen; }
            // Every assignment, including += in KostenPerioden, stores the value already rounded
            // by the Round extension.
            set { _betragZuVerteilen = value.Round(); }
        }

        public double BetragZuVerteilenNichtGerundet => _betragZuVerteilen;

        public double BetragZuVerteilenEigentümer { get; set; }

        public double BetragVerteilt
        {
            get { return _betragVerteilt; }
            set { _betragVerteilt = value.Round(); }
        }

        public double BetragVerteiltNichtGerundet => _betragVerteilt;

        public int UmlageprozentUmlagekonto { get; set; }

        public int UmlageprozentKey { get; set; }

        public string UmlageschlüsselBezeichnung { get; set; }

        /// <summary>
        /// Compares the rounded amount, so an amount that rounds to zero also counts as empty.
        /// </summary>
        public bool Empty => BetragZuVerteilen.Equals(0);

        public override string ToString()
        {
            return $"{UmlageschlüsselBezeichnung}:{BetragZuVerteilen}, anteileGesamt={AnteileSummeSchlüssel} anteile={Anteile}, verteilt={BetragVerteilt}, geändert={VeränderungAnteileInPeriode}";
        }
    }
}
