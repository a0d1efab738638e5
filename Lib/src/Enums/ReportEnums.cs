/*
 * Enumerations for report category, layout kind and report type, with Description attributes
 * carrying display text where set.
 */
using System.ComponentModel;

namespace Lib.Enums
{
    /// <summary>
    /// Kategorien für Reports
    /// </summary>
    public enum ReportKategorie
    {
        /// <summary>
        /// HkAbrechnung (1) and Abrechnung (2) are swapped against DokumentTypeX and
        /// DokumentKategorieIds, so casting a category number between them turns Abrechnung into
        /// HkAbrechnung.
        /// </summary>
        Alle            = 0,
        [Description("HK-Abrechnung")]
        HkAbrechnung    = 1,
        Abrechnung      = 2,
        Wirtschaftsplan = 3,
        Mahnwesen       = 4,
        Sonstige        = 5
    }

    public enum ReportTyp
    {
        Label       = 1,
        Liste       = 2,
        Karteikarte = 3,
    }

    /// <summary>
    /// Kategorien für Reports
    /// </summary>
    public enum ReportType
    {
        /// <summary>
        /// None 0 is the default report type.
        /// </summary>
        None = 0,
        /// <summary>
        /// The description of Einzelabrechnung names both Gesamt- and Einzelabrechnung, while
        /// Gesamtabrechnung is labelled as the internal control statement.
        /// </summary>
        [Description("Gesamt- und Einzelabrechnung")]
        Einzelabrechnung = 1,
        [Description("interne Kontrollabrechnung")]
        Gesamtabrechnung = 2,
        Mieterabrechnung = 3,
        [Description("Haushaltsnahe Dienstleistungen")]
        HaushaltsnaheDienstleistungen = 4,
        [Description("Heizkostenabrechnung - Aufstellung")]
        HeizkostenAufstellung = 5,
        [Description("Heizkostenabrechnung - Abrechnung")]
        HeizkostenAbrechnung = 6,
        [Description("Betriebswirtschaftliche Auswertung")]
        BetriebswirtschaftlicheAuswertung = 7,
        RücklagenÜbersicht = 8,
        Wirtschaftsplan = 9,
        Jahresabschluss = 10,
        Mahnwesen = 11,
        Vermögensbericht = 12,
        Abrechnungsinformation = 13,
        GeldkontoAbrechnung = 14,
    }
}
