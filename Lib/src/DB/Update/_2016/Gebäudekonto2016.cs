/*
 * Plain data row for GebäudekontenManager2016; Typ is stored as its integer value.
 */
using Lib.Enums;
using Lib.DB.Update._2016;

namespace Lib.DB.Update._2016
{
    class Gebäudekonto2016:EditableViewModel2016
    {
        public int GebaudeId { get; set; }
        public int BankkontoId { get; set; }
        public Lib.Enums.GebäudekontoTyp Typ { get; set; }
        public string Bezeichnung { get; set; }
        public bool Hauptkonto { get; set; }
    }
}
