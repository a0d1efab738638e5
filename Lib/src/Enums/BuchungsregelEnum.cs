namespace Lib.Enums
{
    public enum Buchungsart
    {
        /// <summary>
        /// Forderung (bzw. "Soll-Buchung")
        /// </summary>
        Forderung = 0,

        /// <summary>
        /// Zahlung (bzw. "Haben-Buchung")
        /// </summary>
        Zahlung = 1,
    }
    /// <summary>
    /// No member has the value 2.
    /// </summary>
    public enum Buchungstyp
    {
        Ausgabe = 0,
        Einnahme = 1,
        Sonderbuchung = 3,

        // Debit postings (balance carry-over, expenses) are read under these names.
        Sollstellung = Ausgabe,
        Haben = Ausgabe,
    }

    /// <summary>
    /// The spelling Enthällt is kept as is. Renaming changes the member name.
    /// </summary>
    public enum BuchungsvorschriftRelevanz
    {
        Beliebig = 0,
        Exakt = 1,
        Enthällt = 2,
    }
}
