/*
 * Meter type filter; Alle is 0, the specific kinds 1 to 5.
 */
namespace Lib.Enums
{
    public enum ZählertypFilter
    {
        Alle = 0,
        Heizung = 1,
        Wärmezähler = 2,
        Wasser = 3,
        Strom = 4,
        Benutzerdefiniert = 5
    }
}
