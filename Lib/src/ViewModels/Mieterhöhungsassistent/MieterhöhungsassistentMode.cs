/*
 * Scopes of Mieterhöhungsassistent, from Alle at zero to AktuelleEigentümer.
 */
namespace Lib.ViewModels.Mieterhöhungsassistent
{
    public enum MieterhöhungsassistentMode
    {
        Alle,
        AktuelleWohnung,
        AktuellesGebäude,
        AktuelleEigentümer
    }
}
