using System;
using System.Collections.Generic;

namespace Lib.Model
{
    /// <summary>
    /// Ein Eintrag der online abgerufenen wichtigen Informationen (JSON). HasBeenRead wird lokal
    /// aus den gespeicherten FaqReaded-Zeilen gesetzt.
    /// </summary>
    public class FaqEntry
    {
        public string FaqId { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public int OrderBy { get; set; }
        public DateTime DisplayFrom { get; set; }
        public DateTime DisplayUntil { get; set; }
        public List<Flavour> Flavours { get; set; }
        public bool CreateCalenderEvent { get; set; }
        public DateTime CalenderEventFrom { get; set; }
        public DateTime CalenderEventTo { get; set; }
        public bool HasBeenRead { get; set; }
    }
}
