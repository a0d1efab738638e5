/*
 * View model for a letter type that holds a name and a description; each setter raises a change
 * notification only when the value actually differs.
 */
using Lib.ViewModels;

namespace Lib.Model.Serienbirefe
{
    public class Briefart : EditableViewModel
    {
        private string _beschreibung;

        #region Felder

        private string _bezeichnung;

        #endregion Felder

        #region Eigenschaften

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

        public string Beschreibung
        {
            get => _beschreibung;
            set
            {
                if (value == _beschreibung) return;
                _beschreibung = value;
                OnPropertyChanged(nameof(Beschreibung));
            }
        }

        #endregion Eigenschaften

        #region Base

        /// <summary>
        /// Shows the Bezeichnung, which is null if it was never set.
        /// </summary>
        public override string ToString()
        {
            return Bezeichnung;
        }

        /// <summary>
        /// MemberwiseClone copies every field, base class fields included, so reference-type fields
        /// are shared with the original rather than duplicated.
        /// </summary>
        public Briefart ShallowCopy()
        {
            return (Briefart) MemberwiseClone();
        }

        #endregion Base
    }
}
