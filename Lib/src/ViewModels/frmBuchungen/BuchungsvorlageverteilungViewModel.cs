/*
 * Wraps a BuchungsvorlageVerteilung for editing. The numeric setters write straight into Original
 * and raise PropertyChanged only when the value actually changes. The chosen Umlagekonto is kept
 * in a separate field, and it decides whether Menge can be edited and how it is formatted. GetList
 * builds one wrapper per item and gives each the same shared account list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lib.Model;

namespace Lib.ViewModels.frmBuchungen
{
	public class BuchungsvorlageverteilungViewModel : INotifyPropertyChanged
	{
		private Umlagekonto _umlagekonto;

		public BuchungsvorlageverteilungViewModel(BuchungsvorlageVerteilung verteilung,
			List<Umlagekonto> umlagekonten)
		{
			Original = verteilung;
			Umlagekonten = umlagekonten;
			// Original must be assigned first, because UmlagekontoId reads through it; if no
			// account in the list has that Id, Umlagekonto stays null.
			Umlagekonto = umlagekonten.Find(x => x.Id == UmlagekontoId);
		}

		public BuchungsvorlageVerteilung Original { get; }

		public int UmlagekontoId
		{
			get => Original.UmlagekontoId;
			set
			{
				if (value == Original.UmlagekontoId) return;
				Original.UmlagekontoId = value;
				OnPropertyChanged();
			}
		}

		public double Betrag
		{
			get => Original.Betrag;
			set
			{
				if (value.Equals(Original.Betrag)) return;
				Original.Betrag = value;
				OnPropertyChanged();
			}
		}

		public double Menge
		{
			get => Original.Menge;
			set
			{
				if (value.Equals(Original.Menge)) return;
				Original.Menge = value;
				OnPropertyChanged();
			}
		}

		public List<Umlagekonto> Umlagekonten { get; }

		public Umlagekonto Umlagekonto
		{
			get => _umlagekonto;
			// Setting the account does not write back to UmlagekontoId. It only re-notifies
			// MengeIsEnabled and Format, which are computed from it.
			set
			{
				if (Equals(value, _umlagekonto)) return;
				_umlagekonto = value;
				OnPropertyChanged();
				OnPropertyChanged("MengeIsEnabled");
				OnPropertyChanged("Format");
			}
		}

		public bool MengeIsEnabled => Umlagekonto?.LagerfähigAll ?? false;

		/// <summary>
		/// For a Verbrauchseinheit of "kg" this yields "0.0000 kg"; with no account selected it is
		/// "0.0000 " with a trailing space.
		/// </summary>
		public string Format => "0.0000 " + Umlagekonto?.Verbrauchseinheit;

		public static List<BuchungsvorlageverteilungViewModel> GetList(List<BuchungsvorlageVerteilung> list,
			List<Umlagekonto> umlagekonten)
		{
			var ret = new List<BuchungsvorlageverteilungViewModel>();
			foreach (BuchungsvorlageVerteilung verteilung in list)
			{
				ret.Add(new BuchungsvorlageverteilungViewModel(verteilung, umlagekonten));
			}

			return ret;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
