/*
 * Ways of setting up an Umlagekonto, with None as zero and default.
 */
namespace Lib.Enums
{
    public enum UmlagekontoanlageArt
    {
        None,
        AktuelleUmlagekonto,
        Global,
        Gebäude,
        StandardKontenplan,
        NurSchlüssel
    }
}
