/*
 * Wraps a Bankkonto as a read-only row for attribute-driven views. Every column property reads
 * through to the model on each access, so edits to the wrapped account show up on the next read
 * without rebuilding the wrapper. GetCollection returns an ObservableCollection, so a bound view
 * follows later Add and Remove calls on it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.DataOverview {
    public class BankkontoOverview {
        [NotNull]
        private readonly Bankkonto _bankkonto;

        public BankkontoOverview([NotNull] Bankkonto bankkonto) {
            this._bankkonto = bankkonto;
        }

        [Browsable(false)]
        [NotNull]
        public Bankkonto Original => _bankkonto;

        public string Institut => _bankkonto.Institut;

        [DisplayName("BIC")]
        public string Bic => _bankkonto.Bic;

        [DisplayName("IBAN")]
        public string Iban => _bankkonto.IbanAnzeige;

        public string Kontoinhaber => _bankkonto.Kontoinhaber;

        public string Onlinebanking => _bankkonto.OnlinebankingString;

        /// <summary>
        /// Exposed as a bool, so a bound view shows it as a checkbox-style value rather than text.
        /// </summary>
        public bool Verwalterkonto => _bankkonto.IstVerwalterBankkonto;

        public static ObservableCollection<BankkontoOverview> GetCollection([NotNull] List<Bankkonto> bankkontos) {
            ObservableCollection<BankkontoOverview> erg = new ObservableCollection<BankkontoOverview>();

            // Null entries are skipped and order is kept; a null list is not allowed and makes
            // Where throw.
            var items = bankkontos.Where(x => x != null);
            foreach (var item in items) erg.Add(new BankkontoOverview(item));

            return erg;
        }
    }
}
