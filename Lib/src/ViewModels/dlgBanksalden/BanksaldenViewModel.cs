/*
 * Compares the stored Saldo of each global bank account with a balance computed from its bookings.
 * The user picks rows, and Übernehmen writes the computed balance into those that differ. Only
 * rows that are both selected and differing are counted. That count drives AuswahlVorhanden and
 * the button caption. AlleAusgewählt sets every row at once, with the per-row handler muted by
 * _programmatischeChange, and it also decides whether freshly loaded rows start out selected.
 * Every FillData swaps the row list and moves the AusgewähltChanged handlers from the old rows to
 * the new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.dlgBanksalden
{
    public class BanksaldenViewModel : BaseViewModel
    {
       private  List<BanksaldoViewModel> _banksalden;
        private readonly Database _database;
        private readonly int _bankkontoId;
        private bool _cursorIsBusy;
        private bool _alleAusgewählt;
        private bool _programmatischeChange;
        /// <summary>
        /// Counts only rows that are selected and differ, not all selected rows.
        /// </summary>
        private int _anzahlAusgewählt;
        private bool _auswahlVorhanden;
        private string _buttonCaption;

        public event EventHandler<BoolEventArgs>? CursorChanged;
        public BanksaldenViewModel(int bankkontoId)
        {
            _database = Global.Database;
            _bankkontoId = bankkontoId;
            // This runs while Banksalden is still null, so it only fixes the default for the rows
            // created in FillData.
            AlleAusgewählt = true;//set before fill data!
            FillData();
            // Needed because a count of 0 equals the initial field value, so the AnzahlAusgewählt
            // setter would return early and never build the caption.
            SetButtonCaption();
        }

        public bool AlleAusgewählt
        {
            get { return _alleAusgewählt; }
            set
            {
                if (value == _alleAusgewählt) return;
                _alleAusgewählt = value;
                OnPropertyChanged(nameof(AlleAusgewählt));
                // Applies the new value to every row after announcing the change.
                AlleAuswählen(value);
            }
        }


        public int AnzahlAusgewählt
        {
            get { return _anzahlAusgewählt; }
            set
            {
                if (value == _anzahlAusgewählt) return;
                _anzahlAusgewählt = value;
                OnPropertyChanged(nameof(AnzahlAusgewählt));
                AuswahlVorhanden = _anzahlAusgewählt > 0;
                SetButtonCaption();
            }
        }

        private void SetButtonCaption()
        {
            // For example, a count of 3 gives "(3) Salden übernehmen".
            ButtonCaption = string.Format("({0}) Salden übernehmen", _anzahlAusgewählt);
        }

        public string ButtonCaption
        {
            get { return _buttonCaption; }
            set
            {
                if (value == _buttonCaption) return;
                _buttonCaption = value;
                OnPropertyChanged(nameof(ButtonCaption));
            }
        }

        public bool AuswahlVorhanden
        {
            get { return _auswahlVorhanden; }
            set
            {
                if (value == _auswahlVorhanden) return;
                _auswahlVorhanden = value;
                OnPropertyChanged(nameof(AuswahlVorhanden));
            }
        }

        public bool CursorIsBusy
        {
            get { return _cursorIsBusy; }
            set
            {
                if (value == _cursorIsBusy) return;
                _cursorIsBusy = value;
                    // Raises CursorChanged before PropertyChanged.
                    CursorChanged?.Invoke(this, new BoolEventArgs(value));
                OnPropertyChanged(nameof(CursorIsBusy));
            }
        }

        private void AlleAuswählen(bool auswahl)
        {
            // While this flag is set, each row's change event skips its recount, and RefreshAnzahl
            // below counts once for all rows.
            _programmatischeChange = true;
            try
            {
                if (Banksalden != null)
                {
                    foreach (var banksaldoViewModel in Banksalden)
                    {
                        banksaldoViewModel.Ausgewählt = auswahl;
                    }
                }

                RefreshAnzahl();
            }
            finally
            {
                // The finally block clears the flag even if a row setter throws, so later manual
                // clicks are counted again.
                _programmatischeChange = false;
            }

            _programmatischeChange = false;
           
        }

        public List<BanksaldoViewModel> Banksalden
        {
            get { return _banksalden; }
            set
            {
                if (Equals(value, _banksalden)) return;
                _banksalden = value;
                OnPropertyChanged(nameof(Banksalden));
            }
        }
        public void Übernehmen()
        {
            if (Banksalden != null)
            {
                // Rows that are selected but already match are left untouched.
                var liste = Banksalden.FindAll(x => x.AusgewähltUndDifferent);

                foreach (var banksaldoViewModel in liste)
                {
                    banksaldoViewModel.Original.Saldo = banksaldoViewModel.SaldoBerechnet;
                }

                // Only rows whose EditState is not Unchanged are passed to
                // BankkontenManager.Update.
                var bl = liste.FindAll(x => x.EditState != EditState.Unchanged).Select(x => x.Original).ToList();
                var man = new BankkontenManager(_database);
                man.Update(bl);
                // After the reload the stored and computed balances match for the saved accounts,
                // so they no longer count as selected differences.
                FillData();
            }
        }
        private void FillData()
        {
            try
            {
                CursorIsBusy = true;

                var bankk = GetBanksalden();
                BanksaldoViewModel? einzelkonto = null;
                // The account given in the constructor is taken out before sorting and put back at
                // the top afterwards. If it is not among the global accounts, nothing is pinned.
                if (_bankkontoId != 0)
                {
                    einzelkonto = bankk.Find(x => x.Original.Id == _bankkontoId);
                    if (einzelkonto != null)
                    {
                        bankk.Remove(einzelkonto);
                    }
                }

                //globale und abw. sortieren  nach unterschiedlichen Salden
                bankk = bankk.OrderByDescending(x => x.IstDifferent).ThenBy(x => x.Bezeichnung).ToList();
                if (einzelkonto != null)
                {
                    bankk.Insert(0, einzelkonto);
                }

                // Detaches the handler from the old rows before replacing the list, then attaches
                // it to the new rows, so replaced rows no longer trigger recounts.
                RemoveEvents();
                Banksalden = bankk;
                AddEvents();
                RefreshAnzahl();
            }
            finally
            {
                CursorIsBusy = false;
            }
        }

        private void AddEvents()
        {
            if (Banksalden != null)
            {
                foreach (var banksaldoViewModel in Banksalden)
                {
                    banksaldoViewModel.AusgewähltChanged += Model_ÜbernehmenChanged;
                }
            }
        }

        private void Model_ÜbernehmenChanged(object sender, EventArgs e)
        {
            // Manual clicks on single rows recount here; bulk changes are counted once in
            // AlleAuswählen.
            if (!_programmatischeChange)
            {
                RefreshAnzahl();
            }
        }

        private void RemoveEvents()
        {
            if (Banksalden != null)
            {
                foreach (var banksaldoViewModel in Banksalden)
                {
                    banksaldoViewModel.AusgewähltChanged -= Model_ÜbernehmenChanged;
                }
            }
        }

        private void RefreshAnzahl()
        {
            AnzahlAusgewählt = GetAnzahlAusgewählt();
        }

        private int GetAnzahlAusgewählt()
        {
            var erg = 0;
            if (Banksalden != null && Banksalden.Count > 0)
            {
                erg = Banksalden.FindAll(x => x.AusgewähltUndDifferent).Count;
            }

            return erg;
        }

        private List<BanksaldoViewModel> GetBanksalden()
        {
            var bankkonten = new List<BanksaldoViewModel>();
            var bm = new BankkontenManager(_database);
            var konten = bm.SelectGlobale();
            var bum = new BuchungenManager(_database);
            foreach (var konto in konten)
            {
                //globale Konten berechnen
                var saldo = BuchungenManager.GetSaldo(bum.SelectByBank(konto.Id));
                // The computed balance is the sum returned by GetSaldo over the account's
                // bookings. New rows take the current AlleAusgewählt value.
                bankkonten.Add(new BanksaldoViewModel(konto, saldo, AlleAusgewählt));
            }

            return bankkonten;
        }
    }
}
