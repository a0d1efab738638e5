/*
 * Serializable plain data holder with heating and hot-water figures for a Von–Bis range. Unlike
 * the other models here, it has no base class, no change notification and no logic.
 */
using System;

namespace Lib.Model {
    [Serializable]
    public class Heizkostenabrechnung {
        public int BrauchwasserProzent { get; set; }
        public double BrauchwasserTemperatur { get; set; }
        public double Brennstoffverbrauch { get; set; }
        public double Heizanlage { get; set; }
        public double Heizkosten { get; set; }
        public double HeizkostenDirekt { get; set; }
        public double Heizwert { get; set; }
        public int Typ { get; set; }
        public double WwKosten { get; set; }
        public double WwKostenDirekt { get; set; }
        public double WwVerbrauch { get; set; }
        public DateTime Von { get; set; }
        public DateTime Bis { get; set; }
    }
}
