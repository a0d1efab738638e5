/*
 * Pairs one booking with the Umlagekonto it is booked on, both as report wrappers. Umlagekonto is
 * fixed at construction, while Buchung can still be replaced.
 */
namespace Lib.Reports.Ausgabenjournal
{
    using Lib.Annotations;

    public class Slave
    {
        public Slave([NotNull] Umlagekonto umlagekonto, [NotNull] Buchung buchung)
        {
            this.Umlagekonto = umlagekonto;
            this.Buchung = buchung;
        }

        [NotNull]
        public Umlagekonto Umlagekonto { get; }

        [NotNull]
        public Buchung Buchung { get; set; }
    }
}
