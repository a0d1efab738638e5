/*
 * View model for a building form: it loads one building with its building accounts and reserve
 * accounts, tracks unsaved changes, validates and saves them, deletes the building, and computes
 * statistics each time the building is replaced. The constructor subscribes to static manager
 * events. Account changes made elsewhere reload both account lists, and building inserts, updates
 * and deletes clear the cached, sorted list of active buildings that drives
 * first/previous/next/last navigation. LoadData has to run before most other members, because
 * filling the account lists, setting the move state and building the map address all throw while
 * Gebäude is null. Dispose unsubscribes the handlers. Assigning SelectedTab pushes the matching
 * help id to whoever set SetHilfeId.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.BingMaps;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Lib.Enums;
using Lib.Events;

namespace Lib.ViewModels.frmGebäude
{
	public class FrmGebäudeViewModel : BaseViewModel
	{
		/// <summary>
		/// A public delegate field, not an event, so outside code can assign it directly;
		/// SelectedTabChanged invokes it with the help id of the newly selected tab.
		/// </summary>
		public EventHandler<HilfeIdEventArgs> SetHilfeId;

		/// <summary>
		/// Raised after the building shown here was deleted elsewhere and Gebäude has already been
		/// set to null.
		/// </summary>
		public event EventHandler<EventArgs> AktivGebäudeDeleted;
		/// <summary>
		/// Forwards the notice that AbrechnungsperiodenManager finished an update transaction.
		/// </summary>
		public event EventHandler<EventArgs> PeriodeChanged;

		public FrmGebäudeViewModel()
		{
			// Loading, account edits and deletions use the global database, while SaveData writes
			// through the database passed to it.
			this._database = Global.Database;
			// These are static events, so the managers keep this instance referenced and keep
			// calling its handlers until Dispose removes them.
			AddEvents();
		}

		private void AddEvents()
		{
			GebäudenManager.Updated += GebäudenManager_Updated;
			GebäudenManager.Inserted += GebäudenManager_Inserted;
			GebäudenManager.Deleted += GebäudenManager_Deleted;
			BankkontenManager.Updated += BankkontenManager_Updated;
			GebäudekontenManager.Inserted += GebäudekontenManager_Inserted;
			GebäudekontenManager.Deleted += GebäudekontenManagerOnDeleted;
			AbrechnungsperiodenManager.UpdateTransactionBeendet += AbrechnungsperiodenManager_UpdateTransactionBeendet;
		}

		private void RemoveEvents()
		{
			// Must mirror AddEvents exactly; any handler left here would keep firing on a disposed
			// instance.
			GebäudenManager.Updated -= GebäudenManager_Updated;
			GebäudenManager.Inserted -= GebäudenManager_Inserted;
			GebäudenManager.Deleted -= GebäudenManager_Deleted;
			BankkontenManager.Updated -= BankkontenManager_Updated;
			GebäudekontenManager.Inserted -= GebäudekontenManager_Inserted;
			GebäudekontenManager.Deleted -= GebäudekontenManagerOnDeleted;
			AbrechnungsperiodenManager.UpdateTransactionBeendet -= AbrechnungsperiodenManager_UpdateTransactionBeendet;
		}

		private void AbrechnungsperiodenManager_UpdateTransactionBeendet(object sender, EventArgs e)
		{
			this.PeriodeChanged?.Invoke(this, EventArgs.Empty);
		}

		private void GebäudekontenManagerOnDeleted(object sender, EventArgs e)
		{
			// Reloading replaces both account collections, so unsaved edits to account view models
			// are discarded, and it throws if no building is loaded.
			GebäudekontenFüllen();
		}

		private void GebäudekontenManager_Inserted(object sender, EventArgs e)
		{
			GebäudekontenFüllen();
		}

		private void BankkontenManager_Updated(object sender, EventArgs e)
		{
			GebäudekontenFüllen();
		}

		private void GebäudenManager_Deleted(object sender, EventArgs e)
		{
			// Any building deletion can shift positions in the navigation list, so the cache is
			// cleared before the id check.
			MoveInit();

			Gebäude loeschGebäude = sender as Gebäude;

			// The sender is treated as the deleted building and matched by Id, not by reference; a
			// sender of another type is ignored.
			if (loeschGebäude != null && this.Gebäude != null)
			{
				if (this.Gebäude.Id == loeschGebäude.Id)
				{
					// Setting null triggers RefreshStatistics, which does nothing without a
					// building, so the statistic properties keep their last values.
					this.Gebäude = null;
					this.AktivGebäudeDeleted?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private void GebäudenManager_Inserted(object sender, EventArgs e)
		{
			MoveInit();
		}

		private void GebäudenManager_Updated(object sender, EventArgs e)
		{
			MoveInit();

			Gebäude geändertesGebäude = sender as Gebäude;

			if (geändertesGebäude != null && this.Gebäude != null)
			{
				if (this.Gebäude.Id == geändertesGebäude.Id)
				{
					// Replaces the shown building with a fresh copy from the database, which
					// reruns the statistics through the Gebäude setter.
					this.Gebäude = new GebäudenManager(this._database).Select(geändertesGebäude.Id, false);
				}
			}
		}

		public HilfeId GetHilfeId()
		{
			// Tabs without a case fall back to the general building help id.
			switch (this.SelectedTab)
			{
				case GebäudeTabs.Gebäude:
					return HilfeId.Gebäude;
				case GebäudeTabs.Umlagekonten:
					return HilfeId.GebäudeUmlagekonten;
				case GebäudeTabs.Heizanlage:
					return HilfeId.GebäudeHeizanlage;
				case GebäudeTabs.Infos:
					return HilfeId.GebäudeInfos;
				case GebäudeTabs.Kontakte:
					return HilfeId.GebäudeKontakte;
				case GebäudeTabs.Dokumente:
					return HilfeId.GebäudeDokumente;
				case GebäudeTabs.Statistik:
					return HilfeId.GebäudeStatistik;
				case GebäudeTabs.Vermögen:
					return HilfeId.GebäudeVermögen;
				default:
					return HilfeId.Gebäude;
			}
		}

		public void RemoveGebäudekonto(GebäudekontoTyp gebäudekontoTyp)
		{
			// Every type other than GebäudekontoTyp.Gebäude is handled as a reserve account.
			if (gebäudekontoTyp == GebäudekontoTyp.Gebäude)
			{
				RemoveGebäudekonto();
			}
			else
			{
				RemoveRücklagekonto();
			}
		}

		public void LoadData(int? gebäudeId)
		{
			// A null or zero id creates a new unsaved building instead of querying; any other id
			// is looked up and may come back null.
			this.Gebäude = gebäudeId != null && gebäudeId != 0
				               ? new GebäudenManager(this._database).Select(gebäudeId.Value, false)
				               : Gebäude.GetNewGebäude();

			if (this.Gebäude == null)
			{
				throw new NullReferenceException("Gebäude");
			}

			// Order matters: the account lists and the move state both read Gebäude, so it must be
			// set first.
			GebäudekontenFüllen();

			SetMoveState();

			// Only a null id resets the tab, so LoadData(0) creates a new building but keeps the
			// current tab while LoadData(null) switches to the Gebäude tab.
			if (gebäudeId == null)
			{
				this.SelectedTab = GebäudeTabs.Gebäude;
			}
		}

		/// <summary>
		/// True when the building's EditState is anything other than Unchanged, or when any account
		/// in either list has a changed Original; the account lists are checked only if the
		/// building itself is unchanged.
		/// </summary>
		public bool DataChanged()
		{
			bool ret = false;

			if (this.Gebäude != null)
			{
				ret = this.Gebäude.EditState != EditState.Unchanged;
			}

			if (!ret)
			{
				ret = GetGebäudekontenChanges().Count > 0;
			}

			return ret;
		}

		/// <summary>
		/// Reports the first failing rule by throwing an ApplicationException that carries the user
		/// message, rather than returning false; with no building loaded it returns true without
		/// any check.
		/// </summary>
		public bool DataOk()
		{
			if (this.Gebäude != null)
			{
				if (string.IsNullOrEmpty(this.Gebäude.Bezeichnung))
				{
					throw new ApplicationException("Bitte wählen Sie eine Gebäudebezeichnung ein, bevor Sie das Gebäude speichern!");
				}

				// A Baujahr of 999 is rejected and 1000 is accepted.
				if (this.Gebäude.Baujahr < 1000)
				{
					throw new ApplicationException("Bitte geben Sie ein gültiges Baujahr ein, bevor Sie das Gebäude speichern!");
				}

				// A Hauptkonto is required only when at least one building account exists; the
				// reserve accounts are not checked.
				if (this.Gebäudekonten != null && this.Gebäudekonten.Count > 0)
				{
					List<GebäudekontoViewModel> kontenListe = this.Gebäudekonten.ToList();

					if (!kontenListe.Exists(x => x != null && x.Hauptkonto))
					{
						throw new ApplicationException("Bitte wählen Sie in den Gebäudekonten ein Hauptkonto aus!");
					}
				}
			}

			return true;
		}

		public void SaveData(Database database)
		{
			Logger.Log("FrmGebäudeViewModel.SaveData()");
			Logger.IndentLevel++;

			if (this.Gebäude != null)
			{
				if (this.Gebäude.EditState != EditState.Unchanged)
				{
					// The state has to be read before Update, because EditState is reset to
					// Unchanged right afterwards.
					bool insert = this.Gebäude.EditState == EditState.New;

					new GebäudenManager(database).Update(this.Gebäude);
					this.Gebäude.EditState = EditState.Unchanged;

					// A newly inserted building gets two active periods from
					// GetNewAbrechnungsperiodeAktuell, one built with false and one with true, and
					// both use the Id the building has after the Update call.
					if (insert)
					{
						AbrechnungsperiodenManager pManager = new AbrechnungsperiodenManager(database);
						Abrechnungsperiode aktuellAbrechnungsperiode = Abrechnungsperiode.GetNewAbrechnungsperiodeAktuell(this.Gebäude.Id, false);
						aktuellAbrechnungsperiode.IstAktiv = true;
						Abrechnungsperiode aktuellBetriebskostenperiode = Abrechnungsperiode.GetNewAbrechnungsperiodeAktuell(this.Gebäude.Id, true);
						aktuellBetriebskostenperiode.IstAktiv = true;
						pManager.Update(aktuellAbrechnungsperiode);
						pManager.Update(aktuellBetriebskostenperiode);
					}
				}

				// Accounts are saved even when the building itself was unchanged.
				List<Gebäudekonto> changedKonten = GetGebäudekontenChanges();

				if (changedKonten.Count > 0)
				{
					new GebäudekontenManager(database).Update(changedKonten);
				}
			}

			Logger.IndentLevel--;
			Logger.Log("FrmGebäudeViewModel.SaveData()-finisch");
		}

		/// <summary>
		/// Marks only the building account whose Id matches and clears the flag on all others, so
		/// an unknown id leaves no Hauptkonto; reserve accounts are not touched.
		/// </summary>
		public void SetHauptkonto(int id)
		{
			if (this.Gebäudekonten == null)
			{
				throw new NullReferenceException("Gebäudekonten");
			}

			foreach (GebäudekontoViewModel konto in this.Gebäudekonten)
			{
				bool hauptkonto = konto.Id == id;
				konto.SetHauptkonto(hauptkonto);
			}

			// The collection instance stays the same, so the change is announced explicitly to
			// make bindings re-read the flags.
			OnPropertyChanged("Gebäudekonten");
		}

		/// <summary>
		/// Returns true only when the building was actually deleted and false when the user
		/// declines; blocked cases throw ApplicationException with the message to show.
		/// </summary>
		public bool LöscheGebäude()
		{
			if (this.Gebäude == null)
			{
				throw new NullReferenceException("Gebäude");
			}

			bool ret = false;

			if (this.Gebäude.EditState == EditState.New)
			{
				throw new ApplicationException("Dieses Gebäude wurde noch nicht gespeichert und kann somit auch nicht gelöscht werden. Um dieses Gebäude zu löschen, wechseln Sie einfach zu einem anderen Gebäude bzw. schliessen Sie den Gebäudedialog, ohne das Gebäude zu speichern!");
			}

			// Sample buildings skip the apartment check and ask with their own confirmation text.
			if (this.Gebäude.IstMuster)
			{
				ret = LöscheMusterGebäude();
			}
			else
			{
				// A regular building is refused while any apartment still belongs to it.
				if (new WohnungenManager(this._database).SelectByGebäude(this.Gebäude.Id, false).Count > 0)
				{
					throw new ApplicationException("Dieses Gebäude enthält noch Wohnungen und kann daher nicht gelöscht werden. Um das Gebäude zu löschen, müssen Sie zunächst alle zugehörigen Wohnungen löschen!");
				}

				string message = "Beim Löschen eines Gebäudes gehen alle zugehörigen Daten wie z. B. Buchungen verloren.\n\nSoll das aktuelle Gebäude wirklich gelöscht werden?";

				if (AntwortIstPositiv(message, "Gebäude löschen"))
				{
					new GebäudenManager(Global.Database).DeleteKomplett(this.Gebäude);
					ret = true;
				}
			}

			return ret;
		}

		public void Dispose()
		{
			// Only unsubscribes the manager events; no other state is released.
			RemoveEvents();
		}

		public void ShowMap()
		{
			Bing.DisplayLocationInBrowser(GetBuildingAddress());
		}

		public void ShowRouteplan()
		{
			// The route runs from the building address to the address of the administrator record.
			BingAddress buildingAddress = GetBuildingAddress();
			BingAddress managerAddress = GetManagerAddress();

			Bing.DisplayRouteInBrowser(buildingAddress, managerAddress);
		}

		[NotNull]
		private BingAddress GetBuildingAddress()
		{
			if (this.Gebäude == null)
			{
				throw new NullReferenceException("Gebäude");
			}

			return new BingAddress(this.Gebäude.Ort, this.Gebäude.Strasse, this.Gebäude.Plz, "Gebäude Adresse");
		}

		[NotNull]
		private BingAddress GetManagerAddress()
		{
			// Reads the administrator record returned by SelectById() and uses its address for the
			// route end.
			Verwalter verwalter = new VerwalterManager(this._database).SelectById();
			return new BingAddress(verwalter.Ort, verwalter.Strasse, verwalter.Plz, "Verwalter Adresse");
		}

		/// <summary>
		/// Removes the selected building account at once through the manager instead of waiting for
		/// SaveData, and does nothing when no account is selected.
		/// </summary>
		private void RemoveGebäudekonto()
		{
			if (this.Gebäudekonto != null)
			{
				if (this.Gebäudekonten == null)
				{
					throw new NullReferenceException("Gebäudekonten");
				}

				// At least one building account must remain, so with exactly one left the removal
				// is refused.
				if (this.Gebäudekonten.Count == 1)
				{
					throw new ApplicationException("Es muss mindestens eine Bankverbindung bleiben!");
				}

				Gebäudekonto orig = this.Gebäudekonto.Original;
				orig.EditState = EditState.Deleted;
				new GebäudekontenManager(this._database).Update(orig);
			}
		}

		/// <summary>
		/// Unlike building accounts, a missing selection here throws, and there is no minimum
		/// count.
		/// </summary>
		private void RemoveRücklagekonto()
		{
			if (this.Rücklagekonto != null)
			{
				Gebäudekonto orig = this.Rücklagekonto.Original;

				if (RücklagekontoLöschbar(orig))
				{
					orig.EditState = EditState.Deleted;
					new GebäudekontenManager(this._database).Update(orig);
				}
			}
			else
			{
				throw new ApplicationException("Wählen Sie ein Datensatz!");
			}
		}

		/// <summary>
		/// Either returns true or throws; it never returns false. If the account is used by three
		/// Wohnungskosten entries, for example, the message shows 3 and the account stays.
		/// </summary>
		private bool RücklagekontoLöschbar([NotNull] Gebäudekonto konto)
		{
			List<Wohnungskosten> wkListe = new WohnungskostenManager(this._database).SelectByGebäudekonto(konto.Id);

			if (wkListe.Count > 0)
			{
				throw new ApplicationException(string.Format("Das Rücklagenkonto '{0}' wird bereits bei {1} Wohnungen benutzt und kann deswegen nicht gelöscht werden!", konto.Bezeichnung, wkListe.Count) + Environment.NewLine + " Wenn Sie das Konto löschen möchten, entfernen Sie dieses Konto aus Wohnungen");
			}

			return true;
		}

		private bool LöscheMusterGebäude()
		{
			bool ret = false;

			string message = "Es handelt sich hierbei um ein gekennzeichnetes Beispielobjekt. Alle zugehörigen Daten wie z.B.Eigentümer, Mieter, Verbrauchsdaten, usw, gehen mit dem löschen verloren. Möchten Sie hiermit das Beispielobjekt löschen?";

			if (AntwortIstPositiv(message, "Gebäude löschen"))
			{
				// The null check runs only after the user has confirmed.
				if (this.Gebäude == null)
				{
					throw new NullReferenceException("Gebäude");
				}

				new GebäudenManager(Global.Database).DeleteKomplett(this.Gebäude);
				ret = true;
			}

			return ret;
		}

		#region Properties

		/// <summary>
		/// Each property setter here returns early on an equal value, so a change notification is
		/// raised only when the value really changes.
		/// </summary>
		public bool RibbonVisible
		{
			get => this._ribbonVisible;
			set
			{
				if (value == this._ribbonVisible) return;
				this._ribbonVisible = value;
				OnPropertyChanged("RibbonVisible");
			}
		}

		public GebäudeTabs SelectedTab
		{
			get => this._selectedTab;
			set
			{
				if (value == this._selectedTab) return;
				this._selectedTab = value;
				OnPropertyChanged("SelectedTab");

				// Failures while sending the help id go to OnException instead of reaching the
				// binding that set the tab.
				try
				{
					SelectedTabChanged();
				}
				catch (Exception ex)
				{
					OnException(ex);
				}
			}
		}

		private void SelectedTabChanged()
		{
			if (this.SetHilfeId != null)
			{
				HilfeIdEventArgs args = new HilfeIdEventArgs(GetHilfeId());
				this.SetHilfeId?.Invoke(this, args);
			}
		}

		public Gebäude Gebäude
		{
			get => this._gebäude;
			set
			{
				// Equality uses Equals, so assigning an object equal to the current building skips
				// both the notification and the statistics refresh.
				if (Equals(value, this._gebäude)) return;
				this._gebäude = value;
				OnPropertyChanged("Gebäude");

				try
				{
					RefreshStatistics();
				}
				catch (Exception ex)
				{
					OnException(ex);
				}
			}
		}

		public ObservableCollection<GebäudekontoViewModel> Gebäudekonten
		{
			get => this._gebäudekonten;
			set
			{
				if (Equals(value, this._gebäudekonten)) return;
				this._gebäudekonten = value;
				OnPropertyChanged("Gebäudekonten");
			}
		}

		/// <summary>
		/// The building account selected in the view; RemoveGebäudekonto acts on it.
		/// </summary>
		public GebäudekontoViewModel Gebäudekonto
		{
			get => this._gebäudekonto;
			set
			{
				if (Equals(value, this._gebäudekonto)) return;
				this._gebäudekonto = value;
				OnPropertyChanged("Gebäudekonto");
			}
		}

		public ObservableCollection<GebäudekontoViewModel> Rücklagekonten
		{
			get => this._rücklagekonten;
			set
			{
				if (Equals(value, this._rücklagekonten)) return;
				this._rücklagekonten = value;
				OnPropertyChanged("Rücklagekonten");
			}
		}

		/// <summary>
		/// The reserve account selected in the view; RemoveRücklagekonto acts on it.
		/// </summary>
		public GebäudekontoViewModel Rücklagekonto
		{
			get => this._rücklagekonto;
			set
			{
				if (Equals(value, this._rücklagekonto)) return;
				this._rücklagekonto = value;
				OnPropertyChanged("Rücklagekonto");
			}
		}

		/// <summary>
		/// GebäudeStatistik computes all values in DoWork, which must run before any of its results
		/// are read; each assignment below raises its own notification only if the value differs.
		/// </summary>
		private void RefreshStatistics()
		{
			if (this.Gebäude != null)
			{
				GebäudeStatistik stat = new GebäudeStatistik(this._database, this.Gebäude.Id);
				stat.DoWork();

				this.StatistikWohnungszahl = stat.AnzahlWohnungen;
				this.StatistikAufzugnutzer = stat.AnzahlAufzüge;
				this.StatistikBeheizt = stat.Beheizt;
				this.StatistikWohnfläche = stat.Fläche;
				this.StatistikHkvZähler = stat.AnzahlHkvZähler;
				this.StatistikMiteigAnteil = stat.Miteigentumsanteil;
				this.StatistikUmbauterRaum = stat.UmbauterRaum;
				this.StatistikWasserzähler = stat.AnzahlWasserzähler;
				this.StatistikZimmer = stat.Zimmer;
				this.StatistikMiete = stat.Miete;
				this.StatistikGarage = stat.Garage;
				this.StatistikNebenkosten = stat.Nebenkosten;
				this.StatistikHeizkosten = stat.Heizkosten;
				this.StatistikHausgeld = stat.Hausgeld;
				this.StatistikRücklage = stat.Rücklage;
				this.StatistikVermietet = stat.AnzahlVermietet;
				this.StatistikLeerstand = stat.AnzahlLeer;
				this.StatistikVermietetProzent = stat.ProzentVermietet;
				this.StatistikLeerstandProzent = stat.ProzentLeer;
			}
		}

		/// <summary>
		/// double.Equals treats NaN as equal to NaN, so a repeated NaN raises no notification.
		/// </summary>
		public double StatistikWohnungszahl
		{
			get => this._statistikWohnungszahl;
			set
			{
				if (value.Equals(this._statistikWohnungszahl)) return;
				this._statistikWohnungszahl = value;
				OnPropertyChanged("StatistikWohnungszahl");
			}
		}

		public double StatistikZimmer
		{
			get => this._statistikZimmer;
			set
			{
				if (value.Equals(this._statistikZimmer)) return;
				this._statistikZimmer = value;
				OnPropertyChanged("StatistikZimmer");
			}
		}

		public double StatistikWohnfläche
		{
			get => this._statistikWohnfläche;
			set
			{
				if (value.Equals(this._statistikWohnfläche)) return;
				this._statistikWohnfläche = value;
				OnPropertyChanged("StatistikWohnfläche");
			}
		}

		public double StatistikWasserzähler
		{
			get => this._statistikWasserzähler;
			set
			{
				if (value.Equals(this._statistikWasserzähler)) return;
				this._statistikWasserzähler = value;
				OnPropertyChanged("StatistikWasserzähler");
			}
		}

		public double StatistikBeheizt
		{
			get => this._statistikBeheizt;
			set
			{
				if (value.Equals(this._statistikBeheizt)) return;
				this._statistikBeheizt = value;
				OnPropertyChanged("StatistikBeheizt");
			}
		}

		public double StatistikHkvZähler
		{
			get => this._statistikHkvZähler;
			set
			{
				if (value.Equals(this._statistikHkvZähler)) return;
				this._statistikHkvZähler = value;
				OnPropertyChanged("StatistikHkvZähler");
			}
		}

		public double StatistikUmbauterRaum
		{
			get => this._statistikUmbauterRaum;
			set
			{
				if (value.Equals(this._statistikUmbauterRaum)) return;
				this._statistikUmbauterRaum = value;
				OnPropertyChanged("StatistikUmbauterRaum");
			}
		}

		public double StatistikAufzugnutzer
		{
			get => this._statistikAufzugnutzer;
			set
			{
				if (value.Equals(this._statistikAufzugnutzer)) return;
				this._statistikAufzugnutzer = value;
				OnPropertyChanged("StatistikAufzugnutzer");
			}
		}

		public double StatistikMiteigAnteil
		{
			get => this._statistikMiteigAnteil;
			set
			{
				if (value.Equals(this._statistikMiteigAnteil)) return;
				this._statistikMiteigAnteil = value;
				OnPropertyChanged("StatistikMiteigAnteil");
			}
		}

		public double StatistikMiete
		{
			get => this._statistikMiete;
			set
			{
				if (value.Equals(this._statistikMiete)) return;
				this._statistikMiete = value;
				OnPropertyChanged("StatistikMiete");
			}
		}

		public double StatistikGarage
		{
			get => this._statistikGarage;
			set
			{
				if (value.Equals(this._statistikGarage)) return;
				this._statistikGarage = value;
				OnPropertyChanged("StatistikGarage");
			}
		}

		public double StatistikNebenkosten
		{
			get => this._statistikNebenkosten;
			set
			{
				if (value.Equals(this._statistikNebenkosten)) return;
				this._statistikNebenkosten = value;
				OnPropertyChanged("StatistikNebenkosten");
			}
		}

		public double StatistikHausgeld
		{
			get => this._statistikHausgeld;
			set
			{
				if (value.Equals(this._statistikHausgeld)) return;
				this._statistikHausgeld = value;
				OnPropertyChanged("StatistikHausgeld");
			}
		}

		public double StatistikHeizkosten
		{
			get => this._statistikHeizkosten;
			set
			{
				if (value.Equals(this._statistikHeizkosten)) return;
				this._statistikHeizkosten = value;
				OnPropertyChanged("StatistikHeizkosten");
			}
		}

		public double StatistikRücklage
		{
			get => this._statistikRücklage;
			set
			{
				if (value.Equals(this._statistikRücklage)) return;
				this._statistikRücklage = value;
				OnPropertyChanged("StatistikRücklage");
			}
		}

		/// <summary>
		/// The rented and vacant counts are int and compared with ==, while their percentages are
		/// double.
		/// </summary>
		public int StatistikVermietet
		{
			get => this._statistikVermietet;
			set
			{
				if (value == this._statistikVermietet) return;
				this._statistikVermietet = value;
				OnPropertyChanged("StatistikVermietet");
			}
		}

		public double StatistikVermietetProzent
		{
			get => this._statistikVermietetProzent;
			set
			{
				if (value.Equals(this._statistikVermietetProzent)) return;
				this._statistikVermietetProzent = value;
				OnPropertyChanged("StatistikVermietetProzent");
			}
		}

		public int StatistikLeerstand
		{
			get => this._statistikLeerstand;
			set
			{
				if (value == this._statistikLeerstand) return;
				this._statistikLeerstand = value;
				OnPropertyChanged("StatistikLeerstand");
			}
		}

		public double StatistikLeerstandProzent
		{
			get => this._statistikLeerstandProzent;
			set
			{
				if (value.Equals(this._statistikLeerstandProzent)) return;
				this._statistikLeerstandProzent = value;
				OnPropertyChanged("StatistikLeerstandProzent");
			}
		}

		#endregion

		#region Move

		/// <summary>
		/// Returns null for an empty list or when Previous or Next steps past either end. With
		/// three buildings and the current one at index 2, Next gives 3, which is out of range, so
		/// the result is null.
		/// </summary>
		public Gebäude GetGebäudeToMove(MoveType moveType)
		{
			if (this.Gebäuden == null)
			{
				throw new NullReferenceException("Gebäuden");
			}

			List<Gebäude> gebäude = this.Gebäuden;

			if ((gebäude).Count > 0)
			{
				switch (moveType)
				{
					case MoveType.First:
						return gebäude[0];
					case MoveType.Last:
						return gebäude[gebäude.Count - 1];
					default:
					{
						// Without a current building, Previous and Next both fall back to the
						// first entry.
						if (this.Gebäude == null)
						{
							return gebäude[0];
						}

						// FindIndex gives -1 when the current building is not in the list, so Next
						// then returns index 0 and Previous computes -2 and returns null.
						int id = gebäude.FindIndex(x => x != null && x.Id == this.Gebäude.Id);

						id = moveType == MoveType.Previous ? (id - 1) : (id + 1);

						if (id >= 0 && id < gebäude.Count)
						{
							return gebäude[id];
						}

						return null;
					}
				}
			}
			
			return null;
		}

		private void MoveInit()
		{
			// Only drops the cache so the next read of Gebäuden reloads it; the enabled flags are
			// recomputed only by SetMoveState.
			this._gebäuden = null;
		}

		/// <summary>
		/// With four buildings and the current one at index 0, count is 3, so First and Previous
		/// are disabled and Next and Last are enabled. A building not in the list (index -1)
		/// enables Next and Last, and an empty list gives count -1, which disables all four.
		/// </summary>
		private void SetMoveState()
		{
			if (this.Gebäude != null)
			{
				if (this.Gebäuden == null)
				{
					throw new NullReferenceException("Gebäuden");
				}

				int id = this.Gebäuden.FindIndex(x => x != null && x.Id == this.Gebäude.Id);
				int count = this.Gebäuden.Count - 1;

				this.FirstEnabled = id > 0;
				this.PreviousEnabled = id > 0;

				this.NextEnabled = id < count;
				this.LastEnabled = id < count;
			}
		}

		public bool FirstEnabled
		{
			get => this._firstEnabled;
			set
			{
				if (value == this._firstEnabled) return;
				this._firstEnabled = value;
				OnPropertyChanged("FirstEnabled");
			}
		}

		public bool NextEnabled
		{
			get => this._nextEnabled;
			set
			{
				if (value == this._nextEnabled) return;
				this._nextEnabled = value;
				OnPropertyChanged("NextEnabled");
			}
		}

		public bool PreviousEnabled
		{
			get => this._previousEnabled;
			set
			{
				if (value == this._previousEnabled) return;
				this._previousEnabled = value;
				OnPropertyChanged("PreviousEnabled");
			}
		}

		public bool LastEnabled
		{
			get => this._lastEnabled;
			set
			{
				if (value == this._lastEnabled) return;
				this._lastEnabled = value;
				OnPropertyChanged("LastEnabled");
			}
		}

		/// <summary>
		/// Loads the sorted active buildings lazily on first access and again after MoveInit clears
		/// the field.
		/// </summary>
		private List<Gebäude> Gebäuden => this._gebäuden ?? (this._gebäuden = new GebäudenManager(this._database).SelectSortiertAktive());

		#endregion

		/// <summary>
		/// Collects the Original models with a non-Unchanged EditState from both lists, skipping
		/// null entries; an empty list means nothing to save, and the result is never null.
		/// </summary>
		[NotNull]
		private List<Gebäudekonto> GetGebäudekontenChanges()
		{
			List<Gebäudekonto> list = new List<Gebäudekonto>();

			if (this.Gebäudekonten != null && this.Gebäudekonten.Count > 0)
			{
				list.AddRange(this.Gebäudekonten.ToList().FindAll(x => x != null && x.Original.EditState != EditState.Unchanged).Select(y => y.Original));
			}

			if (this.Rücklagekonten != null && this.Rücklagekonten.Count > 0)
			{
				list.AddRange(this.Rücklagekonten.ToList().FindAll(x => x != null && x.Original.EditState != EditState.Unchanged).Select(y => y.Original));
			}

			return list;
		}

		/// <summary>
		/// Both account types are loaded with the third argument true, and each list is replaced by
		/// a new collection, which raises its change notification.
		/// </summary>
		private void GebäudekontenFüllen()
		{
			if (this.Gebäude == null)
			{
				throw new NullReferenceException("Gebäude");
			}

			GebäudekontenManager gManager = new GebäudekontenManager(this._database);
			List<Gebäudekonto> list = gManager.SelectByGebäude(this.Gebäude.Id, GebäudekontoTyp.Gebäude, true);
			this.Gebäudekonten = new ObservableCollection<GebäudekontoViewModel>(GebäudekontoViewModel.GetList(list));

			list = gManager.SelectByGebäude(this.Gebäude.Id, GebäudekontoTyp.Rücklage, true);
			this.Rücklagekonten = new ObservableCollection<GebäudekontoViewModel>(GebäudekontoViewModel.GetList(list));
		}

		private readonly Database _database;
		private Gebäude _gebäude;
		private ObservableCollection<GebäudekontoViewModel> _gebäudekonten;
		private ObservableCollection<GebäudekontoViewModel> _rücklagekonten;
		/// <summary>
		/// Navigation cache for Gebäuden; null means not yet loaded or invalidated by a building
		/// change.
		/// </summary>
		private List<Gebäude> _gebäuden;
		private bool _lastEnabled;
		private bool _previousEnabled;
		private bool _nextEnabled;
		private bool _firstEnabled;
		private GebäudeTabs _selectedTab;
		private double _statistikLeerstandProzent;
		private int _statistikLeerstand;
		private double _statistikVermietetProzent;
		private int _statistikVermietet;
		private double _statistikRücklage;
		private double _statistikHeizkosten;
		private double _statistikHausgeld;
		private double _statistikNebenkosten;
		private double _statistikGarage;
		private double _statistikMiete;
		private double _statistikMiteigAnteil;
		private double _statistikZimmer;
		private double _statistikWohnungszahl;
		private double _statistikAufzugnutzer;
		private double _statistikBeheizt;
		private double _statistikWohnfläche;
		private double _statistikWasserzähler;
		private double _statistikHkvZähler;
		private double _statistikUmbauterRaum;
		private GebäudekontoViewModel _rücklagekonto;
		private GebäudekontoViewModel _gebäudekonto;
		private bool _ribbonVisible;
	}
}
