/*
 * Describes one activity step within a kind of case: the kind of case, the kind of activity, a
 * description and a sort position. It implements a stable ordering for lists of such steps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Lib.ViewModels;

namespace Lib.Model
{
    public class VorgangAktivität : EditableViewModel, IComparable<VorgangAktivität>
    {
        private int _vorgangsartId;
        private int _aktivitätsartId;
        private string _beschreibung;
        private int _orderNr;

        public int VorgangsartId
        {
            get => _vorgangsartId;
            set
            {
                if (value == _vorgangsartId) return;
                _vorgangsartId = value;
                OnPropertyChanged();
            }
        }
        public int AktivitätsartId
        {
            get => _aktivitätsartId;
            set
            {
                if (value == _aktivitätsartId) return;
                _aktivitätsartId = value;
                OnPropertyChanged();
            }
        }
        [MaxLength(255)]
        public string Beschreibung
        {
            get => _beschreibung;
            set
            {
                if (value == _beschreibung) return;
                _beschreibung = value;
                OnPropertyChanged();
            }
        }
        public int OrderNr
        {
            get => _orderNr;
            set
            {
                if (value == _orderNr) return;
                _orderNr = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public int CompareTo(VorgangAktivität other)
        {
            // Sorts by OrderNr ascending and, on equal positions, by the Id from
            // EditableViewModel. Example: two steps both at OrderNr 2 with Id 7 and Id 5 order as
            // 5, then 7. other must not be null.
            var erg = OrderNr.CompareTo(other.OrderNr);
            if (erg == 0)
                erg = Id.CompareTo(other.Id);
            return erg;
        }
    }
}
