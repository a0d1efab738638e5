namespace Lib.Abrechnung
{
    /// <summary>
    /// Zeilentyp einer BWA-Zeile (Bwa.Typ): 0 Ausgaben, 1 Mieteinnahmen, 4 Garagenmiete, die
    /// übrigen erscheinen als sonstige Einnahmen.
    /// </summary>
    public enum BwaTyp
    {
        Aufwendungen = 0,
        ErtragMiete = 1,
        VorauszahlungVerbrauch = 2,
        AltforderungNachzahlung = 3,
        ErtragGarage = 4,
    }
}
