using System.ComponentModel;

namespace Lib.Enums
{
    /// <summary>
    /// Dokumentenkategorien zur Unterscheidung nach Abrechnungen / Wirtschaftsplänen usw
    /// </summary>
    public enum DokumentTypeX
    {
        /// <summary>
        /// HkAbrechnung is 2 and Abrechnung is 1 here, as in DokumentKategorieIds, but the other
        /// way round in ReportKategorie.
        /// </summary>
        Alle = 0,

        Abrechnung = 1,

        [Description("HK-Abrechnung")]
        HkAbrechnung = 2,

        Wirtschaftsplan = 3,

        Mahnwesen = 4,

        Sonstige = 5
    }
}
