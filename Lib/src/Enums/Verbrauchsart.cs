/*
 * Consumption kinds with explicit values 1 to 11; Keiner is 7, so 0 names no member.
 */
namespace Lib.Enums
{
    public enum Verbrauchsart
    {
        Heizung = 1,
        Warmwasser = 2,
        Kaltwasser = 3,
        Strom = 4,
        Kostenumlage = 5,
        Wohnungsbezogen = 6,
        Keiner = 7,
        Systemintern = 8,
        Gesamtwasser = 9,
        Wärmezähler = 10,
        Benutzerdefiniert = 11,
    }
}
