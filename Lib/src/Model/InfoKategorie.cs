/*
 * Names an info category with an integer Typ and sorts categories by Bezeichnung using the current
 * culture. Only Bezeichnung raises change notifications.
 */
using System;
using Lib.ViewModels;

namespace Lib.Model
{
    public class InfoKategorie : EditableViewModel, IComparable<InfoKategorie>
    {
        private string _bezeichnung;

        public string Bezeichnung
        {
            get => _bezeichnung;
            set
            {
                if (value == _bezeichnung)
                    return;
                _bezeichnung = value;
                OnPropertyChanged();
            }
        }

        public int Typ { get; set; }

        /// <summary>
        /// other must not be null, because its Bezeichnung is read directly.
        /// </summary>
        public int CompareTo(InfoKategorie other)
        {
            return string.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
        }
    }
}
