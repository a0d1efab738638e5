/*
 * Builds display rows for open items. For each OffenePosten it resolves the name of the owner or
 * tenant and the apartment that person belongs to. GetList skips null items and pairs each
 * remaining one with the two names found by GetBezeichnungen, which the derived view model reuses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.frmBuchungen
{
	public class OffenepostenBaseViewModel : IOffenePosten
	{
		[NotNull] protected readonly OffenePosten OffenePosten;

		public OffenepostenBaseViewModel([NotNull] OffenePosten offenePosten, string konto, string wohnung)
		{
			OffenePosten = offenePosten;
			Konto = konto;
			Wohnung = wohnung;
		}

		[Browsable(false)]
		public OffenePosten Original => OffenePosten;

		public double Betrag => OffenePosten.Betrag;

		public string Konto { get; }

		public string Wohnung { get; }

		[NotNull]
		public static List<OffenepostenBaseViewModel> GetList([NotNull] List<OffenePosten> list,
			[NotNull] List<Wohnung> wohnungen)
		{
			var ret = new List<OffenepostenBaseViewModel>();
			foreach (OffenePosten posten in list.Where(x => x != null))
			{
				Tuple<string, string> bezeichnungen = GetBezeichnungen(posten, wohnungen);
				ret.Add(new OffenepostenBaseViewModel(posten, bezeichnungen.Item1, bezeichnungen.Item2));
			}

			return ret;
		}

		[NotNull]
		protected static Tuple<string, string> GetBezeichnungen([NotNull] OffenePosten posten,
			[NotNull] List<Wohnung> wohnungen)
		{
			// Both stay empty when no apartment holds a matching person, so the row then shows a
			// blank Konto and Wohnung.
			var konto = "";
			var wohnung = "";
			foreach (Wohnung wng in wohnungen.Where(x => x != null))
			{
				// An item with an EigentümerId is looked up only among owners and never falls back
				// to the tenant search; the first apartment whose owner list contains that Id
				// wins, and a null owner list on a visited apartment throws.
				if (posten.EigentümerId != null)
				{
					if (wng.Eigentümers == null) throw new NullReferenceException("wohnung.Eigentümers");

					Eigentümer? eigentümer =
						wng.Eigentümers.Find(x => x != null && x.Id == posten.EigentümerId);
					if (eigentümer == null) continue;
					konto = eigentümer.Bezeichnung;
					wohnung = wng.BezeichnungMitNummer;
					break;
				}

				//Mieter
				if (wng.Mieters == null) throw new NullReferenceException("wohnung.Mieters");

				// Otherwise the tenant is matched by MieterId, again taking the first apartment
				// whose tenant list contains him.
				Mieter? mieter = wng.Mieters.Find(x => x != null && x.Id == posten.MieterId);
				if (mieter == null) continue;
				konto = mieter.Bezeichnung;
				wohnung = wng.BezeichnungMitNummer;
				break;
			}

			return new Tuple<string, string>(konto, wohnung);
		}
	}
}
