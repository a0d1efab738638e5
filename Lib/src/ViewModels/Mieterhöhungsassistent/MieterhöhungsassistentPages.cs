/*
 * Assistant pages Start, Art, Datum and Fertig, valued 0 to 3.
 */
namespace Lib.ViewModels.Mieterhöhungsassistent
{
    public enum MieterhöhungsassistentPages
    {
        Start,
        Art,
        Datum,
        Fertig
    }
}
