/*
 * Carries the ids and display names of a building, an apartment and an optional owner, as plain
 * settable properties.
 */
namespace Lib.ViewModels.frmFlat
{
    public class Mieterhöhungsparameter
    {
        public int GebäudeId { get; set; }
        public int WohnungId { get; set; }
        public int? EigentümerId { get; set; }
        public string GebäudeBezeichnung { get; set; }
        public string WohnungBezeichnung { get; set; }
        public string EigentümerBezeichnung { get; set; }
    }
}
