/*
 * Records an allocation account's balance on a given date. Instances sort by date and can be
 * copied, optionally with the balance scaled by a share. Setters notify only on real changes.
 */
using System;

namespace Lib.Model
{
    [Serializable]
    public class UmlagekontoBestand : ViewModels.EditableViewModel, IComparable<UmlagekontoBestand>
    {
        #region Member
        private int _umlagekontoId;
        private DateTime _datum;
        private double _bestand;
        #endregion

        #region Konstruktor
        public UmlagekontoBestand()
        {

        }

        /// <summary>
        /// Assigns through the properties, so notifications are raised during construction;
        /// UmlagekontoId stays 0 until set.
        /// </summary>
        public UmlagekontoBestand(DateTime datum, double bestand)
        {
            Datum = datum;
            Bestand = bestand;
        }
        #endregion

        #region Properties
        public int UmlagekontoId
        {
            get { return _umlagekontoId; }
            set
            {
                if (value == _umlagekontoId) return;
                _umlagekontoId = value;
                OnPropertyChanged("UmlagekontoId");
            }
        }

        public DateTime Datum
        {
            get { return _datum; }
            set
            {
                if (value.Equals(_datum)) return;
                _datum = value;
                OnPropertyChanged("Datum");
            }
        }

        public double Bestand
        {
            get { return _bestand; }
            set
            {
                if (value.Equals(_bestand)) return;
                _bestand = value;
                OnPropertyChanged("Bestand");
            }
        }
        #endregion

        /// <summary>
        /// Copies first and then scales only the copy's Bestand: with 1200 and anteil 0.25, the
        /// copy holds 300 and the source keeps 1200. Setting Bestand on the copy raises a
        /// notification on the copy.
        /// </summary>
        public UmlagekontoBestand GetCopy(double anteil)
        {
            UmlagekontoBestand result = GetCopy();
            result.Bestand = result.Bestand*anteil;
            return result;
        }

        public UmlagekontoBestand GetCopy()
        {
            // MemberwiseClone is shallow: every field, including those declared in the base class,
            // is copied as is, and reference-type fields end up pointing to the same objects.
            return (UmlagekontoBestand)MemberwiseClone();
        }

        #region IComparable<Bestand> Member

        /// <summary>
        /// Orders by Datum only, so two balances on the same date compare as 0; a null other
        /// throws.
        /// </summary>
        public int CompareTo(UmlagekontoBestand other)
        {
            return Datum.CompareTo(other.Datum);
        }
        #endregion
    }
}
