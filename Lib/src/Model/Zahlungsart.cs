/*
 * Names one payment method and can flag it as a system entry. It sorts by name using
 * current-culture rules.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Lib.ViewModels;

namespace Lib.Model
{
    [Serializable]
    public class Zahlungsart : EditableViewModel, IComparable<Zahlungsart>
    {
        private string _bezeichnung;
        private bool _istSystem;

        [MaxLength(30)]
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

        public bool IstSystem
        {
            get => _istSystem;
            set
            {
                if (value == _istSystem) return;
                _istSystem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed from IstSystem on each read, so a system payment method reports false.
        /// </summary>
        public bool IsEnabled => !IstSystem;

        /// <inheritdoc />
        public int CompareTo(Zahlungsart other)
        {
            return string.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
        }
    }
}
