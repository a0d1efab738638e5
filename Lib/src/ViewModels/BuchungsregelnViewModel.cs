/*
 * Backs a screen that lists booking rules and filters them by building. The constructor creates a
 * BuchungsregelHelper and fills the building list, with an "Alle Gebäude" entry of Id 0 placed
 * first. Selecting that entry through the Gebäude setter performs the first load. Every distinct
 * building selection, and every call to BuchungsregelEdited, reloads the rules from the database,
 * filters them, lets the helper fill in display names and publishes a new collection. DeleteRegel
 * marks the selected rule deleted, saves it and removes its row locally.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;

namespace Lib.ViewModels
{
    public class BuchungsregelnViewModel : BaseViewModel
    {
        private readonly Database _database;
        [NotNull]
        private readonly BuchungsregelHelper _helper;
        /// <summary>
        /// Building choices; the entry with Id 0 always comes first and stands for no filter.
        /// </summary>
        private List<GebäudeViewModel> _gebäuden;
        private GebäudeViewModel _gebäude;
        private ObservableCollection<BuchungsregelViewModel> _buchungsregeln;
        private BuchungsregelViewModel _buchungsregel;
        private bool _rowSelected;

        public BuchungsregelnViewModel(Database database)
        {
            _database = database;
            // Created before FillGebäuden, which reads the buildings from it.
            _helper = new BuchungsregelHelper(_database);
            FillGebäuden();
        }

        public void DeleteRegel()
        {
            if (Buchungsregel != null)
            {
                var regel = Buchungsregel.Original;
                // Deletion is expressed through EditState and saved with Update, not with a
                // separate delete call.
                regel.EditState = EditState.Deleted;
                var buchungsregelManager = new BuchungsregelManager(_database);
                buchungsregelManager.Update(regel);
                // Removes the row from the bound collection directly, so no reload from the
                // database is needed.
                Buchungsregeln.Remove(Buchungsregel);
            }
        }

        public List<GebäudeViewModel> Gebäuden
        {
            get { return _gebäuden; }
            set
            {
                if (Equals(value, _gebäuden))
                {
                    return;
                }

                _gebäuden = value;
                OnPropertyChanged(nameof(Gebäuden));
            }
        }

        public GebäudeViewModel Gebäude
        {
            get { return _gebäude; }
            set
            {
                if (Equals(value, _gebäude))
                {
                    return;
                }

                _gebäude = value;
                OnPropertyChanged(nameof(Gebäude));
                // Every distinct selection reloads from the database; assigning the current
                // building returns earlier without a reload.
                FillBuchungsregeln();
            }
        }

        public ObservableCollection<BuchungsregelViewModel> Buchungsregeln
        {
            get { return _buchungsregeln; }
            set
            {
                if (Equals(value, _buchungsregeln))
                {
                    return;
                }

                _buchungsregeln = value;
                OnPropertyChanged(nameof(Buchungsregeln));
            }
        }

        public BuchungsregelViewModel Buchungsregel
        {
            get { return _buchungsregel; }
            set
            {
                if (Equals(value, _buchungsregel))
                {
                    return;
                }

                _buchungsregel = value;
                OnPropertyChanged(nameof(Buchungsregel));
                // Keeps RowSelected equal to whether a rule is selected.
                RowSelected = _buchungsregel != null;
            }
        }

        public bool RowSelected
        {
            get
            {
                return _rowSelected;
            }
            set
            {
                if (value == _rowSelected)
                {
                    return;
                }

                _rowSelected = value;
                OnPropertyChanged(nameof(RowSelected));
            }
        }

        private void FillGebäuden()
        {
            var data = GebäudeViewModel.GetList(_helper.Gebäuden).ToList();
            // Id 0 is the marker that FillBuchungsregeln treats as no building filter.
            var g = new Gebäude { Id = 0, Bezeichnung = "Alle Gebäude" };
            data.Insert(0, new GebäudeViewModel(g));
            Gebäuden = data;
            // Selecting the first entry goes through the setter and triggers the first
            // FillBuchungsregeln.
            Gebäude = Gebäuden[0];
        }

        /// <summary>
        /// Reloads the whole list, so an edited rule appears in its sorted position and under the
        /// current filter.
        /// </summary>
        public void BuchungsregelEdited()
        {
            FillBuchungsregeln();
        }

        private void FillBuchungsregeln()
        {
            var manager = new BuchungsregelManager(_database);
            var data = manager.SelectKomplett();
            // Sorts with the default ordering of Buchungsregel; filtering afterwards keeps that
            // order.
            data.Sort();
            if (Gebäude != null && Gebäude.Id != 0)
            {
                // For example, building Id 5 keeps only rules whose GebäudeId is 5.
                data = data.FindAll(x => x != null && x.GebäudeId == Gebäude.Id);
            }

            // Called before the rules are wrapped, so the view models read the names the helper
            // fills in, and only for the rules that remain.
            _helper.FillBezeichnungen(data);
            Buchungsregeln = BuchungsregelViewModel.GetCollection(data);
        }
    }
}
