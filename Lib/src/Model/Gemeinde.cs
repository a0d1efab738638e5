/*
 * Plain record of Name, Plz and Schlüssel; ToString shows only Schlüssel, so lists display the key
 * rather than the name.
 */
namespace Lib.Model
{
    public class Gemeinde
    {
        public string Name { get; set; }
        public string Plz { get; set; }
        public string Schlüssel { get; set; }

        public override string ToString()
        {
            return Schlüssel;
        }
    }
}
