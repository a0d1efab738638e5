/*
 * Lets the user pick contracts for a mail merge from a list handed in by the caller. That full
 * list stays in _verträgeAll. Each change of building, building-filter switch, quick search or
 * contract filter rebuilds Verträge from it through FillVerträgeGefiltert. The view's
 * multi-selection lands in VerträgeSelected, which SelectAll, SelectNothing and
 * GetSelektierteVerträge read and write. The title and the checkbox text say "Mieter" or
 * "Eigentümer" depending on the constructor flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Reports.Serienbriefe;

namespace Lib.ViewModels.Serienbriefe
{
    public class DlgMieterAuswahlViewModel : BaseViewModel
    {
        private readonly Database _database;

        [NotNull]
        private readonly List<VertragViewModel> _verträgeAll;

        private List<VertragViewModel> _verträge;
        private List<GebäudeViewModel> _gebäuden;
        private GebäudeViewModel _gebäude;
        private bool _gebäudefilterAktiv;
        private string _schnellsuche;
        private string _textGebäude;
        private string _title;
        private VertragFilter _vertragFilter;
        private object[] _verträgeSelected;
        private VertragViewModel _vertrag;
        private VertragViewModel _vertragAktiv;

        public DlgMieterAuswahlViewModel([NotNull] List<VertragViewModel> list, bool istMieter)
        {
            string text = istMieter ? "Mieter" : "Eigentümer";
            Title = "Serienbriefe - " + text + " wählen";
            TextGebäude = "Nur " + text + " aus folgendem Gebäude anzeigen";
            _database = Global.Database;
            _verträgeAll = list;

            LoadData();
        }

        /// <summary>
        /// Keeps only selected items that are VertragViewModel instances. A null selection gives an
        /// empty list, not null.
        /// </summary>
        public List<VertragViewModel> GetSelektierteVerträge()
        {
            var verträge = new List<VertragViewModel>();
            if (VerträgeSelected != null)
            {
                foreach (var x in VerträgeSelected)
                {
                    if (x is VertragViewModel vertrag)
                        verträge.Add(vertrag);
                }
            }
            return verträge;
        }

        public void SelectAll()
        {
            // Selects only the contracts that pass the current filters, as a snapshot array.
            var list = Verträge.ToArray();
            VerträgeSelected = list;
        }

        public void SelectNothing()
        {
            // Clears the multi-selection as well as the single current contract and the active
            // contract.
            VerträgeSelected = null;
            Vertrag = null;
            VertragAktiv = null;
        }

        public string Title
        {
            get => _title;
            set
            {
                if (value == _title) return;
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string TextGebäude
        {
            get => _textGebäude;
            set
            {
                if (value == _textGebäude) return;
                _textGebäude = value;
                OnPropertyChanged("TextGebäude");
            }
        }

        /// <summary>
        /// Typed as object[] so it can take the view's selected items directly.
        /// </summary>
        public object[] VerträgeSelected
        {
            get => _verträgeSelected;
            set
            {
                if (Equals(value, _verträgeSelected)) return;
                _verträgeSelected = value;
                OnPropertyChanged("VerträgeSelected");
            }
        }

        public VertragViewModel Vertrag
        {
            get => _vertrag;
            set
            {
                if (Equals(value, _vertrag)) return;
                _vertrag = value;
                OnPropertyChanged("Vertrag");
            }
        }

        public VertragViewModel VertragAktiv
        {
            get => _vertragAktiv;
            set
            {
                if (Equals(value, _vertragAktiv)) return;
                _vertragAktiv = value;
                OnPropertyChanged("VertragAktiv");
            }
        }

        public List<VertragViewModel> Verträge
        {
            get => _verträge;
            set
            {
                if (Equals(value, _verträge)) return;
                _verträge = value;
                OnPropertyChanged("Verträge");
            }
        }

        public List<GebäudeViewModel> Gebäuden
        {
            get => _gebäuden;
            set
            {
                if (Equals(value, _gebäuden)) return;
                _gebäuden = value;
                OnPropertyChanged("Gebäuden");
            }
        }

        public GebäudeViewModel Gebäude
        {
            get => _gebäude;
            set
            {
                if (Equals(value, _gebäude)) return;
                _gebäude = value;
                OnPropertyChanged("Gebäude");
                // Changing the building, the building switch, the quick search or the contract
                // filter re-runs the filter. Errors go to OnException instead of escaping the
                // setter.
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
                OnPropertyChanged("GebäudefilterAktiv");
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
                OnPropertyChanged("Schnellsuche");
                FilterChanged();
            }
        }

        public VertragFilter VertragFilter
        {
            get => _vertragFilter;
            set
            {
                if (value == _vertragFilter) return;
                _vertragFilter = value;
                OnPropertyChanged("VertragFilter");
                FilterChanged();
            }
        }

        #region Privates

        private void LoadData()
        {
            LoadGebäuden();
            // This call is still needed after LoadGebäuden. The Gebäude setter only filters when
            // the value changes, and with no buildings Gebäude is never set at all.
            FillVerträgeGefiltert();
        }

        private void LoadGebäuden()
        {
            var gebäuden = new GebäudenManager(_database).SelectSortiertAktive();
            Gebäuden = GebäudeViewModel.GetList(gebäuden);

            if (Gebäuden.Count > 0 && Gebäuden[0] != null)
            {
                // Falls back to the first building when no global building is set. If the global
                // id matches no active building, Gebäude stays null and the building filter is
                // skipped.
                int aktuelleGebäudeId = Global.GebäudeId ?? Gebäuden[0].Id;
                Gebäude = Gebäuden.FirstOrDefault(x => x?.Id == aktuelleGebäudeId);
            }
        }

        private void FilterChanged()
        {
            try
            {
                FillVerträgeGefiltert();
            }
            catch (Exception exception)
            {
                OnException(exception);
            }
        }

        private void FillVerträgeGefiltert()
        {
            //Filter wird auf Basis all Verträge angewendet:
            var liste = _verträgeAll;
            // The building filter is off by default and is also skipped while no building is
            // chosen.
            if (GebäudefilterAktiv && Gebäude != null)
                liste = liste.FindAll(x => x != null && x.Vertrag.GebäudeId == Gebäude.Id);

            // Active means started by today and not yet ended, with a missing end date counting as
            // open. Inactive means starting after today or having ended before today. A started
            // contract without an end date is therefore only ever active, because comparing a null
            // end date yields false. Any other filter value leaves the list as it is.
            if (VertragFilter == VertragFilter.nurAktive)
                liste = liste.FindAll(x => x?.Vertrag != null
                && x.Vertrag.Von <= DateTime.Today
                && (x.Vertrag.Bis == null || x.Vertrag.Bis >= DateTime.Today));
            else if (VertragFilter == VertragFilter.nurInaktive)
                liste = liste.FindAll(x => x?.Vertrag != null
                    && (x.Vertrag.Von > DateTime.Today || x.Vertrag.Bis < DateTime.Today));

            if (!string.IsNullOrEmpty(Schnellsuche))
            {
                // Case-insensitive substring match over six name and address fields, with nulls
                // treated as empty. For example, "berg" matches a place named "Heidelberg".
                string small = Schnellsuche.ToLower();
                liste = liste.FindAll(x => x != null
                                           && ((x.Firma ?? "").ToLower().Contains(small)
                                               || (x.Nachname ?? "").ToLower().Contains(small)
                                               || (x.Vorname ?? "").ToLower().Contains(small)
                                               || (x.Ort ?? "").ToLower().Contains(small)
                                               || (x.Plz ?? "").ToLower().Contains(small)
                                               || (x.Straße ?? "").ToLower().Contains(small)));
            }

            // When no filter applies, liste is still _verträgeAll itself, so Verträge then refers
            // to the full list rather than a copy.
            Verträge = liste;
        }

        #endregion
    }
}
