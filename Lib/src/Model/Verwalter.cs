/*
 * Serializable view model holding a property manager's company, name, address and contact data as
 * plain strings. Each setter stores the value and raises a change notification only when it
 * differs from the stored one, so assigning the same text twice notifies once. No setter validates
 * or trims its input. AdresseVollständig is the only derived value and is recalculated on every
 * read.
 */
using System;
using System.ComponentModel;
using Lib.ViewModels;

namespace Lib.Model
{
    [Serializable]
    public class Verwalter : EditableViewModel
    {
        #region Felder

        private string _email;
        private string _firma;
        private string _homepage;
        private string _mobilfunk;
        private string _nachname;
        private string _ort;
        private string _plz;
        private string _steuernummer;
        private string _strasse;
        private string _telefax;
        private string _telefon;
        private string _vorname;

        #endregion Felder

        /// <summary>
        /// Browsable(false) hides it from property grids and similar designers. It is a plain
        /// auto-property without notification.
        /// </summary>
        [Browsable(false)]
        public string StringId { get; set; }

        /// <summary>
        /// Setters compare with ==, which for strings is ordinal value equality, so a change in
        /// letter case alone counts as a change.
        /// </summary>
        public string Firma
        {
            get => _firma;
            set
            {
                if (value == _firma) return;
                _firma = value;
                OnPropertyChanged(nameof(Firma));
            }
        }

        public string Vorname
        {
            get => _vorname;
            set
            {
                if (value == _vorname) return;
                _vorname = value;
                OnPropertyChanged(nameof(Vorname));
            }
        }

        public string Nachname
        {
            get => _nachname;
            set
            {
                if (value == _nachname) return;
                _nachname = value;
                OnPropertyChanged(nameof(Nachname));
            }
        }

        public string Strasse
        {
            get => _strasse;
            set
            {
                if (value == _strasse) return;
                _strasse = value;
                OnPropertyChanged(nameof(Strasse));
            }
        }

        /// <summary>
        /// Kept as a string, so leading zeros survive. No format is enforced.
        /// </summary>
        public string Plz
        {
            get => _plz;
            set
            {
                if (value == _plz) return;
                _plz = value;
                OnPropertyChanged(nameof(Plz));
            }
        }

        public string Ort
        {
            get => _ort;
            set
            {
                if (value == _ort) return;
                _ort = value;
                OnPropertyChanged(nameof(Ort));
            }
        }

        public string Telefon
        {
            get => _telefon;
            set
            {
                if (value == _telefon) return;
                _telefon = value;
                OnPropertyChanged(nameof(Telefon));
            }
        }

        public string Telefax
        {
            get => _telefax;
            set
            {
                if (value == _telefax) return;
                _telefax = value;
                OnPropertyChanged(nameof(Telefax));
            }
        }

        public string Mobilfunk
        {
            get => _mobilfunk;
            set
            {
                if (value == _mobilfunk) return;
                _mobilfunk = value;
                OnPropertyChanged(nameof(Mobilfunk));
            }
        }

        public string Email
        {
            get => _email;
            set
            {
                if (value == _email) return;
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public string Homepage
        {
            get => _homepage;
            set
            {
                if (value == _homepage) return;
                _homepage = value;
                OnPropertyChanged(nameof(Homepage));
            }
        }

        public string Steuernummer
        {
            get => _steuernummer;
            set
            {
                if (value == _steuernummer) return;
                _steuernummer = value;
                OnPropertyChanged(nameof(Steuernummer));
            }
        }

        /// <summary>
        /// True only when Strasse, Plz and Ort are all non-empty. A value made only of spaces still
        /// counts as filled, and the name, phone and email fields are not checked.
        /// </summary>
        public bool AdresseVollständig => !String.IsNullOrEmpty(Strasse) && !String.IsNullOrEmpty(Plz) && !String.IsNullOrEmpty(Ort);
    }
}
