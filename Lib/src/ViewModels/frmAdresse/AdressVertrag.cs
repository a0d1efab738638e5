/*
 * Holds one contract row shown for an address, sortable by role name and then start date.
 */
using System;
using Lib.Model;

namespace Lib.ViewModels.frmAdresse
{
    [Serializable]
    public class AdressVertrag : IComparable<AdressVertrag>
    {
        public int AdresseId { get; set; }
        public DateTime? Von { get; set; }
        public string Bis { get; set; }
        public Rolle Rolle { get; set; }
        public string Gebäude { get; set; }
        public string Wohnung { get; set; }
        public IVertrag Original { get; set; }
        public int GebäudeId { get; set; }

        public int CompareTo(AdressVertrag other)
        {
            // Sorts by role description first, then by Von. A missing role sorts before named
            // roles, and a null Von compares as DateTime.MinValue, so it comes first within its
            // role.
            var result = string.Compare(Rolle?.Bezeichnung, other.Rolle?.Bezeichnung, StringComparison.CurrentCulture);
            if (result == 0)
                result = (Von ?? DateTime.MinValue).CompareTo(other.Von ?? DateTime.MinValue);

            return result;
        }
    }
}
