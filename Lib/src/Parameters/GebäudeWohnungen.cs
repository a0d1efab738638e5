/*
 * Selects an optional building and a list of dwelling ids; the constructor starts the list empty
 * rather than null.
 */
using System.Collections.Generic;
using Lib.Annotations;

namespace Lib.Parameters
{
    public class GebäudeWohnungen
    {
        public GebäudeWohnungen()
        {
            WohnungenIds = new List<int>();
        }

        public int? GebäudeId { get; set; }

        [NotNull]
        public List<int> WohnungenIds { get; set; }
    }
}
