/*
 * Holds one line of the asset report: a label, an amount, an optional account, owner or flat, the
 * group codes Typ and Untertyp, and whether the line is a manual entry.
 */
using System;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Reports.Vermögensbericht
{
    [Serializable]
    public class Slave
    {
        public string Bezeichnung { get; set; }

        public double Summe { get; set; }

        public Bankkonto Bankkonto { get; set; }

        public EigentümerRep Eigentümer { get; set; }

        public Wohnung Wohnung { get; set; }

        public int Typ { get; set; }

        public int Untertyp { get; set; }

        public bool Manuell { get; set; }
    }
}
