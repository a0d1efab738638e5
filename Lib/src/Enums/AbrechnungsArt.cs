using System.ComponentModel;

namespace Lib.Enums
{
    /// <summary>
    /// Art der Heizkosten-Abrechnung
    /// </summary>
    public enum Abrechnungsart
    {
        /// <summary>
        /// None is -1, so 0 is a real method. Values 4 to 9 are unused. The variants from 10 upward
        /// are the newer ones, and the old ones keep 0 to 3.
        /// </summary>
        None = -1,

        /// <summary>
        /// Heizkosten-Abrechnung nach §9 HeizkostenVO (alt)
        /// </summary>
        [Description("§9 Heizkostenverordnung")]
        HkVerordnungAlt = 0,

        /// <summary>
        /// Prozentuale Aufteilung
        /// </summary>
        [Description("prozentuale Aufteilung")]
        Prozentual = 1,

        /// <summary>
        /// Heizkosten-Abrechnung durch externen Abrechungsdienstleister
        /// </summary>
        Fremdabrechner = 2,

        /// <summary>
        /// Heiz/WW-Abrechnung Fernwärme §9 HeizkostenVO (alt)
        /// </summary>
        [Description("Fernwärme")]
        FernwärmeAlt = 3,
        


        /// <summary>
        /// Heizkosten-Abrechnung nach §9 HeizkostenVO
        /// </summary>
        [Description("§9 Heizkostenverordnung (ab 2009)")]
        HkVerordnung = 10,

        /// <summary>
        /// Heiz/WW-Abrechnung Fernwärme §9 HeizkostenVO
        /// </summary>
        [Description("§9 Heizkostenverordnung Fernwärme (ab 2009)")]
        Fernwärme = 11,

        /// <summary>
        /// Heiz/WW-Abrechnung Brennwertheizkessel §9 HeizkostenVO
        /// </summary>
        [Description("§9 Heizkostenverordnung Brennwertheizkessel (ab 2009)")]
        Brennwertheizkessel = 12,
        
        /// <summary>
        /// Heizkosten-Abrechnung nach Wärmemengenzähler
        /// </summary>
        [Description("Wärmemengenwasserzähler")]
        WmWasserzähler = 13,
        
        /// <summary>
        /// Heizkosten-Abrechnung nach §9 HeizkostenVO
        /// </summary>
        [Description("§9 Heizkostenverordnung m² (ab 2009)")]
        QuadratmeterHkvo = 14,

        /// <summary>
        /// Heiz/WW-Abrechnung Fernwärme §9 HeizkostenVO mit einem Einkauf vom Versorger
        /// </summary>
        [Description("§9 Heizkostenverordnung m² Fernwärme (ab 2009)")]
        QuadratmeterFernwärme = 15,

        /// <summary>
        /// Heiz/WW-Abrechnung Brennwertheizkessel §9 HeizkostenVO
        /// </summary>
        [Description("§9 Heizkostenverordnung m² Brennwertheizkessel (ab 2009)")]
        QuadratmeterBrennwertheizkessel = 16,
    }
}
