/*
 * Start screen choices, with Keine (0) as the default.
 */
namespace Lib.Enums
{
    public enum Startmasken
    {
        Keine = 0,
        Aktuelles = 1,
        Arbeitshilfen = 2,
        Dashboard = 3,
        Terminplaner = 4
    }
}
