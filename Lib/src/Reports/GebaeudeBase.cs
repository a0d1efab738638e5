/*
 * Wraps a model building for reports and exposes its values as read-only properties that read
 * through to the wrapped object on every access. Text properties turn null into an empty string.
 * Id, BezeichnungMitNummer and both period date pairs are passed on unchanged.
 */
using Lib.Model;
using System;
using System.ComponentModel;
using Lib.Annotations;

namespace Lib.Reports {
    [Serializable]
    public class GebäudeBase {
        public GebäudeBase([NotNull] Lib.Model.Gebäude gebäude) {
            Original = gebäude;
        }

        /// <summary>
        /// Browsable(false) keeps the wrapped object itself out of property grids.
        /// </summary>
        [Browsable(false)]
        [NotNull]
        public Lib.Model.Gebäude Original { get; }

        public int      Id          => Original.Id;
        public string   Bezeichnung => Original.Bezeichnung ?? "";

        public string BezeichnungMitNummer => Original.BezeichnungMitNummer;

        public DateTime  NkPeriodeVon => Original.AbrechnungsperiodeNebenkosten.Von;

        public DateTime  NkPeriodeBis => Original.AbrechnungsperiodeNebenkosten.Bis;

        public DateTime  HkPeriodeVon => Original.AbrechnungsperiodeHeizkosten.Von;

        public DateTime  HkPeriodeBis => Original.AbrechnungsperiodeHeizkosten.Bis;

        public string Nummer => Original.Nummer ?? "";
        public string Ort    => Original.Ort    ?? "";
        public string Plz    => Original.Plz    ?? "";
        public string Strasse  => Original.Strasse ?? "";
    }
}
