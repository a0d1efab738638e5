/*
 * Wraps a Gebäudekonto for selection lists and shows only its Id and Bezeichnung, both read from
 * the wrapped object on each access. GetList skips null entries, so an empty or all-null input
 * gives an empty list.
 */
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.DlgBeschlussÜbernehmen
{
    public class GebäudekontoViewModel
    {
        [NotNull] private readonly Gebäudekonto _gebäudekonto;

        public GebäudekontoViewModel([NotNull] Gebäudekonto gebäudekonto)
        {
            _gebäudekonto = gebäudekonto;
        }

        public int Id => _gebäudekonto.Id;

        public string? Bezeichnung => _gebäudekonto.Bezeichnung;

        [NotNull]
        public static List<GebäudekontoViewModel> GetList([NotNull] List<Gebäudekonto> list)
        {
            var result = new List<GebäudekontoViewModel>();
            foreach (var gk in list.FindAll(x => x != null))
            {
                result.Add(new GebäudekontoViewModel(gk));
            }

            return result;
        }
    }
}
