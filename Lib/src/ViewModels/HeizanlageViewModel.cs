/*
 * Manages one building's heating setup for editing: which fuel is used, its opening stock, its
 * purchases, dated stock readings and the hot-water distribution type. IniGebäude loads everything
 * from the database for a building and must run before FillObjekt, DataOk or SaveData, all of
 * which throw on missing state. Property setters are linked, so changing opening values, purchases
 * or readings recomputes the closing stock and the consumption figures. Deleted readings are
 * queued until SaveData writes them together with the edited ones. The instance subscribes to
 * static manager events in its constructor, and Dispose must be called to unsubscribe.
 */
using Lib.Annotations;
using Lib.Constants;
using Lib.DB;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Lib.ViewModels.frmUmlagekonto;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace Lib.ViewModels
{
    /// <summary>
    /// Edits one building at a time; the building, fuel account, helper and readings list are all
    /// replaced whenever IniGebäude runs.
    /// </summary>
    public class HeizanlageViewModel : BaseViewModel
    {
        /// <summary>
        /// Created in IniGebäude for the current building; until then SetEinkäufe, SaveData and
        /// DataChanged throw when they need it.
        /// </summary>
        private HeizanlageHelper _helper;
        private readonly Database _database;
        /// <summary>
        /// Stored readings the user deleted; they are no longer in Bestände, so they are kept here
        /// until BeständeSpeichern sends them to the database.
        /// </summary>
        private readonly List<UmlagekontoBestand> _removedBestände;

        private bool _heizkostenabrechnungSelber;
        private bool _zentraleWarmwasseraufbereitung;
        private int _selectedTab;
        private Brennstoff _brennstoff;
        private double _heizwert;
        private string _einheit;
        private bool _bestandIstVisible;
        private double _anfangBestand;
        private double _anfangPreis;
        private bool _anfangsbestandNichtVorhanden;
        private List<BuchungViewModel> _einkäufe;
        private string _einkaufKopfText;
        private double _endbestand;
        private double _endbestandPreis;
        private double _verbrauchMenge;
        private double _verbrauchPreis;
        private double _brauchwassertemperatur;
        private bool _brennstoffIstNotVisible;
        private bool _brennstoffIstVisible;
        private Umlagekonto _brennstoffUmlagekonto;
        private UmlagekontobestandViewModel _bestand;
        private ObservableCollection<UmlagekontobestandViewModel> _bestände;
        private bool _nurAktuelleZwischenbestände;
        private WarmwasserVerteilung _verteilung;
        private Gebäude _gebäude;
        private ObservableCollection<Brennstoff> _brennstoffe;
        private ObservableCollection<Umlageschlüssel> _umlageschlüsseln;


        /// <summary>
        /// NurAktuelleBestände is set last, and its SetBestände call loads nothing yet because no
        /// fuel account exists at this point.
        /// </summary>
        public HeizanlageViewModel()
        {
            _database = Global.Database;
            MwstTypen = SteuertypManager.Select();
            _removedBestände=new List<UmlagekontoBestand>();
            AddEvents();
            NurAktuelleBestände = true;
        }

   
        public void IniGebäude(Gebäude gebäude)
        {
            Gebäude = gebäude ?? throw new ArgumentNullException(nameof(gebäude));

            // A new building has no stored fuel account yet, so it gets an empty one; an existing
            // building loads its fuel account by building id.
            BrennstoffUmlagekonto = Gebäude.EditState == EditState.New
                ? new Umlagekonto()
                : new UmlagekontenManager(_database).SelectBrennstoffkonto(Gebäude.Id);

            // These defaults are copied into the view model's own properties a few lines below, so
            // a new building opens with self accounting, central hot water and the global
            // heat-meter distribution.
            if (Gebäude.EditState == EditState.New)
            {
						    Gebäude.HeizkostenabrechnungSelber = true;
						    Gebäude.WwAufbereitungIstZentral = true;
						    Gebäude.WwVerteilungTyp = WwVerteilungDb.WärmezählerGlobal;
            }

            // Only keys that apply to this building are offered; see IniUmlageschlüsseln.
            IniUmlageschlüsseln(Gebäude.Id);
            var brennstoffe = new BrennstoffeManager(_database).SelectWithEinheiten();
            // List.Sort without a comparer uses Brennstoff's default ordering.
            brennstoffe.Sort();
            Brennstoffe = new ObservableCollection<Brennstoff>(brennstoffe);

            // The helper must exist before SetEinkäufe below, which throws without it.
            _helper = new HeizanlageHelper(_database,Gebäude);

            HeizkostenabrechnungSelber = Gebäude.HeizkostenabrechnungSelber;
            ZentraleWarmwasseraufbereitung = Gebäude.WwAufbereitungIstZentral;
            // This is set after BrennstoffUmlagekonto because BrennstoffChanged writes the fuel id
            // into that account.
            Brennstoff = Brennstoffe.FirstOrDefault(x => x != null && x.Id == BrennstoffUmlagekonto?.BrennstoffId);
            // Brennstoff was set just above and its change handler copied the fuel's own Heizwert;
            // this line overwrites it with the value stored on the building.
            Heizwert = Gebäude.Heizwert;
            Brauchwassertemperatur = Gebäude.Brauchwassertemperatur;
            // Verteilung must be assigned before SetBrennstoffVisibility, which throws when it is
            // null.
            Verteilung=new WarmwasserVerteilung(Gebäude.WwVerteilungTyp);
            // Switching the distribution type recomputes which fuel and stock fields are shown.
            Verteilung.VerteilungTypChanged += Verteilung_VerteilungTypChanged;

						// Sets AnfangBestand, AnfangPreis and Einkäufe, each of which reruns the
						// closing-value and consumption calculation.
						SetEinkäufe();
            SetBrennstoffVisibility();
            // Setting BrennstoffUmlagekonto above only loads readings once the fuel is visible, so
            // the readings are filled here explicitly.
            FillBestände();
        }

      

        /// <summary>
        /// Called only from the constructor; RemoveEvents undoes exactly these subscriptions.
        /// </summary>
        private void AddEvents()
        {
            Logger.Log("HeizanlageViewModel.AddEvents()");

            // These are static events, so this instance stays subscribed until Dispose calls
            // RemoveEvents. Without that call the handlers keep it alive and keep reacting to
            // database changes.
            BaseManager<UmlagekontoBestand>.Inserted += UmlagekontobeständeManager_;
            BaseManager<UmlagekontoBestand>.Updated += UmlagekontobeständeManager_;
            BaseManager<UmlagekontoBestand>.Deleted += UmlagekontobeständeManager_;
            BaseManager<Brennstoff>.Inserted += BrennstoffManager_Inserted;
            BaseManager<Brennstoff>.Deleted += BrennstoffManager_Deleted;
            BaseManager<Brennstoff>.Updated += BrennstoffManager_Updated;

            UmlagekontobestandViewModel.BestandChanged += UmlagekontobestandViewModel_BestandChanged;
        }

        /// <summary>
        /// BestandChanged is static, so an edit in any reading view model, whichever list it
        /// belongs to, recomputes this instance's closing stock.
        /// </summary>
        private void UmlagekontobestandViewModel_BestandChanged(object sender, EventArgs e)
        {
            SetEndbestand();
        }

        private void RemoveEvents()
        {
            Logger.Log("HeizanlageViewModel.RemoveEvents()");

            BaseManager<UmlagekontoBestand>.Inserted -= UmlagekontobeständeManager_;
            BaseManager<UmlagekontoBestand>.Updated -= UmlagekontobeständeManager_;
            BaseManager<UmlagekontoBestand>.Deleted -= UmlagekontobeständeManager_;
            BaseManager<Brennstoff>.Inserted -= BrennstoffManager_Inserted;
            BaseManager<Brennstoff>.Deleted -= BrennstoffManager_Deleted;
            BaseManager<Brennstoff>.Updated -= BrennstoffManager_Updated;

            UmlagekontobestandViewModel.BestandChanged -= UmlagekontobestandViewModel_BestandChanged;
        }

        /// <summary>
        /// Copies the changed fields into the instance already in Brennstoffe instead of replacing
        /// it, so the list and the current selection keep the same object. The consumption unit is
        /// reloaded by id because the incoming fuel's own unit reference is not used.
        /// </summary>
        private void BrennstoffManager_Updated(object sender, EventArgs e)
        {
            if (sender is Brennstoff brennstoff)
            {
                var item = Brennstoffe.FirstOrDefault(x => x.Id == brennstoff.Id);

                if (item != null)
                {
                    item.Bezeichnung = brennstoff.Bezeichnung;
                    item.Heizwert = brennstoff.Heizwert;
                    item.VerbrauchseinheitId=brennstoff.VerbrauchseinheitId;
                    var einheit = new VerbrauchseinheitenManager(_database).Select(brennstoff.VerbrauchseinheitId);
                    item.Verbrauchseinheit = einheit;
                    item.IstVorratsbrennstoff = brennstoff.IstVorratsbrennstoff;
                    if (item.Id == Brennstoff?.Id)
                    {
                        // Setting null first forces the setter past its equality check when the
                        // same instance is reassigned, so BrennstoffChanged runs again and
                        // Heizwert, Einheit and the visibility follow the updated fuel.
                        Brennstoff = null;
                        Brennstoff = item;
                    }
                }
            }
        }

        /// <summary>
        /// Only the entry with the same id is removed; a fuel that is not in the list is ignored.
        /// </summary>
        private void BrennstoffManager_Deleted(object sender, EventArgs e)
        {
            if (sender is Brennstoff brennstoff)
            {
                var item = Brennstoffe.FirstOrDefault(x => x.Id == brennstoff.Id);
                if (item != null)
                {
                    Brennstoffe.Remove(item);
                }
            }
        }

        /// <summary>
        /// The unit is attached before adding because BrennstoffChanged reads
        /// Verbrauchseinheit.Bezeichnung once this fuel is selected.
        /// </summary>
        private void BrennstoffManager_Inserted(object sender, EventArgs e)
        {
            if (sender is Brennstoff brennstoff)
            {
                var einheit = new VerbrauchseinheitenManager(_database).Select(brennstoff.VerbrauchseinheitId);
                brennstoff.Verbrauchseinheit = einheit;
                Brennstoffe.Add(brennstoff);
            }
        }

        /// <summary>
        /// Any insert, update or delete of a stock reading, from any source, reloads the list
        /// through SetBestände. When a reload happens, the list is rebuilt from the database.
        /// </summary>
        private void UmlagekontobeständeManager_(object sender, EventArgs e)
        {
            Logger.Log("HeizanlageViewModel.UmlagekontobeständeManager_()");
            Logger.IndentLevel++;

            SetBestände();

            Logger.IndentLevel--;
            Logger.Log("HeizanlageViewModel.UmlagekontobeständeManager_()-finish");
        }


        #region Methoden

        /// <summary>
        /// Writes the edited values back into the building and the fuel account; DataOk calls it
        /// first so its checks see the current input.
        /// </summary>
        public void FillObjekt()
        {
            Logger.Log("HeizanlageViewModel.FillObjekt()");
            if (Gebäude == null) {throw new NullReferenceException(nameof(Gebäude));}
            if (Verteilung == null) {throw new NullReferenceException(nameof(Verteilung));}
            if (BrennstoffUmlagekonto == null) {throw new NullReferenceException(nameof(BrennstoffUmlagekonto));}

						Gebäude.HeizkostenabrechnungSelber = HeizkostenabrechnungSelber;
						Gebäude.WwAufbereitungIstZentral = ZentraleWarmwasseraufbereitung;
						Gebäude.Heizwert = Heizwert;
						Gebäude.Brauchwassertemperatur = Brauchwassertemperatur;
						// Without central hot-water preparation no distribution type is kept, and
						// Kein is stored instead.
						Gebäude.WwVerteilungTyp = ZentraleWarmwasseraufbereitung ? Verteilung.GetWwVerteilungDb() : WwVerteilungDb.Kein;
						BrennstoffUmlagekonto.BrennstoffId = Brennstoff?.Id;
        }

        /// <summary>
        /// Failures are reported as ApplicationException with a message for the user, and the tab
        /// may be switched first. On the paths shown it returns true or throws, never false.
        /// </summary>
        public bool DataOk()
        {
            FillObjekt();
						if (Gebäude == null) {throw new NullReferenceException(nameof(Gebäude));}
						if (BrennstoffUmlagekonto == null) {throw new NullReferenceException(nameof(BrennstoffUmlagekonto));}

            // Fuel, distribution and stock readings are checked only when the building does its
            // own heating accounting with central hot water. Otherwise the data is accepted as is.
            if (Gebäude.HeizkostenabrechnungSelber && Gebäude.WwAufbereitungIstZentral)
						{
							if (!BrennstoffUmlagekonto.BrennstoffId.HasValue)
							{
								// Switch to the tab holding the missing entry before reporting it.
								SelectedTab = 1;
								throw new ApplicationException("Bitte wählen Sie ein Brennstoff aus");
							}

							if (Gebäude.WwVerteilungTyp == WwVerteilungDb.Kein)
							{
								SelectedTab = 2;
								throw new ApplicationException("Bitte wählen Sie eine Abrechnungsart aus");
							}

							// The emission factor is not edited here, so this checks the value
							// already on the building.
							if (Gebäude.Emissionsfaktor < 0)
							{
								throw new ApplicationException("Bei CO2-Emissionsfaktor ist ein negativer Wert hinterlegt, bitte nur positive Werte eingeben!");
							}
					    // Readings are validated only in this configuration.
					    return BeständeOk(); 
					  }
					  return true;
        }

        /// <summary>
        /// The id is passed in because a building saved for the first time gets its id from that
        /// save. Steps run in this order: opening-stock booking, replacing a new fuel account,
        /// updating the account, then saving readings.
        /// </summary>
        public void SaveData(int gebäudeId)
        {
            Logger.Log("HeizanlageViewModel.SaveData()");
            Logger.IndentLevel++;

            if (_helper == null) {throw new NullReferenceException(nameof(_helper));}

            // Opening stock is only booked for a storable fuel while the fuel section is shown;
            // otherwise the entered values are ignored.
            if (BestandIstVisible)
            {
                if (gebäudeId == 0)
                {
                    throw new ApplicationException("HeizanlageViewModel.SaveData: GebäudeId darf nicht 0 sein!");
                }

                // Opening stock and opening price must be both zero or both non-zero. For example,
                // 500 with price 0 is rejected, and so is 0 with price 1200.
                if ((AnfangBestand.Equals(0) && !AnfangPreis.Equals(0)) || (AnfangPreis.Equals(0) && !AnfangBestand.Equals(0)))
                {
                    throw new ApplicationException(
                        "Anfangsbestand und Anfangspreis müssen beide 0 oder > 0 sein!");
                }

                // The opening-stock booking is created only once. After it exists, later changes
                // to these fields are not booked here.
                if (!_helper.AnfangsbestandbuchungExistiert())
                {
                    // After the pairing check above, both values are non-zero here whenever
                    // AnfangBestand is non-zero.
                    if (!AnfangBestand.Equals(0))
                    {
                        if (!AnfangPreis.Equals(0))
                        {
                            _helper.CreateAnfangsbestandBuchung(gebäudeId, AnfangBestand ,AnfangPreis);
                        }
                    }
                }
            }

            if(BrennstoffUmlagekonto==null) {throw new NullReferenceException(nameof(BrennstoffUmlagekonto));}

						// A new fuel account is replaced by the one stored for the saved building,
						// keeping the fuel the user chose.
						if (BrennstoffUmlagekonto!=null && BrennstoffUmlagekonto.EditState == EditState.New)
						{
							// The account is loaded with the id of the building that has just been
							// saved.
							var brennstoffKonto = new UmlagekontenManager(_helper.Database).SelectBrennstoffkonto(gebäudeId);
							brennstoffKonto.BrennstoffId = BrennstoffUmlagekonto.BrennstoffId;
							// The current list is kept because assigning BrennstoffUmlagekonto
							// runs SetBestände, which can replace Bestände with the stored
							// readings and drop the ones not yet saved.
							var bestände = Bestände;
							BrennstoffUmlagekonto = brennstoffKonto;
							if (bestände != null)
							{
								foreach (var vm in bestände.Where(x => x?.Original != null && x.Original.EditState == EditState.New))
								{
									// Readings added while the account was new carry the new
									// account's id from AddBestand, so they are pointed at the
									// stored account before being saved.
									vm.Original.UmlagekontoId = brennstoffKonto.Id;
								}
								// Putting the kept list back also recomputes the closing stock
								// from it.
								Bestände = bestände;
							}
						}

            // The account is written only when it was edited.
            if (BrennstoffUmlagekonto.EditState!=EditState.Unchanged)
            {
                // Update receives the account whatever its edit state other than Unchanged, so the
                // manager decides between insert and update.
                new UmlagekontenManager(_helper.Database).Update(BrennstoffUmlagekonto);
            }

            // Readings are saved last, once their account exists in the database.
            BeständeSpeichern();

            Logger.IndentLevel--;
            Logger.Log("HeizanlageViewModel.SaveData()-finisch");
        }


        /// <summary>
        /// Reports unsaved changes: an edited account, opening stock entered before any booking
        /// exists, or changed or removed stock readings.
        /// </summary>
        public bool DataChanged()
        {
            if (BrennstoffUmlagekonto.EditState != EditState.Unchanged)
            {
                return true;
            }

            // A typed opening stock counts as a change only while no opening-stock booking exists,
            // because SaveData books it only in that case.
            if (BestandIstVisible)
            {
                if (_helper == null) {throw new NullReferenceException(nameof(_helper));}

                if (!_helper.AnfangsbestandbuchungExistiert())
                {
                    if (!AnfangBestand.Equals(0) || !AnfangPreis.Equals(0))
                    {
                        return true;
                    }
                }
            }

            if (BrennstoffUmlagekonto == null)
            {
                throw new NullReferenceException(nameof(BrennstoffUmlagekonto));
            }

            if (BrennstoffUmlagekonto.EditState != EditState.Unchanged)
            {
                return true;
            }

            // Counts queued deletions as well as edited or new readings in the list.
            return BeständeChanged();
        }

        /// <summary>
        /// False when no fuel is selected.
        /// </summary>
        public bool IstFernwärme()
        {
            return Brennstoff?.Id == BrennstoffeIds.Ferwärme;
        }

        /// <summary>
        /// Must be called when the view closes; the static subscriptions otherwise keep this
        /// instance alive and reacting.
        /// </summary>
        public void Dispose()
        {
            RemoveEvents();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Only IniGebäude assigns the building.
        /// </summary>
        public Gebäude Gebäude
        {
					get => _gebäude;
	        private set
	        {
						if (Equals(value, _gebäude)) return;
						_gebäude = value;
						OnPropertyChanged(nameof(Gebäude));
					}
				}
        /// <summary>
        /// Loaded once in the constructor.
        /// </summary>
        public List<ComboStringvalue> MwstTypen { get; }

				public ObservableCollection<Umlageschlüssel> Umlageschlüsseln
        {
	        get => _umlageschlüsseln;
	        set
	        {
						if (Equals(value, _umlageschlüsseln)) return;
						_umlageschlüsseln = value;
						OnPropertyChanged(nameof(Umlageschlüsseln));
					}
        }
        /// <summary>
        /// Replacing the account reloads its readings through SetBestände.
        /// </summary>
        public Umlagekonto BrennstoffUmlagekonto
        {
            get => _brennstoffUmlagekonto;
	        set
	        {
						if (Equals(value, _brennstoffUmlagekonto)) return;
						_brennstoffUmlagekonto = value;
						OnPropertyChanged(nameof(BrennstoffUmlagekonto));
						BrennstoffUmlagekontoChanged();
					}
        }

        public WarmwasserVerteilung Verteilung
        {
	        get => _verteilung;
	        set
	        {
						if (Equals(value, _verteilung)) return;
						_verteilung = value;
						OnPropertyChanged(nameof(Verteilung));
					}
        }

				public string EinkaufKopfText
				{
					get => _einkaufKopfText;
					set
					{
						if (value == _einkaufKopfText) return;
						_einkaufKopfText = value;
						OnPropertyChanged(nameof(EinkaufKopfText));
					}
				}

				/// <summary>
				/// Only assigning a new list recomputes the totals; changing items inside the list
				/// does not.
				/// </summary>
				public List<BuchungViewModel> Einkäufe
				{
					get => _einkäufe;
					set
					{
						if (Equals(value, _einkäufe)) return;
						_einkäufe = value;
						OnPropertyChanged(nameof(Einkäufe));
						SetEndbestandPreisUndVerbrauch();
					}
				}

				public bool AnfangsbestandNichtVorhanden
				{
					get => _anfangsbestandNichtVorhanden;
					set
					{
						if (value == _anfangsbestandNichtVorhanden) return;
						_anfangsbestandNichtVorhanden = value;
						OnPropertyChanged(nameof(AnfangsbestandNichtVorhanden));
					}
				}

		/// <summary>
		/// Fernwärme, Öl, Erdgas, Photovoltaik usw
		/// </summary>
        public ObservableCollection<Brennstoff> Brennstoffe
		{
			get => _brennstoffe;
	        set
	        {
						if (Equals(value, _brennstoffe)) return;
						_brennstoffe = value;
						OnPropertyChanged(nameof(Brennstoffe));
					}
		}

	/// <summary>
	/// Assigning null raises the change notification, but BrennstoffChanged ignores null, so
	/// Heizwert, Einheit and the visibility keep their previous values.
	/// </summary>
	public Brennstoff Brennstoff
        {
            get => _brennstoff;
	        set
	        {
						if (Equals(value, _brennstoff)) return;
						_brennstoff = value;
						OnPropertyChanged(nameof(Brennstoff));
						BrennstoffChanged();
					}
        }	
				
				/// <summary>
				/// Set only by SetBestandVisibility; SaveData and DataChanged use it to decide
				/// whether opening stock matters.
				/// </summary>
				public bool BestandIstVisible
				{
					get => _bestandIstVisible;
					set
					{
						if (value == _bestandIstVisible) return;
						_bestandIstVisible = value;
						OnPropertyChanged(nameof(BestandIstVisible));
					}
				}

	/// <summary>
	/// The stock section depends on this flag, so every change re-evaluates it.
	/// </summary>
	public bool BrennstoffIstVisible
        {
            get => _brennstoffIstVisible;
	        set
	        {
						if (value == _brennstoffIstVisible) return;
						_brennstoffIstVisible = value;
						OnPropertyChanged(nameof(BrennstoffIstVisible));
						SetBestandVisibility();
					}
        }
				public bool BrennstoffIstNotVisible
        {
            get => _brennstoffIstNotVisible;
	        set
	        {
						if (value == _brennstoffIstNotVisible) return;
						_brennstoffIstNotVisible = value;
						OnPropertyChanged(nameof(BrennstoffIstNotVisible));
					}
        }

				/// <summary>
				/// Logs the old and new value before changing it.
				/// </summary>
				public double AnfangBestand
				{
					get => _anfangBestand;
					set
					{
						if (value.Equals(_anfangBestand)) return;
						Logger.Log($"HeizanlageViewModel.Anfangsbestand({_anfangBestand}<--{value})");
						_anfangBestand = value;
						OnPropertyChanged(nameof(AnfangBestand));
						SetEndbestandPreisUndVerbrauch();
					}
				}

				/// <summary>
				/// Set from the readings by SetEndbestand; a change feeds straight into the
				/// consumption calculation.
				/// </summary>
				public double Endbestand
				{
					get => _endbestand;
					set
					{
						if (value.Equals(_endbestand)) return;
						_endbestand = value;
						OnPropertyChanged(nameof(Endbestand));
						SetEndbestandPreisUndVerbrauch();
					}
				}

				public double AnfangPreis
				{
					get => _anfangPreis;
					set
					{
						if (value.Equals(_anfangPreis)) return;
						_anfangPreis = value;
						OnPropertyChanged(nameof(AnfangPreis));
						SetEndbestandPreisUndVerbrauch();
					}
				}

				/// <summary>
				/// Its setter reruns the calculation. EndbestandPreis is not one of the
				/// calculation's inputs, so the rerun assigns the same value and the equality check
				/// ends it.
				/// </summary>
				public double EndbestandPreis
				{
					get => _endbestandPreis;
					set
					{
						if (value.Equals(_endbestandPreis)) return;
						_endbestandPreis = value;
						OnPropertyChanged(nameof(EndbestandPreis));
						SetEndbestandPreisUndVerbrauch();
					}
				}

				/// <summary>
				/// Output of SetEndbestandPreisUndVerbrauch; unlike the inputs, changing it
				/// triggers nothing.
				/// </summary>
				public double VerbrauchMenge
				{
					get => _verbrauchMenge;
					set
					{
						if (value.Equals(_verbrauchMenge)) return;
						_verbrauchMenge = value;
						OnPropertyChanged(nameof(VerbrauchMenge));
					}
				}
				public double VerbrauchPreis
				{
					get => _verbrauchPreis;
					set
					{
						if (value.Equals(_verbrauchPreis)) return;
						_verbrauchPreis = value;
						OnPropertyChanged(nameof(VerbrauchPreis));
					}
				}
				public string Einheit
				{
					get => _einheit;
					set
					{
						if (value == _einheit) return;
						_einheit = value;
						OnPropertyChanged(nameof(Einheit));
					}
				}
        
        public bool HeizkostenabrechnungSelber
        {
            get => _heizkostenabrechnungSelber;
	        set
	        {
						if (value == _heizkostenabrechnungSelber) return;
						_heizkostenabrechnungSelber = value;
						OnPropertyChanged(nameof(HeizkostenabrechnungSelber));
					}
        }
        public bool ZentraleWarmwasseraufbereitung
        {
	        get => _zentraleWarmwasseraufbereitung;
	        set
	        {
						if (value == _zentraleWarmwasseraufbereitung) return;
						_zentraleWarmwasseraufbereitung = value;
						OnPropertyChanged(nameof(ZentraleWarmwasseraufbereitung));
					}
        }
				public double Heizwert
				{
					get => _heizwert;
					set
					{
						if (value.Equals(_heizwert)) return;
						_heizwert = value;
						OnPropertyChanged(nameof(Heizwert));
					}
				}

				public double Brauchwassertemperatur
				{
					get => _brauchwassertemperatur;
					set
					{
						if (value.Equals(_brauchwassertemperatur)) return;
						_brauchwassertemperatur = value;
						OnPropertyChanged(nameof(Brauchwassertemperatur));
					}
				}
				
				/// <summary>
				/// DataOk sets this to 1 for a missing fuel and 2 for a missing distribution type.
				/// </summary>
				public int SelectedTab
				{
					get => _selectedTab;
					set
					{
						if (value == _selectedTab) return;
						_selectedTab = value;
						OnPropertyChanged(nameof(SelectedTab));
					}
				}

				/// <summary>
				/// Assigning a new collection recomputes the closing stock. Adding or removing
				/// items does not, so BestandLöschen calls SetEndbestand itself.
				/// </summary>
				public ObservableCollection<UmlagekontobestandViewModel> Bestände 
				{ 
					get => _bestände; 
					set
					{
						if (Equals(value, _bestände)) return;
						_bestände = value;
						OnPropertyChanged(nameof(Bestände));
						SetEndbestand();
					}
				}

				public UmlagekontobestandViewModel Bestand 
				{ 
					get => _bestand; 
					set
					{
						if (Equals(value, _bestand)) return;
						_bestand = value;
						OnPropertyChanged(nameof(Bestand));
					}
				}
				/// <summary>
				/// Toggling reloads the readings, filtered to the heating period when true.
				/// </summary>
				public bool NurAktuelleBestände
				{
					get => _nurAktuelleZwischenbestände;
					set
					{
						if (value == _nurAktuelleZwischenbestände) return;
						_nurAktuelleZwischenbestände = value;
						OnPropertyChanged(nameof(NurAktuelleBestände));
						SetBestände();
					}
				}
        #endregion
    
        #region EventHandler

        private void Verteilung_VerteilungTypChanged(object sender, EventArgs e)
        {
            SetBrennstoffVisibility();
        }

        #endregion

        #region private

        /// <summary>
        /// Raised on start and whenever the distribution type changes.
        /// </summary>
        private void SetBrennstoffVisibility()
        {
            Logger.Log("HeizanlageViewModel.SetBrennstoffVisibility()");
            if (Verteilung == null) {throw new NullReferenceException(nameof(Verteilung));}

            // Commercial heat supply has no fuel of its own, so the fuel fields are hidden and
            // their counterpart shown.
            bool ersichtlich= Verteilung.IstGewerblicheWärmeleitung;
            
            BrennstoffIstVisible=!ersichtlich;
            BrennstoffIstNotVisible=ersichtlich;
        }

				/// <summary>
				/// Fills the opening stock and the purchases from the helper. Einkäufe is assigned
				/// after the opening values, so the last of the three recalculations sees all of
				/// them.
				/// </summary>
				private void SetEinkäufe()
        {
            Logger.Log("HeizanlageViewModel.SetEinkäufe()");
            Logger.IndentLevel++;

						if (_helper == null) {throw new NullReferenceException(nameof(_helper));}

            var brennstoffBestand= _helper.GetBrennstoffAnfangsBestand();
            AnfangBestand = brennstoffBestand.Menge;
            AnfangPreis = brennstoffBestand.Betrag;

            Einkäufe = _helper.GetEinkäufe();
            SetEinkaufKopfText();
            // This check comes after the values are loaded, so the opening stock and purchases are
            // already set even when it throws.
            if (BrennstoffUmlagekonto == null) {throw new NullReferenceException(nameof(BrennstoffUmlagekonto));}

            // Marks that no opening stock was found; a quantity of 0 counts as none.
            AnfangsbestandNichtVorhanden = AnfangBestand.Equals(0);

            Logger.IndentLevel--;
            Logger.Log("HeizanlageViewModel.SetEinkäufe()-finisch");
        }

        /// <summary>
        /// Needs a fuel with a consumption unit and an existing fuel account. The header text is
        /// rebuilt because it shows the unit.
        /// </summary>
        private void BrennstoffChanged()
        {
			      if (Brennstoff != null)
			      {
				      Heizwert = Brennstoff.Heizwert;
				      Einheit = Brennstoff.Verbrauchseinheit.Bezeichnung;
				      SetBestandVisibility();
				      SetEinkaufKopfText();
				      BrennstoffUmlagekonto.BrennstoffId = Brennstoff.Id;
			      }
        }

	    private void SetBestandVisibility()
        {
	        // Stock entry applies only to a storable fuel, and only while the fuel section is
	        // visible.
	        BestandIstVisible = Brennstoff != null && Brennstoff.IstVorratsbrennstoff && BrennstoffIstVisible;
        }

        
        /// <summary>
        /// The only reaction to a new fuel account.
        /// </summary>
        private void BrennstoffUmlagekontoChanged()
        {
            SetBestände();
        }

				private void SetEinkaufKopfText()
        {
            Logger.Log("HeizanlageViewModel.SetEinkaufKopfText()");
            Logger.IndentLevel++;

            EinkaufKopfText = GetEinkaufkopfText();

            Logger.IndentLevel--;
				}

				/// <summary>
				/// Example: two purchases of 1000 and 500 with amounts 800 and 450 and unit l give
				/// "1500 l" followed by 1250 in the culture's currency format. It returns null when
				/// no purchases are loaded.
				/// </summary>
				private string GetEinkaufkopfText()
        {
            Logger.Log("HeizanlageViewModel.GetEinkaufkopfText()");

						if (Einkäufe != null)
						{
							// Null entries are skipped. The sum is formatted as currency in the
							// current culture.
							double gesamt = Einkäufe.Where(x => x != null).Sum(x => x.Betrag);
							var menge = Einkäufe.Where(x => x != null).Sum(x => x.Menge);
							string gesamtString = gesamt.ToString("C");
							return $"{menge} {Einheit}  {gesamtString}  (Umlagekonto 4500)";
						}

            return null;
        }

		/// <summary>
		/// Called from the setters of AnfangBestand, AnfangPreis, Einkäufe, Endbestand and
		/// EndbestandPreis. The outputs are read from a BrennstoffBerechnung built from those
		/// inputs and the period start.
		/// </summary>
		private void SetEndbestandPreisUndVerbrauch()
        {
            Logger.Log("HeizanlageViewModel.SetEndbestandPreisUndVerbrauch()");

            // Without a building or heating period the calculation starts at DateTime.MinValue.
            DateTime heizkostenabrechnungVon= Gebäude?.AbrechnungsperiodeHeizkosten?.Von ?? DateTime.MinValue;

            var brennstoffBerechnung = new BrennstoffBerechnung(AnfangPreis, AnfangBestand,
	            Einkäufe, Endbestand, heizkostenabrechnungVon);
            
            // Remaining value, consumed quantity and consumed cost are recomputed whenever opening
            // values, purchases or closing stock change.
            EndbestandPreis=brennstoffBerechnung.RestBetrag;
            VerbrauchMenge = brennstoffBerechnung.Verbrauchmenge;
            VerbrauchPreis = brennstoffBerechnung.VerbrauchBetrag;
        }

        /// <summary>
        /// Needs a fuel account. With the filter on, it also needs the building's heating period.
        /// The new collection drops any unsaved readings that were in the old one.
        /// </summary>
        private void FillBestände()
        {
            var list = new UmlagekontobeständeManager(_database).SelectByUmlagekonto(BrennstoffUmlagekonto.Id);
            if (NurAktuelleBestände && list.Count > 0)
            {						
						    if (Gebäude == null) {throw new NullReferenceException(nameof(Gebäude));}
						
						    // Keeps only readings inside the heating period, with both ends
						    // included.
						    list = list.FindAll(x => x !=null && x.Datum>=Gebäude.AbrechnungsperiodeHeizkosten.Von 
	                                                         && x.Datum<=Gebäude.AbrechnungsperiodeHeizkosten.Bis );
            }

            // Readings are sorted by date.
            list = list.OrderBy(x=>x?.Datum).ToList();
            Bestände = new ObservableCollection<UmlagekontobestandViewModel>(UmlagekontobestandViewModel.GetList(list));
        }

        /// <summary>
        /// Asks the user first, and nothing changes if the answer is negative.
        /// </summary>
        public void BestandLöschen()
        {
			if (Bestand == null)
			{
				throw new ApplicationException("Wählen Sie bitte eine Zeile zum Löschen!");
			}

            if(AntwortIstPositiv($"Soll der Bestand von {Bestand.Datum:d} wirklich gelöscht werden?"))
            {
                // Readings never saved are just dropped from the list. Stored ones are marked
                // deleted and queued, so the next save removes them from the database.
                var entity = Bestand.Original;
                if (entity.EditState != EditState.New)
                {
                    entity.EditState = EditState.Deleted;
                    _removedBestände.Add(entity);
                }
                
                // Bestand still refers to the removed row until the view changes the selection.
                Bestände?.Remove(Bestand);
                SetEndbestand();
            }

        }

        /// <summary>
        /// Bestände must already be loaded. The closing stock is not recomputed here, since adding
        /// an item does not run the Bestände setter.
        /// </summary>
        [NotNull]
        public UmlagekontobestandViewModel AddBestand()
        {
            if (BrennstoffUmlagekonto == null) {throw new NullReferenceException(nameof(BrennstoffUmlagekonto));}
            
            // A new reading belongs to the current fuel account and defaults to today.
            var vm= new UmlagekontobestandViewModel(new UmlagekontoBestand()
            {
                UmlagekontoId = BrennstoffUmlagekonto.Id,
                Datum = DateTime.Today
            });
            
            Bestände.Add(vm);
            
            return vm;
        }

        private bool BeständeChanged()
        {
            return GetChangedBestände().Count > 0;
        }

        /// <summary>
        /// Checks only the readings still in the list, not queued deletions. Example: dates 01.06,
        /// 31.12 and 31.12 give 2 distinct dates for 3 readings, so it throws.
        /// </summary>
        private bool BeständeOk()
        {
            var list = Bestände.ToList();
            // Any negative stock quantity is rejected.
            if (list.Exists(x => x.Bestand < 0)) { throw new ApplicationException("Bestände dürfen keine negative Mengen haben!");}
            // More readings than distinct dates means two readings share a date.
            if (list.Select(x=>x.Datum).Distinct().Count()<list.Count) { throw new ApplicationException("An einem Datum darf nur ein Bestand existieren!" ); }

            return true;
        }

        /// <summary>
        /// Nothing is written when no reading changed. Validation throws instead of returning
        /// false, so on failure the queued deletions stay queued.
        /// </summary>
        private void BeständeSpeichern()
        {
            var list = GetChangedBestände();
            if (list.Count > 0)
            {
                if (BeständeOk())
                {
                    new UmlagekontobeständeManager(_database).Update(list);
                    // Queued deletions are cleared only after the update, then the list is
                    // reloaded so the edit states match the database.
                    _removedBestände.Clear();
                    FillBestände();
                }
            }
        }

        /// <summary>
        /// Throws when the readings were never loaded.
        /// </summary>
        private List<UmlagekontoBestand> GetChangedBestände()
        {
            if (Bestände == null) {throw new NullReferenceException(nameof(Bestände));}

            var list= new List<UmlagekontoBestand>();
						// Deleted readings come first, followed by every shown reading whose state
						// is not Unchanged.
						list.AddRange(_removedBestände);

						var changeList = Bestände.Select(x => x.Original).ToList();
			      list.AddRange(changeList.FindAll(x=>x.EditState!=EditState.Unchanged));
            return list;
        }

        /// <summary>
        /// Reached from the constructor, the account setter, the reading manager events and the
        /// filter toggle. Readings load only while the fuel section is shown.
        /// </summary>
        private void SetBestände()
        {
            Logger.Log("HeizanlageViewModel.SetBestände()");
            Logger.IndentLevel++;

            // A new fuel account has no stored readings, so none are loaded for it.
            if (BrennstoffUmlagekonto != null && BrennstoffIstVisible 
                                              && BrennstoffUmlagekonto.EditState != EditState.New)
            {
                FillBestände();
            }

            Logger.IndentLevel--;
            Logger.Log("HeizanlageViewModel.SetBestände()-Finish");
        }

        private void SetEndbestand()
        {
            Endbestand = GetEndbestand();
        }

        /// <summary>
        /// The date is compared exactly, so a reading only counts if its time part also matches the
        /// end of the period.
        /// </summary>
        private double GetEndbestand()
        {
            double result = 0;
            if (Bestände!= null)
            {
                // Closing stock is the reading dated exactly on the last day of the heating
                // period, or 0 when there is none. With readings on 01.06 = 3000 and 31.12 = 1800
                // and a period ending 31.12, it is 1800.
                result = Bestände.FirstOrDefault(x => x.Datum == Gebäude.AbrechnungsperiodeHeizkosten.Bis)?.Bestand ??
                         0;
            }

            return result;
        }

        /// <summary>
        /// Keeps standard keys, keys with no building, and keys of this building. For example, a
        /// key assigned to building 7 is offered only when gebäudeId is 7.
        /// </summary>
        private void IniUmlageschlüsseln(int gebäudeId)
        {
						var list = new UmlageschlüsselManager(Global.Database).Select()
							.FindAll(x => x != null && (x.IstStandard || !x.GebäudeId.HasValue || x.GebäudeId == gebäudeId));
						list.Sort();
						Umlageschlüsseln = new ObservableCollection<Umlageschlüssel>(list);
				}

      
        #endregion
    }
}
