/*
 * Serializable flat row for a prenotification document. It combines the manager's full name with
 * the debtor, bank, amount, due-date and creditor fields, each forwarded from the wrapped
 * prenotification.
 */
using System;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Reports.SepaPrenotification
{
    [Serializable]
    public class Slave
    {
        [NotNull]
        private readonly Model.SepaPrenotification _orig;
        [NotNull]
        private readonly Model.Verwalter _verwalter;

        public Slave([NotNull] Model.SepaPrenotification sepaPrenotification, [NotNull] Model.Verwalter verwalter)
        {
            _orig = sepaPrenotification;
            _verwalter = verwalter;
        }

        /// <summary>
        /// Joins first and last name with a space; if either part is empty, a leading or trailing
        /// space remains.
        /// </summary>
        public string VerwalterName => $"{_verwalter.Vorname} {_verwalter.Nachname}";
        public string Kontoinhaber => _orig.Kontoinhaber;
        public string Strasse => _orig.Strasse;
        public string Plz => _orig.Plz;
        public string Ort => _orig.Ort;
        public double Amount => _orig.Amount;
        public bool DauerPn => _orig.DauerPn;
        public DateTime FälligAm => _orig.FälligAm;
        public string Bic => _orig.Bic;
        public string Iban => _orig.Iban;
        public string Institut => _orig.Institut;
        public string Referenznummer => _orig.Referenznummer;
        public string GläubigerId => _orig.GläubigerId;
        public string GläubigerName => _orig.GläubigerName;
        public string GläubigerStrasse => _orig.GläubigerStrasse;
        public string GläubigerPlz => _orig.GläubigerPlz;
        public string GläubigerOrt => _orig.GläubigerOrt;
    }
}
