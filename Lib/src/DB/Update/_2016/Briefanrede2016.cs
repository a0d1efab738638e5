namespace Lib.DB.Update._2016
{
    class Briefanrede2016 : _2016.EditableViewModel2016
    {
        public string Id { get; set; }

        /// <summary>
        /// die Bezeichnung; z.B. "Sehr geehrte Damen und Herren"
        /// </summary>
        public string Bezeichnung { get; set; }

    }
}
