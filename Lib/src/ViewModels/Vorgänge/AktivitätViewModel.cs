/*
 * Wraps one Aktivität model object for data binding. Every property reads from and writes straight
 * into the wrapped instance, so edits reach the model without a copy or commit step. Setters
 * compare first and raise a change notification only when the value differs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using Lib.Model;

namespace Lib.ViewModels.Vorgänge
{
    public class AktivitätViewModel : NotifyPropertyChange
    {
        public AktivitätViewModel(Aktivität aktivität)
        {
            // The instance is kept, not copied. Changes made elsewhere to the same object show in
            // the getters but raise no notification.
            Original = aktivität;
        }

        public Aktivität Original { get; }

        public int VorgangId {
            get => Original.VorgangId;

            set
            {
                if (value == Original.VorgangId) return;

                Original.VorgangId = value;

                OnPropertyChanged(nameof(VorgangId));
            }
        }

        public int AktivitätsartId
        {
            get => Original.AktivitätsartId;

            set
            {
                if (value == Original.AktivitätsartId) return;

                Original.AktivitätsartId = value;

                OnPropertyChanged(nameof(AktivitätsartId));
            }
        }

        /// <summary>
        /// The attribute is metadata for validation. The setter below stores a string of any
        /// length.
        /// </summary>
        [MaxLength(255)]
        public string Beschreibung
        {
            get => Original.Beschreibung;

            set
            {
                if (value == Original.Beschreibung) return;

                Original.Beschreibung = value;

                OnPropertyChanged(nameof(Beschreibung));
            }
        }

        public int OrderNr
        {
            get => Original.OrderNr;

            set
            {
                if (value == Original.OrderNr) return;

                Original.OrderNr = value;

                OnPropertyChanged(nameof(OrderNr));
            }
        }

        public DateTime? FälligAm
        {
            get => Original.FälligAm;

            set
            {
                if (value == Original.FälligAm) return;

                Original.FälligAm = value;

                OnPropertyChanged(nameof(FälligAm));
            }
        }

        public Boolean IstTermin
        {
            get => Original.IstTermin;

            set
            {
                if (value == Original.IstTermin) return;

                Original.IstTermin = value;

                OnPropertyChanged(nameof(IstTermin));
            }
        }

        /// <summary>
        /// Derived from ErledigtAm rather than stored: an activity counts as done when a completion
        /// date is set.
        /// </summary>
        public Boolean IstErledigt
        {
            get => Original.ErledigtAm.HasValue;

            set
            {
                // The early return keeps an existing completion date, so setting true on an
                // activity that is already done leaves its date as it is.
                if (value == Original.ErledigtAm.HasValue) return;

                // True stamps today's date with no time part and false clears the date.
                if (value)
                    Original.ErledigtAm = DateTime.Today;
                else
                    Original.ErledigtAm = null;
                
                OnPropertyChanged(nameof(IstErledigt));
            }
        }

        /// <summary>
        /// Builds one wrapper per element in the same order. An empty list gives an empty result.
        /// </summary>
        public static List<AktivitätViewModel> GetList(List<Aktivität> list)
        {
            var result = new List<AktivitätViewModel>();

            foreach (var aktivität in list)
            {
                result.Add(new AktivitätViewModel(aktivität));
            }

            return result;
        }
    }
}
