/*
 * Pairs an allocation account with a building-account id and a fixed sum; name and account id are
 * read from the allocation account on each access.
 */
using Lib.Annotations;
using Lib.Model;

namespace Lib.Parameters
{
    public class UmlageGebäudekontoKosten
    {
        [NotNull]
        private readonly Umlagekonto _umlagekonto;

        public UmlageGebäudekontoKosten([NotNull] Umlagekonto umlagekonto, int gebäudekontoId, double summe)
        {
            _umlagekonto = umlagekonto;
            GebäudekontoId = gebäudekontoId;
            Summe = summe;
        }

        public string Bezeichnung => _umlagekonto.Bezeichnung;

        public int UmlagekontoId => _umlagekonto.Id;

        public int GebäudekontoId { get; }

        public double Summe { get; }

        /// <summary>
        /// IstZuführung treats a positive sum as a contribution, while AbsSumme drops the sign,
        /// e.g. −120 gives 120.
        /// </summary>
        public double AbsSumme => System.Math.Abs(Summe);

        public bool IstZuführung => Summe > 0;
    }
}
