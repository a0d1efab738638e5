/*
 * Builds the explorer tree and its search results from a snapshot of buildings, flats, tenants,
 * owners and addresses. IniData loads that snapshot through a newly created database connection
 * and links tenants and owners to addresses and flats. After that, the remaining methods read only
 * the cached lists. The Get methods throw NullReferenceException when a list they need is null,
 * and GetItems prevents this by loading the data first. Without search text GetItems returns two
 * roots: buildings with their flats and occupants, and contacts with their owners and tenants.
 * With text it returns flat lists of matches. Each item keeps its model in Original.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Extensions;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.ctrlExplorer
{
    public class ExplorerHelper
    {
        /// <summary>
        /// Snapshot lists filled by IniData. They stay null until its first call and are kept after
        /// the connection closes.
        /// </summary>
        private List<Gebäude> _gebäuden;
        private List<Wohnung> _wohnungen;
        private List<Mieter> _mieters;
        private List<Eigentümer> _eigentümers;
        private List<Adresse> _adressen;
        private List<MieterAdresse> _mieterAdressen;
        private List<EigentümerAdresse> _eigentümerAdressen;

        /// <summary>
        /// Tenants and owners that are null or marked deleted are dropped, as are addresses without
        /// a Bezeichnung. Anything dropped here is missing from every tree and search result.
        /// </summary>
        public void IniData()
        {
            using (var database = DatabaseFactory.CreateDatabase())
            {
                database.Open();
                _gebäuden = new GebäudenManager(database).SelectSortiertAktive();
                _wohnungen = new WohnungenManager(database).SelectSortiert();
                _mieters = new MieterManager(database).Select().FindAll(x => x != null && x.IstGelöscht == false);
                _eigentümers = new EigentümerManager(database).Select().FindAll(x => x != null && x.IstGelöscht == false);
                _adressen = new AdressenManager(database).SelectSortiert().FindAll(x => string.IsNullOrEmpty(x?.Bezeichnung) == false);
                _mieterAdressen = new MieteradressenManager(database).Select();
                _eigentümerAdressen = new EigentümeradressenManager(database).Select();

                // The linking runs against the freshly loaded lists, before the connection is
                // disposed.
                MieterManager.KomplettiereAdressen(_mieters, _mieterAdressen, _adressen);
                EigentümerManager.KomplettiereAdressen(_eigentümers, _eigentümerAdressen, _adressen);
                WohnungenManager.FillWohnungen(_mieters, _wohnungen);
                WohnungenManager.FillWohnungen(_eigentümers, _wohnungen);
            }
        }

        public ObservableCollection<ItemViewModel> GetItems(string suchString, bool datenNeuLaden)
        {
            var items = new ObservableCollection<ItemViewModel>();
            // Loads on the first call or when a reload is requested. The non-short-circuit `|`
            // evaluates both bool operands, with the same result as `||`.
            if (_gebäuden == null | datenNeuLaden)
                IniData();

            if (string.IsNullOrEmpty(suchString))
            {
                items.Add(GetItemGebäude());
                items.Add(GetItemAdressen());
            }
            else
                items = GetSearchCollection(suchString);

            // Only a search can yield an empty collection, because the unfiltered path always adds
            // two roots. The placeholder item has no Original.
            if (items?.Count == 0)
            {
                var noItem = new ItemViewModel { Bezeichnung = "Es konnten keine ergebnisse gefunden werden" };
                items.Add(noItem);
            }

            return items;
        }

        /// <summary>
        /// Groups appear in a fixed order: buildings, flats, addresses, owners, tenants. Nothing is
        /// deduplicated across groups.
        /// </summary>
        public ObservableCollection<ItemViewModel> GetSearchCollection(string suchString)
        {
            //Die searchItems von allen Objekten zusammenbauen und dann returnen!
            var items = new List<ItemViewModel>();
            items.AddRange(GetGebäuden(suchString));
            items.AddRange(GetWohnungen(suchString));
            items.AddRange(GetAdressen(suchString));
            items.AddRange(GetEigentümers(suchString));
            items.AddRange(GetMieters(suchString));

            return new ObservableCollection<ItemViewModel>(items);
        }

        [NotNull]
        public List<ItemViewModel> GetGebäuden(string suchString)
        {
            if (_gebäuden == null)
                throw new NullReferenceException("_gebäuden");

            var items = new List<ItemViewModel>();
            foreach (var gebäude in _gebäuden)
            {
                // Matches case-insensitively on the numbered label, and SetInKlammern is applied
                // to the displayed text with the search string.
                if (gebäude.BezeichnungMitNummer.ContainsIgnoreCase(suchString))
                {
                    var b = gebäude.BezeichnungMitNummer.SetInKlammern(suchString);
                    var item = new ItemViewModel { Bezeichnung = b, Original = gebäude };
                    items.Add(item);
                }
            }

            return items;
        }

        [NotNull]
        public List<ItemViewModel> GetEigentümers(string suchString)
        {
            if (_eigentümers == null)
                throw new NullReferenceException("_eigentümers");
            if (_eigentümerAdressen == null)
                throw new NullReferenceException("_eigentümerAdressen");
            if (_adressen == null)
                throw new NullReferenceException("_adressen");

            var items = new List<ItemViewModel>();
            // Only owners with an address link are searched, using the first link found. The
            // owner's Adresse is overwritten as a side effect and becomes null if the linked
            // address was dropped in IniData. Matching uses the label from GetAdresseBezeichnung,
            // not the address text, so "12-3" finds an owner of flat 3 in building 12.
            foreach (var eig in _eigentümers)
            {
                var ea = _eigentümerAdressen.Find(x => x != null && x.EigentümerId == eig.Id);
                if (ea != null)
                {
                    eig.Adresse = _adressen.Find(x => x != null && x.Id == ea.AdresseId);
                    var bez = GetAdresseBezeichnung(eig.WohnungId, eig.Bezeichnung);
                    if (bez.ContainsIgnoreCase(suchString))
                    {
                        bez = "Eigentümer: " + bez.SetInKlammern(suchString);
                        var item = new ItemViewModel { Bezeichnung = bez, Original = eig };
                        items.Add(item);
                    }
                }
            }

            return items;
        }

        [NotNull]
        public List<ItemViewModel> GetMieters(string suchString)
        {
            if (_mieters == null)
                throw new NullReferenceException("_mieters");
            if (_mieterAdressen == null)
                throw new NullReferenceException("_mieterAdressen");
            if (_adressen == null)
                throw new NullReferenceException("_adressen");

            var items = new List<ItemViewModel>();
            // Same procedure as GetEigentümers, applied to tenants and their address links.
            foreach (var mi in _mieters)
            {
                var ma = _mieterAdressen.Find(x => x != null && x.MieterId == mi.Id);
                if (ma != null)
                {
                    mi.Adresse = _adressen.Find(x => x != null && x.Id == ma.AdresseId);
                    var bez = GetAdresseBezeichnung(mi.WohnungId, mi.Bezeichnung);
                    if (bez.ContainsIgnoreCase(suchString))
                    {
                        bez = "Mieter: " + bez.SetInKlammern(suchString);
                        var item = new ItemViewModel { Bezeichnung = bez, Original = mi };
                        items.Add(item);
                    }
                }
            }

            return items;
        }

        [NotNull]
        public List<ItemViewModel> GetAdressen(string suchString)
        {
            if (_adressen == null)
                throw new NullReferenceException("_adressen");

            var items = new List<ItemViewModel>();
            // Matching is delegated to the same pattern helper that the address overview uses, so
            // both searches agree.
            var ads = AdressenManager.GetAdressenByPattern(_adressen, suchString);

            foreach (var adresse in ads)
            {
                var b = adresse.Bezeichnung.SetInKlammern(suchString);
                var item = new ItemViewModel { Bezeichnung = b, Original = adresse };
                items.Add(item);
            }

            return items;
        }

        [NotNull]
        public List<ItemViewModel> GetWohnungen(string suchString)
        {
            if (_wohnungen == null)
                throw new NullReferenceException("_wohnungen");
            var items = new List<ItemViewModel>();

            foreach (var wohnung in _wohnungen)
            {
                if (wohnung.BezeichnungMitNummer.ContainsIgnoreCase(suchString))
                {
                    var b = wohnung.BezeichnungMitNummer.SetInKlammern(suchString);
                    var item = new ItemViewModel { Bezeichnung = b, Original = wohnung };
                    items.Add(item);
                }
            }

            return items;
        }

        [NotNull]
        public ItemViewModel GetItemGebäude()
        {
            if (_gebäuden == null)
                throw new NullReferenceException("_gebäuden");

            // Root node, expanded by default, with one child per cached building.
            var gebäude = new ItemViewModel { Bezeichnung = "Gebäude", IsExpanded = true };
            var gebäudeNodes = new ObservableCollection<ItemViewModel>();

            foreach (var geb in _gebäuden)
            {
                var item = GetEinGebäude(geb);
                gebäudeNodes.Add(item);
            }

            gebäude.Objekte = gebäudeNodes;

            return gebäude;
        }

        [NotNull]
        public ItemViewModel GetItemAdressen()
        {
            if (_adressen == null)
                throw new NullReferenceException("_adressen");

            // Root node labelled "Kontakte", expanded, with one child per address kept by IniData.
            var adressen = new ItemViewModel { Bezeichnung = "Kontakte", IsExpanded = true };
            var adressenNodes = new ObservableCollection<ItemViewModel>();

            foreach (var adresse in _adressen)
            {
                var item = GetEineAdresse(adresse);
                adressenNodes.Add(item);
            }

            adressen.Objekte = adressenNodes;

            return adressen;
        }

        /// <summary>
        /// Children list owners first and then tenants, each group ordered newest Von first. A link
        /// whose owner or tenant is not in the snapshot, for example a deleted one, is skipped.
        /// </summary>
        private ItemViewModel GetEineAdresse([NotNull] Adresse adresse)
        {
            if (_eigentümers == null)
                throw new NullReferenceException("_eigentümers");
            if (_eigentümerAdressen == null)
                throw new NullReferenceException("_eigentümerAdressen");

            var result = new ItemViewModel { Bezeichnung = adresse.Bezeichnung, Original = adresse };

            var eigentümerData = new List<ItemViewModel>();
            foreach (var ea in _eigentümerAdressen.FindAll(x => x?.AdresseId == adresse.Id))
            {
                var eig = _eigentümers.Find(x => x != null && x.Id == ea.EigentümerId);
                if (eig != null)
                {
                    var item = new ItemViewModel
                    {
                        Bezeichnung = "Eigentümer: " + GetAdresseBezeichnung(eig.WohnungId, eig.Bezeichnung),
                        Original = eig
                    };
                    eigentümerData.Add(item);
                }
            }

            // A null Von sorts as smallest, so entries without a start come last in this
            // descending order.
            eigentümerData = eigentümerData.OrderByDescending(x => (x?.Original as Eigentümer)?.Von).ToList();

            var mieterData = new List<ItemViewModel>();

            if (_mieters == null)
                throw new NullReferenceException("_mieters");
            if (_mieterAdressen == null)
                throw new NullReferenceException("_mieterAdressen");
            foreach (var mieterAdresse in _mieterAdressen.FindAll(x => x != null && x.AdresseId == adresse.Id))
            {
                var mieter = _mieters.Find(x => x != null && x.Id == mieterAdresse.MieterId);
                if (mieter != null)
                {
                    var item = new ItemViewModel
                    {
                        Bezeichnung = "Mieter: " + GetAdresseBezeichnung(mieter.WohnungId, mieter.Bezeichnung),
                        Original = mieter
                    };
                    mieterData.Add(item);
                }
            }

            mieterData = mieterData.OrderByDescending(x => (x?.Original as Mieter)?.Von).ToList();

            eigentümerData.AddRange(mieterData);

            result.Objekte = new ObservableCollection<ItemViewModel>(eigentümerData);

            return result;
        }

        /// <summary>
        /// Prefixes the flat's building and flat number. Example: flat Nummer 3 in building Nummer
        /// 12 with bezeichnung "A" gives "12-3 A". An unknown flat leaves bezeichnung unchanged,
        /// and an unknown building gives "-3 A" because null concatenates as empty.
        /// </summary>
        private string GetAdresseBezeichnung(int wohnungId, string bezeichnung)
        {
            string result;
            if (_gebäuden == null)
                throw new NullReferenceException("_gebäuden");
            if (_wohnungen == null)
                throw new NullReferenceException("_wohnungen");
            var w = _wohnungen.Find(x => x != null && x.Id == wohnungId);
            if (w != null)
            {
                var geb = _gebäuden.Find(x => x?.Id == w.GebäudeId);
                result = geb?.Nummer + "-" + w.Nummer + " " + bezeichnung;
            }
            else
                result = bezeichnung;

            return result;
        }

        private ItemViewModel GetEinGebäude([NotNull] Gebäude gebäude)
        {
            if (_wohnungen == null)
                throw new NullReferenceException("_wohnungen");

            var result = new ItemViewModel { Bezeichnung = gebäude.BezeichnungMitNummer, Original = gebäude };
            result.Objekte = new ObservableCollection<ItemViewModel>();

            // Flats keep the order of _wohnungen. FindAll's null-propagating test also skips null
            // entries.
            var wohnungen = _wohnungen.FindAll(x => x?.GebäudeId == gebäude.Id);

            foreach (var e in wohnungen)
            {
                var w = GetEineWohnung(e);
                result.Objekte.Add(w);
            }

            return result;
        }

        /// <summary>
        /// Unlike the address node, tenants come before owners here, each ordered newest Von first.
        /// The labels omit the building-flat prefix because the parent node already shows it.
        /// </summary>
        private ItemViewModel GetEineWohnung([NotNull] Wohnung wohnung)
        {
            if (_mieters == null)
                throw new NullReferenceException("_mieters");
            if (_eigentümers == null)
                throw new NullReferenceException("_eigentümers");

            var result = new ItemViewModel { Bezeichnung = wohnung.BezeichnungMitNummer, Original = wohnung };
            result.Objekte = new ObservableCollection<ItemViewModel>();

            var mieters =
                _mieters.FindAll(x => x?.WohnungId == wohnung.Id).OrderByDescending(x => x.Von);
            var eigentümers =
                _eigentümers.FindAll(x => x?.WohnungId == wohnung.Id).OrderByDescending(x => x.Von);

            foreach (var mieter in mieters)
            {
                var item = new ItemViewModel { Bezeichnung = "Mieter: " + mieter.Bezeichnung, Original = mieter };
                result.Objekte.Add(item);
            }

            foreach (var eigentümer in eigentümers)
            {
                var item = new ItemViewModel { Bezeichnung = "Eigentümer: " + eigentümer.Bezeichnung, Original = eigentümer };
                result.Objekte.Add(item);
            }

            return result;
        }
    }
}
