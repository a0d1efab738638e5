/*
 * Lets the user pick an address, with its bank account, from a searchable list and hands it to
 * whoever listens on the static AdresseAusgewählt event. The constructor loads the full list once,
 * minus the excluded addresses, into _adressenAll. Each change of the search text rebuilds the
 * displayed Adressen from that cached list. A successful pick removes the entry from the displayed
 * list only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lib.DB;
using Lib.Events;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.DataOverview;


namespace Lib.ViewModels
{
    public class AdressauswahlViewModel : BaseViewModel
    {
        #region Public Events

        /// <summary>
        /// Static, so every instance raises the event to the same subscribers, and handlers stay
        /// attached until they are removed.
        /// </summary>
        public static EventHandler<AusgewählteAdresseEventArgs> AdresseAusgewählt;

        #endregion

        private readonly Database _database;
        private ObservableCollection<AdresseOverview> _adressen;
        private AdresseOverview _selectedAdresse;
        private readonly List<Adresse> _adressenAll;
        private string _suchtext;

        public AdressauswahlViewModel(List<Adresse> ausgenommen)
        {
            _database = Global.Database;
            _adressenAll = GetAdressen(ausgenommen);

            RefreshGrid();
        }

        /// <summary>
        /// Excludes addresses by Id. Because the comparison is null-conditional, a null entry in
        /// ausgenommen also removes any null address from the loaded list.
        /// </summary>
        private List<Adresse> GetAdressen(List<Adresse> ausgenommen)
        {
            List<Adresse> tempAdressen1 = new AdressenManager(_database).SelectSortiertMitBankkonto();
            if (ausgenommen != null)
            { tempAdressen1 = tempAdressen1.FindAll(x => !ausgenommen.Exists(a => a?.Id == x?.Id)); }

            return tempAdressen1;
        }

        public void RefreshGrid()
        {
            // Always filters the cached full list, so the display is recomputed from scratch and
            // earlier removals from Adressen reappear after the next search.
            List<Adresse> list = AdressenManager.GetAdressenByPattern(_adressenAll, Suchtext);
            Adressen = new ObservableCollection<AdresseOverview>(AdresseOverview.GetList(list));
        }

        #region Properties

        public string Suchtext
        {
            get { return _suchtext; }
            set
            {
                if (value == _suchtext)
                { return; }

                _suchtext = value;
                OnPropertyChanged("Suchtext");

                // Filtering errors are reported through OnException rather than thrown out of a
                // setter that is driven by binding.
                try
                {
                    RefreshGrid();
                }
                catch (Exception e)
                {
                    OnException(e);
                }
            }
        }

        public ObservableCollection<AdresseOverview> Adressen
        {
            get { return _adressen; }
            set
            {
                if (Equals(value, _adressen))
                { return; }
                _adressen = value;
                OnPropertyChanged("Adressen");
            }
        }

        public AdresseOverview SelectedAdresse
        {
            get
            {
                return _selectedAdresse;
            }
            set
            {
                if (Equals(value, _selectedAdresse))
                { return; }
                _selectedAdresse = value;
                OnPropertyChanged("SelectedAdresse");
            }
        }

        #endregion // Properties

        /// <summary>
        /// Does nothing when no handler is subscribed. Otherwise it requires a selection, passes
        /// the underlying Adresse, and drops that entry from the displayed list only if a handler
        /// set AdresseErfolgreichAusgewählt.
        /// </summary>
        public void AdresseAuswählen()
        {
            if (AdresseAusgewählt != null)
            {
                if (SelectedAdresse == null) { throw new ApplicationException("Bitte wählen Sie eine Adresse aus"); }
                AusgewählteAdresseEventArgs args = new AusgewählteAdresseEventArgs(SelectedAdresse.Original);
                AdresseAusgewählt.Invoke(this, args);
                if (args.AdresseErfolgreichAusgewählt) 
                {
                    if (Adressen==null) { throw new NullReferenceException(nameof(Adressen)); }

                    Adressen.Remove(SelectedAdresse);
                }
            }
        }

        public void Dispose()
        {
           
        }
    }
}
