namespace Lib.DB.Update._2016
{
    class Anrede2016 : _2016.EditableViewModel2016
    {
        public string Id { get; set; }

        /// <summary>
        /// die Bezeichnung; z.B. "Eheleute" oder "Herr"
        /// </summary>
        public string Bezeichnung { get; set; }
    }
}
