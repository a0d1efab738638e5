/*
 * Adds display members to the bank account row model: the name and display text come from the
 * wrapped Bankkonto, and GetCollection turns a sequence of accounts into rows.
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
        public int Id => _bankkonto.Id;

        [NotNull]
        public string Bezeichnung => _bankkonto.DisplayTextohneSaldo ?? "";

        public string DisplayText => _bankkonto.DisplayText;

        public override string ToString()
        {
            return Bezeichnung;
        }

        [NotNull]
        public static List<BankkontoViewModel> GetCollection([NotNull] IEnumerable<Bankkonto> bankkontos)
        {
            List<BankkontoViewModel> conList = new List<BankkontoViewModel>();

            // Null accounts are skipped.
            foreach (Bankkonto model in bankkontos.Where(x => x != null))
            {
                conList.Add(new BankkontoViewModel(model));
            }

            return conList;
        }
    }
}
