/*
 * Makes apartment cost entries editable in a bound grid. Each setter writes straight into the
 * wrapped Wohnungskosten, so edits change the model object itself. Account, amount and remark
 * raise PropertyChanged only when the value really differs. A date change first goes through the
 * static DatumChanging event, whose handlers may veto it. GetCollection builds the list and skips
 * null entries.
 */
using Lib.Annotations;
using Lib.Events;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Lib.ViewModels.frmFlat
{
    public class KostenViewModel : BaseViewModel
    {
        public KostenViewModel([NotNull] Wohnungskosten wohnungskosten)
        {
            Original = wohnungskosten;
        }

        [Browsable(false)]
        [NotNull]
        public Wohnungskosten Original { get; }

        public int? GebäudekontoId
        {
            get => Original.GebäudekontoId;
            set
            {
                // The equality check stops a rebind or a same-value write from raising
                // PropertyChanged again.
                if (value == Original.GebäudekontoId) return;

                Original.GebäudekontoId = value;
                OnPropertyChanged(nameof(GebäudekontoId));
            }
        }

        public double Betrag
        {
            get => Original.Betrag;
            set
            {
                if (value.Equals(Original.Betrag)) return;

                Original.Betrag = value;
                OnPropertyChanged(nameof(Betrag));
            }
        }

        [DisplayName("Gültig ab")]
        public DateTime GueltigAb
        {
            get => Original.GültigAb;
            set
            {
                // A veto works through DatumEventArgs.Cancel: any handler can set it, and the
                // model then keeps its old date.
                if (value.Equals(Original.GültigAb)) return;
                var e = new DatumEventArgs(value);
                DatumChanging?.Invoke(this, e);
                if (e.Cancel)
                {
                    // On cancel the notification makes the bound control read the getter again,
                    // which brings back the unchanged old date in place of the rejected input.
                    OnPropertyChanged(nameof(GueltigAb));
                    return;
                }

                Original.GültigAb = value;
            }
        }

        public string Bemerkung
        {
            get => Original.Bemerkung;
            set
            {
                if (value == Original.Bemerkung) return;

                Original.Bemerkung = value;
                OnPropertyChanged(nameof(Bemerkung));
            }
        }
        
        /// <summary>
        /// Static, so a single subscription receives date changes from every KostenViewModel
        /// instance.
        /// </summary>
        public static event EventHandler<DatumEventArgs> DatumChanging;

        [NotNull]
        public static List<KostenViewModel> GetCollection([NotNull] List<Wohnungskosten> list)
        {
            var res = new List<KostenViewModel>();

            // Null list entries are dropped, so the result can be shorter than the input; an empty
            // input gives an empty list.
            foreach (var wohnungskosten in list.Where(x => x is not null))
                res.Add(new KostenViewModel(wohnungskosten));

            return res;
        }
    }
}
