/*
 * Holds the options for printing the expenses of one building. It loads the building's allocation
 * accounts once and defaults the period to the building's Nebenkosten settlement period. It then
 * tracks which accounts are selected and packs everything into a DruckAusgabenParameter. The
 * selection is kept as an object array so a multi-select control can bind to it.
 * GetAusgabenParameter throws until at least one account is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;

namespace Lib.ViewModels.frmBuchungen
{
	public class PrintAusgabenViewModel : BaseViewModel
	{
		private bool _stornoAusblenden;
		private DateTime _von;
		private DateTime _bis;
		private bool _nachBuchungsdatum;
		private object[] _umlagekontenSelected;
		private Umlagekonto _umlagekonto;
		private Umlagekonto _umlagekontoAktiv;

		public PrintAusgabenViewModel(int gebäudeId, int kontoId)
		{
			Database database = Global.Database;
			Gebäude? gebäude = new GebäudenManager(database).Select(gebäudeId, false);
			// The building supplies the default period, so an unknown Id aborts construction.
			if (gebäude == null) throw new NullReferenceException($"Gebäude mit Id={gebäudeId} wurde nicht gefunden!");
			Umlagekonten = GetUmlagekonten(database, gebäudeId);
			Von = gebäude.AbrechnungsperiodeNebenkosten.Von;
			Bis = gebäude.AbrechnungsperiodeNebenkosten.Bis;
			NachBuchungsdatum = true;
			GebäudeId = gebäudeId;
			// Preselects the account with kontoId; if it is not among the building's accounts the
			// property stays null.
			Umlagekonto = Umlagekonten.Find(x => x != null && x.Id == kontoId);
		}

		[NotNull]
		public DruckAusgabenParameter GetAusgabenParameter()
		{
			return new DruckAusgabenParameter(Von, Bis, NachBuchungsdatum, GebäudeId,
				GetAusgewählteUmlagekonten(), StornoAusblenden);
		}

		public void SelectAll()
		{
			// A new array is created on each call, so the reference comparison in the setter
			// always sees a change and raises PropertyChanged even when everything was already
			// selected.
			object[] array = Umlagekonten.ToArray();
			UmlagekontenSelected = array;
		}

		public void DeselectAll()
		{
			UmlagekontenSelected = null;
			Umlagekonto = null;
			UmlagekontoAktiv = null;
		}

		public int GebäudeId { get; }

		[NotNull]
		public List<Umlagekonto> Umlagekonten { get; }

		public Umlagekonto Umlagekonto
		{
			get => _umlagekonto;
			set
			{
				if (Equals(value, _umlagekonto)) return;
				_umlagekonto = value;
				OnPropertyChanged();
			}
		}

		public Umlagekonto UmlagekontoAktiv
		{
			get => _umlagekontoAktiv;
			set
			{
				if (Equals(value, _umlagekontoAktiv)) return;
				_umlagekontoAktiv = value;
				OnPropertyChanged();
			}
		}

		public object[] UmlagekontenSelected
		{
			get => _umlagekontenSelected;
			set
			{
				if (Equals(value, _umlagekontenSelected)) return;
				_umlagekontenSelected = value;
				OnPropertyChanged();
			}
		}

		public bool NachBuchungsdatum
		{
			get => _nachBuchungsdatum;
			set
			{
				if (value == _nachBuchungsdatum) return;
				_nachBuchungsdatum = value;
				OnPropertyChanged();
			}
		}

		public bool StornoAusblenden
		{
			get => _stornoAusblenden;
			set
			{
				if (value == _stornoAusblenden) return;
				_stornoAusblenden = value;
				OnPropertyChanged();
			}
		}

		public DateTime Von
		{
			get => _von;
			set
			{
				if (value.Equals(_von)) return;
				_von = value;
				OnPropertyChanged();
			}
		}

		public DateTime Bis
		{
			get => _bis;
			set
			{
				if (value.Equals(_bis)) return;
				_bis = value;
				OnPropertyChanged();
			}
		}

		private List<Umlagekonto> GetAusgewählteUmlagekonten()
		{
			var ret = new List<Umlagekonto>();
			object[]? list = UmlagekontenSelected;
			// Null and empty selections are rejected with a message for the user. Entries that are
			// not Umlagekonto objects are dropped silently, so the returned list can still be
			// empty.
			if (list == null || list.Length == 0)
				throw new ApplicationException("Wählen Sie bitte mindestens ein Umlagekonto!");

			foreach (object o in list)
			{
				if (o is Umlagekonto konto) ret.Add(konto);
			}

			return ret;
		}

		[NotNull]
		private List<Umlagekonto> GetUmlagekonten(Database database, int gebäudeId)
		{
			List<Umlagekonto> ret = new UmlagekontenManager(database).SelectByGebäudeSorted(gebäudeId);
			List<Umlageschlüssel> schlüssels =
				new UmlageschlüsselManager(database).SelectByGebäude(gebäudeId);

			// The accounts are returned only after their allocation keys have been filled in from
			// the building's key list.
			UmlagekontoHelper.KomplettiereUmlageschlüsseln(ret, schlüssels);
			return ret;
		}
	}
}
