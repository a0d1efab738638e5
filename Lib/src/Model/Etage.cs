/*
 * Floor entry with a single notifying Bezeichnung, which is used both for display and for sorting.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Lib.ViewModels;

namespace Lib.Model {
    [Serializable]
    public class Etage : EditableViewModel, IComparable<Etage> {
        public string Bezeichnung {
            get => _bezeichnung;
            set { if (value == _bezeichnung) return; _bezeichnung = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Uses a current-culture comparison, in which a null Bezeichnung sorts before any text. A
        /// null other throws NullReferenceException.
        /// </summary>
        public int CompareTo(Etage other) => string.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
        public override string ToString() => Bezeichnung;


        #region Write-back fields
        private string _bezeichnung;
        #endregion
    }
}
