/*
 * An id and label pair that can't be changed: both are set once in the constructor, and ToString
 * returns the label so lists display its text.
 */
namespace Lib.Model
{
    public class ComboValue
    {
        public ComboValue(int id, string bezeichnung)
        {
            Id = id;
            Bezeichnung = bezeichnung;
        }

        public int Id { get; }
        public string Bezeichnung { get; }

        public override string ToString()
        {
            return Bezeichnung;
        }
    }
}
