/*
 * Wraps a Buchung for display binding. Each property reads the wrapped instance on every access,
 * so later changes to that Buchung show through. GetList wraps a list of bookings one to one,
 * keeping their order.
 */
using System;
using System.Collections.Generic;
using Lib.Model;

namespace Lib.ViewModels
{
    /// <summary>
    /// Version der Buchung die an der Oberfläche gebunden wird.
    /// </summary>
    public class BuchungViewModel
    {
        private readonly Buchung _original;

        public BuchungViewModel(Buchung buchung)
        {
            _original = buchung;
        }

        public DateTime Buchungsdatum => _original.Buchungsdatum;

        public double Menge => _original.Menge;

        public string Buchungstext => _original.Buchungstext;

        public double Betrag => _original.Betrag;

        /// <summary>
        /// Builds a new list with one wrapper per booking, in input order. A null list makes the
        /// foreach throw; null elements are wrapped as they are.
        /// </summary>
        public static List<BuchungViewModel> GetList(List<Buchung> buchungen)
        {
            var temp = new List<BuchungViewModel>();
            foreach (var buchung in buchungen)
            {
                temp.Add(new BuchungViewModel(buchung));
            }
            return temp;
        }
    }
}
