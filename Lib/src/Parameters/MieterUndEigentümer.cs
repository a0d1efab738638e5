/*
 * Holds tenants and owners side by side; Count adds both list sizes, e.g. 3 tenants and 2 owners
 * give 5.
 */
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Parameters
{
    public class MieterUndEigentümer
    {
        public MieterUndEigentümer([NotNull] List<Mieter> mieters, [NotNull] List<Eigentümer> eigentümers)
        {
            Mieters = mieters;
            Eigentümers = eigentümers;
        }

        [NotNull]
        public List<Mieter> Mieters { get; }

        [NotNull]
        public List<Eigentümer> Eigentümers { get; }

        public int Count => Mieters.Count + Eigentümers.Count;
    }
}
