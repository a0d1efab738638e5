/*
 * Holds one report row as nine string fields, any of which may stay null; Serializable marks the
 * class for runtime serialization.
 */
using System;

namespace Lib.Reports
{
    [Serializable]
    public class Zeile
    {
        public string Feld1 { get; set; }

        public string Feld2 { get; set; }

        public string Feld3 { get; set; }

        public string Feld4 { get; set; }

        public string Feld5 { get; set; }

        public string Feld6 { get; set; }

        public string Feld7 { get; set; }

        public string Feld8 { get; set; }

        public string Feld9 { get; set; }
    }
}
