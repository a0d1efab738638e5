namespace Lib.Optionen
{
    /// <summary>
    /// Optionen beim Erzeugen der SEPA-Dateien: Speicherort, Begleitzettel und ob die Zahlungen
    /// als erledigt markiert und verbucht werden.
    /// </summary>
    public class DtaOptionen
    {
        public string SelectedPath { get; set; }
        public bool PrintLastschriftenBegleitzettel { get; set; }
        public bool PrintUeberweisungenBegleitzettel { get; set; }
        public bool VerbucheLastschriften { get; set; }
        public bool VerbucheUeberweisungen { get; set; }
        public bool MarkiereLastschriftenAsFinished { get; set; }
        public bool MarkiereUeberweisungenAsFinished { get; set; }
    }
}
