/*
 * Names the assistant or view an apartment selection is made for.
 */
namespace Lib.Enums
{
    public enum WohnungauswahlTyp
    {
        Mieterwechselassistent,
        Eigentümerwechselassistent,
        Mieterhöhungsassistent,
        Dokumente
    }
}
