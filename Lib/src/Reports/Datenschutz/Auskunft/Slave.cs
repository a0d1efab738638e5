/*
 * One report row; Typ is 1 for label and text rows and 0 for section headers.
 */
using System;

namespace Lib.Reports.Datenschutz.Auskunft
{
    [Serializable]
    public class Slave 
    {
        public int Typ { get; set; }
        public string Bezeichnung { get; set; }
        public string Text { get; set; }
    }
}
