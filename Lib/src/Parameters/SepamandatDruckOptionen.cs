namespace Lib.Parameters
{
    /// <summary>
    /// Options for printing direct-debit mandates; the ids filter the list, Typ limits it by print
    /// status.
    /// </summary>
    public class SepamandatDruckOptionen
    {
        public enum Listtyp
        {
            Alle = 0,
            Gedruckte = 1,
            NichtGecruckte = 2,

            // Names under which the print dialog and the report list choose the same lists.
            Jahreslistung = Alle,
            SepaBasislastschriften = Alle,
            GedruckteListung = Gedruckte,
            UngedruckteListung = NichtGecruckte
        }

        public int? MandatId { get; set; }
        public int? MieterId { get; set; }
        public int? EigentümerId { get; set; }
        public Listtyp Typ { get; set; }

        /// <summary>
        /// Whether the print date is set after printing.
        /// </summary>
        public bool SetPrintDate { get; set; }
    }
}
