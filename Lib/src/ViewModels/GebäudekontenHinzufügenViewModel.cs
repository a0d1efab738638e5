/*
 * Lets the user link a global bank account to a building as a building account of a fixed type.
 * The list offered holds only global accounts not yet linked to the building. Hinzufügen stores
 * the link for the selected account and reloads that list, so the account just added drops out of
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.frmBankverbindungen;

namespace Lib.ViewModels
{
    public class GebäudekontenHinzufügenViewModel : BaseViewModel
    {
        private readonly Database _database;
        private readonly int _gebäudeId;
        private readonly GebäudekontoTyp _gebäudekontoTyp;

        [NotNull]
        private ObservableCollection<BankkontoViewModel> _bankkonten;
        private BankkontoViewModel _bankkonto;

        public GebäudekontenHinzufügenViewModel(int gebäudeId, GebäudekontoTyp gebäudekontoTyp)
        {
            _gebäudeId = gebäudeId;
            _gebäudekontoTyp = gebäudekontoTyp;
            _database = Global.Database;
            // Filled directly, bypassing the setter, so no change notification is raised during
            // construction.
            _bankkonten = new ObservableCollection<BankkontoViewModel>(GetBankkonten());
        }

        [NotNull]
        public ObservableCollection<BankkontoViewModel> Bankkonten
        {
            get { return _bankkonten; }
            private set
            {
                if (Equals(value, _bankkonten))
                {
                    return;
                }
                _bankkonten = value;
                OnPropertyChanged(nameof(Bankkonten));
            }
        }

        public BankkontoViewModel Bankkonto
        {
            get { return _bankkonto; }
            set
            {
                if (Equals(value, _bankkonto))
                {
                    return;
                }
                _bankkonto = value;
                OnPropertyChanged(nameof(Bankkonto));
            }
        }

        public void Hinzufügen()
        {
            // A selection is required; otherwise an ApplicationException with a user message is
            // thrown before any database access.
            if (Bankkonto == null)
            {
                throw new ApplicationException("Wählen Sie zuerst ein Bankkonto!");
            }

            GebäudekontenManager mgr = new GebäudekontenManager(_database);
            List<Gebäudekonto> vorhandeneKonten = mgr.SelectByGebäude(_gebäudeId, false);

            // Bezeichnung falls back to "<leer>" when the account's Institut is null or empty.
            Gebäudekonto gk = new Gebäudekonto()
                              {
                                  GebäudeId = _gebäudeId,
                                  BankkontoId = Bankkonto.Original.Id,
                                  Typ = _gebäudekontoTyp,
                                  Bezeichnung = String.IsNullOrEmpty(Bankkonto.Original.Institut) ? "<leer>": Bankkonto.Original.Institut
                              };

            // The first account linked to a building becomes its main account; later ones are
            // stored without the flag being set here.
            if (vorhandeneKonten.Count == 0)
            {
                gk.Hauptkonto = true;
            }

            new GebäudekontenManager(_database).Update(gk);
            // Reloading replaces the whole collection through the setter, which raises the
            // notification for Bankkonten.
            LoadData();
        }

        private void LoadData()
        {
            Bankkonten = new ObservableCollection<BankkontoViewModel>(GetBankkonten());
        }

        [NotNull]
        private List<BankkontoViewModel> GetBankkonten()
        {
            List<BankkontoViewModel> items = new List<BankkontoViewModel>();
            List<Gebäudekonto> gebäudekonto = new GebäudekontenManager(_database).SelectByGebäude(_gebäudeId, false);

            BankkontenManager mgr = new BankkontenManager(_database);
            foreach (Bankkonto model in mgr.SelectGlobale())
            {
                // Example: global accounts 1, 2 and 3 with account 2 already linked to the
                // building yield rows for 1 and 3; null links are ignored.
                if (gebäudekonto.Exists(x => x != null && x.BankkontoId == model.Id ) == false)
                {
                    items.Add(new BankkontoViewModel(model));
                }
            }


            return items;
        }
    }
}
