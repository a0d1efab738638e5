using Lib.Enums;

namespace Lib.Optionen
{
    /// <summary>
    /// Druckoptionen für den Einzelwirtschaftsplan: nur Gesamtbetrag oder Hausgeld und Rücklage,
    /// Rundung des Berechnungsergebnisses und Sortierung der Umlagekonten.
    /// </summary>
    public class WirtschaftpsplanOptionen
    {
        public bool NurGesamt { get; set; }
        public Rundungstyp Rundungstyp { get; set; }
        public int Rundungszahl { get; set; } = (int) Enums.Rundungszahl.Eins;
        public SortierungUmlagekonten SortierungUmlagekonten { get; set; }
    }
}
