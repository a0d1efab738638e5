/*
 * One report record per tenant, holding the period, print options, tenant, apartment, building and
 * manager data, with the tenant's sorted cost items in Slave.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;

namespace Lib.Reports.AusweisHnd
{
    [Serializable]
    public class Master
    {
        public Master()
        {
            // Slave starts as an empty list to match its NotNull mark.
            Slave = new List<Slave>();
        }
        public string AppName { get; set; }
        public double WwFaktor { get; set; }
        public int ReportTyp { get; set; }
        public int MieterId { get; set; }
        public DateTime Von { get; set; }
        public DateTime Bis { get; set; }
        public int? Abrechnungsperiode { get; set; }
        public MieterRep Mieter { set; get; }
        public Gebäude Gebäude { set; get; }
        public Verwalter Verwalter { set; get; }
        public Wohnung Wohnung { set; get; }

        [NotNull]
        public List<Slave> Slave { get; set; }

        /// <summary>
        /// MemberwiseClone copies references, so the copy shares the same Slave list and referenced
        /// objects.
        /// </summary>
        public Master ShallowCopy()
        {
            return ((Master)MemberwiseClone());
        }
    }
}
