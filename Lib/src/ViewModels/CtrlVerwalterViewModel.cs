/*
 * Edits the Verwalter record, the Systemdata record and the choice of which global bank account
 * belongs to the Verwalter. All three are loaded in one short-lived database connection at
 * construction. While the instance is alive, static BankkontenManager events keep Bankkonten in
 * step with inserts and deletions, so Dispose is needed to unsubscribe. SaveData writes every
 * changed part in one transaction; on any exception it logs, rolls back and rethrows.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels
{
    public class CtrlVerwalterViewModel : BaseViewModel
    {
        [NotNull]
        private Verwalter _verwalter;

        [NotNull]
        private readonly Systemdata _systemdata;

        [NotNull]
        private ObservableCollection<Bankkonto> _bankkonten;

        private Bankkonto _bankkonto;
        /// <summary>
        /// Holds the account that was flagged at load time. The current selection is compared with
        /// it by Id to detect a change.
        /// </summary>
        private readonly Bankkonto _origBankkonto;


        /// <summary>
        /// Handlers are attached before loading. Because the events are static, the instance stays
        /// referenced by them until Dispose runs. Editing is disabled in the test version.
        /// </summary>
        public CtrlVerwalterViewModel()
        {
            AddEvents();
            EditErlaubt = ! Global.RegSettings.IstTestVersion;
            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                _verwalter = new VerwalterManager(db).SelectById();
                _systemdata = new SystemdataManager(db).SelectById();
                var konten = new BankkontenManager(db).SelectGlobale().OrderBy(x => x.DisplayTextohneSaldo).ToList();
                _bankkonten = new ObservableCollection<Bankkonto>(konten);
                if (konten.Count > 0)
                {
                    // If no account is flagged, Bankkonto and _origBankkonto both stay null.
                    var vo = konten.Find(x => x is { IstVerwalterBankkonto: true });
                    if (vo != null )
                    {
                        Bankkonto = vo;
                        _origBankkonto = vo;
                    }
                }
            }
        }

        public bool IstTestVersion => Global.RegSettings.IstTestVersion;

        /// <summary>
        /// Removes the static event handlers. Without this call, the instance keeps receiving
        /// Inserted and Deleted events.
        /// </summary>
        public void Dispose()
        {
            RemoveEvents();
        }

        private void AddEvents()
        {
            BankkontenManager.Inserted += BankkontenManager_Inserted;
            BankkontenManager.Deleted += BankkontenManager_Deleted;
        }

        private void RemoveEvents()
        {
            BankkontenManager.Inserted -= BankkontenManager_Inserted;
            BankkontenManager.Deleted -= BankkontenManager_Deleted;
        }

        /// <summary>
        /// The sender is expected to be the inserted Bankkonto, and other sender types are ignored.
        /// The account is appended at the end, not at its sorted position.
        /// </summary>
        private void BankkontenManager_Inserted(object sender, EventArgs e)
        {
            if (sender is Bankkonto b)
            {
                Bankkonten.Add(b);
            }
        }

        private void BankkontenManager_Deleted(object sender, EventArgs e)
        {
            if (sender is Bankkonto bk)
            {
                // The match is by Id, not by reference, because the deleted instance may differ
                // from the one in the collection.
                var bko = Bankkonten.FirstOrDefault(x => x is not null && x.Id == bk.Id);
                if (bko is not null)
                {
                    Bankkonten.Remove(bko);
                }
            }
        }

        public bool EditErlaubt { get; set; }

        [NotNull]
        public Verwalter Verwalter
        {
            get { return _verwalter; }
            set
            {
                if (Equals(value, _verwalter))
                {
                    return;
                }
                _verwalter = value;
                OnPropertyChanged();
            }
        }

        public Systemdata Systemdata => _systemdata;

        [NotNull]
        public ObservableCollection<Bankkonto> Bankkonten
        {
            get { return _bankkonten; }
            set
            {
                if (Equals(value, _bankkonten))
                {
                    return;
                }
                _bankkonten = value;
                OnPropertyChanged();
            }
        }

        public Bankkonto Bankkonto
        {
            get { return _bankkonto; }
            set
            {
                if (Equals(value, _bankkonto)) return;
                _bankkonto = value;
                OnPropertyChanged();
            }
        }

        public bool DataChanged()
        {
            // The account selection counts as changed only when its Id differs from the original.
            // If both are null, there is no change.
            return _verwalter.EditState != EditState.Unchanged || _systemdata.EditState != EditState.Unchanged
                                                               || IsBankkontoChanged();
        }

        private bool IsBankkontoChanged()
        {
            return _bankkonto?.Id != _origBankkonto?.Id;
        }

        /// <summary>
        /// When an account is selected, every listed account's flag is set to whether its Id equals
        /// the selection, and only accounts whose EditState changed are written. When nothing is
        /// selected, no flag is touched.
        /// </summary>
        private void SaveBankkonto(Database db)
        {
            if (_bankkonto != null)
            {
                foreach (var bankkonto in _bankkonten)
                {
                    bankkonto.IstVerwalterBankkonto = bankkonto.Id == _bankkonto.Id;
                }
                var neu = _bankkonten.ToList().FindAll(x => x != null && x.EditState != EditState.Unchanged );
                if (neu.Count > 0)
                {
                    new BankkontenManager(db).Update(neu);
                }
            }
        }

        /// <summary>
        /// Does nothing when DataChanged is false. Inside the transaction, Verwalter, Systemdata
        /// and the account flags are written in that order, each only if changed.
        /// </summary>
        public void SaveData()
        {
            if (DataChanged())
            {
                using (var db = DatabaseFactory.CreateDatabase())
                {
                    try
                    {
                        db.Open();
                        db.BeginTransaction();
                        if (_verwalter.EditState != EditState.Unchanged)
                        {
                            new VerwalterManager(db).Update(_verwalter);
                        }
                        if (_systemdata.EditState != EditState.Unchanged)
                        {
                            new SystemdataManager(db).Update(_systemdata);
                        }
                        SaveBankkonto(db);
                        db.Commit();
                    }
                    catch (Exception e)
                    {
                        Logger.Log(e.ToString());
                        db.Rollback();
                        throw;
                    }
                }
            }
        }
    }
}
