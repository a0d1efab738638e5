/*
 * Sort orders for cost accounts: by number or name, optionally grouped by allocability.
 */
namespace Lib.Enums
{
    public enum SortierungUmlagekonten
    {
        Nummer = 0,
        Bezeichnung = 1,
        UmlegbareUndNummer = 2,
        UmlegbareUndBezeichnung = 3,
        NichtumlegbareUndNummer = 4,
        NichtumlegbareUndBezeichnung = 5,
    }
}
