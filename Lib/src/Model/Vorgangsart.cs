/*
 * Names one kind of case. It sorts by name using current-culture rules and shows that name as its
 * text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Lib.ViewModels;

namespace Lib.Model
{
    public class Vorgangsart : EditableViewModel, IComparable<Vorgangsart>
    {
        private string _bezeichnung;

        [MaxLength(40)]
        public string Bezeichnung
        {
            get => _bezeichnung;
            set
            {
                if (value == _bezeichnung) return;
                _bezeichnung = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A plain property without change notification, unlike Bezeichnung.
        /// </summary>
        public bool IstSystem { get; set; }

        public int CompareTo(Vorgangsart other)
        {
            return string.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// Inverse of IstSystem: entries flagged as system entries report false here.
        /// </summary>
        public bool IsEnabled => !IstSystem;

        public override string ToString()
        {
            return Bezeichnung;
        }
    }
}
