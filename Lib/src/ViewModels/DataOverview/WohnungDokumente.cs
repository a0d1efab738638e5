/*
 * Wraps an apartment with its documents for a document tree under GebäudeDokumente. The
 * constructor loads the document categories and builds the document rows at once. So each
 * apartment row costs one category query against Global.Database, not the caller's database.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.DataOverview
{
    public class WohnungDokumente
    {
        [NotNull] private readonly Wohnung _wohnung;

        public WohnungDokumente([NotNull] Wohnung wohnung)
        {
            this._wohnung = wohnung;

            // Runs once per apartment row, so building many rows repeats this query.
            var kategs = new DokumentKategorienManager(Global.Database).Select();
            Dokumente = DokumentViewModel.GetCollection(wohnung.Documents, kategs);
        }

        [Browsable(false)]
        [NotNull]
        public Wohnung Original => _wohnung;

        public string Nummer => _wohnung.Nummer;

        public string Bezeichnung => _wohnung.Bezeichnung;

        public ObservableCollection<DokumentViewModel> Dokumente { get; set; }

        public static ObservableCollection<WohnungDokumente> GetCollection(List<Wohnung> wohnungen)
        {
            ObservableCollection<WohnungDokumente> erg = new ObservableCollection<WohnungDokumente>();

            if (wohnungen != null)
            {
                // Sorts the caller's apartment list in place, then skips null entries; a null list
                // yields an empty collection.
                wohnungen.Sort();
                var items = wohnungen.Where(x => x != null);
                foreach (var item in items)
                {
                    var wh = new WohnungDokumente(item);
                    erg.Add(wh);
                }
            }

            return erg;
        }
    }
}
