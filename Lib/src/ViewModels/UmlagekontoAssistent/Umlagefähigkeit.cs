/*
 * Three allocatability levels; Umlagefähig is zero and so the default.
 */
namespace Lib.ViewModels.UmlagekontoAssistent
{
    public enum Umlagefähigkeit
    {
        Umlagefähig,
        NichtUmlagefähig,
        TeilUmlagefähig
    }
}
