/*
 * Presents owner records (Eigentümer) as read-only bindable rows. Name and the optional Von/Bis
 * period are read live from the wrapped object, and GetCollection builds a BindingList holding one
 * view model per input entry, keeping their order.
 */
using Lib.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Lib.ViewModels.frmFlat
{
    public class EigentümerViewModel
    {
        private readonly Eigentümer _eigentümer;

        public EigentümerViewModel(Eigentümer eigentümer)
        {
            _eigentümer = eigentümer;
        }

        public int Id => _eigentümer.Id;

        public string Bezeichnung   => _eigentümer.Bezeichnung;
        public DateTime? Von => _eigentümer.Von;

        public DateTime? Bis  => _eigentümer.Bis;

        /// <summary>
        /// Hidden from binding; callers use it to get back to the model behind a selected row.
        /// </summary>
        [Browsable(false)]
        public Eigentümer Original => _eigentümer;

        public static BindingList<EigentümerViewModel> GetCollection(List<Eigentümer> eigentümers)
        {
            var bindingList = new BindingList<EigentümerViewModel>();
            foreach (var eigentümer in eigentümers)
            {
                bindingList.Add(new EigentümerViewModel(eigentümer));
            }

            return bindingList;
        }
    }
}
