/*
 * Backs a screen that lists bank statements, either for one selected bank account or for all
 * accounts, and keeps that list in step with the static Inserted, Updated and Deleted events of
 * KontoauszugManager. The constructor reads the flavour, subscribes to those events and fills the
 * account list. Filling the account list selects the first account, and the Bankkonto setter then
 * calls FillGrid, which loads, filters and sorts the statements into Kontoauszüge. Changing
 * AlleAnzeigen or Bankkonto refills the grid, while changing NurOnlineBankkonten rebuilds the
 * account list and the label text. Dispose removes the event handlers; until it is called, the
 * static events keep this instance reachable and its handlers keep running.
 */
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.frmPayments;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lib.ViewModels
{
    public class BankauszügeViewModel : BaseViewModel
    {
        /// <summary>
        /// Taken from Global.Database. When it is null the constructor does not fill the accounts,
        /// and every manager created later still receives this same reference.
        /// </summary>
        private readonly Database _database;
        private List<BankkontoViewModel> _bankkonten;
        /// <summary>
        /// Selected account. Its Iban narrows the grid whenever AlleAnzeigen is false.
        /// </summary>
        private BankkontoViewModel _bankkonto;
        private bool _alleAnzeigen;
        private ObservableCollection<KontoauszugViewModel> _kontoauszüge;
        private KontoauszugViewModel _kontoauszug;
        /// <summary>
        /// The Kontoauszug setter keeps this equal to Kontoauszug != null.
        /// </summary>
        private bool _kontoauszugSelected;
        private bool _nurOnlineBankkonten;
        private string _alleAnzeigenText;

        public BankauszügeViewModel()
        {
            // Set first because NurOnlineBankkonten takes its initial value from it and
            // IstImportEnabled reads it.
            IstLxhvPlus = Global.AppSettings.Flavour == Flavour.LxhvPlus;
            _database = Global.Database;
            // Handlers are attached before any data is loaded, so changes reported while filling
            // also reach this instance.
            AddEvents();
            // Called directly because, when IstLxhvPlus is false, the setter below sees no change
            // and never sets the text.
            SetAlleAnzeigenText();
            // When this is true the setter fills the accounts, and the block below fills them a
            // second time. When it is false the setter returns at once, because the field already
            // holds false.
            NurOnlineBankkonten = IstLxhvPlus;
            if (_database != null)
            {
                // Unlike the setter path, an exception here is not routed to OnException and
                // leaves the constructor.
                FillBankkonten();
            }
        }

        public Database Database
        {
            get { return _database; }
        }

        public bool IstLxhvPlus
        {
            get;
        }

        public bool ImportEnabled
        {
            get
            {
                return IstImportEnabled();
            }
        }

        public bool NurOnlineBankkonten
        {
            get
            {
                return _nurOnlineBankkonten;
            }
            set
            {
                // Assigning the current value returns early, so it neither reloads nor raises a
                // notification.
                if (value == _nurOnlineBankkonten) return;
                _nurOnlineBankkonten = value;
                OnPropertyChanged(nameof(NurOnlineBankkonten));
                SetAlleAnzeigenText();
                try
                {
                    // Rebuilding the list also selects its first account, which refills the grid.
                    // Any failure goes to OnException instead of escaping the setter.
                    FillBankkonten();
                }
                catch (Exception exception)
                {
                    OnException(exception);
                }
            }
        }

        private void SetAlleAnzeigenText()
        {
            // For example, true gives "Auszüge aller online Bankkonten anzeigen". With false the
            // suffix is empty, which leaves two spaces between "aller" and "Bankkonten".
            var suffix = NurOnlineBankkonten ? "online" : "";
            AlleAnzeigenText = $"Auszüge aller {suffix} Bankkonten anzeigen";
        }

        private bool IstImportEnabled()
        {
            // All three must hold. An online-banking account still yields false outside the
            // LxhvPlus flavour, and so does having no account selected.
            return IstLxhvPlus && Bankkonto != null && Bankkonto.Original.Onlinebanking;
        }

        public List<BankkontoViewModel> Bankkonten
        {
            get { return _bankkonten; }
            set
            {
                Logger.Log($"BankauszügeViewModel.SetBankkonten({value})");
                // List<T> compares by reference here, so a new list holding the same accounts
                // still counts as a change.
                if (Equals(value, _bankkonten))
                {
                    return;
                }

                Logger.Log("   Bankkonten werden wirklich wird gesetzt");
                _bankkonten = value;
                OnPropertyChanged(nameof(Bankkonten));
            }
        }

        /// <summary>
        /// Selects the account whose Id matches. An unknown Id leaves the selection unchanged. The
        /// method throws if the list was never filled, as happens when the database was null at
        /// construction.
        /// </summary>
        public void SetBankkonto(int bankkontoId)
        {
            if (Bankkonten == null)
            {
                throw new NullReferenceException(nameof(Bankkonten));
            }

            var b = Bankkonten.Find(x => x != null && x.Id == bankkontoId);
            if (b != null)
            {
                Bankkonto = b;
            }
        }

        public BankkontoViewModel Bankkonto
        {
            get { return _bankkonto; }
            set
            {
                Logger.Log($"BankauszügeViewModel.SetBankkonto({value})");
                if (Equals(value, _bankkonto))
                {
                    return;
                }

                Logger.Log("   Bankkonto wird wirklich wird gesetzt");
                _bankkonto = value;
                OnPropertyChanged(nameof(Bankkonto));
                // A new account reloads the grid. Exceptions go to OnException, so the code that
                // set the value is not interrupted.
                try
                {
                    FillGrid();
                }
                catch (Exception exception)
                {
                    OnException(exception);
                }
            }
        }

        public bool AlleAnzeigen
        {
            get
            {
                return _alleAnzeigen;
            }
            set
            {
                if (value == _alleAnzeigen) return;
                _alleAnzeigen = value;
                OnPropertyChanged(nameof(AlleAnzeigen));
                try
                {
                    // Switches between statements of the selected account (false) and statements
                    // of every account (true).
                    FillGrid();
                }
                catch (Exception exception)
                {
                    OnException(exception);
                }
            }
        }

        public string AlleAnzeigenText
        {
            get
            {
                return _alleAnzeigenText;
            }
            set
            {
                if (value == _alleAnzeigenText) return;
                _alleAnzeigenText = value;
                OnPropertyChanged(nameof(AlleAnzeigenText));
            }
        }

        public ObservableCollection<KontoauszugViewModel> Kontoauszüge
        {
            get { return _kontoauszüge; }
            set
            {
                if (Equals(value, _kontoauszüge))
                {
                    return;
                }

                _kontoauszüge = value;
                OnPropertyChanged(nameof(Kontoauszüge));
            }
        }

        public KontoauszugViewModel Kontoauszug
        {
            get { return _kontoauszug; }
            set
            {
                if (Equals(value, _kontoauszug))
                {
                    return;
                }

                _kontoauszug = value;
                OnPropertyChanged(nameof(Kontoauszug));
                // Kept last so the flag reflects the value that was just stored.
                KontoauszugSelected = Kontoauszug != null;
            }
        }

        public bool KontoauszugSelected
        {
            get
            {
                return _kontoauszugSelected;
            }
            set
            {
                if (value == _kontoauszugSelected) return;
                _kontoauszugSelected = value;
                OnPropertyChanged(nameof(KontoauszugSelected));
            }
        }

        /// <summary>
        /// Loads every statement through a new KontoauszugManager and then narrows the result.
        /// Without AlleAnzeigen, only statements whose Iban equals the selected account's Iban
        /// remain. With AlleAnzeigen and NurOnlineBankkonten, only statements whose Iban belongs to
        /// a global account with Onlinebanking remain.
        /// </summary>
        private void FillGrid()
        {
            var kontoauszugManager = new KontoauszugManager(_database);
            var auszüge = kontoauszugManager.Select();
            if (!AlleAnzeigen)
            {
                // With no account selected the list stays unfiltered, so every statement is shown.
                if (Bankkonto != null)
                {
                    auszüge = auszüge.FindAll(x => x != null && x.Iban == Bankkonto.Iban);
                }
            }
            else
            {
                // With AlleAnzeigen set and NurOnlineBankkonten false, every loaded statement is
                // kept.
                if (NurOnlineBankkonten)
                {
                    var bankkontoManager = new BankkontenManager(_database);
                    var globale = bankkontoManager.SelectGlobale();
                    var globaleOnline = globale.FindAll(x => x != null && x.Onlinebanking);
                    var auszügeOnline = new List<Kontoauszug>();
                    foreach (var kontoauszug in auszüge)
                    {
                        // Scans the online accounts once per statement, so the cost grows with
                        // statements times accounts.
                        if (globaleOnline.Exists(x => x != null && x.Iban == kontoauszug.Iban))
                        {
                            auszügeOnline.Add(kontoauszug);
                        }
                    }

                    auszüge = auszügeOnline;
                }
            }

            // Statements with IstNeu true come first, then those with a higher Datum, then IBAN in
            // ascending order. For example, two statements that are not new and share a date are
            // ordered by IBAN. Null entries sort after the others on each key.
            auszüge = auszüge
                .OrderByDescending(x => x?.IstNeu)
                .ThenByDescending(x => x?.Datum)
                .ThenBy(x => x?.Iban).ToList();

            // A new collection is assigned each time. The update and delete handlers then patch
            // this new instance.
            Kontoauszüge = new ObservableCollection<KontoauszugViewModel>(KontoauszugViewModel.GetViewModels(auszüge));
        }

        private void AddEvents()
        {
            // Inserts trigger a full FillGrid, while updates and deletes patch the existing
            // collection in place.
            KontoauszugManager.Inserted += KontoauszugManager_Inserted;
            KontoauszugManager.Updated += KontoauszugManager_Updated;
            KontoauszugManager.Deleted += KontoauszugManager_Deleted;
        }

        private void RemoveEvents()
        {
            KontoauszugManager.Inserted -= KontoauszugManager_Inserted;
            KontoauszugManager.Updated -= KontoauszugManager_Updated;
            KontoauszugManager.Deleted -= KontoauszugManager_Deleted;
        }

        private void KontoauszugManager_Deleted(object sender, EventArgs e)
        {
            // The affected statement arrives as the sender; any other sender is ignored.
            var auszug = sender as Kontoauszug;
            if (auszug != null)
            {
                if (Kontoauszüge == null)
                {
                    // A delete that arrives before the grid was ever filled is skipped.
                    return;
                }

                // Matched by Original.Id. A statement that is not in the current filtered grid is
                // not found, and nothing changes.
                var vm = Kontoauszüge.FirstOrDefault(x => x?.Original.Id == auszug.Id);
                if (vm != null)
                {
                    Kontoauszüge.Remove(vm);
                }
            }
        }

        private void KontoauszugManager_Updated(object sender, EventArgs e)
        {
            var auszug = sender as Kontoauszug;
            if (auszug != null)
            {
                if (Kontoauszüge == null)
                {
                    return;
                }

                // Only rows already in the grid are replaced. The replacement is neither
                // re-filtered nor re-sorted, so a statement whose Datum or Iban changed stays at
                // its old position.
                var alt = Kontoauszüge.FirstOrDefault(x => x?.Original.Id == auszug.Id);
                if (alt != null)
                {
                    var altIndex = Kontoauszüge.IndexOf(alt);
                    var neu = new KontoauszugViewModel(auszug);
                    // Assigning by index keeps the row in place and raises a Replace notification
                    // on the collection.
                    Kontoauszüge[altIndex] = neu;
                }
            }
        }

        /// <summary>
        /// Keeps only non-null global accounts with IstSepaFähig, and optionally only those with
        /// Onlinebanking, then sorts them by DisplayText.
        /// </summary>
        private void FillBankkonten()
        {
            var bankkontoManager = new BankkontenManager(_database);
            var all = bankkontoManager.SelectGlobale();
            all = all.FindAll(x => x != null && x.IstSepaFähig);
            if (NurOnlineBankkonten)
            {
                all = all.FindAll(x => x != null && x.Onlinebanking);
            }
            all = all.OrderBy(x => x.DisplayText).ToList();

            Bankkonten = BankkontoViewModel.GetCollection(all);
            // With no matching accounts the previous selection is left as it was, so the grid is
            // not reloaded here.
            if (Bankkonten.Count > 0)
            {
                Bankkonto = Bankkonten[0];
            }
        }

        private void KontoauszugManager_Inserted(object sender, EventArgs e)
        {
            // The sender is ignored; a full reload puts the new statement in its filtered and
            // sorted position.
            FillGrid();
        }

        /// <summary>
        /// Marks the selected statement Deleted and passes it to DeleteKomplett. The grid row is
        /// not removed here; it disappears only when KontoauszugManager_Deleted handles the Deleted
        /// event.
        /// </summary>
        public void DeleteKontoauszug()
        {
            if (Kontoauszug != null)
            {
                var auszug = Kontoauszug.Original;
                auszug.EditState = Enums.EditState.Deleted;
                var kontoauszugManager = new KontoauszugManager(_database);
                kontoauszugManager.DeleteKomplett(auszug);
            }
        }

        /// <summary>
        /// Must be called when the view closes. Otherwise the static events keep calling this
        /// instance's handlers.
        /// </summary>
        public void Dispose()
        {
            RemoveEvents();
        }
    }
}
