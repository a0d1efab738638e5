/*
 * Presents one SepaMandat as a report row: each string property reads the mandate on every access
 * and turns null into an empty string, so later changes to the mandate show in the row, while the
 * flag and the integer pass through unchanged. Original exposes the wrapped mandate itself and is
 * hidden from property grids by Browsable(false).
 */
using System.ComponentModel;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Reports.Sepamandate
{
    public class Slave
    {
        [NotNull]
        private readonly SepaMandat _sepaMandat;

        public Slave([NotNull] SepaMandat sepaMandat)
        {
            _sepaMandat = sepaMandat;
        }

        [Browsable(false)]
        public SepaMandat Original => _sepaMandat;

        public string Kontoinhaber => _sepaMandat.Kontoinhaber ?? "";

        public string Ort => _sepaMandat.Ort ?? "";

        public string Strasse => _sepaMandat.Strasse ?? "";

        public string Plz => _sepaMandat.Plz ?? "";

        public string Bic => _sepaMandat.Bic ?? "";

        public string Iban => _sepaMandat.Iban ?? "";

        public string GlaubigerName => _sepaMandat.GläubigerName ?? "";

        public string GlaubigerId => _sepaMandat.GläubigerId ?? "";

        public string GlaubigerStrasse => _sepaMandat.GläubigerStrasse ?? "";

        public string GlaubigerPlz => _sepaMandat.GläubigerPlz ?? "";

        public string GlaubigerOrt => _sepaMandat.GläubigerOrt ?? "";

        public bool IstMigriert => _sepaMandat.IstMigriert;

        /// <summary>
        /// Reports the mandate's Avisierungsfrist under this name.
        /// </summary>
        public int PrenotifikationTime => _sepaMandat.Avisierungsfrist;

        public string Referenznummer => _sepaMandat.Referenznummer ?? "";

        public string StatusString => _sepaMandat.StatusString ?? "";
    }
}
