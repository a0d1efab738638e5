/*
 * Shows a building account together with the bank account it points to, for binding to a grid.
 * Only Bezeichnung can be edited directly. Hauptkonto changes go through SetHauptkonto so that the
 * change is announced, and the bank fields are read-only. GetList wraps the accounts and puts the
 * main account first, then sorts by bank name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels
{
    public class GebäudekontoViewModel : BaseViewModel
    {
        [NotNull]
        private readonly Gebäudekonto _gebäudekonto;
        [NotNull]
        private readonly Bankkonto _bankkonto;

        public GebäudekontoViewModel([NotNull]Gebäudekonto gebäudekonto)
        {
            _gebäudekonto = gebäudekonto;
            // The bank account is read once here and kept. An account without one throws, and if
            // Gebäudekonto.Bankkonto is replaced later, these properties still show the old one.
            _bankkonto = gebäudekonto.Bankkonto ?? throw new ApplicationException("Hier dürfen keine Gebäudekonten mit nicht ausgefüllten Bankkonten sein!");
        }

        [Browsable(false)]
        [NotNull]
        public Gebäudekonto Original => _gebäudekonto;

        public int Id
        {
            get => _gebäudekonto.Id;
            set => _gebäudekonto.Id = value;
        }

        /// <summary>
        /// Read-only so that changes go through SetHauptkonto, which raises the change notice.
        /// </summary>
        public bool Hauptkonto => _gebäudekonto.Hauptkonto;

        /// <summary>
        /// Writes the value and raises the notice even when the value is unchanged.
        /// </summary>
        public void SetHauptkonto(bool value)
        {
            _gebäudekonto.Hauptkonto = value;
            OnPropertyChanged(nameof(Hauptkonto));
        }

        public string Bezeichnung
        {
            get => _gebäudekonto.Bezeichnung;
            set
            {
                if (value == _gebäudekonto.Bezeichnung)
                {
                    return;
                }
                _gebäudekonto.Bezeichnung = value;
                OnPropertyChanged(nameof(Bezeichnung));
            }
        }

        public string Institut => _bankkonto.Institut;

        /// <summary>
        /// DisplayName sets the column header that the grid shows.
        /// </summary>
        [DisplayName("BIC")]
        public string Bic => _bankkonto.Bic;

        [DisplayName("IBAN")]
        public string Iban => _bankkonto.IbanAnzeige;

        public string Kontoinhaber => _bankkonto.Kontoinhaber;

        public string Onlinebanking => _bankkonto.OnlinebankingString;

        [DisplayName("Gläubiger-ID")]
        public string GläubigerId => _bankkonto.GläubigerId;

        public double Saldo => _bankkonto.Saldo;

        public int BankkontoId => _bankkonto.Id;

        public string DisplayText => _bankkonto.DisplayText;

        [NotNull]
        public static List<GebäudekontoViewModel> GetList([NotNull]List<Gebäudekonto> gebäudekontos)
        {
            List<GebäudekontoViewModel> ret = new List<GebäudekontoViewModel>();

            foreach (var bk in gebäudekontos.Where(x => x != null))
            {
                ret.Add(new GebäudekontoViewModel(bk));
            }
            // OrderByDescending puts true before false, so main accounts come first. Example: main
            // account with institute B, then others with A and C gives the order B, A, C.
            ret = ret.OrderByDescending(x => x?.Hauptkonto).ThenBy(x => x?.Institut).ToList();

            return ret;
        }
    }
}
