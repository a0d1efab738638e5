/*
 * A serializable holder for eight double values in two families, each with a variant 1 and 2
 * (GesKostSchl, AntKostSchl, Ant, GesAnt); it has no logic, and callers set and read every
 * property directly.
 */
using System;

namespace Lib.Reports.Gesamtabrechnung
{
    [Serializable]
    public class AbrDaten
    {
        public double GesKostSchl1{ get; set; 
        }
        public double GesKostSchl2
        {
            get; set;
        }
        public double AntKostSchl1
        {
            get; set;
        }
        public double AntKostSchl2
        {
            get; set;
        }
        public double Ant1
        {
            get; set;
        }
        public double Ant2
        {
            get; set;
        }
        public double GesAnt1
        {
            get; set;
        }
        public double GesAnt2
        {
            get; set;
        }
    }
}
