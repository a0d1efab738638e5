/*
 * Serializable report record for one tenant in one unit, carrying the billing period, sender and
 * building data along with that tenant's Slave rows; instances sort by unit first, then by the
 * tenant's start date.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;

namespace Lib.Reports.Personentage
{
    [Serializable]
    public class Master : IComparable<Master>
    {
        public Master([NotNull] Wohnung wohnung, [NotNull] MieterRep mieter)
        {
            Wohnung = wohnung;
            Mieter = mieter;
        }

        public string AppName { get; set; }
        public DateTime? AbrStart { get; set; }
        public DateTime? AbrEnde { get; set; }
        [NotNull]
        public MieterRep Mieter { get; set; }
        [NotNull]
        public Wohnung Wohnung { get; set; }
        public Gebäude Gebäude { get; set; }
        public Absender Absender { get; set; }
        /// <summary>
        /// Returns the same object as Absender, whichever address was assigned to it.
        /// </summary>
        public Absender Verwalter => Absender;
        public List<Slave> Slave { get; set; }

        /// <summary>
        /// Compares the units' Original values first; on a tie the earlier Mieter.Von wins, so the
        /// tenants of one unit appear in chronological order.
        /// </summary>
        public int CompareTo([NotNull] Master other)
        {
            var compareTo = Wohnung.Original.CompareTo(other.Wohnung.Original);
            if (compareTo == 0)
            {
                compareTo = DateTime.Compare(Mieter.Von, other.Mieter.Von);
            }
            return compareTo;
        }
    }
}
