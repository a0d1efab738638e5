/*
 * Presents a building account together with the details of its bank account for display. GetList
 * builds a list ordered with main accounts first and then by bank name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lib.Model;

namespace Lib.ViewModels.frmGebäude
{
    public class GebäudekontoViewModel_ : BaseViewModel
    {
        private readonly Bankkonto _bankkonto;

        public GebäudekontoViewModel_(Gebäudekonto gebäudekonto)
        {
            Original = gebäudekonto;
            // Accounts without a Bankkonto are rejected here, so every read-through property below
            // can use _bankkonto without a null check.
            _bankkonto = gebäudekonto.Bankkonto ??
                         throw new ApplicationException(
                             "Hier dürfen keine Gebäudekonten mit nicht ausgefüllten Bankkonten sein!");
        }

        public Gebäudekonto Original { get; }

        public bool Hauptkonto
        {
            get => Original.Hauptkonto;
            set
            {
                if (value == Original.Hauptkonto) return;
                // Only true is written to Original; assigning false still raises PropertyChanged
                // but leaves Original.Hauptkonto unchanged.
                if (value)
                    Original.Hauptkonto = true;

                OnPropertyChanged();
            }
        }

        public string Institut => _bankkonto.Institut;

        [DisplayName("BIC")]
        public string Bic => _bankkonto.Bic;

        [DisplayName("IBAN")]
        public string Iban => _bankkonto.IbanAnzeige;

        public string Kontoinhaber => _bankkonto.Kontoinhaber;

        public string Onlinebanking => _bankkonto.OnlinebankingString;

        [DisplayName("Gläubiger-ID")]
        public string GläubigerId => _bankkonto.GläubigerId;

        public string Saldo => _bankkonto.SaldoString;

        public static List<GebäudekontoViewModel> GetList(List<Gebäudekonto> gebäudekontos)
        {
            var ret = new List<GebäudekontoViewModel>();
            foreach (Gebäudekonto bankkonto in gebäudekontos)
            {
                ret.Add(new GebäudekontoViewModel(bankkonto));
            }

            // OrderByDescending on a bool puts true first. For example, a main account at "Bank B"
            // comes before a non-main account at "Bank A", and ties are ordered by Institut.
            ret = ret.OrderByDescending(x => x.Hauptkonto).ThenBy(x => x.Institut).ToList();
            return ret;
        }
    }
}
