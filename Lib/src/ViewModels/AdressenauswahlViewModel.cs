/*
 * Drives an address picker for one document type. Outside test mode the constructor loads the
 * buildings, with an "(Alle)" entry placed first, and all addresses into AdressenAll, then builds
 * the visible Adressen collection. Each change to the building, the role filters, the printed or
 * signed filters or the quick search passes through OnPropertyChanged, which raises the private
 * FilterChanged event and rebuilds Adressen from AdressenAll. The selection helpers return the
 * checked rows, or the active row when none are checked. SaveData sends back only the models whose
 * EditState is not Unchanged, and Dispose detaches the filter handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.Druck;
using Lib.ViewModels.frmAdresse;

namespace Lib.ViewModels
{
	public class AdressenauswahlViewModel : INotifyPropertyChanged, IDisposable
	{
		private readonly Database _database;
		private DruckViewModel _druckModel;
		private readonly AdressenauswahlTyp _auswahlTyp;
		/// <summary>
		/// Raised only from OnPropertyChanged; the constructor subscribes to it and Dispose
		/// unsubscribes.
		/// </summary>
		private event EventHandler<EventArgs> FilterChanged;
		private bool _filterGedruckt;
		private bool _filterUnterschrieben;
		private GebäudeViewModel _currentGebäude;
		private ObservableCollection<AdresseViewModel> _adressen;
		private string _schnellsuche;
		private bool _druckdatumSetzen;
		private bool _filterEigentümer;
		private bool _filterMieter;
		private bool _filterSonstige;
		private object[] _adressenSelected;
		private AdresseViewModel _adresse;
		private AdresseViewModel _adresseAktiv;

		public AdressenauswahlViewModel(AdressenauswahlTyp auswahlTyp, bool test = false)
		{
			// The document type is static on AdresseViewModel; each row created afterwards keeps
			// it, so it decides which dates the rows of this picker read and write.
			AdresseViewModel.SetAuswahlTyp(auswahlTyp);

			_database = Global.Database;
			_auswahlTyp = auswahlTyp;

			// In test mode nothing is loaded: AdressenAll stays null, so filtering does nothing
			// and SaveData throws.
			if (!test)
			{
				LoadData();
			}
			// The handler is attached before the defaults are set, so each default filter that
			// changes a value rebuilds the list right away.
			SetEregnis();
			SetFilterDefaults(auswahlTyp);
		}


		public HilfeId GetHilfeId()
		{
			switch (_auswahlTyp)
			{
				case AdressenauswahlTyp.Auskunft:
					return HilfeId.AdressenAuskunft;
				case AdressenauswahlTyp.Einwilligung:
					return HilfeId.AdressenEinwilligung;
				case AdressenauswahlTyp.Verschwiegenheit:
					return HilfeId.AdressenVerschwiegenheit;
				default:
					// Any other enum value has no help id and throws.
					throw new Exception($"HilfeId für {_auswahlTyp} ist nicht vorgesehen!");
			}
		}

		public void SelectAll()
		{
			var selected = Adressen.ToArray();
			AdressenSelected = selected;
		}

		public void SelectRevert()
		{
			var selected = GetSelectedModels();
			// The inversion is taken against the visible rows and matched by Id. When nothing is
			// checked, the active row counts as the selection, so that row alone is left out.
			var revert = Adressen.ToList().FindAll(x => !selected.Exists(y => y.Original.Id == x.Original.Id));
			// Clearing AdresseAktiv stops a later empty selection from falling back to the former
			// active row.
			Adresse = null;
			AdresseAktiv = null;
			var selection = revert.ToArray();
			AdressenSelected = selection;
		}

		public List<Adresse> GetSelectedAdresses()
		{
			return GetSelectedModels().Select(x => x.Original).ToList();
		}

		public List<AdresseViewModel> GetSelectedModels()
		{
			var list = new List<AdresseViewModel>();
			if (AdressenSelected != null)
			{
				foreach (var adresse in AdressenSelected)
				{
					if (adresse is AdresseViewModel model)
					{
						list.Add(model);
					}
				}
			}

			// The fallback applies only when no checked entry is an AdresseViewModel.
			if (list.Count == 0 && AdresseAktiv != null)
			{
				list.Add(AdresseAktiv);
			}

			return list;
		}

		private void LoadData()
		{
			DruckdatumSetzen = true;
			IniDruckModel();
			LoadGebäuden();
			LoadAdressen();
			FillAdressenGefiltert();
		}

		private void SetEregnis()
		{
			FilterChanged += AdressenauswahlViewModel_FilterChanged;
		}

		public List<AdresseViewModel> AdressenAll { get; set; }

		private void SetFilterDefaults(AdressenauswahlTyp auswahlTyp)
		{
			switch (auswahlTyp)
			{
				case AdressenauswahlTyp.Einwilligung:
					FilterEigentümer = true;
					FilterMieter = true;
					// Plain property with no notification; it only decides whether the printed and
					// signed filters are applied.
					FilterGedrucktVisible = true;
					break;
				case AdressenauswahlTyp.Verschwiegenheit:
					FilterGedrucktVisible = true;
					break;
			}
		}

		public DruckViewModel Model => _druckModel;

		private void IniDruckModel()
		{
			var auswahlTyp = _auswahlTyp.ToString();
			_druckModel = new DruckViewModel();
			_druckModel.Ini(auswahlTyp, "Abbrechen");
		}

		private void LoadGebäuden()
		{
			var gebäuden = new GebäudenManager(_database).SelectSortiertAktive();
			// The unnamed entry is selected first, and the list below skips the building filter
			// while the current entry's Id is 0.
			var gebäudeAlle = new Gebäude { Bezeichnung = "(Alle)" };
			gebäuden.Insert(0, gebäudeAlle);
			Gebäuden = new ObservableCollection<GebäudeViewModel>(GebäudeViewModel.GetList(gebäuden));
			CurrentGebäude = Gebäuden[0];
		}

		private void LoadAdressen()
		{
			AdressenAll = AdresseViewModel.GetList(_database);
		}

		public void SaveData()
		{
			if (AdressenAll == null)
			{
				throw new NullReferenceException(nameof(AdressenAll));
			}

			// Every row whose model EditState is not Unchanged goes into one Update call; when
			// none has changed, nothing is written.
			var changedList = AdressenAll.FindAll(x => !Equals(x, null) && !Equals(x.Original.EditState, EditState.Unchanged));
			if (changedList.Count > 0)
			{
				var list = changedList.Select(x => x.Original).ToList();
				new AdressenManager(_database).Update(list);
			}
		}

		private void AdressenauswahlViewModel_FilterChanged(object sender, EventArgs e)
		{
			FillAdressenGefiltert();
		}


		private void FillAdressenGefiltert()
		{
			if (AdressenAll != null)
			{
				var filtered = new List<AdresseViewModel>();
				var data = AdressenAll;
				if (CurrentGebäude != null && CurrentGebäude.Id != 0)
				{
					data = data.FindAll(x => !Equals(x, null) && x.Original.AdressVerträge.Exists(y => Equals(y.GebäudeId, CurrentGebäude.Id)));
				}
				// The role filter applies only when some, but not all, of the three boxes are on.
				// For example, with Eigentümer and Mieter on and Sonstige off, the AND is false
				// and the OR is true, so it filters. With all three on, or all off, both sides are
				// equal and every row passes.
				if (!Equals(FilterEigentümer && FilterMieter && FilterSonstige, FilterEigentümer || FilterMieter || FilterSonstige))
				{
					if (FilterEigentümer)
					{
						filtered.AddRange(data.FindAll(x => x.Original.AdressVerträge.Exists(y => y.Rolle.Id == Rolle.GetEigentümerRolle().Id)));
					}

					if (FilterMieter)
					{
						filtered.AddRange(data.FindAll(x => !Equals(x, null) && x.Original.AdressVerträge.Exists(y => y.Rolle.Id == Rolle.GetMieterRolle().Id)));
					}

					if (FilterSonstige)
					{
						// Sonstige means addresses that have no contracts at all.
						filtered.AddRange(data.FindAll(x => !Equals(x, null) && x.Original.AdressVerträge.Count == 0));
					}
					// Distinct drops rows that were added once for each role, such as an address
					// that is both owner and tenant.
					data = filtered.Distinct().ToList();
					// Cleared so the printed and signed step starts from an empty list.
					filtered.Clear();
				}

				if (FilterGedrucktVisible)
				{
					// With both boxes off nothing is filtered; with either box on, the result is
					// the union of the checked conditions.
					if (FilterGedruckt || FilterUnterschrieben)
					{
						if (FilterGedruckt)
						{
							filtered.AddRange(data.FindAll(x => !Equals(x, null) && x.Gedruckt != null));
						}

						if (FilterUnterschrieben)
						{
							filtered.AddRange(data.FindAll(x => !Equals(x, null) && x.Unterschrieben != null));
						}

						data = filtered.Distinct().ToList();
					}
				}

				if (!string.IsNullOrEmpty(Schnellsuche))
				{
					data = AdressenManager.GetAdressenByPattern(data, Schnellsuche);
				}

				// A new collection is created each time, so the setter always accepts it and
				// notifies.
				Adressen = new ObservableCollection<AdresseViewModel>(data);
			}
		}

		public ObservableCollection<AdresseViewModel> Adressen
		{
			get => _adressen;
			set
			{
				if (Equals(value, _adressen)) return;
				_adressen = value;
				OnPropertyChanged();
			}
		}

		public object[] AdressenSelected
		{
			get => _adressenSelected;
			set
			{
				if (Equals(value, _adressenSelected)) return;
				_adressenSelected = value;
				OnPropertyChanged();
			}
		}


		public AdresseViewModel Adresse
		{
			get => _adresse;
			set
			{
				if (Equals(value, _adresse)) return;
				_adresse = value;
				OnPropertyChanged();
			}
		}

		public AdresseViewModel AdresseAktiv
		{
			get => _adresseAktiv;
			set
			{
				if (Equals(value, _adresseAktiv)) return;
				_adresseAktiv = value;
				OnPropertyChanged();
			}
		}

		public bool DruckdatumSetzen
		{
			get => _druckdatumSetzen;
			set
			{
				if (value == _druckdatumSetzen) return;
				_druckdatumSetzen = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Not in the trigger list of OnPropertyChanged, so changing it later does not rebuild the
		/// list.
		/// </summary>
		public bool FilterGedrucktVisible { get; set; }

		public bool FilterGedruckt
		{
			get => _filterGedruckt;
			set
			{
				if (value == _filterGedruckt) return;
				_filterGedruckt = value;
				OnPropertyChanged();
			}
		}

		public bool FilterUnterschrieben
		{
			get => _filterUnterschrieben;
			set
			{
				if (value == _filterUnterschrieben) return;
				_filterUnterschrieben = value;
				OnPropertyChanged();
			}
		}

		public bool FilterEigentümer
		{
			get => _filterEigentümer;
			set
			{
				if (value == _filterEigentümer) return;
				_filterEigentümer = value;
				OnPropertyChanged();
			}
		}

		public bool FilterMieter
		{
			get => _filterMieter;
			set
			{
				if (value == _filterMieter) return;
				_filterMieter = value;
				OnPropertyChanged();
			}
		}

		public bool FilterSonstige
		{
			get => _filterSonstige;
			set
			{
				if (value == _filterSonstige) return;
				_filterSonstige = value;
				OnPropertyChanged();
			}
		}

		public ObservableCollection<GebäudeViewModel> Gebäuden { get; set; }

		public GebäudeViewModel CurrentGebäude
		{
			get => _currentGebäude;
			set
			{
				if (Equals(value, _currentGebäude)) return;
				_currentGebäude = value;
				OnPropertyChanged();
			}
		}

		public string Schnellsuche
		{
			get => _schnellsuche;
			set
			{
				if (value == _schnellsuche) return;
				_schnellsuche = value;
				OnPropertyChanged();
			}
		}

		public string Caption => _auswahlTyp.ToString();

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

			// Adressen and the selection properties are not in this list, so assigning Adressen at
			// the end of a rebuild does not start another one.
			if (propertyName == nameof(CurrentGebäude) ||
				propertyName == nameof(FilterEigentümer) ||
				propertyName == nameof(FilterMieter) ||
				propertyName == nameof(FilterSonstige) ||
				propertyName == nameof(FilterGedruckt) ||
				propertyName == nameof(FilterUnterschrieben) ||
				propertyName == nameof(Schnellsuche)
				)
			{
				FilterChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public void Dispose()
		{
			FilterChanged -= AdressenauswahlViewModel_FilterChanged;
		}
	}
}
