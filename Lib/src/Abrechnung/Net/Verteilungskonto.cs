/*
 * Holds one distribution item: the account, its stock helper, allocation key, first-key flag,
 * distribution type and amount, all fixed at construction.
 */
using Lib.Helpers;

namespace Lib.Abrechnung.Net
{
    public class Verteilungskonto
    {
        public Verteilungskonto(int umlagekontoId, LagerberechnungHelper lagerhelper, int umlageschlüsselId, bool first, Verteilungstyp verteilungstyp, double betrag)
        {
            UmlagekontoId = umlagekontoId;
            Lagerhelper = lagerhelper;
            UmlageschlüsselId = umlageschlüsselId;
            First = first;
            Verteilungstyp = verteilungstyp;
            Betrag = betrag;
        }

        public int UmlagekontoId { get; }
        public LagerberechnungHelper Lagerhelper { get; }
        public int UmlageschlüsselId { get; }
        public bool First { get; }
        public Verteilungstyp Verteilungstyp { get; }
        public double Betrag { get; }

        /// <summary>
        /// These three totals start at 0 and false, because the constructor does not set them, and
        /// are filled in from outside.
        /// </summary>
        public double SummeAnteile { get; set; }
        public bool VeränderungInPeriode { get; set; }
        public double SummeAnteileGradtage { get; set; }
        public override string ToString() => $"UmlId={UmlagekontoId}, Schl={UmlageschlüsselId}, Typ={Verteilungstyp}, Betrag={Betrag}";
    }
}
