/*
 * Pairs a settable id with a label that ToString returns, so lists display the label.
 */
namespace Lib.Model
{
    public class ComboStringvalue
    {
        public int Id { get; set; }
        public string Bezeichnung { get; set; }

        public override string ToString()
        {
            return Bezeichnung;
        }
    }
}
