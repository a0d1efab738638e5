/*
 * Serializable record of one consumption value for a Wohnung under one Umlageschlüssel, both
 * referenced by id. Only Verbrauch raises a change notification, and it compares with
 * double.Equals, so a repeated NaN does not notify.
 */
using System;
using Lib.ViewModels;

namespace Lib.Model
{
    [Serializable]
    public class WohnungVerbrauch : EditableViewModel
    {
        #region Felder

        private double _verbrauch;

        #endregion Felder

        public int WohnungId { get; set; }
        public int UmlageschlüsselId { get; set; }

        #region Eigenschaften

        public double Verbrauch
        {
            get => _verbrauch;
            set
            {
                if (value.Equals(_verbrauch)) return;
                _verbrauch = value;
                OnPropertyChanged(nameof(Verbrauch));
            }
        }

        #endregion Eigenschaften
    }
}
