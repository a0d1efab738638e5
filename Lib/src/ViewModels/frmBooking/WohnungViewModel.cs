/*
 * Wraps a Wohnung for display in lists and combo boxes, with texts that combine its number,
 * current tenant and current owner. An Id of 0 gets empty tenant and owner texts instead of
 * labels. GetList and GetCollection both wrap the non-null dwellings in input order, one into a
 * plain List and one into a BindingList for binding.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.frmBooking
{
    public class WohnungViewModel
    {
        public WohnungViewModel([NotNull] Wohnung wohnung)
        {
            Original = wohnung;
        }

        [NotNull]
        public Wohnung Original { get; }

        public int Id => Original.Id;

        [DisplayName("Nr.")]
        public string Nummer => Original.Nummer;

        public string Bezeichnung => Original.BezeichnungMitNummer;
        /// <summary>
        /// Joined with four spaces; for Id 0 both parts are empty, so the result is Bezeichnung
        /// followed by eight trailing spaces.
        /// </summary>
        public string BezeichnungMitVerträgen => Bezeichnung + "    " + Mieter + "    " + Eigentümer;

        public string Mieter
        {
            get
            {
                // Returns an empty string rather than a bare "Mieter: " label when the Id is 0.
                if (Id != 0)
                    return "Mieter: " + Original.MieterAktuell;
                return "";
            }
        }

        public string Eigentümer
        {
            get
            {
                if (Id != 0)
                    return "Eigentümer: " + Original.EigentümerAktuell;
                return "";
            }
        }

        public string MieterKurz
        {
            get
            {
                // Same Id rule as Mieter, but without the label, for narrow columns.
                if (Id != 0)
                    return Original.MieterAktuell;
                return "";
            }
        }

        public string EigentümerKurz
        {
            get
            {
                if (Id != 0)
                    return Original.EigentümerAktuell;
                return "";
            }
        }

        [NotNull]
        public static List<WohnungViewModel> GetList([NotNull] List<Wohnung> wohnungs)
        {
            var result = new List<WohnungViewModel>();
            foreach (var wohnung in wohnungs.Where(x => x != null)) result.Add(new WohnungViewModel(wohnung));
            return result;
        }

        public static BindingList<WohnungViewModel> GetCollection([NotNull] List<Wohnung> wohnungs)
        {
            // Adds the items to the BindingList directly instead of going through GetList, with
            // the same null filtering.
            var result = new BindingList<WohnungViewModel>();
            foreach (var wohnung in wohnungs.Where(x => x != null)) result.Add(new WohnungViewModel(wohnung));
            return result;
        }
    }
}
