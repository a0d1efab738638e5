/*
 * Type of IHeizdaten.WwVerteilungTyp; values 0 to 8 combine Wärmezähler, Warmwasser or Meter with
 * a scope or plant type.
 */
namespace Lib.Enums
{
    public enum WwVerteilungDb
    {
        Kein = 0,
        WärmezählerGlobal = 1,
        WärmezählerProWohnung = 2,
        WarmwasserHeizkessel = 3,
        WarmwasserBrennwertanlage = 4,
        WarmwasserFernwärme = 5,
        MeterHeizkessel = 6,
        MeterBrennwertanlage = 7,
        MeterFernwärme = 8
    }
}
