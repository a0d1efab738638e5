/*
 * Pairs a building account with the dwelling cost entry booked to it, so a combo box can show the
 * amount after the account name. GetList matches each non-null account to its cost entry by
 * GebäudekontoId. GetCollection wraps that same list in a BindingList for data binding.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.frmBooking
{
    public class GebäudekontoCombo
    {
        private readonly Wohnungskosten _wohnungskosten;
        [NotNull] private readonly Gebäudekonto _gebäudekonto;

        public GebäudekontoCombo([NotNull] Gebäudekonto gebäudekonto, Wohnungskosten wohnungskosten)
        {
            _wohnungskosten = wohnungskosten;
            _gebäudekonto = gebäudekonto;
        }

        [Browsable(false)]
        public Gebäudekonto Original => _gebäudekonto;

        public int Id => _gebäudekonto.Id;

        /// <summary>
        /// Currency formatting follows the current culture; under a German culture an account named
        /// Wasser with Betrag 12.5 shows as "Wasser 12,50 €".
        /// </summary>
        public string Bezeichnung => $@"{_gebäudekonto.Bezeichnung} {Betrag:c}";

        public string BezeichnungOhneBetrag => _gebäudekonto.Bezeichnung;

        /// <summary>
        /// An account without a matching cost entry shows 0.
        /// </summary>
        public double Betrag => _wohnungskosten?.Betrag ?? 0.0;

        [NotNull]
        public static List<GebäudekontoCombo> GetList(
            [NotNull] List<Gebäudekonto> konten,
            [NotNull] List<Wohnungskosten> kostenList)
        {
            var result = new List<GebäudekontoCombo>();
            foreach (var gebäudekonto in konten.Where(x => x != null))
            {
                // Only the first cost entry with this account id is used, and further duplicates
                // are ignored; null entries are skipped by the null-conditional access.
                var wohnungskosten = kostenList.Find(x => x?.GebäudekontoId == gebäudekonto.Id);
                result.Add(new GebäudekontoCombo(gebäudekonto, wohnungskosten));
            }

            return result;
        }

        public static BindingList<GebäudekontoCombo> GetCollection(
            [NotNull] List<Gebäudekonto> konten,
            [NotNull] List<Wohnungskosten> kostenList)
        {
            var result = GetList(konten, kostenList);
            return new BindingList<GebäudekontoCombo>(result);
        }
    }
}
