/*
 * Payment intervals valued 1 to 4; 0 matches no member.
 */
namespace Lib.Enums
{
    public enum Zahlungsweise
    {
        Monatlich = 1,
        Vierteljährlich = 2,
        Halbjährlich = 3,
        Jährlich = 4,
    }
}
