/*
 * Pairs a bank account Id with a display text that raises change notification, so the pair can
 * serve as an item in selection lists. Both factories skip null accounts and copy each account's
 * Id and DisplayText in the input order. GetList returns a plain List, and GetCollection returns a
 * BindingList.
 */
using System.Collections.Generic;
using Lib.Annotations;
using System.ComponentModel;
using Lib.Model;
using System.Linq;

namespace Lib.ViewModels
{
    public class BankkontoViewModelCmb : BaseViewModel
    {
        private string _bezeichnung;

        public BankkontoViewModelCmb(int id, string bezeichnung)
        {
            Id = id;
            Bezeichnung = bezeichnung;
        }

        /// <summary>
        /// Fixed at construction; only Bezeichnung can change afterwards.
        /// </summary>
        public int Id { get; }

        public string Bezeichnung
        {
            get
            {
                return _bezeichnung;
            }
            set
            {
                if (value == _bezeichnung) return;
                _bezeichnung = value;
                OnPropertyChanged(nameof(Bezeichnung));
            }
        }

        [NotNull]
        public static List<BankkontoViewModelCmb> GetList([NotNull]IEnumerable<Bankkonto> bankkontos)
        {
            var result = new List<BankkontoViewModelCmb>();

            foreach (var bankkonto in bankkontos.Where(x => x != null))
            {
                result.Add(new BankkontoViewModelCmb(bankkonto.Id, bankkonto.DisplayText));
            }

            return result;
        }

        /// <summary>
        /// Builds the same items as GetList, but in a BindingList, whose additions and removals
        /// raise ListChanged.
        /// </summary>
        public static BindingList<BankkontoViewModelCmb> GetCollection([NotNull]IEnumerable<Bankkonto> bankkontos)
        {
            var result = new BindingList<BankkontoViewModelCmb>();

            foreach (var bankkonto in bankkontos.Where(x => x != null))
            {
                result.Add(new BankkontoViewModelCmb(bankkonto.Id, bankkonto.DisplayText));
            }

            return result;
        }
    }
}
