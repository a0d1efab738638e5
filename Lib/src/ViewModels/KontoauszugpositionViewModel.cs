/*
 * Wraps a stored statement position as a grid row: every column reads through to Original, and
 * only Gebucht writes back to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Lib.ViewModels
{
    public class KontoauszugpositionViewModel
    {
        /// <summary>
        /// Browsable(false) hides this from the grid, so only the columns below show.
        /// </summary>
        [Browsable(false)] public Model.KontoauszugPosition Original { get; }
        public bool Gebucht  { get => Original.Gebucht; set => Original.Gebucht = value; }
        public DateTime Datum  => Original.Buchungsdatum;
        public string Iban  => Original.Iban;
        [DisplayName("BIC")] public string Bic  => Original.Bic;
        public string Name  => Original.Inhaber;
        public double Betrag  => Original.Betrag;
        public string Verwendunszweck  => Original.Verwendungszweck;

        public KontoauszugpositionViewModel(Model.KontoauszugPosition position) => Original = position;

        /// <summary>
        /// Builds one row per position in input order; the BindingList lets a bound grid follow
        /// rows that are added or removed.
        /// </summary>
        public static BindingList<KontoauszugpositionViewModel> GetCollection(IEnumerable<Model.KontoauszugPosition> list)
        {
            var ret = new BindingList<KontoauszugpositionViewModel>();
            foreach ( var p in list)
            {
                ret.Add(new KontoauszugpositionViewModel(p));
            }

            return ret;
        }
    }
}
