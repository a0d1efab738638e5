/*
 * Wraps a Buchungsvorlage in a read-only row object whose properties read through to the model on
 * every access. GetList maps a model list to wrappers one to one, keeping the same order.
 */
using System.Collections.Generic;
using Lib.Model;

namespace Lib.ViewModels.frmBuchungen
{
	public class BuchungsvorlageViewModel
	{
		public BuchungsvorlageViewModel(Buchungsvorlage original)
		{
			Original = original;
		}

		public Buchungsvorlage Original { get; }

		public string Bezeichnung => Original.Bezeichnung;

		public string GebäudeBezeichnung => Original.Gebäude.BezeichnungMitNummer;

		public string BankkontoBezeichnung => Original.Bankkonto.DisplayTextohneSaldo;

		public double Betrag => Original.Betrag;

		public static List<BuchungsvorlageViewModel> GetList(List<Buchungsvorlage> list)
		{
			var ret = new List<BuchungsvorlageViewModel>();
			foreach (Buchungsvorlage bv in list)
			{
				ret.Add(new BuchungsvorlageViewModel(bv));
			}

			return ret;
		}
	}
}
