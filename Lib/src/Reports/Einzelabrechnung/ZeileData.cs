/*
 * Carries the values of one statement row for a Slave of type 10: labels, unit counts, costs and
 * the split into allocable and non-allocable parts.
 */
using System;

namespace Lib.Reports.Einzelabrechnung
{
    [Serializable]
    public class ZeileData
    {
        public int EigentümerId { get; set; }
        public string Bezeichnung { get; set; }
        public string Umlageschlüssel { get; set; }
        public int Prozent { get; set; }
        public double Gesamteinheiten { get; set; }
        public bool VeränderungAnteile { get; set; } // True: die Anzahl der Umlagemieteinheiten hat sich verändert
        public double IhreEinheiten { get; set; }
        public double Gesamtkosten { get; set; }
        public double SummeVerteilt { get; set; }
        public double NichtUmlegbar { get; set; }
        public double Umlegbar { get; set; }
    }
}
