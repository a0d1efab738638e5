/*
 * Builds building rows with nested apartment rows for a hierarchical view. The apartments are
 * wrapped through WohnungOverview.GetCollection, which sorts them and returns a BindingList. The
 * building rows go into an ObservableCollection. IsExpanded is plain state kept for the view and
 * raises no change notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.DataOverview
{
    public class GebäudeWohnungen
    {
        [NotNull] private readonly Gebäude _gebäude;

        public GebäudeWohnungen([NotNull] Gebäude gebäude)
        {
            this._gebäude = gebäude;

            Wohnungen = WohnungOverview.GetCollection(gebäude.Wohnungen);
        }

        [Browsable(false)]
        [NotNull]
        public Gebäude Original => _gebäude;

        /// <summary>
        /// Hidden from generated columns; a plain auto-property, so setting it from code does not
        /// notify a bound view.
        /// </summary>
        [Browsable(false)]
        public bool IsExpanded { get; set; }

        public string Nummer => _gebäude.Nummer;

        public string Bezeichnung => _gebäude.Bezeichnung;

        [DisplayName("Straße")]
        public string Strasse => _gebäude.Strasse;

        [DisplayName("PLZ")]
        public string Plz => _gebäude.Plz;

        public string Ort => _gebäude.Ort;

        /// <summary>
        /// A BindingList, not an ObservableCollection, matching the return type of
        /// WohnungOverview.GetCollection.
        /// </summary>
        public BindingList<WohnungOverview> Wohnungen { get; set; }

        [NotNull]
        public static ObservableCollection<GebäudeWohnungen> GetCollection(List<Gebäude> gebäudes)
        {
            ObservableCollection<GebäudeWohnungen> erg = new ObservableCollection<GebäudeWohnungen>();

            if (gebäudes != null)
            {
                // Sorts the caller's list in place before nulls are filtered; a null list yields
                // an empty collection.
                gebäudes.Sort();
                var items = gebäudes.Where(x => x != null);
                foreach (var item in items)
                {
                    var geb = new GebäudeWohnungen(item);
                    erg.Add(geb);
                }
            }

            return erg;
        }
    }
}
