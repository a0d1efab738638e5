/*
 * Backs the form for editing Umlagekonto accounts, in one of two modes chosen by MitCombo. In list
 * mode, LoadData takes a building id, loads every account of that building into Umlagekonten and
 * selects one; saving writes every changed entry back. In single mode, it takes an account id,
 * shows just that account and offers First/Previous/Next/Last navigation over a cached, sorted
 * account list. Static BaseManager events are subscribed in the constructor and removed in
 * Dispose, so inserts, updates and deletes made elsewhere update the list and selection. MitCombo
 * must be set before LoadData, since it decides what the id means.
 */
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lib.ViewModels.frmUmlagekonto
{
    /// <summary>
    /// Holds the form state: the selected account, the account list in list mode, the allocation
    /// keys offered for the current building, the move-button flags and the selected balance row.
    /// </summary>
    public class FrmUmlagekontoViewModel : BaseViewModel
    {
        #region Felder

        /// <summary>
        /// Replaced as a whole by IniUmlageschlüsseln, which filters and sorts; the Inserted
        /// handler appends to it in place.
        /// </summary>
        private ObservableCollection<Umlageschlüssel> _umlageschlüsseln;
        private Umlageschlüssel? _umlageschlüssel1;
        private Umlageschlüssel? _umlageschlüssel2;
        /// <summary>
        /// Mode switch; the Deleted handler reads this field directly, while all other code goes
        /// through MitCombo.
        /// </summary>
        private bool _mitCombo;
        private string _bemerkung;
        private UmlagekontobestandViewModel? _bestand;
        /// <summary>
        /// Set once in the constructor and passed to every manager and helper here, except
        /// IniUmlageschlüsseln, which reads Global.Database at call time.
        /// </summary>
        [NotNull]
        private readonly Database _database;
        /// <summary>
        /// Null stands for "no building": global accounts, building-less allocation keys and the
        /// global move list.
        /// </summary>
        private Gebäude? _gebäude;

        #endregion

        #region Konstruktoren

        /// <exception cref="NullReferenceException"></exception>
        /// <exception cref="Exception"></exception>
        public FrmUmlagekontoViewModel()
        {
            Logger.Log("FrmUmlagekontoViewModel.Constructor()");
            Logger.IndentLevel++;
            // The manager events are static, so from here on the instance stays reachable from
            // them and its handlers keep running until Dispose calls RemoveEvents.
            AddEvents();
            // Throws when no global database is open; the field is readonly, so the instance keeps
            // the database it saw here even if Global.Database changes later.
            _database = Global.Database ?? throw new NullReferenceException(nameof(Global.Database));

            // Combo sources are loaded once and exposed as get-only lists; they are not refreshed
            // by any event.
            MwstTypen = SteuertypManager.Select();
            Steuerkategorien = new SteuerkategorienManager(_database).Select();

            Logger.IndentLevel--;
            Logger.Log("FrmUmlagekontoViewModel.Constructor()-finish");
        }

        #endregion

        #region Allgemeine Methoden

        /// <summary>
        /// Only detaches the handlers registered in AddEvents; call it when the form closes so the
        /// static events release this instance.
        /// </summary>
        public void Dispose()
        {
            Logger.Log("FrmUmlagekontoViewModel.Dispose()");
            RemoveEvents();
        }

        /// <summary>
        /// The three balance events share one refresh handler; account events keep the list and
        /// selection current; for allocation keys, only inserts are tracked.
        /// </summary>
        private void AddEvents()
        {
            Logger.Log("FrmUmlagekontoViewModel.AddEvents()");
            BaseManager<UmlagekontoBestand>.Inserted += UmlagekontobeständeManager_;
            BaseManager<UmlagekontoBestand>.Updated += UmlagekontobeständeManager_;
            BaseManager<UmlagekontoBestand>.Deleted += UmlagekontobeständeManager_;
            BaseManager<Model.Umlagekonto>.Deleted += UmlagekontenManager_Deleted;
            BaseManager<Model.Umlagekonto>.Updated += UmlagekontenManager_Updated;
            BaseManager<Model.Umlagekonto>.Inserted += UmlagekontenManager_Inserted;
            BaseManager<Umlageschlüssel>.Inserted += UmlageschlüsselManager_Inserted;
        }

        /// <summary>
        /// Must remove exactly the handlers AddEvents added; a missing line would leave that
        /// handler firing on this instance after Dispose.
        /// </summary>
        private void RemoveEvents()
        {
            Logger.Log("FrmUmlagekontoViewModel.RemoveEvents()");
            BaseManager<UmlagekontoBestand>.Inserted -= UmlagekontobeständeManager_;
            BaseManager<UmlagekontoBestand>.Updated -= UmlagekontobeständeManager_;
            BaseManager<UmlagekontoBestand>.Deleted -= UmlagekontobeständeManager_;
            BaseManager<Model.Umlagekonto>.Deleted -= UmlagekontenManager_Deleted;
            BaseManager<Model.Umlagekonto>.Updated -= UmlagekontenManager_Updated;
            BaseManager<Model.Umlagekonto>.Inserted -= UmlagekontenManager_Inserted;
            BaseManager<Umlageschlüssel>.Inserted -= UmlageschlüsselManager_Inserted;
        }

        /// <summary>
        /// The sender is not checked, so any balance insert, update or delete, for any account,
        /// reloads the balances of the selected account.
        /// </summary>
        private void UmlagekontobeständeManager_(object? sender, EventArgs e)
        {
            Logger.Log("FrmUmlagekontoViewModel.UmlagekontobeständeManager_()");
            Umlagekonto?.FillBestände(true);
        }



        /// <summary>
        /// The new key is appended unsorted and without the building filter that
        /// IniUmlageschlüsseln applies, and only when the list has been loaded.
        /// </summary>
        private void UmlageschlüsselManager_Inserted(object? sender, EventArgs e)
        {
            Logger.Log("FrmUmlagekontoViewModel.UmlageschlüsselManager_Inserted()");
            if (sender is Umlageschlüssel uml)
            {
                Umlageschlüsseln?.Add(uml);
            }
        }


        private void UmlagekontenManager_Inserted(object? sender, EventArgs e)
        {
            Logger.Log("FrmUmlagekontoViewModel.UmlagekontenManager_Inserted()");
            Logger.IndentLevel++;
            try
            {
                // Acts only in list mode, with a selected account that has no pending edits, for
                // an account of the same building. Example: building 5 is shown and the selected
                // account is unchanged; another form inserts an account with GebäudeId 5, so it is
                // appended and selected. While the selected account has edits, the new account is
                // neither added nor selected.
                if (MitCombo
                    && Umlagekonto != null
                    && Umlagekonto.Original.EditState == EditState.Unchanged
                    && sender is Umlagekonto umlagekonto
                    && umlagekonto.GebäudeId == Umlagekonto.Original.GebäudeId)
                {
                    // Only logged; the select below still runs.
                    if (_database.Disposed)
                    {
                        Logger.Log($"_database.Disposed!, id='{_database.Id}' ");
                    }
                    // The account is reread by id instead of using the sender, so the list holds
                    // the stored state.
                    var uml = new UmlagekontenManager(_database).Select(umlagekonto.Id);
                    if (uml != null && Umlagekonten != null)
                    {
                        Umlagekonten.Add(new UmlagekontoViewModel(uml));
                        // Selecting the appended entry goes through the Umlagekonto setter, which
                        // disposes the previous view model and calls Ini on the new one.
                        Umlagekonto = Umlagekonten[Umlagekonten.Count - 1];
                    }
                }
            }
            finally
            {
                Logger.IndentLevel--;
                Logger.Log("FrmUmlagekontoViewModel.UmlagekontenManager_Inserted()-finish");
            }
        }

        /// <summary>
        /// In list mode, the matching entry is replaced at the same index with a fresh view model.
        /// In single mode, the view is rebuilt only when the updated account is the one shown.
        /// </summary>
        private void UmlagekontenManager_Updated(object? sender, EventArgs e)
        {
            Logger.Log("FrmUmlagekontoViewModel.UmlagekontenManager_Updated()");
            Logger.IndentLevel++;
            if (sender is Umlagekonto uml)
            {
                if (MitCombo && Umlagekonten != null)
                {
                    UmlagekontoViewModel umlagekonto = Umlagekonten.FirstOrDefault(x => x != null && x.Original.Id == uml.Id);
                    if (umlagekonto != null)
                    {
                        var index = Umlagekonten.IndexOf(umlagekonto);
                        var umlagekonto1 = new UmlagekontenManager(_database).Select(uml.Id);
                        if (umlagekonto1 != null)
                        {
                            // Computed before the replacement, because replacing the collection
                            // item does not change _umlagekonto, which still references the old
                            // view model.
                            var activ = Umlagekonto?.Original.Id == umlagekonto1.Id;
                            Umlagekonten[index] = new UmlagekontoViewModel(umlagekonto1);
                            if (activ)
                            {
                                // Example: list [A, B, C] with B selected; updating B replaces
                                // index 1 and selects the new B. Updating C replaces index 2, and
                                // B stays selected.
                                Umlagekonto = Umlagekonten[index];
                            }
                        }
                    }
                }
                else
                {
                    // Single mode: updates to any other account are ignored.
                    if (Umlagekonto != null && Umlagekonto.Original.Id == uml.Id)
                    {
                        var umlagekonto = new UmlagekontenManager(_database).Select(uml.Id);
                        if (umlagekonto != null)
                        {
                            Umlagekonto = new UmlagekontoViewModel(umlagekonto);
                        }
                    }
                }
            }
            Logger.IndentLevel--;
            Logger.Log("FrmUmlagekontoViewModel.UmlagekontenManager_Updated()-Finisch");
        }

        /// <summary>
        /// List mode only. The entry with the deleted id is removed; if it was the selected one and
        /// entries remain, the first entry becomes selected. Example: [A, B, C] with B selected;
        /// deleting B leaves [A, C] with A selected, while deleting A leaves B selected. When
        /// nothing is selected, nothing is removed.
        /// </summary>
        private void UmlagekontenManager_Deleted(object? sender, EventArgs e)
        {
            Logger.Log("FrmUmlagekontoViewModel.UmlagekontenManager_Deleted()");
            if (_mitCombo && sender is Umlagekonto uml)
            {
                UmlagekontoViewModel? umlagekonto = Umlagekonten?.FirstOrDefault(x => x?.Original.Id == uml.Id);
                if (umlagekonto != null && Umlagekonto != null)
                {
                    // Captured before Remove so it can be compared with the deleted id; when the
                    // list becomes empty, the selection is left as it was.
                    int id = Umlagekonto.Original.Id;
                    Umlagekonten.Remove(umlagekonto);
                    if ((id == uml.Id) && Umlagekonten.Count > 0)
                    {
                        Umlagekonto = Umlagekonten[0];
                    }
                }
            }
        }






        /// <summary>
        /// Ties the account to the current building when one is loaded, then appends it and selects
        /// it. Throws when Umlagekonten is null, which is the case until list-mode loading has run.
        /// </summary>
        public void AddKonto([NotNull] Umlagekonto umlagekonto)
        {
            Logger.Log("FrmUmlagekontoViewModel.AddKonto()");
            if (Gebäude != null)
            {
                umlagekonto.GebäudeId = Gebäude.Id;
            }
            var uml = new UmlagekontoViewModel(umlagekonto);
            if (Umlagekonten == null) throw new NullReferenceException(nameof(Umlagekonten));
            Umlagekonten.Add(uml);
            Umlagekonto = uml;
        }

        /// <summary>
        /// In list mode, id is a building id (0 for none); otherwise it is an account id, and the
        /// move buttons are recomputed for it.
        /// </summary>
        public void LoadData(int id, bool reload)
        {
            Logger.Log("FrmUmlagekontoViewModel.LoadData()");
            Logger.IndentLevel++;
            if (MitCombo)
            {
                LoadDataGebäude(id, reload);
            }
            else
            {
                LoadDataUmlagekonto(id);
                SetMoveState();
            }
            Logger.IndentLevel--;
            Logger.Log("FrmUmlagekontoViewModel.LoadData()-finisch");
        }

        /// <summary>
        /// Skips the reload when the same building is already loaded and reload is false. With
        /// Gebäude null, Gebäude?.Id is null and null != 0 is true, so id 0 reloads every time.
        /// </summary>
        private void LoadDataGebäude(int id, bool reload)
        {
            Logger.Log("FrmUmlagekontoViewModel.LoadDataGebäude()");
            Logger.IndentLevel++;
            if (Gebäude?.Id != id || reload)
            {
                // Order: keys first, then Gebäude, whose setter clears the move cache, then the
                // accounts, which are read from the building id.
                IniUmlageschlüsseln(id);
                Gebäude = id == 0 ? null : new GebäudenManager(_database).Select(id);
                IniUmlagekonten(id, null);
            }
            Logger.IndentLevel--;
            Logger.Log("FrmUmlagekontoViewModel.LoadDataGebäude()-finisch");
        }

        /// <summary>
        /// Prepares an unsaved account for single mode; a null gebäudeId means no building and
        /// leaves the account's GebäudeId untouched. The list and the move flags are not changed.
        /// </summary>
        public void SetNeuesUmlagekonto(int? gebäudeId, bool istGlobal)
        {
            IniUmlageschlüsseln(gebäudeId);
            Gebäude = gebäudeId == null ? null : new GebäudenManager(_database).Select(gebäudeId.Value);
            Umlagekonto u = Model.Umlagekonto.GetNewKonto();
            if (gebäudeId != null)
            {
                u.GebäudeId = gebäudeId.Value;
            }
            u.IstGlobal = istGlobal;
            Umlagekonto = new UmlagekontoViewModel(u);
        }

        private void LoadDataUmlagekonto(int id)
        {
            // Throws when the id is not found, so Move or a caller never gets an empty view.
            Umlagekonto? uml = new UmlagekontenManager(_database).Select(id);
            if (uml == null)
            {
                throw new NullReferenceException($"{nameof(Model.Umlagekonto)} mit id={id} wurde in der Datenbank nicht gefunden!");
            }

            // The keys and the building follow the account's GebäudeId; a global account gets the
            // building-less keys, and Gebäude becomes null, which switches the move list to global
            // accounts.
            IniUmlageschlüsseln(uml.GebäudeId);
            Gebäude = uml.GebäudeId == null ? null : new GebäudenManager(_database).Select(uml.GebäudeId.Value);
            Umlagekonto = new UmlagekontoViewModel(uml);
        }

        public bool DataChanged()
        {
            Logger.Log("FrmUmlagekontoViewModel.DataChanged()");
            // List mode: true if any entry changed; a null list gives null != null, which is
            // false. Single mode: only the selected account counts, and no selection gives false.
            var ret = MitCombo
                ? Umlagekonten?.FirstOrDefault(x => x != null && x.DataChanged()) != null
                : Umlagekonto?.DataChanged() ?? false;
            return ret;
        }

        /// <summary>
        /// Validates before a save in single mode and throws ApplicationException with a user
        /// message; the empty-field checks run before the database query.
        /// </summary>
        private void CheckAktivesKonto([NotNull] UmlagekontoViewModel umlagekonto)
        {
            Logger.Log("FrmUmlagekontoViewModel.CheckAktivesKonto()");
            Logger.IndentLevel++;
            var uml = umlagekonto.Original;
            if (string.IsNullOrEmpty(uml.Nummer))
            {
                throw new ApplicationException("Bitte geben Sie eine Kontonummer für dieses Umlagekonto an.");
            }
            if (string.IsNullOrEmpty(uml.Bezeichnung))
            {
                throw new ApplicationException("Bitte geben Sie eine Bezeichnung für dieses Umlagekonto an.");
            }

            if (NummerExistiert(uml))
            {
                throw new ApplicationException("Kontonummer muss eindeutig sein! Ein Umlagekonto mit dieser Nummer existiert bereits.");
            }
            Logger.IndentLevel--;
            Logger.Log("FrmUmlagekontoViewModel.CheckAktivesKonto()-Finisch");
        }

        /// <summary>
        /// Uniqueness is checked only within the same building, or among global accounts when
        /// GebäudeId is null, excluding the account's own Id. Example: building 5 has account Id 7
        /// with Nummer "100"; saving Id 9 with "100" returns true, and saving Id 7 with "100"
        /// returns false. Nummer is compared with string ==, which is ordinal and case-sensitive.
        /// </summary>
        private bool NummerExistiert([NotNull] Umlagekonto uml)
        {
            Logger.Log("FrmUmlagekontoViewModel.NummerExistiert()");
            UmlagekontenManager manager = new UmlagekontenManager(_database);
            if (uml.GebäudeId != null)
            {
                return manager.SelectByGebäude(uml.GebäudeId.Value)
                        .Exists(x => x != null && x.Id != uml.Id && x.Nummer == uml.Nummer);

            }
            return manager.SelectGlobaleKonten()
                    .Exists(x => x != null && x.Id != uml.Id && x.Nummer == uml.Nummer);
        }

        /// <exception cref="NullReferenceException"></exception>
        public void SaveData()
        {
            Logger.Log("FrmUmlagekontoViewModel.SaveData()");
            Logger.IndentLevel++;
            if (MitCombo)
            {
                // Every changed entry is saved first; the two null checks below run after that, so
                // accounts are already stored when they throw.
                SaveList();
                if (Umlagekonto == null) throw new NullReferenceException(nameof(Umlagekonto));
                if (Gebäude == null) throw new NullReferenceException(nameof(Gebäude));
                // Read before IniUmlagekonten replaces the collection, so the same account is
                // reselected after the reload.
                var id = Umlagekonto.Original.Id;
                IniUmlagekonten(Gebäude.Id, id);
            }
            else
            {
                // Nothing happens unless the shown account changed. New global accounts go through
                // UmlagekontenHelper.CreateGlobalKonto; all others save through their view model.
                if (Umlagekonto != null && Umlagekonto.DataChanged())
                {
                    var umlagekonto = Umlagekonto;
                    CheckAktivesKonto(Umlagekonto);
                    if (umlagekonto.Original.IstGlobal && umlagekonto.Original.EditState == EditState.New)
                    {
                        new  UmlagekontenHelper(_database).CreateGlobalKonto(umlagekonto.Original);
                    }
                    else
                    {
                        umlagekonto.SaveData();
                    }
                    // Rereads by Original.Id and rewraps, so the view shows the stored state; this
                    // throws if the id does not resolve to a stored row after saving.
                    Model.Umlagekonto? uml = new UmlagekontenManager(_database).Select(umlagekonto.Original.Id);
                    if (uml == null)
                    {
                        throw new NullReferenceException(
                            $"Umlagekonto mit Id={umlagekonto.Original.Id} wurde in der Datebank nicht gefunden!");
                    }
                    Umlagekonto = new UmlagekontoViewModel(uml);
                }
            }
            Logger.IndentLevel--;
            Logger.Log("FrmUmlagekontoViewModel.SaveData()-finish");
        }

        private void SaveList()
        {
            Logger.Log("FrmUmlagekontoViewModel.SaveList()");
            Logger.IndentLevel++;
            if (Umlagekonten == null) throw new NullReferenceException(nameof(Umlagekonten));
            // ToList is required because FindAll is a List method; the snapshot also stays intact
            // if event handlers replace collection items while saving.
            List<UmlagekontoViewModel> list = Umlagekonten
                .ToList().FindAll(x => x != null && x.DataChanged());
            Logger.Log($"{nameof(list)}.count={list.Count}");
            if (list.Count > 0)
            {
                int i = 0;
                foreach (var konto in list)
                {
                    Logger.Log($"i={++i}");
                    konto.SaveData();
                    Logger.Log($"Nach save von i={i}");
                }
            }
            Logger.IndentLevel--;
            Logger.Log("FrmUmlagekontoViewModel.SaveList()-finish");
        }

        /// <summary>
        /// Returns false when nothing is selected; otherwise the mode picks the delete path.
        /// </summary>
        public bool DeleteKonto()
        {
            Logger.Log("FrmUmlagekontoViewModel.DeleteKonto()");
            bool success = false;
            if (Umlagekonto != null)
            {
                if (MitCombo)
                {
                    success = DeleteKontoMitCombo();
                }
                else
                {
                    success = DeleteKontoOhneCombo();
                }
            }
            return success;
        }

        private bool DeleteKontoMitCombo()
        {
            if (Umlagekonto == null) throw new NullReferenceException(nameof(Umlagekonto));
            bool success;
            // A new, unsaved account is only removed from the list, and the first remaining entry
            // is selected; if the list becomes empty, the selection keeps the removed view model.
            // Stored accounts are deleted through the helper, and this method leaves the list as
            // it is for them.
            if (Umlagekonto.Original.EditState == EditState.New)
            {
                if (Umlagekonten == null) throw new NullReferenceException(nameof(Umlagekonten));
                Umlagekonten.Remove(Umlagekonto);
                success = true;
                if (Umlagekonten.Count > 0)
                {
                    Umlagekonto = Umlagekonten[0];
                }
            }
            else
            {
                success = new UmlagekontenHelper(_database).DeleteUmlagekonto(Umlagekonto.Original.Id);
            }
            return success;
        }

        private bool DeleteKontoOhneCombo()
        {
            bool success = false;
            if (Umlagekonto == null) throw new NullReferenceException(nameof(Umlagekonto));
            // An unsaved account is not deleted, and the result is false. For a stored account,
            // the view switches to a fresh new account whatever the helper returns.
            if (Umlagekonto.Original.EditState != EditState.New)
            {
                success = new UmlagekontenHelper(_database).DeleteUmlagekonto(Umlagekonto.Original.Id);
                Umlagekonto = new UmlagekontoViewModel(Model.Umlagekonto.GetNewKonto());
            }
            return success;
        }

        /// <summary>
        /// Setzt bei allen Umlagekonten die GebäudeId
        /// </summary>
        /// <exception cref="NullReferenceException"></exception>
        public void SetGebäudeId(int gebäudeId)
        {
            Logger.Log("FrmUmlagekontoViewModel.SetGebäudeId()");
            // Setting Gebäude clears the move cache; the id is then written into the model of
            // every entry, saved or not.
            Gebäude = new GebäudenManager(_database).Select(gebäudeId);
            if (Umlagekonten == null) throw new NullReferenceException(nameof(Umlagekonten));
            foreach (var umlagekonto in Umlagekonten)
            {
                umlagekonto.Original.GebäudeId = gebäudeId;
            }
        }

        /// <summary>
        /// Rebuilds the list only in list mode: a building id of 0 creates accounts through
        /// CreateUmlagekonten(0), any other id selects the building's accounts. The list is sorted
        /// and then wrapped in a new collection, which replaces the old one.
        /// </summary>
        private void IniUmlagekonten(int gebäudeId, int? umlagekontoId)
        {
            Logger.Log("FrmUmlagekontoViewModel.IniUmlagekonten()");
            if (MitCombo)
            {
                var manager = new UmlagekontenManager(_database);
                List<Umlagekonto> list = gebäudeId == 0 ? manager.CreateUmlagekonten(0) : manager.SelectByGebäude(gebäudeId);
                list.Sort();
                List<UmlagekontoViewModel> vml = UmlagekontoViewModel.GetList(list);
                Umlagekonten = new ObservableCollection<UmlagekontoViewModel>(vml);
                if (umlagekontoId == null)
                {
                    // The first account is selected. An empty list leaves the selection null.
                    Umlagekonto = Umlagekonten.FirstOrDefault();
                }
                else
                {
                    // Example: after saving, id 12 is looked up in the reloaded list; if no entry
                    // has that id, the selection becomes null.
                    Umlagekonto = Umlagekonten.FirstOrDefault(x => x != null && x.Original.Id == umlagekontoId);
                }
            }
        }

        #endregion

        #region Für GUI

        /// <summary>
        /// Has no setter; GebäudeChanged raises its change notification when Gebäude changes.
        /// </summary>
        public bool LagerfähigEnabled => Gebäude != null;

        #endregion

        #region ViewModels

        #region Umlagekonten

        private ObservableCollection<UmlagekontoViewModel>? _umlagekonten;

        /// <summary>
        /// Liste der Umlagekonten zu einem Gebäude, wenn MitCombo = true
        /// </summary>
        public ObservableCollection<UmlagekontoViewModel>? Umlagekonten
        {
            get { return _umlagekonten; }
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check:
                // assigning a new collection always notifies.
                if (Equals(value, _umlagekonten)) return;
                _umlagekonten = value;
                OnPropertyChanged();
            }
        }

        private UmlagekontoViewModel? _umlagekonto;

        /// <summary>
        /// Das gewählte Umlagekonto
        /// </summary>
        public UmlagekontoViewModel? Umlagekonto
        {
            get => _umlagekonto;
            set
            {
                // The same instance is ignored; otherwise the previous view model is disposed
                // before the new one is stored and initialised. If Dispose or Ini throws, the
                // exception goes to OnException and OnPropertyChanged is skipped.
                if (Equals(value, _umlagekonto)) return;
                try
                {
                    _umlagekonto?.Dispose();
                    _umlagekonto = value;
                    _umlagekonto?.Ini();
                    // Null-safe: with value null, null != 0 is true, so the flag is false only for
                    // a selected account whose Id is 0.
                    AddBestandIsEnabled = Umlagekonto?.Original.Id != 0;
                    OnPropertyChanged();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }

        #endregion

        #region Move

        /// <summary>
        /// Prüft den Status für Move-Ribbons
        /// </summary>
        /// <exception cref="NullReferenceException"></exception>
        private void SetMoveState()
        {
            Logger.Log("FrmUmlagekontoViewModel.SetMoveState()");
            if (Umlagekonto != null)
            {
                if (UmlagekontenToMove == null) throw new NullReferenceException(nameof(UmlagekontenToMove));
                int index = UmlagekontenToMove.FindIndex(x => x != null && x.Id == Umlagekonto.Original.Id);
                int max = UmlagekontenToMove.Count - 1;
                FirstEnabled = index > 0;
                PreviousEnabled = index > 0;
                NextEnabled = index < max;
                LastEnabled = index < max;
            }
        }

        private bool _firstEnabled;

        public bool FirstEnabled
        {
            get => _firstEnabled;
            set
            {
                if (value == _firstEnabled) return;
                _firstEnabled = value;
                OnPropertyChanged();
            }
        }

        private bool _previousEnabled;

        public bool PreviousEnabled
        {
            get => _previousEnabled;
            set
            {
                if (value == _previousEnabled) return;
                _previousEnabled = value;
                OnPropertyChanged();
            }
        }

        private bool _nextEnabled;

        public bool NextEnabled
        {
            get => _nextEnabled;
            set
            {
                if (value == _nextEnabled) return;
                _nextEnabled = value;
                OnPropertyChanged();
            }
        }

        private bool _lastEnabled;

        public bool LastEnabled
        {
            get => _lastEnabled;
            set
            {
                if (value == _lastEnabled) return;
                _lastEnabled = value;
                OnPropertyChanged();
            }
        }

        private List<Umlagekonto>? _umlagekontenToMove;
        /// <summary>
        /// Built lazily on first read from the building's accounts, or from the global accounts
        /// when Gebäude is null, then sorted. Only GebäudeChanged clears it, so later inserts or
        /// deletes show up only after the building changes.
        /// </summary>
        public List<Umlagekonto>? UmlagekontenToMove
        {
            get
            {
                if (_umlagekontenToMove == null)
                {
                    var manager = new UmlagekontenManager(_database);
                    if (Gebäude == null)
                    {
                        _umlagekontenToMove = manager.SelectGlobaleKonten();
                    }
                    else
                    {
                        _umlagekontenToMove = manager.SelectByGebäude(Gebäude.Id);
                    }
                    _umlagekontenToMove.Sort();
                }
                return _umlagekontenToMove;
            }
        }

        /// <summary>
        /// Loads the target through LoadData with reload false, which in single mode rebuilds the
        /// view and the move flags for that account.
        /// </summary>
        public void Move(MoveType moveType)
        {
            Umlagekonto? umlagekonto = GetUmlagekontoToMove(moveType);

            if (umlagekonto != null)
            {
                //Lade das entsprechende Umlagekonto
                LoadData(umlagekonto.Id, false);
            }
        }

        /// <summary>
        /// Returns null when the list is empty or the step leaves the range. Example: ids [3, 5, 8]
        /// with 5 shown: Previous gives 3, Next gives 8; with 8 shown, Next gives index 3 and null,
        /// so nothing moves. With no selection, Previous and Next both give the first entry.
        /// </summary>
        private Umlagekonto? GetUmlagekontoToMove(MoveType moveType)
        {
            var list = UmlagekontenToMove;
            if (list != null && list.Count > 0)
            {
                switch (moveType)
                {
                    case MoveType.First:
                        return list[0];
                    case MoveType.Last:
                        return list[list.Count - 1];
                    default:
                        if (Umlagekonto == null) return list[0];
                        // If the shown account is not in the list, FindIndex returns -1: Next then
                        // gives index 0 and the first entry, while Previous gives -2 and null.
                        int index = list.FindIndex(x => x != null && x.Id == Umlagekonto.Original.Id);
                        index = moveType == MoveType.Previous ? index - 1 : index + 1;
                        if (index >= 0 && index < list.Count)
                        {
                            return list[index];
                        }
                        break;
                }
            }
            return null;
        }

        #endregion


        #region Richtextbox-Ribbons
        private bool _ribbonVisible;

        public bool RibbonVisible
        {
            get => _ribbonVisible;
            set
            {
                if (value == _ribbonVisible) return;
                _ribbonVisible = value;
                OnPropertyChanged();
            }
        }

        #endregion Richtextbox-Ribbons

        #region Umlagekontostände

        /// <summary>
        /// Wenn ein Konto neu angelegt wird, ist der Knopf "Neuer Bestand" deaktiviert
        /// sonst nicht
        /// </summary>
        private bool _addBestandIsEnabled = false;

        /// <summary>
        /// Wenn false, Konto ist nicht auf neu gesetzt und kann auch nicht gelöscht werden
        /// </summary>
        public bool AddBestandIsEnabled
        {
            get => _addBestandIsEnabled;
            set
            {
                if (value == _addBestandIsEnabled) return;
                _addBestandIsEnabled = value;
                OnPropertyChanged();
            }
        }

        #endregion


        #endregion

        #region Allgemeine Eigenschaften

        /// <summary>
        /// Changing it does not reload anything; LoadData, SaveData, DeleteKonto and the event
        /// handlers read it at call time.
        /// </summary>
        public bool MitCombo
        {
            get => _mitCombo;
            set
            {
                if (value == _mitCombo) return;
                _mitCombo = value;
                OnPropertyChanged();
            }
        }

        public string Bemerkung
        {
            get => _bemerkung;
            set
            {
                if (value == _bemerkung) return;
                _bemerkung = value;
                OnPropertyChanged();
            }
        }

        public Gebäude? Gebäude
        {
            get => _gebäude;
            set
            {
                // GebäudeChanged runs after the notification, and any exception it throws goes to
                // OnException instead of reaching the caller.
                if (Equals(value, _gebäude)) return;
                _gebäude = value;
                OnPropertyChanged();
                try
                {
                    GebäudeChanged();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }
            }
        }

        [NotNull]
        public List<ComboStringvalue> MwstTypen { get; }

        [NotNull]
        public List<Steuerkategorie> Steuerkategorien { get; }

        /// <summary>
        /// Diese Liste enthält alle Umlageschlüssel, die nur für die
        /// angezeigte Gebäude bestimmt sind
        /// </summary>
        public ObservableCollection<Umlageschlüssel>? Umlageschlüsseln
        {
            get { return _umlageschlüsseln; }
            set
            {
                if (Equals(value, _umlageschlüsseln)) return;
                _umlageschlüsseln = value;
                OnPropertyChanged();
            }
        }

        public Umlageschlüssel? Umlageschlüssel1
        {
            get => _umlageschlüssel1;
            set
            {
                if (Equals(value, _umlageschlüssel1)) return;
                _umlageschlüssel1 = value;
                OnPropertyChanged();
            }
        }

        public Umlageschlüssel? Umlageschlüssel2
        {
            get => _umlageschlüssel2;
            set
            {
                if (Equals(value, _umlageschlüssel2)) return;
                _umlageschlüssel2 = value;
                OnPropertyChanged();
            }
        }

        #endregion


        #region Eventhandler

        /// <summary>
        /// Clearing the cache makes the next read of UmlagekontenToMove rebuild it. For example,
        /// switching from building 5 to null makes the move list the global accounts.
        /// </summary>
        private void GebäudeChanged()
        {
            Logger.Log("FrmUmlagekontoViewModel.GebäudeChanged()");
            OnPropertyChanged(nameof(LagerfähigEnabled));
            _umlagekontenToMove = null;
        }

        #endregion

        #region Ini

        /// <summary>
        /// Lädt lt. Umlageschlüssel
        /// </summary>
        private void IniUmlageschlüsseln(int? gebäudeId)
        {
            Logger.Log("FrmUmlagekontoViewModel.IniUmlageschlüsseln()");
            Logger.IndentLevel++;
            var ret = new UmlageschlüsselManager(Global.Database)
                .Select()
                .FindAll(x => x != null && (x.IstStandard || x.GebäudeId == null || x.GebäudeId == gebäudeId));
            ret.Sort();
            Umlageschlüsseln = new ObservableCollection<Umlageschlüssel>(ret);
            Logger.IndentLevel--;
            Logger.Log("FrmUmlagekontoViewModel.IniUmlageschlüsseln()-finisch");
        }

        #endregion Ini

        #region Bestand

        /// <summary>
        /// Die Stände des gewählten Solls
        /// </summary>
        public UmlagekontobestandViewModel? Bestand
        {
            get => _bestand;
            set
            {
                if (Equals(value, _bestand)) return;
                _bestand = value;
                OnPropertyChanged();
            }
        }

        [NotNull]
        public UmlagekontobestandViewModel AddBestand()
        {
            // Throws when nothing is selected; the new balance row comes from the selected
            // account's view model.
            if (Umlagekonto == null) throw new NullReferenceException(nameof(Umlagekonto));
            return Umlagekonto.AddBestand();
        }

        /// <summary>
        /// Löscht den gewählten Bestand
        /// Selektierung muss gewährleistet sein
        /// </summary>
        public void BestandLöschen()
        {
            // A balance row must be selected; otherwise the user gets an ApplicationException
            // message.
            if (Bestand == null)
            {
                throw new ApplicationException(
                    "Wählen Sie bitte eine Zeile zum Löschen!");
            }
            // The :d format prints the date in the current culture's short date pattern; the row
            // is deleted only when the answer is positive.
            if (AntwortIstPositiv($"Soll der Bestand von {Bestand.Datum:d} wirklich gelöscht werden?"))
            {
                Umlagekonto.BestandLöschen(Bestand);
            }
        }

        #endregion

    }
}
