/*
 * Wraps a Bankkonto as read-only display columns for grids. The DisplayName attributes supply the
 * column headers, and Browsable(false) hides the wrapped model while keeping it reachable.
 * GetBankkonten wraps each non-null account in input order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.frmBankverbindungen
{
    public partial class BankkontoViewModel
    {
        [NotNull] private readonly Bankkonto _bankkonto;

        public BankkontoViewModel([NotNull] Bankkonto bankkonto)
        {
            _bankkonto = bankkonto;
        }

        [Browsable(false)]
        [NotNull]
        public Bankkonto Original => _bankkonto;

        public string Institut => _bankkonto.Institut;

        [DisplayName("BIC")] public string Bic => _bankkonto.Bic;

        /// <summary>
        /// Shows the formatted display form of the IBAN, not the raw value.
        /// </summary>
        [DisplayName("IBAN")] public string Iban => _bankkonto.IbanAnzeige;

        public string Kontoinhaber => _bankkonto.Kontoinhaber;

        public string Onlinebanking => _bankkonto.OnlinebankingString;

        [DisplayName("Gläubiger-ID")] public string GläubigerId => _bankkonto.GläubigerId;

        public string Saldo => _bankkonto.SaldoString;

        public static List<BankkontoViewModel> GetBankkonten([NotNull] List<Bankkonto> bankkontos)
        {
            var result = new List<BankkontoViewModel>();
            // Null entries are skipped, so the result can be shorter than the input list.
            foreach (var bankkonto in bankkontos.Where(x => x != null))
                result.Add(new BankkontoViewModel(bankkonto));
            return result;
        }
    }
}
