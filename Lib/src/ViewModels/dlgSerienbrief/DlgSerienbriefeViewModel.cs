/*
 * Backs the dialog for choosing contacts, either to export them or for serial letters. The
 * constructor derives title, button text and export mode from serienbriefTyp, loads the active
 * buildings, all addresses and the roles, and may preselect the tenant or owner role. _adressenAll
 * holds every address, and Adressen is the filtered view; setting Gebäude, GebäudefilterAktiv or
 * Rolle rebuilds that view. The view binds its selection to AdressenSelected. GetParameter returns
 * the selected addresses together with the building id when the building filter is on.
 */
using System.Linq;
using Lib.Annotations;

namespace Lib.ViewModels.dlgSerienbrief
{
    public class DlgSerienbriefeViewModel : BaseViewModel
    {
        private readonly global::Lib.DB.Database _database;
        private System.Collections.ObjectModel.ObservableCollection<global::Lib.ViewModels.GebäudeViewModel> _gebäuden;
        private global::Lib.ViewModels.GebäudeViewModel _gebäude;
        private System.Collections.ObjectModel.ObservableCollection<global::Lib.ViewModels.AdresseViewModel> _adressen;
        private bool _gebäudefilterAktiv;
        /// <summary>
        /// Unfiltered address list loaded once. The filters build new lists from it and never
        /// change it.
        /// </summary>
        private System.Collections.Generic.List<global::Lib.ViewModels.AdresseViewModel> _adressenAll;
        private string _title;
        private string _okText;
        /// <summary>
        /// Filled by the view with the selected rows as plain objects. GetSelectedModels keeps only
        /// the AdresseViewModel entries.
        /// </summary>
        private object[] _adressenSelected;
        private global::Lib.ViewModels.AdresseViewModel _adresse;
        private global::Lib.ViewModels.AdresseViewModel _adresseAktiv;
        private System.Collections.ObjectModel.ObservableCollection<global::Lib.Model.Rolle> _rollen;
        private global::Lib.Model.Rolle _rolle;

        public DlgSerienbriefeViewModel(int serienbriefTyp)
        {
            // Type 0 is the export mode, and every other value opens the serial letter variant.
            Title = serienbriefTyp == 0 ? "Kontakte nach Outlook exportieren" : "Serienbriefe - Kontakte wählen";
            OkText = serienbriefTyp == 0 ? "Export" : "OK";
            ExportModus = serienbriefTyp == 0;
            _database = Global.Database;

            // Order matters here. LoadGebäuden sets Gebäude before _adressenAll exists, so that
            // setter's refilter does nothing. The final FillAdressenGefiltert builds the list once
            // all filters are in place.
            LoadGebäuden();
            LoadAdressen();
            FillRollen();

            switch (serienbriefTyp)
            {
                // Types 2 and 3 preselect the tenant or owner role by id. Other types keep the
                // role chosen in FillRollen.
                case 2: Rolle = Rollen.FirstOrDefault(x => x.Id == global::Lib.Model.Rolle.GetMieterRolle().Id); break;
                case 3: Rolle = Rollen.FirstOrDefault(x => x.Id == global::Lib.Model.Rolle.GetEigentümerRolle().Id); break;
            }

            FillAdressenGefiltert();
        }

        /// <summary>
        /// Mit diesem Aufruf werden alle Adressen selektiert
        /// </summary>
        public void SelectAll()
        {
            // A new array each time, so the reference check in the setter sees a change and the
            // view is notified.
            var adressen = Adressen.ToArray();
            AdressenSelected = adressen;
        }

        /// <summary>
        /// Mit diesem Aufruf wird bei allen Adressen die Selektion aufgehoben
        /// </summary>
        public void SelectRevert()
        {
            var list = GetSelectedModels();
            // Inverts the selection: every displayed address whose Original.Id is not among the
            // selected ones becomes selected. For example, with A, B and C shown and A selected, B
            // and C end up selected.
            var newList = Adressen.ToList().FindAll(x => !list.Exists(y => y.Original.Id == x.Original.Id));

            Adresse = null;
            AdresseAktiv = null;

            var adressen = newList.ToArray();
            AdressenSelected = adressen;
        }

        [NotNull]
        public SelectParameter GetParameter()
        {
            int? gebäudeId = null;

            // The building id is passed only when the filter is on and a building is chosen;
            // otherwise it is null.
            if (GebäudefilterAktiv && Gebäude != null)
            {
                gebäudeId = Gebäude.Id;
            }

            return new SelectParameter(GetSelectedAdresses(), gebäudeId);
        }

        /// <summary>
        /// True only for type 0, and fixed after construction.
        /// </summary>
        public bool ExportModus { get; }

        /// <summary>
        /// Der Text im Ok - Button
        /// </summary>
        public string OkText
        {
            get => _okText;
            set
            {
                if (value == _okText)
                    return;

                _okText = value;
                OnPropertyChanged(nameof(OkText));
            }
        }

        /// <summary>
        /// Dialogtitel
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                if (value == _title)
                    return;

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// die gefilterten, angezeigten Adressen
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<AdresseViewModel> Adressen
        {
            get => _adressen;
            set
            {
                if (Equals(value, _adressen))
                    return;

                _adressen = value;
                OnPropertyChanged(nameof(Adressen));
            }
        }

        /// <summary>
        /// Array der WPF selektierten Adressen
        /// </summary>
        public object[] AdressenSelected
        {
            get => _adressenSelected;
            set
            {
                if (Equals(value, _adressenSelected))
                    return;

                _adressenSelected = value;
                OnPropertyChanged(nameof(AdressenSelected));
            }
        }

        /// <summary>
        /// gefilterte, angezeigte Adresse
        /// </summary>
        public AdresseViewModel Adresse
        {
            get => _adresse;
            set
            {
                if (Equals(value, _adresse))
                    return;

                _adresse = value;
                OnPropertyChanged(nameof(Adresse));
            }
        }

        /// <summary>
        /// die selektierte Adresse
        /// </summary>
        public AdresseViewModel AdresseAktiv
        {
            get => _adresseAktiv;
            set
            {
                if (Equals(value, _adresseAktiv))
                    return;

                _adresseAktiv = value;
                OnPropertyChanged(nameof(AdresseAktiv));
            }
        }

        /// <summary>
        /// alle aktiven Gebäude
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<GebäudeViewModel> Gebäuden
        {
            get => _gebäuden;
            set
            {
                if (Equals(value, _gebäuden))
                    return;

                _gebäuden = value;
                OnPropertyChanged(nameof(Gebäuden));
            }
        }

        public GebäudeViewModel Gebäude
        {
            get => _gebäude;
            set
            {
                if (Equals(value, _gebäude))
                    return;

                _gebäude = value;
                OnPropertyChanged(nameof(Gebäude));
                // Each filter setter rebuilds Adressen, so the visible list follows the current
                // building and role.
                FillAdressenGefiltert();
            }
        }

        /// <summary>
        /// Wenn gesetzt, dann soll nach der aktuell ausgewählten Gebäude gefiltert werden
        /// </summary>
        public bool GebäudefilterAktiv
        {
            get => _gebäudefilterAktiv;
            set
            {
                if (value == _gebäudefilterAktiv)
                    return;

                _gebäudefilterAktiv = value;
                OnPropertyChanged(nameof(GebäudefilterAktiv));
                FillAdressenGefiltert();
            }
        }

        /// <summary>
        /// alle Rollen
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<global::Lib.Model.Rolle> Rollen
        {
            get => _rollen;
            set
            {
                if (Equals(value, _rollen))
                    return;

                _rollen = value;
                OnPropertyChanged(nameof(Rollen));
            }
        }

        /// <summary>
        /// die selektierte Rolle
        /// </summary>
        public global::Lib.Model.Rolle Rolle
        {
            get => _rolle;
            set
            {
                if (Equals(value, _rolle))
                    return;

                _rolle = value;
                OnPropertyChanged(nameof(Rolle));
                FillAdressenGefiltert();
            }
        }

        private void FillRollen()
        {
            // The list starts with an <Alle> entry, followed by the built-in tenant and owner
            // roles and the stored roles, all sorted by Rolle's own ordering.
            var rollen = new System.Collections.Generic.List<global::Lib.Model.Rolle>
            {
                new global::Lib.Model.Rolle
                {
                    Bezeichnung = "<Alle>",
                }
            };
            rollen.Add(global::Lib.Model.Rolle.GetMieterRolle());
            rollen.Add(global::Lib.Model.Rolle.GetEigentümerRolle());
            rollen.AddRange(new global::Lib.Manager.RollenManager(_database).Select());
            rollen.Sort();

            // The previous role's id, or 0 when none is chosen, is looked up in the new list. The
            // Rolle setter then refilters the addresses.
            var rolleId = Rolle?.Id ?? 0;
            Rollen = new System.Collections.ObjectModel.ObservableCollection<global::Lib.Model.Rolle>(rollen);
            Rolle = rollen.Find(x => x.Id == rolleId);
        }

        private System.Collections.Generic.List<global::Lib.ViewModels.AdresseViewModel> GetSelectedModels()
        {
            var list = new System.Collections.Generic.List<global::Lib.ViewModels.AdresseViewModel>();

            var selected = AdressenSelected;

            if (selected != null)
            {
                foreach (var t in selected)
                {
                    // Entries of other types are skipped, so a null or mixed selection yields an
                    // empty or partial list.
                    if (t is global::Lib.ViewModels.AdresseViewModel adresse)
                    {
                        list.Add(adresse);
                    }
                }
            }

            return list;
        }

        public System.Collections.Generic.List<global::Lib.Model.Adresse> GetSelectedAdresses()
        {
            // Returns the wrapped model objects, not the view models.
            return GetSelectedModels().Select(x => x.Original).ToList();
        }

        private void LoadGebäuden()
        {
            var list = new global::Lib.Manager.GebäudenManager(_database).SelectSortiertAktive();
            Gebäuden = new System.Collections.ObjectModel.ObservableCollection<global::Lib.ViewModels.GebäudeViewModel>(global::Lib.ViewModels.GebäudeViewModel.GetList(list));

            // The building from Global.GebäudeId is preferred, otherwise the first in the list. An
            // id that is not in the list leaves Gebäude null.
            if (Gebäuden.Count > 0 && Gebäuden[0] != null)
            {
                int gebId = Global.GebäudeId ?? Gebäuden[0].Id;
                Gebäude = Gebäuden.FirstOrDefault(x => x != null && x.Id == gebId);
            }
        }

        private void LoadAdressen()
        {
            _adressenAll = AdresseViewModel.GetList(_database);
        }

        private void FillAdressenGefiltert()
        {
            // Before LoadAdressen has run there is nothing to filter, and Adressen is left
            // unchanged.
            if (_adressenAll != null)
            {
                Adressen = new System.Collections.ObjectModel.ObservableCollection<global::Lib.ViewModels.AdresseViewModel>(GetAdressenGefiltert());
            }
        }

        [NotNull]
        private System.Collections.Generic.List<global::Lib.ViewModels.AdresseViewModel> GetAdressenGefiltert()
        {
            var list = _adressenAll ?? throw new System.NullReferenceException(nameof(_adressenAll));

            // Building filter: keeps addresses with at least one contract in that building.
            if (GebäudefilterAktiv && Gebäude != null)
            {
                list = list.FindAll(x => x.Original.AdressVerträge.Exists(y => y.GebäudeId == Gebäude.Id));
            }

            // A role with Id 0 means no role filter, and the two filters combine. For example,
            // building 5 plus the tenant role keeps addresses that have a contract in building 5
            // and a contract with that role, which need not be the same contract.
            if (Rolle != null && Rolle.Id != 0)
            {
                list = list.FindAll(x => x.Original.AdressVerträge.Exists(y => y.Rolle.Id == Rolle.Id));
            }

            return list;
        }
    }

    /// <summary>
    /// Result of the dialog: the selected addresses and the optional building id from GetParameter.
    /// </summary>
    public class SelectParameter
    {
        public SelectParameter([NotNull] System.Collections.Generic.List<global::Lib.Model.Adresse> adressen, int? gebäudeId)
        {
            Adressen = adressen;
            GebäudeId = gebäudeId;
        }

        /// <summary>
        /// die ausgewählten Adressen
        /// </summary>
        [NotNull]
        public System.Collections.Generic.List<global::Lib.Model.Adresse> Adressen { get; }

        /// <summary>
        /// Null when the building filter was off or no building was chosen.
        /// </summary>
        public int? GebäudeId { get; }
    }
}
