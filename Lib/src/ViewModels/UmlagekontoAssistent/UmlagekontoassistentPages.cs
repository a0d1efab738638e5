/*
 * Assistant pages valued 0 to 13 by position: Umlagekonto steps end at UmlagekontoFertig, 9, then
 * Umlageschlüssel steps run to UmlageschlüsselFertig, 13.
 */
namespace Lib.ViewModels.UmlagekontoAssistent
{
    public enum UmlagekontoassistentPages
    {
        Start,
        UmlagekontoAnlageArt,
        Kontoinformationen,
        IstUnterkonto,
        Standardbuchungstext,
        Mwst,
        Umlagefähigkeit,
        HausgeldOderRücklage,
        Umlageschlüssel,
        UmlagekontoFertig,
        UmlageschlüsselMode,
        UmlageschlüsselArt,
        UmlageschlüsselBezeichnung,
        UmlageschlüsselFertig,
    }
}
