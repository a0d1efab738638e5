/*
 * Wraps an Adresse as a read-only row for views that build columns from component attributes. Each
 * public property forwards to one field of the wrapped model, DisplayName sets a column header,
 * and Browsable(false) keeps Original out of generated columns while still letting callers reach
 * the model. GetList builds one wrapper per entry.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.DataOverview
{
    public class AdresseOverview
    {
        [NotNull] private readonly Adresse _adresse;

        public AdresseOverview([NotNull] Adresse adresse)
        {
            this._adresse = adresse;
        }

        [Browsable(false)]
        [NotNull]
        public Adresse Original => _adresse;

        public string Firma => _adresse.Firma;

        public string Name => _adresse.Nachname;

        public string Vorname => _adresse.Vorname;

        [DisplayName("Straße")]
        public string Strasse => _adresse.Strasse1;

        [DisplayName("PLZ")]
        public string Plz => _adresse.Plz1;

        public string Ort => _adresse.Ort1;

        /// <summary>
        /// Yields an empty string both when Bankkonto1 is null and when its display text is null.
        /// </summary>
        public string Bankkonto => _adresse.Bankkonto1?.DisplayTextohneSaldo ?? "";

        [NotNull]
        public static List<AdresseOverview> GetList([NotNull] List<Adresse> adressen)
        {
            var erg = new List<AdresseOverview>();

            // Null entries are skipped and input order is kept; a null list makes Where throw,
            // whereas the Gebäude collections return an empty result for null.
            var items = adressen.Where(x => x != null);
            foreach (var item in items) erg.Add(new AdresseOverview(item));

            return erg;
        }
    }
}
