/*
 * Serializable view model for an allocation key, holding a name, an optional GebäudeId, a
 * Verbrauchsart and flags; each setter notifies only on change. Sorting and display both go
 * through Bezeichnung, and BezeichnungMitArt adds the Verbrauchsart whenever it is not Keiner.
 */
using System;
using Lib.Enums;
using Lib.ViewModels;

namespace Lib.Model
{
    [Serializable]
    public class Umlageschlüssel : EditableViewModel, IComparable<Umlageschlüssel>
    {
        #region Felder

        private string _bezeichnung;
        /// <summary>
        /// Nullable, unlike Wohnung.GebäudeId, so a key can exist without any building id set.
        /// </summary>
        private int? _gebäudeId;
        private bool _standard;
        private bool _zeitabhaengig;
        private Verbrauchsart _verbrauchsart;
        private bool _systemstandard;

        #endregion Felder

        public int? GebäudeId
        {
            get => _gebäudeId;
            set
            {
                if (value == _gebäudeId) return;
                _gebäudeId = value;
                OnPropertyChanged(nameof(GebäudeId));
            }
        }

        public string Bezeichnung
        {
            get => _bezeichnung;
            set
            {
                if (value == _bezeichnung) return;
                _bezeichnung = value;
                OnPropertyChanged(nameof(Bezeichnung));
            }
        }

        public bool IstStandard
        {
            get => _standard;
            set
            {
                if (value == _standard) return;
                _standard = value;
                OnPropertyChanged(nameof(IstStandard));
            }
        }

        public bool IstSystem
        {
            // Backed by _systemstandard. Here and for IstStandard, the field names differ from the
            // property names.
            get => _systemstandard;
            set
            {
                if (value == _systemstandard) return;
                _systemstandard = value;
                OnPropertyChanged(nameof(IstSystem));
            }
        }

        public bool IstZeitabhängig
        {
            get => _zeitabhaengig;
            set
            {
                if (value == _zeitabhaengig) return;
                _zeitabhaengig = value;
                OnPropertyChanged(nameof(IstZeitabhängig));
            }
        }

        public Verbrauchsart Verbrauchsart
        {
            get => _verbrauchsart;
            set
            {
                if (value == _verbrauchsart) return;
                _verbrauchsart = value;
                OnPropertyChanged(nameof(Verbrauchsart));
            }
        }

        public string BezeichnungMitArt
        {
            get
            {
                // Keiner adds nothing. Any other value appends the enum member's name in
                // parentheses after Bezeichnung, and the text is rebuilt on each read.
                if (Verbrauchsart == Verbrauchsart.Keiner) return Bezeichnung;

                return $"{Bezeichnung} ({Verbrauchsart})";
            }
        }

        #region Base

        public int CompareTo(Umlageschlüssel other)
        {
            // Culture-aware comparison of Bezeichnung. A null Bezeichnung sorts before any text,
            // and a null other throws.
            return String.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
        }

        public override string ToString()
        {
            // Returns an empty string rather than null when no Bezeichnung is set.
            return Bezeichnung ?? "";
        }

        #endregion Base
    }
}
