/*
 * Wraps Adresse records as read-only rows for data binding. Each property reads straight through
 * to the wrapped object, and GetCollection turns a list into a BindingList with one view model per
 * entry, in the same order.
 */
using Lib.Model;
using System.Collections.Generic;
using System.ComponentModel;

namespace Lib.ViewModels.frmFlat
{
    public class AdresseViewModel
    {
        public AdresseViewModel() { }

        public AdresseViewModel(Adresse adresse)
        {
            Original = adresse;
        }

        public int Id => Original.Id;

        public string Firma => Original.Firma;

        public string Vorname => Original.Vorname;

        public string Nachname => Original.Nachname;

        [Browsable(false)]
        public Adresse Original { get; }

        public static BindingList<AdresseViewModel> GetCollection(List<Adresse> adresses)
        {
            var bindingList = new BindingList<AdresseViewModel>();
            foreach (var adresse in adresses)
            {
                bindingList.Add(new AdresseViewModel(adresse));
            }
            return bindingList;
        }
    }
}
