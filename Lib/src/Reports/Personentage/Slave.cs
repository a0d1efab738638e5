/*
 * Serializable detail row for one person-count period of one tenant in one unit; its read-only
 * properties forward to the wrapped unit, tenant and period objects.
 */
using System;
using Lib.Annotations;
using Lib.Parameters;

namespace Lib.Reports.Personentage
{
    [Serializable]
    public class Slave : IComparable<Slave>
    {
        [NotNull]
        private readonly WohnungszahlPeriode _personenzahl;
        [NotNull]
        private readonly Model.Wohnung _wohnung;
        private readonly Model.Mieter _mieter;

        public Slave([NotNull] Model.Wohnung wohnung, [NotNull] WohnungszahlPeriode personenzahl, Model.Mieter mieter)
        {
            _wohnung = wohnung;
            _personenzahl = personenzahl;
            _mieter = mieter;
        }

        public int MieterId => _mieter.Id;
        public DateTime Von => _personenzahl.Periode.Von;
        public DateTime Bis => _personenzahl.Periode.Bis;
        public int Typ => 1;
        public string Period => $"{Von:d} - {Bis:d}";
        public double Personen => _personenzahl.Anzahl;
        public long Tage => _personenzahl.Periode.Tage;
        /// <summary>
        /// Taken from the period's Summe; it is not computed here as Personen times Tage.
        /// </summary>
        public double PersonenTage => _personenzahl.Summe;
        public string WohnungBezeichnung => _wohnung.Bezeichnung;
        public string MieterBezeichnung => _mieter.BezeichnungOhneDatum;

        /// <summary>
        /// Sorts by unit in ascending order. Because the arguments are swapped, Von then sorts in
        /// descending order: within one unit, a period starting on 1 March comes before one
        /// starting on 1 January.
        /// </summary>
        public int CompareTo([NotNull] Slave other)
        {
            var num = _wohnung.CompareTo(other._wohnung);
            if (num == 0)
            {
                num = DateTime.Compare(other.Von, Von);
            }
            return num;
        }
    }
}
