/*
 * Wraps an Umlagekonto as a read-only row for attribute-driven views. Most columns forward to the
 * model, but the VAT column and both key columns are derived from it. Accounts marked
 * GehörtZuHeizanlage show a fixed placeholder instead of key names. GetCollection wraps a list
 * without sorting it, unlike the building and apartment collections.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;

namespace Lib.ViewModels.DataOverview
{
    public class UmlagekontoOverview
    {
        [NotNull] private readonly Umlagekonto _umlagekonto;

        public UmlagekontoOverview([NotNull] Umlagekonto umlagekonto)
        {
            this._umlagekonto = umlagekonto;
        }

        [Browsable(false)]
        [NotNull]
        public Umlagekonto Original => _umlagekonto;

        public string Nummer => _umlagekonto.Nummer;

        public string Bezeichnung => _umlagekonto.Bezeichnung;
        public bool Umlagefähig => _umlagekonto.Umlagefähig;

        public string Mehrwertsteuer => GetMwstString();

        public bool Lagerfähig => _umlagekonto.Lagerfähig;
        
        /// <summary>
        /// For accounts belonging to a heating plant both key columns show "&lt;Keiner&gt;"
        /// whatever keys are set; otherwise a missing key yields null.
        /// </summary>
        [DisplayName("Umlageschlüssel 1")]
        public string Umlageschlüssel1 => _umlagekonto.GehörtZuHeizanlage ? "<Keiner>" : _umlagekonto.Umlageschlüssel1?.Bezeichnung;
        
        [DisplayName("Umlageschlüssel 2")]
        public string Umlageschlüssel2 => _umlagekonto.GehörtZuHeizanlage ? "<Keiner>" : _umlagekonto.Umlageschlüssel2?.Bezeichnung;

        /// <summary>
        /// Maps MwstTypId to text: null or 0 gives "&lt;null&gt;", Keine and Reduziert get their
        /// own texts, and every other value, known or not, falls through to the full rate.
        /// </summary>
        private string GetMwstString()
        {
            if (_umlagekonto.MwstTypId == null || _umlagekonto.MwstTypId == 0)
                return "<null>";

            if (_umlagekonto.MwstTypId == (int)MwstTypen.Keine)
                return "keine MwSt";

            if (_umlagekonto.MwstTypId == (int)MwstTypen.Reduziert)
                return "reduzierter MwSt-Satz";

            return "voller MwSt-Satz";
        }

        public static ObservableCollection<UmlagekontoOverview> GetCollection(List<Umlagekonto> umlagekontos)
        {
            ObservableCollection<UmlagekontoOverview> erg = new ObservableCollection<UmlagekontoOverview>();

            // A null list yields an empty collection; the order of the input is kept, with nulls
            // skipped.
            if (umlagekontos != null)
            {
                var items = umlagekontos.Where(x => x != null);
                foreach (var item in items)
                {
                    erg.Add(new UmlagekontoOverview(item));
                }
            }

            return erg;
        }
    }
}
