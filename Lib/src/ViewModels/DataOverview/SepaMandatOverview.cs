/*
 * Wraps a SepaMandat as a read-only row for attribute-driven views. The status and IBAN columns
 * show the model's display strings, not raw values. Original stays hidden from generated columns
 * but gives callers the model. GetCollection builds one row per mandate in an
 * ObservableCollection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.DataOverview
{
    public class SepaMandatOverview
    {
        [NotNull] private readonly SepaMandat _sepaMandat;

        public SepaMandatOverview([NotNull] SepaMandat sepaMandat)
        {
            this._sepaMandat = sepaMandat;
        }

        [Browsable(false)]
        [NotNull]
        public SepaMandat Original => _sepaMandat;

        public string Referenznummer => _sepaMandat.Referenznummer;

        /// <summary>
        /// A bool column telling whether the mandate is assigned, taken from IstZugeordnet.
        /// </summary>
        public bool Zugeordnet => _sepaMandat.IstZugeordnet;

        public string Status => _sepaMandat.StatusString;

        public string Kontoinhaber => _sepaMandat.Kontoinhaber;

        [DisplayName("IBAN")]
        public string Iban => _sepaMandat.IbanAnzeige;

        [DisplayName("BIC")]
        public string Bic => _sepaMandat.Bic;

        /// <summary>
        /// The property name is spelled without the umlaut, while DisplayName keeps the header
        /// text.
        /// </summary>
        [DisplayName("Gläubiger Id")]
        public string GlaubigerId => _sepaMandat.GläubigerId;

        public static ObservableCollection<SepaMandatOverview> GetCollection(
            [NotNull] List<SepaMandat> sepaMandats)
        {
            ObservableCollection<SepaMandatOverview> erg = new ObservableCollection<SepaMandatOverview>();

            // Nulls are skipped and order is kept; unlike the Gebäude collections, a null list
            // throws from Where.
            var items = sepaMandats.Where(x => x != null);
            foreach (var item in items) erg.Add(new SepaMandatOverview(item));

            return erg;
        }
    }
}
