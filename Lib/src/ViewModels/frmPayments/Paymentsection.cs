/*
 * A titled section holding a list of Paymentgruppe items; RefreshBeträge forwards the total
 * refresh to each group, and AuftraegeHelper reads sections by their position.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Lib.Annotations;

namespace Lib.ViewModels.frmPayments
{
	public class Paymentsection : BaseViewModel
	{
		public Paymentsection()
		{
			KontoPayments = new List<Paymentgruppe>();
		}

		public void RefreshBeträge()
		{
			foreach (var paymentgruppe in KontoPayments)
			{
				paymentgruppe.RefreshBetrag();
			}
		}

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
		public string Bezeichnung { get; set; }
		[NotNull]
		public List<Paymentgruppe> KontoPayments { get; set; }
		private bool _isExpanded;
	}
}
