/*
 * Options for one settlement run. The constructor fixes the building, the period kind, the
 * user-defined period and the print and single-settlement flags. Abrechnungsperiode,
 * BankkontenMitNullAusblenden and AufteilungProEigentümer stay settable for later steps.
 */
using Lib.Model;

namespace Lib.Abrechnung
{
    public class Abrechnungsoptionen
    {
        /// <summary>
        /// Both optional flags default to false when left out.
        /// </summary>
        public Abrechnungsoptionen(int gebäudeId, bool istNebenkostenPeriode, Periode periode, bool printKontenentwicklung = false, bool istEinzelabrechnung = false)
        {
            GebäudeId = gebäudeId;
            IstNebenkostenPeriode = istNebenkostenPeriode;
            BenutzerdefiniertePeriode = periode;
            PrintKontenEntwicklung = printKontenentwicklung;
            IstEinzelabrechnung = istEinzelabrechnung;
        }

        public int GebäudeId { get; }
        public Abrechnungsperiode Abrechnungsperiode { get; set; }
        public bool PrintKontenEntwicklung { get; }
        public bool BankkontenMitNullAusblenden { get; set; }
        public bool IstNebenkostenPeriode { get; }
        public Periode BenutzerdefiniertePeriode { get; }
        public bool IstEinzelabrechnung { get; }
        public bool AufteilungProEigentümer { get; set; }
    }
}
