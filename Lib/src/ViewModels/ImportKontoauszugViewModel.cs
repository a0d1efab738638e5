/*
 * Holds one parsed statement line for the import preview: the counterparty data, the IBAN of the
 * owning account, and a red or green flag with its message.
 */
using System;
using Lib.Helpers;
namespace Lib.ViewModels
{
    public class ImportKontoauszugViewModel : BaseViewModel
    {
        public string AuftraggeberIban { get; set; }
        public DateTime Buchungsdatum { get; set; }
        public DateTime Zahlungsdatum { get; set; }
        public string Iban { get; set; }
        public string Bic { get; set; }
        public string Inhaber { get; set; }
        public double Betrag { get; set; }
        public string Verwendungszweck { get; set; }
        public int BusinessCode { get; set; }

        /// <summary>
        /// Green is simply the opposite of red.
        /// </summary>
        public bool IstGrün => !IstRed;
        public bool IstRed { get; set; }
        public string Fehler { get; set; }
    }
}
