/*
 * Holds one group's annual amount, contained VAT, per-installment result and rounded installment.
 */
namespace Lib.Reports.Einzelwirtschaftsplan
{
    class EinzelwirtschaftsplanParameter
    {
        public double Summe { get; set; }
        public double Mwst { get; set; }
        public double Berechnungsergebnis { get; set; }
        public double Gerundet { get; set; }
    }
}
