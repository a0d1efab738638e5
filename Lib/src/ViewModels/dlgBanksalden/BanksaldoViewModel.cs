/*
 * Holds one row of the balance dialog: a bank account with its stored Saldo, the balance computed
 * from its bookings, and a selection flag. A row counts as differing only when the two balances
 * are more than 0.005 apart. Ausgewählt raises AusgewähltChanged only on a real change, after
 * PropertyChanged.
 */
using System;
using Lib.Model;

namespace Lib.ViewModels.dlgBanksalden
{
    public class BanksaldoViewModel : BaseViewModel
    {
        private readonly Bankkonto _bankkonto;
        private bool _ausgewählt;

        public event EventHandler<EventArgs>? AusgewähltChanged;

        public BanksaldoViewModel(Bankkonto bankkonto, double saldo, bool ausgewählt)
        {
            _bankkonto = bankkonto;
            SaldoBerechnet = saldo;
            // No handler can be attached yet, so this initial value reaches no AusgewähltChanged
            // listener.
            Ausgewählt = ausgewählt;
        }

        public bool Ausgewählt
        {
            get => _ausgewählt;
            set
            {
                if (value == _ausgewählt) return;
                _ausgewählt = value;
                OnPropertyChanged(nameof(Ausgewählt));
                AusgewähltChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool AusgewähltUndDifferent => IstDifferent && Ausgewählt;

        public Bankkonto Original => _bankkonto;
        public string Bezeichnung => _bankkonto.DisplayTextohneSaldo;
        public double SaldoGespeichert => _bankkonto.Saldo;
        public double SaldoBerechnet { get; set; }
        /// <summary>
        /// Positive when the stored balance is higher than the computed one.
        /// </summary>
        public double Differenz => SaldoGespeichert - SaldoBerechnet;

        /// <summary>
        /// For example, a stored 100.00 against a computed 99.99 gives 0.01, which counts as
        /// different. A stored 100.004 against a computed 100.00 gives 0.004, which does not.
        /// </summary>
        public bool IstDifferent => Math.Abs(Differenz) > 0.005;
    }
}
