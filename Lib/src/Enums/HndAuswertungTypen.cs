using System.ComponentModel;

namespace Lib.Enums
{
    /// <summary>
    /// Kategorien für Reports
    /// </summary>
    public enum HndAuswertungTypen
    {
        /// <summary>
        /// Listenausdruck mit den Handwerkeren und die Höhe ihrer Vergütung
        /// </summary>
        Ausweis = 0,        

        /// <summary>
        /// Listenausdruck mit einer Summe je Bank-Lastschrift / Überweisung
        /// </summary>
        AusweisMitEinzelbewegungen = 1,
        
        /// <summary>
        /// Unterzeichung- und einreichungsfähige Bescheinigung
        /// </summary>
        Bescheinigung = 2
    }

    /// <summary>
    /// Value 4 is unused, and Handwerkerleistungen is 5.
    /// </summary>
    public enum HndType
    {
        [Description("<Keine>")]
        Keine = 0,
        [Description("Geringfügige Beschäftigungen")]
        GeringfügigeBeschäftigungen = 1,
        [Description("Sozialversicherungspflichtige Beschäftigungen")]
        SozialversicherungspflichtigeBeschäftigungen = 2,
        [Description("Haushaltsnahe Dienstleistungen")]
        HaushaltsnaheDienstleistungen = 3,
        [Description("Handwerkerleistungen")]
        Handwerkerleistungen = 5
    }
}
