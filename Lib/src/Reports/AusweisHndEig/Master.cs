/*
 * Header of one owner's statement: the period, print options, owner, Wohnung, building, Verwalter
 * and the owner's rows. It is marked Serializable, as its rows are.
 */
namespace Lib.Reports.AusweisHndEig
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class Master
    {
        public string AppName { get; set; }

        public double WwFaktor { get; set; }

        public int ReportTyp { get; set; }

        public int EigentümerId { get; set; }

        public DateTime Von { get; set; }

        public DateTime Bis { get; set; }

        public int? Abrechnungsperiode { get; set; }

        public EigentümerRep Eigentümer { get; set; }

        public Gebäude Gebäude { get; set; }

        public Verwalter Verwalter { get; set; }

        public Wohnung Wohnung { get; set; }

        public List<Slave> Slave { get; set; }

        /// <summary>
        /// MemberwiseClone copies fields only, so the copy shares the same Slave list and
        /// referenced objects with the original.
        /// </summary>
        public Master ShallowCopy()
        {
            return (Master)this.MemberwiseClone();
        }
    }
}
