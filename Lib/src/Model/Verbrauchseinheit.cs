/*
 * Names a consumption unit and marks whether it is a system entry; sorting and display both use
 * the name. System entries report IsEnabled as false.
 */
using System;

namespace Lib.Model
{
    [Serializable]
    public class Verbrauchseinheit : ViewModels.EditableViewModel, IComparable<Verbrauchseinheit>
    {
        #region Member
        private string _bezeichnung;
        private bool _istSystem;
        #endregion

        #region Properties
        public string Bezeichnung
        {
            get { return _bezeichnung; }
            set
            {
                if (value == _bezeichnung) return;
                _bezeichnung = value;
                OnPropertyChanged("Bezeichnung");
            }
        }

        public bool IstSystem
        {
            get { return _istSystem; }
            set
            {
                if (value == _istSystem) return;
                _istSystem = value;
                OnPropertyChanged("IstSystem");
            }
        }
        #endregion

        #region IComparable<Verbrauchseinheit> Member
        /// <summary>
        /// Culture-sensitive, so the order depends on the current culture; a null Bezeichnung sorts
        /// first and a null other throws.
        /// </summary>
        public int CompareTo(Verbrauchseinheit other)
        {
            return string.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
        }
        #endregion

        public override string ToString()
        {
            return Bezeichnung;
        }

        /// <summary>
        /// Computed from IstSystem on every read; the IstSystem setter does not notify IsEnabled.
        /// </summary>
        public bool IsEnabled
        {
            get { return !IstSystem; }
        }
    }
}
