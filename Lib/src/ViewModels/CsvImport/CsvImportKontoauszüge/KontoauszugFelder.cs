/*
 * Bank statement columns, Datum through Verwendungszweck, valued 0 to 5.
 */
namespace Lib.ViewModels.CsvImport.CsvImportKontoauszüge
{
    public enum KontoauszugFelder
    {
        Datum,
        Bic,
        Iban,
        Inhaber,
        Betrag,
        Verwendungszweck
    }
}
