/*
 * Immutable pairing of a building with one dwelling, both fixed at construction.
 */
using Lib.Model;

namespace Lib.Parameters
{
    public class GebäudeWohnung
    {
        public GebäudeWohnung(Gebäude gebäude, Wohnung wohnung)
        {
            Gebäude = gebäude;
            Wohnung = wohnung;
        }

        public Gebäude Gebäude { get; }
        public Wohnung Wohnung { get; }
    }
}
