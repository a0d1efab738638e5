/*
 * Shows a filtered list of addresses from which the user picks recipients. All addresses are read
 * once into a cache, and the visible Adressen list is rebuilt from that cache whenever the
 * building, building-filter switch, role or quick-search text changes. LoadData depends on its
 * order: FillRollen and LoadGebäuden set Rolle and Gebäude, whose setters call FilterChanged, but
 * that call does nothing while the cache is still null. Only then are the addresses loaded and the
 * first list built. The selection is kept as a plain object array and turned back into Adresse
 * models by GetSelectedAdressen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.Model.Serienbirefe;

namespace Lib.ViewModels.Serienbriefe
{
    public class DlgAdressenAuswahlViewModel : BaseViewModel
    {
        #region Fields

        private readonly Database _database;

        /// <summary>
        /// Unfiltered cache of every address, null until LoadAdressen runs; FilterChanged treats
        /// null as "not loaded yet" and skips rebuilding.
        /// </summary>
        private List<AdresseViewModel> _adressenAll;

        /// <summary>
        /// May hold objects of any type; GetSelectedAdressen keeps only AdresseViewModel entries.
        /// </summary>
        private object[] _adressenSelected;
        private ObservableCollection<AdresseViewModel> _adressen;
        private ObservableCollection<GebäudeViewModel> _gebäuden;
        private GebäudeViewModel _gebäude;
        private bool _gebäudefilterAktiv;
        private string _schnellsuche;
        private ObservableCollection<Rolle> _rollen;
        private Rolle _rolle;

        #endregion Fields

        #region Constructors

        public DlgAdressenAuswahlViewModel()
        {
            _database = Global.Database;
            LoadData();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns an empty list, not null, when there is no selection, and silently skips entries
        /// that are not AdresseViewModel.
        /// </summary>
        public List<Adresse> GetSelectedAdressen()
        {
            var adressen = new List<Adresse>();
            var adressenSelected = AdressenSelected;
            if (adressenSelected != null)
                foreach (var o in adressenSelected)
                {
                    var adresse = o as AdresseViewModel;
                    if (adresse != null)
                        adressen.Add(adresse.Original);
                }
            return adressen;
        }

        public void SelectAll()
        {
            // Selects only the currently filtered Adressen, not every cached address.
            var aa = Adressen.ToArray();
            AdressenSelected = aa;
        }

        public void SelectAufheben()
        {
            // Assigns an empty array rather than null, so the selection reads as "nothing
            // selected" without a null check.
            var a = new List<Adresse>();
            var aa = a.ToArray();
            AdressenSelected = aa;
        }

        #endregion Methods

        #region Properties

        public object[] AdressenSelected
        {
            get => _adressenSelected;
            set
            {
                // For arrays Equals compares references, so every newly built array raises the
                // notification even when it holds the same items.
                if (Equals(value, _adressenSelected)) return;
                _adressenSelected = value;
                OnPropertyChanged(nameof(AdressenSelected));
            }
        }

        public ObservableCollection<AdresseViewModel> Adressen
        {
            get => _adressen;
            set
            {
                if (Equals(value, _adressen)) return;
                _adressen = value;
                OnPropertyChanged(nameof(Adressen));
            }
        }

        public ObservableCollection<GebäudeViewModel> Gebäuden
        {
            get => _gebäuden;
            set
            {
                if (Equals(value, _gebäuden)) return;
                _gebäuden = value;
                OnPropertyChanged(nameof(Gebäuden));
            }
        }

        public GebäudeViewModel Gebäude
        {
            get => _gebäude;
            set
            {
                if (Equals(value, _gebäude)) return;
                _gebäude = value;
                OnPropertyChanged(nameof(Gebäude));
                // The list is rebuilt even while GebäudefilterAktiv is false; in that case the
                // building test in GetAdressenGefiltert is simply skipped.
                FilterChanged();
            }
        }

        public bool GebäudefilterAktiv
        {
            get => _gebäudefilterAktiv;
            set
            {
                if (value == _gebäudefilterAktiv) return;
                _gebäudefilterAktiv = value;
                OnPropertyChanged(nameof(GebäudefilterAktiv));
                FilterChanged();
            }
        }

        public ObservableCollection<Rolle> Rollen
        {
            get => _rollen;
            set
            {
                if (Equals(value, _rollen)) return;
                _rollen = value;
                OnPropertyChanged(nameof(Rollen));
            }
        }

        public Rolle Rolle
        {
            get => _rolle;
            set
            {
                if (Equals(value, _rolle)) return;
                _rolle = value;
                OnPropertyChanged(nameof(Rolle));
                FilterChanged();
            }
        }

        public string Schnellsuche
        {
            get => _schnellsuche;
            set
            {
                if (value == _schnellsuche) return;
                _schnellsuche = value;
                OnPropertyChanged(nameof(Schnellsuche));
                FilterChanged();
            }
        }

        private void FillRollen()
        {
            // The "<Alle>" entry gets no Id, so it keeps the default; a Rolle whose Id is 0
            // switches off the role filter in GetAdressenGefiltert.
            var rollen = new List<Rolle>
            {
                new Rolle {Bezeichnung = "<Alle>"}
            };
            rollen.Add(Rolle.GetMieterRolle());
            rollen.Add(Rolle.GetEigentümerRolle());

            var l = new RollenManager(_database).Select();
            rollen.AddRange(l);
            // The sort order comes from Rolle's own comparison, so where "<Alle>" ends up depends
            // on that.
            rollen.Sort();

            // The current Id is saved before Rollen is replaced, so the same role can be selected
            // again in the new list. On the first call Rolle is null, so rId is 0 and Find returns
            // the first sorted entry with Id 0, or null if there is none.
            var rId = Rolle?.Id ?? 0;
            Rollen = new ObservableCollection<Rolle>(rollen);

            Rolle = rollen.Find(x => x.Id == rId);
        }

        private void LoadData()
        {
            FillRollen();
            LoadGebäuden();
            LoadAdressen();
            FillAdressenGefiltert();
        }

        private void LoadGebäuden()
        {
            var list = GebäudeViewModel.GetList(new GebäudenManager(_database).SelectSortiertAktive());
            Gebäuden = new ObservableCollection<GebäudeViewModel>(list);

            // When no active building exists, Gebäude stays unset.
            if ((Gebäuden.Count > 0) && (Gebäuden[0] != null))
            {
                // Global.GebäudeId takes priority; if it matches no active building,
                // FirstOrDefault yields null and no building is selected.
                var gebId = Global.GebäudeId.HasValue ? Global.GebäudeId.Value : Gebäuden[0].Id;
                Gebäude = Gebäuden.FirstOrDefault(x => x != null && x.Id == gebId);
            }
        }

        /// <summary>
        /// Only refreshes the cache; Adressen keeps its old contents until a filter property
        /// changes.
        /// </summary>
        public void LoadAdressen()
        {
            _adressenAll = AdresseViewModel.GetList(_database);
        }

        private void FilterChanged()
        {
            try
            {
                // Errors while filtering go to OnException and do not propagate to the property
                // setter that triggered them.
                if (_adressenAll != null) FillAdressenGefiltert();
            }
            catch (Exception ex)
            {
                OnException(ex);
            }
        }

        private void FillAdressenGefiltert()
        {
            // A new collection is assigned every time, so the view always gets a change
            // notification; AdressenSelected is not reset here.
            Adressen = new ObservableCollection<AdresseViewModel>(GetAdressenGefiltert());
        }

        private List<AdresseViewModel> GetAdressenGefiltert()
        {
            // Called directly by LoadData, so the cache must be loaded first; FilterChanged guards
            // against this case beforehand.
            if (_adressenAll == null) throw new NullReferenceException(nameof(_adressenAll));
            var adressen = _adressenAll;

            // The three filters run in sequence, each narrowing the previous result. The building
            // filter keeps an address if any of its contracts names the selected building; null
            // addresses and null contracts are skipped.
            if (GebäudefilterAktiv && (Gebäude != null))
            {
                adressen = adressen.FindAll(x =>
                    x != null && x.Original.AdressVerträge.Exists(y => y?.GebäudeId == Gebäude.Id));
            }

            if ((Rolle != null) && (Rolle.Id != 0))
            {
                // Keeps addresses that have at least one contract with the chosen role.
                adressen = adressen.FindAll(x => x.Original.AdressVerträge.Exists(y => y.Rolle.Id == Rolle.Id));
            }

            if (!string.IsNullOrEmpty(Schnellsuche))
            {
                // Pattern matching is delegated to AdressenManager on the underlying models. The
                // matches are then mapped back by Id so that the existing view-model instances are
                // returned.
                var adrInAdressen = adressen.Select(x => x.Original).ToList();
                adrInAdressen = AdressenManager.GetAdressenByPattern(adrInAdressen, Schnellsuche);
                adressen = adressen.Where(x => adrInAdressen.Exists(y => y.Id == x.Original.Id)).ToList();
            }

            return adressen;
        }

        #endregion Methods
    }
}
