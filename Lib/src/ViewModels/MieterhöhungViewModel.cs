/*
 * One row of a rent overview for an apartment: the current, new and maximum rent are fixed at
 * construction, and the building and apartment labels come from the wrapped model objects.
 */
using System;
namespace Lib.ViewModels
{
    public class MieterhöhungViewModel : IComparable<MieterhöhungViewModel>
    {
        [field: Annotations.NotNull]
        private readonly Model.Wohnung _wohnung;

        [field: Annotations.NotNull]
        private readonly Model.Gebäude _gebäude;

        public MieterhöhungViewModel([Annotations.NotNull] Model.Gebäude gebäude, [Annotations.NotNull] Model.Wohnung wohnung, double mieteAlt, 
            double mieteNeu, double mieteMax)
        {
            _wohnung = wohnung;
            _gebäude = gebäude;
            MieteAlt = mieteAlt;
            MieteNeu = mieteNeu;
            MieteMax = mieteMax;
        }

        /// <summary>
        /// Hidden from grids; gives callers the apartment behind the row.
        /// </summary>
        [System.ComponentModel.Browsable(false)]  [Annotations.NotNull]
        public Model.Wohnung Original => _wohnung;

        public string Gebäude => _gebäude.BezeichnungMitNummer;

        public string Wohnung => _wohnung.BezeichnungMitNummer;

        [System.ComponentModel.DisplayName("Aktuell")] public double MieteAlt { get; }

        [System.ComponentModel.DisplayName("Neu")] public double MieteNeu { get; }

        [System.ComponentModel.DisplayName("Max. (MHG)")] public double MieteMax { get; }

        /// <summary>
        /// Sorts by building label and then by apartment label, both with current-culture rules, so
        /// two apartments in the same building are ordered by their apartment labels alone.
        /// </summary>
        public int CompareTo([Annotations.NotNull] MieterhöhungViewModel other)
        {
            var ret = string.Compare(Gebäude, other.Gebäude, StringComparison.CurrentCulture);
            if (ret == 0) ret = string.Compare(Wohnung, other.Wohnung, StringComparison.CurrentCulture);

            return ret;
        }
    }
}
