/*
 * Read-only view over one Bankkonto: each property forwards to the wrapped account, SEPA fields
 * carry DisplayName labels, and GetCollection wraps a whole list of accounts.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.frmPayments
{
	public class BankkontoViewModel
	{
		[NotNull]
		private readonly Bankkonto _bankkonto;
		public BankkontoViewModel([NotNull]Bankkonto bankkonto)
		{
			_bankkonto = bankkonto;
		}

		/// <summary>
		/// OriginalBankkonto and Original both return the same wrapped instance.
		/// </summary>
		public Bankkonto OriginalBankkonto => _bankkonto;
		public int Id => _bankkonto.Id;
		[NotNull]
		public string DisplayText => _bankkonto.DisplayText;
		public string Institut => _bankkonto.Institut;
		[DisplayName(@"BIC")]
		public string Bic => _bankkonto.Bic;
		[DisplayName(@"IBAN")]
		public string Iban => _bankkonto.Iban;
		public string Kontoinhaber => _bankkonto.Kontoinhaber;
		[DisplayName(@"Gläubiger-ID")]
		public string GläubigerId => _bankkonto.GläubigerId;
		public string Saldo => _bankkonto.SaldoString;
		[NotNull]
		public Bankkonto Original => _bankkonto;
		/// <summary>
		/// Shows the account's DisplayText, so the view model reads like the account wherever it is
		/// rendered as text.
		/// </summary>
		public override string ToString()
		{
			return DisplayText;
		}

		[NotNull]
		public static List<BankkontoViewModel> GetCollection([NotNull] List<Bankkonto> list)
		{
			var erg = new List<BankkontoViewModel>();
			// Null entries are skipped, so the result can be shorter than the input list.
			foreach (var bankkonto in list.Where(x => x != null))
			{
				erg.Add(new BankkontoViewModel(bankkonto));
			}
			return erg;
		}
	}
}
