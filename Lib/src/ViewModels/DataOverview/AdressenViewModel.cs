/*
 * Shows a filterable list of address view models from the current database, with a role picker and
 * a free-text search. The full list is loaded lazily into AdressenAll and cached, and the visible
 * Adressen is rebuilt from it whenever Rolle or Suchtext changes. Static manager events and the
 * database-change event all lead to Refresh, which drops the cache, rebuilds the role list and
 * refills the visible list. Because those events are static, the handlers stay registered until
 * Dispose calls RemoveEvents. Delete removes the selected address only after usage checks and a
 * user confirmation.
 */
using Lib.DB;
using Lib.Enums;
using Lib.Extensions;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.frmAdresse;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lib.ViewModels.DataOverview
{
    public class AdressenViewModel : BaseViewModel
    {
        private ObservableCollection<AdresseViewModel> _adressen;
        private AdresseViewModel _selectedItem;
        private bool _ribbonVisible;
        private string _suchtext;
        /// <summary>
        /// Replaced with Global.Database when the database changes; every manager created here uses
        /// it.
        /// </summary>
        private Database _database;
        private string _rollenString;
        private ObservableCollection<Rolle> _rollen;
        private Rolle _rolle;
        /// <summary>
        /// Cache of every address; null means it is not loaded yet.
        /// </summary>
        private List<AdresseViewModel> _adressenAll;

        #region Ctor

        public AdressenViewModel()
        {
            _database = Global.Database;
            AddEvents();
        }

        #endregion

        #region Properties

        private List<AdresseViewModel> AdressenAll
        {
            // Loads on first read. Setting null forces the next read to query _database again.
            get => _adressenAll ?? (_adressenAll = AdresseViewModel.GetList(_database));
            set
            {
                if (Equals(value, _adressenAll)) return;
                _adressenAll = value;
                OnPropertyChanged(nameof(AdressenAll));
            }
        }

        #endregion

        /// <summary>
        /// Every handler added here has a matching removal in RemoveEvents; the two lists must stay
        /// in step.
        /// </summary>
        private void AddEvents()
        {
            DatabaseFactory.DatabaseChanged += DatabaseFactory_DatabaseChanged;
            AdressenManager.UpdateTransactionBeendet += AdressenManager_UpdateTransactionBeendet;
            BaseManager<GebäudeAdresse>.UpdateTransactionBeendet += GebäudeAdressenManager_UpdateTransactionBeendet;
            VorgangAdressenManager.UpdateTransactionBeendet += VorgangAdressenManager_UpdateTransactionBeendet;
            RollenManager.UpdateTransactionBeendet += RollenManager_UpdateTransactionBeendet;
        }

        private void RemoveEvents()
        {
            DatabaseFactory.DatabaseChanged -= DatabaseFactory_DatabaseChanged;
            AdressenManager.UpdateTransactionBeendet -= AdressenManager_UpdateTransactionBeendet;
            BaseManager<GebäudeAdresse>.UpdateTransactionBeendet -= GebäudeAdressenManager_UpdateTransactionBeendet;
            VorgangAdressenManager.UpdateTransactionBeendet -= VorgangAdressenManager_UpdateTransactionBeendet;
            RollenManager.UpdateTransactionBeendet -= RollenManager_UpdateTransactionBeendet;
        }

        private void RollenManager_UpdateTransactionBeendet(object sender, EventArgs e) => Refresh();
        private void GebäudeAdressenManager_UpdateTransactionBeendet(object sender, EventArgs e) => Refresh();
        private void VorgangAdressenManager_UpdateTransactionBeendet(object sender, EventArgs e) => Refresh();

        /// <summary>
        /// The cache is cleared first so FillAdressen reloads. FillRollen may already refill the
        /// list through the Rolle setter, but only when the selected role object changes; the final
        /// FillAdressen rebuilds the list in every case.
        /// </summary>
        public void Refresh()
        {
            AdressenAll = null;
            FillRollen();
            FillAdressen();
        }

        public void Dispose()
        {
            RemoveEvents();
        }

        /// <summary>
        /// Returns true only when the deletion was passed to the manager. An unsaved address (Id 0
        /// or less) is skipped. LöschenErlaubt throws InfoException rather than returning false, so
        /// a blocked deletion reaches the caller as an exception. Because of short-circuiting, the
        /// user is asked only after the checks pass.
        /// </summary>
        public bool Delete()
        {
            var deleted = false;

            var adresse = SelectedItem?.Original;

            if (adresse != null && adresse.Id > 0 && LöschenErlaubt(adresse.Id) &&
                AntwortIstPositiv("Soll die aktuelle Adresse wirklich gelöscht werden?", "Adresse löschen"))
            {
                // The deletion goes through the update transaction by marking the model. The
                // visible list is not changed here; it is reloaded if AdressenManager raises
                // UpdateTransactionBeendet.
                adresse.EditState = EditState.Deleted;
                new AdressenManager(_database).UpdateTrans(adresse);
                deleted = true;
            }
            return deleted;
        }

        public bool RibbonVisible
        {
            get => _ribbonVisible;
            set
            {
                if (value == _ribbonVisible) return;
                _ribbonVisible = value;
                OnPropertyChanged(nameof(RibbonVisible));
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

        /// <summary>
        /// A new role selection refilters the visible list at once.
        /// </summary>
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

        public AdresseViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(value, _selectedItem)) return;
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public string RollenString
        {
            get => _rollenString;
            set
            {
                if (value == _rollenString) return;
                _rollenString = value;
                OnPropertyChanged(nameof(RollenString));
            }
        }

        public string Suchtext
        {
            get => _suchtext;
            set
            {
                if (value == _suchtext) return;
                _suchtext = value;
                OnPropertyChanged(nameof(Suchtext));
                // Filter errors are reported through OnException instead of escaping the property
                // setter.
                try { FilterChanged(); }
                catch (Exception ex) { OnException(ex); }
            }
        }

        /// <summary>
        /// Builds the role list: a "&lt;Alle&gt;" entry, the tenant and owner roles, and the stored
        /// roles, sorted by Rolle's own ordering. The previous selection is restored by Id. If that
        /// role no longer exists, Rolle becomes null and no role filter applies.
        /// </summary>
        private void FillRollen()
        {
            var r = new List<Rolle> { new Rolle { Bezeichnung = "<Alle>" } };
            r.Add(Rolle.GetMieterRolle());
            r.Add(Rolle.GetEigentümerRolle());
            r.AddRange(new RollenManager(_database).Select());
            r.Sort();
            // Read before Rollen is replaced. With no earlier selection the lookup uses Id 0,
            // which GetAdressenGefiltert treats as no role filter.
            var rolleId = Rolle?.Id ?? 0;
            Rollen = new ObservableCollection<Rolle>(r);
            Rolle = r.Find(x => x.Id == rolleId);
        }

        /// <summary>
        /// On failure the error goes to OnException and Adressen keeps its previous content.
        /// </summary>
        private void FillAdressen()
        {
            try
            {
                var vm = GetAdressenGefiltert(AdressenAll);
                Adressen = new ObservableCollection<AdresseViewModel>(vm);
            }
            catch (Exception ex) { OnException(ex); }
        }

        /// <summary>
        /// Never returns false. A blocked deletion throws InfoException. For example, an address
        /// used in 3 procedures produces the message with the count 3.
        /// </summary>
        private bool LöschenErlaubt(int adresseId)
        {
            if (VerträgeExistieren(adresseId))
                throw new InfoException(
                    "Diese Adresse wird noch in einem Mieter - oder Eigentümerdatensatz verwendet und kann daher nicht gelöscht werden. Um die Adresse zu löschen, müssen Sie sie zunächst aus allen Mieter-/Eigentümerdatensätzen entfernen!",
                    "Adresse löschen", InfoException.MessageBoxImage.Information);
            var adresVorg = new VorgangAdressenManager(_database).SelectByAdresse(adresseId);
            if (adresVorg.Count > 0)
                throw new InfoException($"Diese Adresse wird noch in {adresVorg.Count} Vorgängen benutzt.", "AdresseLöschen",
                    InfoException.MessageBoxImage.Information);
            return true;
        }

        /// <summary>
        /// True as soon as any tenant or owner link to the address exists; the owner links are not
        /// queried when a tenant link is found.
        /// </summary>
        private bool VerträgeExistieren(int adresseId)
        {
            if (new MieteradressenManager(_database).SelectByAdresse(adresseId).Count > 0) return true;
            if (new EigentümeradressenManager(_database).SelectByAdresse(adresseId).Count > 0) return true;
            return false;
        }

        private void AdressenManager_UpdateTransactionBeendet(object sender, EventArgs e)
        {
            AdressenAll = null;
            Refresh();
        }

        /// <summary>
        /// The cache is cleared before _database is swapped, so Refresh loads from the new
        /// database.
        /// </summary>
        private void DatabaseFactory_DatabaseChanged(object sender, EventArgs e)
        {
            AdressenAll = null;
            _database = Global.Database;
            Refresh();
        }

        private void FilterChanged()
        {
            FillAdressen();
        }

        /// <summary>
        /// Applies the role filter first and then the text filter to its result. If both are
        /// inactive, the same list instance is returned, and Adressen then copies it. Example: of
        /// 10 addresses, 4 have a contract with the selected role; if the pattern matches 2 of
        /// those, 2 remain.
        /// </summary>
        private List<AdresseViewModel> GetAdressenGefiltert(List<AdresseViewModel> data)
        {
            var result = data;

            if (Rolle != null && Rolle.Id != 0)
            {
                // Keeps an address if any of its contracts carries the selected role's Id.
                result = result.FindAll(x => x.Original.AdressVerträge.Exists(y => y.Rolle.Id == Rolle.Id));
            }

            if (!string.IsNullOrEmpty(Suchtext))
            {
                // The pattern helper works on Adresse models, so the matches are mapped back to
                // their view models by Id.
                var adressen = result.Select(x => x.Original).ToList();
                adressen = AdressenManager.GetAdressenByPattern(adressen, Suchtext).ToList();
                result = result.Where(x => adressen.Exists(y => y.Id == x.Original.Id)).ToList();
            }
            return result;
        }
    }
}
