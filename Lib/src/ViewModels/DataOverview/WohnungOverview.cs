/*
 * Wraps an apartment as a read-only row with its users attached for a nested view. Column
 * properties read through to the model on each access, except Nutzers, which is taken once in the
 * constructor and can then be replaced through its setter. GetCollection sorts and wraps
 * apartments into the BindingList used by GebäudeWohnungen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.DataOverview
{
    public class WohnungOverview
    {
        [NotNull] private readonly Wohnung _wohnung;

        public WohnungOverview([NotNull] Wohnung wohnung)
        {
            this._wohnung = wohnung;
            // Keeps whatever list wohnung.Nutzers returned at this moment; assigning a new list to
            // the Wohnung later is not seen here.
            this.Nutzers = wohnung.Nutzers;
        }

        [Browsable(false)]
        [NotNull]
        public Wohnung Original => _wohnung;

        /// <summary>
        /// View state only, hidden from columns and not announced when changed.
        /// </summary>
        [Browsable(false)]
        public bool IsExpanded { get; set; }

        public string Nummer => _wohnung.Nummer;

        public string Bezeichnung => _wohnung.Bezeichnung;

        [DisplayName("Aktueller Mieter")]
        public string MieterAktuell => _wohnung.MieterAktuell;

        [DisplayName("Aktueller Eigentümer")]
        public string EigentümerAktuell => _wohnung.EigentümerAktuell;

        [DisplayName("Aktiv ab")]
        public DateTime? Von => _wohnung.Von;

        [DisplayName("Aktiv bis")]
        public DateTime? Bis => _wohnung.Bis;

        public List<Nutzer> Nutzers { get; set; }

        public static BindingList<WohnungOverview> GetCollection(List<Wohnung> wohnungen)
        {
            var erg = new BindingList<WohnungOverview>();

            if (wohnungen != null)
            {
                // Sorts the caller's list in place, then wraps each non-null apartment; a null
                // list yields an empty BindingList.
                wohnungen.Sort();
                var items = wohnungen.Where(x => x != null);
                foreach (var item in items)
                {
                    var wh = new WohnungOverview(item);
                    erg.Add(wh);
                }
            }

            return erg;
        }
    }
}
