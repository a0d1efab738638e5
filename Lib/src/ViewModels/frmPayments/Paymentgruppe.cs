/*
 * Groups payments, with optional tenant or owner IDs and display labels, and totals the amounts of
 * the selected and the unselected items. The totals are computed on every read.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;

namespace Lib.ViewModels.frmPayments
{
	public class Paymentgruppe : BaseViewModel
	{
		public Paymentgruppe([NotNull] ObservableCollection<Payment> payments)
		{
			Payments = payments;
			RefreshBetrag();
		}

		/// <summary>
		/// The totals raise no notifications themselves, so this must be called after a selection
		/// changes for bound views to update; the constructor calls it once.
		/// </summary>
		public void RefreshBetrag()
        {
            OnPropertyChanged(nameof(Payments));
            OnPropertyChanged(nameof(BetragGewählt));
            OnPropertyChanged(nameof(BetragNichtGewählt));
        }

        [Browsable(false)]
		public int? MieterId { get; set; }
        [Browsable(false)]
		public int? EigentümerId { get; set; }
		[Browsable(false)]
		public bool IsExpanded
		{
			get => _isExpanded;
			set
			{
				if (value == _isExpanded) return;
				_isExpanded = value;
				OnPropertyChanged(nameof(IsExpanded));
			}
		}

		[Browsable(false)]
		public bool ShouldGreen { get; set; }
		[Browsable(false)]
		public bool ShouldRed { get; set; }
		public string Gebäude { get; set; }
		[DisplayName(@"Betrag gewählt")]
		public double BetragGewählt => Payments.ToList().FindAll(x => x != null && x.Ausgewählt).ToList().Sum(x => x.Betrag);
        [DisplayName(@"Betrag nicht gewählt")]
		public double BetragNichtGewählt => Payments.ToList().FindAll(x => x != null && !x.Ausgewählt).ToList().Sum(x => x.Betrag);
		public string Bezeichnung { get; set; }
		public string Wohnung { get; set; }
		[NotNull]
		public ObservableCollection<Payment> Payments { get; }
		private bool _isExpanded;
	}
}
