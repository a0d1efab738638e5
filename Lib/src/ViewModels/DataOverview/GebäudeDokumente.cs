/*
 * Builds a two-level tree of buildings and their apartments for document views. Constructing a
 * GebäudeDokumente eagerly builds WohnungDokumente for every apartment, and each of those loads
 * its own documents. So the whole tree is ready once GetCollection returns. Header properties read
 * straight from the wrapped Gebäude.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.DataOverview
{
    public class GebäudeDokumente
    {
        [NotNull] private readonly Gebäude _gebäude;

        public GebäudeDokumente([NotNull] Gebäude gebäude)
        {
            this._gebäude = gebäude;
            // The child rows are built here, only once; later changes to gebäude.Wohnungen are not
            // reflected unless this list is rebuilt or replaced.
            Wohnungen = WohnungDokumente.GetCollection(gebäude.Wohnungen);
        }

        [Browsable(false)]
        [NotNull]
        public Gebäude Original => _gebäude;

        public string Nummer => _gebäude.Nummer;

        public string Bezeichnung => _gebäude.Bezeichnung;

        [DisplayName("Straße")]
        public string Strasse => _gebäude.Strasse;

        [DisplayName("PLZ")]
        public string Plz => _gebäude.Plz;

        public string Ort => _gebäude.Ort;

        public ObservableCollection<WohnungDokumente> Wohnungen { get; set; }

        public static ObservableCollection<GebäudeDokumente> GetCollection(List<Gebäude> gebäudes)
        {
            ObservableCollection<GebäudeDokumente> erg = new ObservableCollection<GebäudeDokumente>();

            if (gebäudes != null)
            {
                // Sorts the caller's list in place, so the caller sees the new order too; nulls
                // are filtered only after sorting.
                gebäudes.Sort();
                var items = gebäudes.Where(x => x != null);
                foreach (var item in items)
                {
                    var geb = new GebäudeDokumente(item);
                    erg.Add(geb);
                }
            }

            return erg;
        }
    }
}
