/*
 * Kinds of per-apartment figure starting with Kein at zero; Personentage is described as
 * Personenzahlen, while members without Description, such as Wohnfläche, carry no attached text.
 */
using System.ComponentModel;

namespace Lib.Enums
{
    public enum WohnungszahlTyp
    {
        Kein,

        [Description("Personenzahlen")]
        Personentage,

        Wohnfläche,

        [Description("beheizte Fläche")]
        BeheizteFläche,

        [Description("umbauter Raum")]
        UmbauterRaum,

        Miteigentumsanteil,

        [Description("Zimmerzahl")]
        Zimmer,

        Aufzug,

        [Description("Anzahl HKVZähler")]
        AnzahlHkvZähler,

        [Description("Wasserzähler")]
        AnzahlWasserzähler,

        AnzahlWohnungen
    }
}
