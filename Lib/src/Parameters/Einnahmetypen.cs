/*
 * Flags which income types are selected; KeineOptionAusgewählt is true only when all six flags are
 * false.
 */
namespace Lib.Parameters
{
    public class Einnahmetypen
    {
        public bool Miete { get; set; }

        public bool Garage { get; set; }

        public bool Nebenkosten { get; set; }

        public bool Heizkosten { get; set; }

        public bool Hausgeld { get; set; }

        public bool Rücklage { get; set; }

        public bool KeineOptionAusgewählt => !Miete && !Garage && !Nebenkosten && !Heizkosten && !Hausgeld && !Rücklage;
    }
}
