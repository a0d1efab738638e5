using Lib.Enums;

namespace Lib.DB.Update._2016
{
    /// <summary>
    /// Address record as used by the 2016 step. It has no free-text salutation fields yet.
    /// </summary>
    class Adresse2016 : _2016.EditableViewModel2016
    {
        public string Id { get; set; }
        public string Vorname { get; set; }
        public string Nachname { get; set; }
        public string BankkontoId1 { get; set; }
        public string BankkontoId2 { get; set; }
        public string Firma { get; set; }
        public string AnredeId { get; set; }
        public string BriefanredeId { get; set; }
    }
}
