/*
 * States of a resolution valued 1 to 8; the default 0 matches no member.
 */
namespace Lib.Enums.Beschluss
{
    public enum Zustände
    {
        angenommen = 1,
        abgelehnt = 2,
        bestandskräftig = 3,
        aufgehoben = 4,
        gelöscht = 5,
        bedeutungslos = 6,
        zugestellt = 7,
        rechtskräftig = 8
    }
}
