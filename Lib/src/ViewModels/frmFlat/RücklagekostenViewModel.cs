/*
 * Turns reserve cost entries into editable rows for binding. Unlike KostenViewModel, the setters
 * write straight into the wrapped Wohnungskosten with no equality check, no PropertyChanged and no
 * veto event, so bound controls see changes only when they read again. GetViewModels wraps each
 * list entry in order and does not filter nulls.
 */
using Lib.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Lib.ViewModels.frmFlat
{
    public class RücklagekostenViewModel
    {
        private readonly Wohnungskosten _wohnungskosten;

        public RücklagekostenViewModel(Wohnungskosten wohnungskosten)
        {
            _wohnungskosten = wohnungskosten;
        }

        [Browsable(false)]
        public Wohnungskosten Original => _wohnungskosten;

        public int? GebäudekontoId
        {
            get => _wohnungskosten.GebäudekontoId;
            set => _wohnungskosten.GebäudekontoId = value;
        }

        public double Betrag
        {
            get => _wohnungskosten.Betrag;
            set => _wohnungskosten.Betrag = value;
        }

        /// <summary>
        /// Sets the column header a bound grid shows for this property.
        /// </summary>
        [DisplayName("Gültig ab")]
        public DateTime GueltigAb
        {
            get => _wohnungskosten.GültigAb;
            set => _wohnungskosten.GültigAb = value;
        }

        public static BindingList<RücklagekostenViewModel> GetViewModels(List<Wohnungskosten> kostenList)
        {
            var bindingList = new BindingList<RücklagekostenViewModel>();
            foreach (var kosten in kostenList)
            {
                bindingList.Add(new RücklagekostenViewModel(kosten));
            }

            return bindingList;
        }
    }
}
