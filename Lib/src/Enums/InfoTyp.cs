/*
 * Info target kinds: address (0), building (1), apartment (2).
 */
namespace Lib.Enums
{
    public enum InfoTyp
    {
        Adresse = 0,
        Gebäude = 1,
        Wohnung = 2
    }
}
