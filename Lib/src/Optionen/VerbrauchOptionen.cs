using System;
using Lib.Enums;

namespace Lib.Optionen
{
    /// <summary>
    /// Druckoptionen für Zählerübersicht und Kostenumlagen: Zählerarten, Zeitraum, Vertragsart und
    /// Einschränkung auf ein Gebäude oder eine Wohnung.
    /// </summary>
    public class VerbrauchOptionen
    {
        public bool PrintHeizung { get; set; }
        public bool PrintWärmezähler { get; set; }
        public bool PrintWasser { get; set; }
        public bool PrintStrom { get; set; }
        public bool PrintBenutzerdefiniert { get; set; }
        public bool GebäudezählerDrucken { get; set; }
        public DateTime Von { get; set; }
        public DateTime Bis { get; set; }
        public ZählerdruckTyp DruckTyp { get; set; }
        public int? GebäudeId { get; set; }
        public int? WohnungId { get; set; }

        public Periode Periode => new Periode(Von, Bis);
    }
}
