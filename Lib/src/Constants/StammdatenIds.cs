/*
 * Fixed ids for document categories, payment kinds, cost accounts and emission kinds.
 */
namespace Lib.Constants
{
    /// <summary>
    /// These numbers match DokumentTypeX (Abrechnung 1, HkAbrechnung 2 and so on), but not
    /// ReportKategorie, where 1 and 2 are swapped.
    /// </summary>
    public static class DokumentKategorieIds
    {
        public const int Abrechnung        = 1;
        public const int HkAbrechnung      = 2;
        public const int Wirtschaftsplan   = 3;
        public const int Mahnwesen         = 4;
        public const int Sonstige          = 5;
    }

    public static class ZahlungsartIds
    {
        public const int Lastschrift   = 3;
        public const int Überweisung   = 4;
    }

    public static class UmlagekontoIds
    {
        /// <summary>
        /// String ids, to be kept exactly as written.
        /// </summary>
        public const string Heizanlage                      = "ae554dc5-f147-4344-86b7-57bca585feaa";
        public const string Warmwasseraufbereitung          = "147b606c-7f42-48a4-b404-cb85418719c8";
        public const string Heizkosten                      = "8f6533c6-3428-4839-8573-d73cf7178750";
        public const string Brennstoffkosten                = "8a4da3b5-1571-476a-a586-a5d5104141c6";
    }

    public static class EmissionsartIds
    {
        public const int KgKwh         = 1;
        public const int KgGesamt      = 3;
    }

}
