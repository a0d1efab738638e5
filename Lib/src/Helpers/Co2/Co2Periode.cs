/*
 * Describes CO2 price periods and cuts them to a billing period. A fixed table holds the price per
 * tonne as steps: 0 through 2022, then two later prices. GetCo2Perioden(periode) returns copies of
 * the steps that overlap the billing period, clipped to its bounds. Co2Helper then gives each
 * slice its share of CO2 and sums the net costs.
 */
using System;
using System.Collections.Generic;

namespace Lib.Helpers.Co2
{
    public class Co2Periode
    {
        public Co2Periode(int id, DateTime von, DateTime bis, double preis)
        {
            Id = id;
            Von = von;
            Bis = bis;
            Preis = preis;
        }

        public int Id { get; }

        public DateTime Von { get; set; }
        public DateTime Bis { get; set; }

        public double Preis { get; }

        /// <summary>
        /// Built fresh from the current Von and Bis, so clipping changes it.
        /// </summary>
        public Periode Periode => new Periode(Von, Bis);

        public double Co2Kg { get; set; }
        public double Mwst { get; set; }
        /// <summary>
        /// Kilograms times the price per tonne, e.g. 920 kg at 30 gives 27.60 net.
        /// </summary>
        public double Co2KostenNetto => Co2Kg * Preis / 1000.0;
        public double Co2KostenProTagNetto => Co2KostenNetto / Periode.Tage;
        /// <summary>
        /// Daily cost with VAT added, e.g. 19 % multiplies the net daily cost by 1.19.
        /// </summary>
        public double Co2KostenProTag => Co2KostenProTagNetto * (100 + Mwst) / 100.0;

        public Co2Periode ShallowCopy()
        {
            return (Co2Periode) MemberwiseClone();
        }

        public static List<Co2Periode> GetCo2Perioden(Periode periode)
        {
            List<Co2Periode> perioden = new List<Co2Periode>();
            // Touching ends count as overlap. For a period from 2023-07-01 to 2024-06-30 this
            // yields two slices: 2023-07-01 to 2023-12-31 at 30, and 2024-01-01 to 2024-06-30 at
            // 45.
            foreach (Co2Periode p in GetCo2Perioden()
                                    .FindAll(x =>
                                                 x.Von <= periode.Bis
                                              && x.Bis >= periode.Von))
            {
                // Clipping works on a copy, so the table entry keeps its full range.
                Co2Periode kopie = p.ShallowCopy();
                if (kopie.Von < periode.Von)
                {
                    kopie.Von = periode.Von;
                }

                if (kopie.Bis > periode.Bis)
                {
                    kopie.Bis = periode.Bis;
                }

                perioden.Add(kopie);
            }

            return perioden;
        }

        private static List<Co2Periode> GetCo2Perioden()
        {
            return new List<Co2Periode>
            {
                new Co2Periode(1,
                               new DateTime(1900, 1, 1),
                               new DateTime(2022, 12, 31),
                               0),
                new Co2Periode(2,
                               new DateTime(2023, 1, 1),
                               new DateTime(2023, 12, 31),
                               30),
                new Co2Periode(2,
                               new DateTime(2024, 1, 1),
                               new DateTime(9999, 12, 31),
                               45)
            };
        }
    }
}
