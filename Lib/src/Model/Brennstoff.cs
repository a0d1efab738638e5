/*
 * Describes a fuel by name, heating value and consumption unit, with flags for stock fuels, system
 * entries and CO2 duty. Each setter compares the new value with the stored one and raises a
 * notification only on a real change, so rebinding the same value stays silent. Objects sort by
 * name. System entries are reported as not editable through IsEnabled.
 */
using System;

namespace Lib.Model
{
    [Serializable]
    public class Brennstoff : ViewModels.EditableViewModel, IComparable<Brennstoff>
    {
        #region Member
        /// <summary>
        /// Holds only the key; the Verbrauchseinheit object at the end of the class is a separate
        /// auto-property and is not kept in sync with this id.
        /// </summary>
        private int _verbrauchseinheitId;
        private string _bezeichnung;
        private double _heizwert;
        private bool _istVorratsbrennstoff;
        private bool _istSystem;
        private bool _co2Pflicht;
        #endregion

        #region Properties
        public int VerbrauchseinheitId
        {
            get { return _verbrauchseinheitId; }
            set
            {
                if (value == _verbrauchseinheitId) return;
                _verbrauchseinheitId = value;
                OnPropertyChanged("VerbrauchseinheitId");
            }
        }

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

        public double Heizwert
        {
            get { return _heizwert; }
            set
            {
                // Equals is used instead of == because NaN.Equals(NaN) is true, so setting NaN
                // twice does not notify a second time, while == would always treat NaN as changed.
                if (value.Equals(_heizwert)) return;
                _heizwert = value;
                OnPropertyChanged("Heizwert");
            }
        }

        public bool IstVorratsbrennstoff
        {
            get { return _istVorratsbrennstoff; }
            set
            {
                if (value == _istVorratsbrennstoff) return;
                _istVorratsbrennstoff = value;
                OnPropertyChanged("IstVorratsbrennstoff");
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

        public bool Co2Pflicht
        {
            get { return _co2Pflicht; }
            set
            {
                if (value == _co2Pflicht) return;
                _co2Pflicht = value;
                OnPropertyChanged("Co2Pflicht");
            }
        }
        #endregion

        #region IComparable<Brennstoff> Member
        /// <summary>
        /// A null Bezeichnung sorts before any text under string.Compare, but a null other throws,
        /// so lists to be sorted must not contain null entries.
        /// </summary>
        public int CompareTo(Brennstoff other)
        {
            return string.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
        }
        #endregion

	    public override string ToString()
	    {
		    // If Verbrauchseinheit is null, interpolation inserts an empty string, giving for
		    // example "Holz (4.2 kWh / )".
		    return $"{Bezeichnung} ({Heizwert} kWh / {Verbrauchseinheit})";
	    }

        #region extended properties
        /// <summary>
        /// Computed on each read, and the IstSystem setter does not raise a notification for
        /// IsEnabled, so bound controls only see the new state after a full refresh.
        /// </summary>
        public bool IsEnabled
        {
            get { return !IstSystem; }
        }

        public Verbrauchseinheit Verbrauchseinheit { get; set; }
        #endregion
    }
}
