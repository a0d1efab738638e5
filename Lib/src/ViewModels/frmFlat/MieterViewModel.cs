/*
 * Shows tenant records (Mieter) as read-only rows for binding. Id, name and the optional Von/Bis
 * period come straight from the wrapped Mieter. GetList builds a plain list with one entry per
 * tenant, and GetCollection wraps that list in a BindingList for grids.
 */
using Lib.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Lib.ViewModels.frmFlat
{
    public class MieterViewModel
    {
        private readonly Mieter _mieter;

        /// <summary>
        /// With this constructor the wrapped tenant stays unset, so the pass-through properties
        /// have nothing to read.
        /// </summary>
        public MieterViewModel() { }

        public MieterViewModel(Mieter mieter)
        {
            _mieter = mieter;
        }

        public int Id => _mieter.Id;

        public string Bezeichnung => _mieter.Bezeichnung;

        public DateTime? Von => _mieter.Von;

        public DateTime? Bis => _mieter.Bis;

        [Browsable(false)]
        public Mieter Original => _mieter;

        /// <summary>
        /// Returning the name lets list controls show the tenant without needing a separate display
        /// member.
        /// </summary>
        public override string ToString()
        {
            return Bezeichnung;
        }

        public static List<MieterViewModel> GetList(List<Mieter> mieters)
        {
            var list = new List<MieterViewModel>();
            foreach (var mieter in mieters)
            {
                list.Add(new MieterViewModel(mieter));
            }

            return list;
        }

        public static BindingList<MieterViewModel> GetCollection(List<Mieter> mieters)
        {
            // BindingList takes over the freshly built list as its storage.
            return new BindingList<MieterViewModel>(GetList(mieters));
        }
    }
}
