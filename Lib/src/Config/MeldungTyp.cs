/*
 * Message kinds numbered implicitly 0 to 3: start, stop, register, deregister.
 */
namespace Lib.Config
{
    public enum MeldungTyp
    {
        Start,
        Stop,
        Registrieren,
        Deregistrieren
    }
}
