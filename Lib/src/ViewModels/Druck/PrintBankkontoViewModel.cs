/*
 * Holds the parameters for printing a bank account: the chosen account and a date range. The
 * constructor loads the global accounts through its own database connection and preselects the one
 * with the given id. It then defaults the range to the current year up to today. Each property
 * raises a change notification only when its value actually differs.
 */
using System;
using System.Collections.Generic;
using Lib.Model;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.ViewModels.frmBankverbindungen;

namespace Lib.ViewModels.Druck
{
    public class PrintBankkontoViewModel : BaseViewModel
    {
        private BankkontoViewModel _bankkonto;
        private DateTime _von;
        private DateTime _bis;
        [NotNull] private List<BankkontoViewModel> _bankkonten;

        public PrintBankkontoViewModel(int bankkontoId)
        {
            _bankkonten = GetBankkonten();
            // If no account has this id, Bankkonto stays null and the caller must handle an
            // unselected account.
            var bankkonto = _bankkonten.Find(x => x != null && x.Id == bankkontoId);
            if (bankkonto != null)
                Bankkonto = bankkonto;

            // Bis is set before Von because Von is derived from Bis.Year; if today lies in year Y,
            // the range becomes January 1 of Y through today.
            Bis = DateTime.Today;
            Von = new DateTime(Bis.Year, 1, 1);
        }

        [NotNull]
        private List<BankkontoViewModel> GetBankkonten()
        {
            // Opens a separate connection, disposed by the using block, instead of the shared
            // Global.Database.
            using (var database = DatabaseFactory.CreateDatabase())
            {
                database.Open();
                var bankkonten = new BankkontenManager(database)
                    .SelectGlobale()
                    .FindAll(x => x != null && !x.IsEmpty);
                bankkonten.Sort();
                return BankkontoViewModel.GetCollection(bankkonten);
            }
        }

        public BankkontoViewModel Bankkonto
        {
            get => _bankkonto;
            set
            {
                if (Equals(value, _bankkonto))
                    return;
                _bankkonto = value;
                OnPropertyChanged();
            }
        }

        public DateTime Von
        {
            get => _von;
            set
            {
                if (value.Equals(_von))
                    return;
                _von = value;
                OnPropertyChanged();
            }
        }

        public DateTime Bis
        {
            get => _bis;
            set
            {
                if (value.Equals(_bis))
                    return;
                _bis = value;
                OnPropertyChanged();
            }
        }

        [NotNull]
        public List<BankkontoViewModel> Bankkonten
        {
            get => _bankkonten;
            set
            {
                if (Equals(value, _bankkonten))
                    return;
                _bankkonten = value;
                OnPropertyChanged();
            }
        }
    }
}
