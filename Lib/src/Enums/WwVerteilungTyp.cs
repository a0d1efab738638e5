/*
 * Four hot-water distribution kinds, with Kein as zero and default.
 */
namespace Lib.Enums
{
    public enum WwVerteilungTyp
    {
        Kein = 0,
        Wärmezähler = 1,
        Warmwasser = 2,
        Fläche = 3,
    }
}
