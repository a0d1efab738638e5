/*
 * Represents one preview row that sets a flat's newly computed charge against its previous value,
 * so a user can decide whether to adopt it. The row classifies itself. It is red when an old value
 * starts on exactly the same date as the new one, yellow when the amounts are equal, and green
 * otherwise. Übernehmen starts true only for green rows and raises PropertyChanged when it
 * changes, so a bound view stays in step.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;

namespace Lib.Reports.Einzelwirtschaftsplan
{
    using Wohnung = Lib.Model.Wohnung;

    public class BeschlusswertVorschau : INotifyPropertyChanged
    {
        [NotNull] private readonly Wohnung _wohnung;
        private bool _übernehmen;

        //Beschlusswert neu, Beschlusswert alt, Beschluss-Datum, Konflikt?
        public BeschlusswertVorschau([NotNull]Wohnung wohnung, [NotNull]Wohnungskosten kostenNeu, [CanBeNull] Wohnungskosten kostenAlt, string gebäudekonto)
       {
           _wohnung = wohnung;
            KostenNeu = kostenNeu;
           KostenAlt = kostenAlt;
            Gebäudekonto = gebäudekonto;

            // The value is set through the property so that it starts from IstGrün. No handler can
            // be attached yet, so any event raised here reaches nobody.
            Übernehmen = IstGrün;
       }

        [NotNull]
        public Wohnungskosten KostenNeu { get; }

        [CanBeNull]
        public Wohnungskosten KostenAlt { get; }

        public string Wohnung => _wohnung.BezeichnungMitNummer;
       
        public string Typ => KostenNeu.Typ.ToString();

        public string Gebäudekonto { get; }

        [DisplayName("Betrag alt")]
        public double? BetragAlt => KostenAlt?.Betrag;

        [DisplayName("ab")]
        public DateTime? Ab => KostenAlt?.GültigAb;

        [DisplayName("Betrag neu")]
        public double Betrag => KostenNeu.Betrag;

        [DisplayName("Gültig ab")]
        public DateTime GültigAb => KostenNeu.GültigAb;
        
        public bool Übernehmen
        {
            get { return _übernehmen; }
            set
            {
                // Assigning the current value returns early and raises no PropertyChanged.
                if (value == _übernehmen) return;
                _übernehmen = value;
                OnPropertyChanged(nameof(Übernehmen));
            }
        }

        public bool IstKonflikt
        {
            get
            {
                DateTime gültigAb = GültigAb;
                DateTime? ab = Ab;
                // There is no conflict without an old charge. With one, only an identical
                // date-time counts: old and new both valid from the same midnight is a conflict,
                // one day apart is not.
                return ab != null && gültigAb == (DateTime) ab;
            }
        }
        
        public bool IstRed => IstKonflikt;

        /// <summary>
        /// Betrag.Equals takes the nullable as an object, so a missing old amount is never equal.
        /// For example, 120.0 against 120.0 is yellow, against null it is green, and against
        /// 120.004 it is also green, because the comparison is exact.
        /// </summary>
        public bool IstGelb => IstKonflikt == false && Betrag.Equals(BetragAlt);

        public bool IstGrün => IstKonflikt == false && !Betrag.Equals(BetragAlt);

        /// <summary>
        /// A missing old amount counts as 0, so a new amount of 150 with no old amount gives 150.
        /// </summary>
        public double Differenz => Betrag - BetragAlt.GetValueOrDefault();

        #region interface INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
