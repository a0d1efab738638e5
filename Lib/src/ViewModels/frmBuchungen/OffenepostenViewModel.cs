/*
 * Extends the open-item row with the month, due date, dunning date and level, income type and a
 * purpose text. GetList2 reuses the base name lookup and adds the name of the booking target
 * referenced by each item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.frmBuchungen
{
	public class OffenepostenViewModel : OffenepostenBaseViewModel
	{
		public OffenepostenViewModel([NotNull] OffenePosten offenePosten, string konto, string wohnung,
			string buchungsziel) : base(offenePosten, konto, wohnung)
		{
			Verwendungszweck = buchungsziel;
		}

		public string Monat => OffenePosten.Monat;

		public DateTime Mahnen => OffenePosten.Mahndatum;

		public DateTime Fällig => OffenePosten.FälligAm;

		public int Mahnstufe => OffenePosten.Mahnstufe;

		public string Einnahmeart => OffenePosten.EinnahmeartString();

		public string Verwendungszweck { get; }

		[NotNull]
		public static List<OffenepostenViewModel> GetList2([NotNull] List<OffenePosten> list,
			[NotNull] List<Wohnung> wohnungen, List<Buchungsziel> buchungsziele)
		{
			var ret = new List<OffenepostenViewModel>();
			foreach (OffenePosten offenePosten in list.Where(x => x != null))
			{
				Tuple<string, string> bezeichnungen = GetBezeichnungen(offenePosten, wohnungen);
				// Stays empty when the item has no BuchungszielId or when no entry in
				// buchungsziele has that Id.
				var buchungsziel = "";
				if (offenePosten.BuchungszielId != null)
				{
					Buchungsziel? ziel =
						buchungsziele.Find(x => x.Id == offenePosten.BuchungszielId);
					if (ziel != null) buchungsziel = ziel.Bezeichnung;
				}

				// Rows keep the order of the input list, minus any null items.
				ret.Add(new OffenepostenViewModel(offenePosten, bezeichnungen.Item1, bezeichnungen.Item2,
					buchungsziel));
			}

			return ret;
		}
	}
}
