/*
 * Plain row of four string ids; a new instance starts in EditState New.
 */
using Lib.Enums;
using Lib.DB.Update._2016;

namespace Lib.DB.Update._2016
{
    class PersonenAdressen2016 : _2016.EditableViewModel2016
    {
        public string Id { get; set; }
        public string AdrId { get; set; }
        public string EigentumerId { get; set; }
        public string MieterId { get; set; }
    }
}
