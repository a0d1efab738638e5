using Lib.Enums;

namespace Lib.Optionen
{
    /// <summary>
    /// Auswahl im Dialog für neue Umlagekonten: die Anlageart und das gewählte Gebäude.
    /// </summary>
    public class UmlagekontoAuswahl
    {
        public UmlagekontoAuswahl(UmlagekontoanlageArt anlageArt, int? gebäudeId)
        {
            AnlageArt = anlageArt;
            GebäudeId = gebäudeId;
        }

        public UmlagekontoanlageArt AnlageArt { get; }
        public int? GebäudeId { get; }
    }
}
