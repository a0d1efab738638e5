/*
 * Holds one serializable row of ids, key shares, key sums, results, totals and a date range; it
 * has no logic, and the nullable fields let an unset value stay distinct from 0.
 */
using System;

namespace Lib.Reports
{
    [Serializable]
    public class HndItem
    {
        public int BuchungId { get; set; }
        public int UmlagekontoId { get; set; }
        public int PersonId { get; set; }
        public double? Ergebnis1 { get; set; }
        public double? Ergebnis2 { get; set; }
        public double Gesamt { get; set; }
        public double? Gesamt1 { get; set; }
        public double? Gesamt2 { get; set; }
        public double GesamtBetrag { get; set; }
        public double? Schlüsselanteil1 { get; set; }
        public double? Schlüsselanteil2 { get; set; }
        public double? Schlüsselsumme1 { get; set; }
        public double? Schlüsselsumme2 { get; set; }
        public DateTime Von { get; set; }
        public DateTime Bis { get; set; }
        public int? Abrechnungsperiode { get; set; }
    }
}
