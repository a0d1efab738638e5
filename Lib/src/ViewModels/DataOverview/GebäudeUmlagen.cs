/*
 * Builds a two-level tree of buildings and their allocation accounts. Each building row wraps its
 * accounts once, in the constructor. The rows stay mutable afterwards, because
 * UmlagekontenViewModel edits the Umlagekonten collections directly when single accounts change.
 * GetCollection returns an empty collection for a null list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.DataOverview
{
    public class GebäudeUmlagen
    {
        [NotNull] private readonly Gebäude _gebäude;

        public GebäudeUmlagen([NotNull] Gebäude gebäude)
        {
            this._gebäude = gebäude;
            // Built as an ObservableCollection so that UmlagekontenViewModel can insert, replace
            // and remove account rows in place and a bound view follows without a full reload.
            Umlagekonten = UmlagekontoOverview.GetCollection(gebäude.Umlagekonten);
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

        public ObservableCollection<UmlagekontoOverview> Umlagekonten { get; set; }

        public static ObservableCollection<GebäudeUmlagen> GetCollection(List<Gebäude> gebäudes)
        {
            ObservableCollection<GebäudeUmlagen> erg = new ObservableCollection<GebäudeUmlagen>();

            if (gebäudes != null)
            {
                // Sorts the caller's list in place before skipping null entries, so the building
                // order is also changed for whoever owns the list.
                gebäudes.Sort();
                var items = gebäudes.Where(x => x != null);
                foreach (var item in items)
                {
                    var geb = new GebäudeUmlagen(item);
                    erg.Add(geb);
                }
            }

            return erg;
        }
    }
}
