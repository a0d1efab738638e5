/*
 * Runs the SEPA mandate editor for one tenant or owner contract. It loads the contract with its
 * flat and building, the payer's bank accounts and the creditor accounts that qualify, then lists
 * the contract's mandates and keeps one, Main, as the record being edited. Choosing a mandate,
 * status or account goes through property setters into change handlers, which copy values onto
 * Main and raise PropertyChanged. Saving checks a waiting mandate, may make it active after a
 * confirmation, writes it, and for a new mandate stores its number as the last one used. Insert,
 * update and delete notifications from SepamandateManager reload the list and the selection, and
 * ShowSelect tells the view which row to select.
 */
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels.frmBankverbindungen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Lib.ViewModels.frmSepaMandate
{
    public class SepamandateViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplies the creditor address for new mandates and the creditor holder name when an
        /// account has none.
        /// </summary>
        private Verwalter _verwalter;
        /// <summary>
        /// Zero means the model has no contract: Ini then sets NichtZugeordnet and loads nothing
        /// else.
        /// </summary>
        private readonly int _vertragId;
        private readonly bool _istMieter;
        private readonly Database _database;
        private IPerson _vertrag;
        private Gebäude _gebäude;
        /// <summary>
        /// Set only by the list-print constructor. When it has a value, IniSelected picks the
        /// mandate with this Id instead of the first row.
        /// </summary>
        private readonly int?                  _startId;
        private          List<SepamandatViewModel> _sepaMandate;
        private          SepaMandat                _main;
        private SepamandatViewModel _selectedMandat;
        private          List<ComboValue>          _mandatStates;
        private          ComboValue                _selectedMandatState;
        private BankkontoViewModel _selectedBankkontoGläubiger;
        private bool               _buttonNeuEnabled;
        private bool               _nichtZugeordnet;
        private string             _vertragBezeichnung;
        private BankkontoViewModel _bankkontoZahler;

        /// <summary>
        /// Carries the list index the view should select. The index is 0 when the Id is not in the
        /// list.
        /// </summary>
        public event EventHandler<IntCancelEventArgs> ShowSelect;

        /// <summary>
        /// vertragId is a tenant Id when istMieter is true, otherwise an owner Id. Ini throws when
        /// the contract, its bank accounts or a usable creditor account is missing.
        /// </summary>
        public SepamandateViewModel(int vertragId, bool istMieter)
        {
            _database = Global.Database;
            _vertragId = vertragId;
            _istMieter = istMieter;
            Ini();
        }

        /// <summary>
        /// Für die Listen-Ausgabe,
        /// sepaMandatId kann nicht null sein!
        /// </summary>
        public SepamandateViewModel(int sepaMandatId)
        {
            // The mandate itself decides the contract. If both a tenant and an owner are set, the
            // tenant is used.
            IstListDruck = true;
            _startId = sepaMandatId;
            _database = Global.Database;
            var mandat = new SepamandateManager(_database).Select(sepaMandatId, false);
            if (mandat == null)
                throw new NullReferenceException("mandat");
            NichtZugeordnet = !mandat.MieterId.HasValue && !mandat.EigentümerId.HasValue;
            if (NichtZugeordnet)
            {
                // An unassigned mandate skips Ini. It therefore gets no bank accounts, no mandate
                // list and no event subscriptions, and MainChanged finds no payer account to
                // match.
                Main = mandat;
                VertragBezeichnung = "Nicht zugeordnet";
            }
            else
            {
                if (mandat.MieterId.HasValue)
                {
                    _vertragId = mandat.MieterId.Value;
                    _istMieter = true;
                }
                else if (mandat.EigentümerId.HasValue)
                {
                    // The owner branch leaves _istMieter at its default of false.
                    _vertragId = mandat.EigentümerId.Value;
                }

                // Ini works out NichtZugeordnet again from _vertragId. Through Refresh and
                // IniSelected, it then selects the mandate matching _startId.
                Ini();
            }
        }

        public List<BankkontoViewModel> BankkontenGläubiger { get; private set; }

        public List<BankkontoViewModel> BankkontenZahler { get; private set; }

        public BankkontoViewModel BankkontoZahler
        {
            get => _bankkontoZahler;
            set
            {
                if (Equals(value, _bankkontoZahler)) return;
                _bankkontoZahler = value;
                OnPropertyChanged();
                BankkontoZahlerChanged();
            }
        }

        /// <summary>
        /// The indent increment and decrement bracket the log lines written by nested handlers. The
        /// handler copies the chosen account's IBAN and BIC onto Main, plus the holder, which falls
        /// back to the contract address name when blank. PropertyChanged for Main is raised by hand
        /// because the Main reference itself does not change.
        /// </summary>
        private void BankkontoZahlerChanged()
        {
            Logger.Log("SepamandateViewModel.BankkontoZahlerChanged()");
            Logger.IndentLevel++;
            if (BankkontoZahler != null && Main != null)
            {
                var kt = BankkontoZahler.Original;
                Main.Iban = kt.Iban;
                Main.Bic = kt.Bic;
                Main.Kontoinhaber = GetZahlerKontoInhaber(kt.Kontoinhaber);

                OnPropertyChanged(nameof(Main));
            }

            Logger.IndentLevel--;
        }

        /// <summary>
        /// Copies the creditor ID and name onto Main. The name falls back to the manager's first
        /// and last name when the account holder is blank.
        /// </summary>
        private void BankkontoGläubigerChanged()
        {
            if (SelectedBankkontoGläubiger != null && Main != null)
            {
                var kt = SelectedBankkontoGläubiger.Original;
                Main.GläubigerId = kt.GläubigerId;
                Main.GläubigerName = GetGläubigerKontoInhaber(kt.Kontoinhaber);

                OnPropertyChanged(nameof(Main));
            }
        }

        public BankkontoViewModel SelectedBankkontoGläubiger
        {
            get => _selectedBankkontoGläubiger;
            set
            {
                if (Equals(value, _selectedBankkontoGläubiger))
                    return;

                _selectedBankkontoGläubiger = value;
                OnPropertyChanged();
                BankkontoGläubigerChanged();
            }
        }


        /// <summary>
        /// Assigning a different record runs MainChanged. That rebuilds the status choices, matches
        /// the payer account and clears the creditor account selection.
        /// </summary>
        public SepaMandat Main
        {
            get => _main;
            set
            {
                if (Equals(value, _main)) return;
                _main = value;
                OnPropertyChanged();
                MainChanged();
            }
        }

        public bool Zugeordnet => !NichtZugeordnet;

        public string VertragBezeichnung
        {
            get => _vertragBezeichnung;
            set
            { 
                       if (value == _vertragBezeichnung) return;
                    _vertragBezeichnung = value;
                    OnPropertyChanged();
}
        }

        /// <summary>
        /// Zugeordnet is computed from this flag, so its change notice is raised here as well.
        /// </summary>
        public bool NichtZugeordnet
        {
            get => _nichtZugeordnet;
            set
            { 
                if (value == _nichtZugeordnet)
                    return;

                _nichtZugeordnet = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Zugeordnet));
            }
        }
        public bool ButtonNeuEnabled
        {
            get => _buttonNeuEnabled;
            set
            { 
                if (value == _buttonNeuEnabled)
                    return;

                _buttonNeuEnabled = value;
                OnPropertyChanged();
            }
        }

        public List<SepamandatViewModel> SepaMandate
        {
            get => _sepaMandate;
            private set
            {
                if (Equals(value, _sepaMandate)) return;
                _sepaMandate = value;
                OnPropertyChanged();
            }
        }

        public SepamandatViewModel SelectedMandat
        {
            get => _selectedMandat;
            set
            {
                if (Equals(value, _selectedMandat))
                    return;
                _selectedMandat = value;
                OnPropertyChanged();
                SelectedmandatChanged();
            }
        }

        public List<ComboValue> MandatStates
        {
            get => _mandatStates;
            set
            {
                if (Equals(value, _mandatStates))
                    return;

                _mandatStates = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A non-null choice writes its Id, cast to SepamandatState, into Main.Status, while null
        /// leaves the status unchanged. If Main is missing, the exception goes to OnException
        /// instead of up to the caller, and PropertyChanged is still raised.
        /// </summary>
        public ComboValue SelectedMandatState
        {
            get => _selectedMandatState;
            set
            {
                if (Equals(value, _selectedMandatState))
                    return;

                _selectedMandatState = value;

                try
                {
                    if (_selectedMandatState != null)
                    { 
                        if(Main == null)
                            throw new NullReferenceException(nameof(Main));
                        Main.Status = (SepamandatState) _selectedMandatState.Id;
                    }
                }
                catch(Exception e)
                {
                    OnException(e);
                }
                OnPropertyChanged();
            }
        }

        private void Ini()
        {
            // Runs before the Zugeordnet check, so the manager record exists even for an
            // unassigned model.
            _verwalter = new VerwalterManager(_database).SelectById();

            // For an unassigned model, nothing below runs, so the lists stay null.
            NichtZugeordnet = _vertragId == 0;

            if (Zugeordnet)
            {
                _vertrag = _istMieter
                    ? (IPerson) new MieterManager(_database).SelectKomplett(_vertragId)
                    : new EigentümerManager(_database).SelectKomplett(_vertragId);

                if(_vertrag == null)
                    throw new NullReferenceException($"Vertrag mit Id={_vertragId} istMieter={_istMieter} wurde nicht gefunden!");

                // The building is reached through the flat's GebäudeId.
                var wohnung = new WohnungenManager(_database).Select(_vertrag.WohnungId, false);
                _gebäude = new GebäudenManager(_database).Select(wohnung.GebäudeId, false);

                VertragBezeichnung = GetVertragBezeichnung();
                // The payer accounts must be loaded before Refresh. When Refresh selects a
                // mandate, MainChanged looks up its BankkontoId in BankkontenZahler.
                IniBankkonten(_database, _vertrag.Adresse);

                Refresh();

                // Subscribes to static manager events only once nothing above has thrown, and only
                // for an assigned model, which has a list to refresh; Dispose must be called, or
                // the static events keep this instance alive and keep refreshing it.
                AddEvents();
            }
        }

        /// <summary>
        /// Builds the caption as the building, the flat, then "Mieter" or "Eigentümer", a colon and
        /// the contract name, each part using the BezeichnungMitNummer or Bezeichnung text. It
        /// reads the flat again and throws if the flat or building is missing.
        /// </summary>
        private string GetVertragBezeichnung()
        {
            if(_vertrag == null)
                throw new NullReferenceException(nameof(_vertrag));
            if(_gebäude == null)
                throw new NullReferenceException(nameof(_gebäude));

            var wohnung = new WohnungenManager(_database).Select(_vertrag.WohnungId, false);
            if(wohnung == null)
                throw new NullReferenceException($"Wohnung mit Id={_vertrag.WohnungId} wurde nicht gefunden!");

            var art = _istMieter ? "Mieter" : "Eigentümer";
            return $"{_gebäude.BezeichnungMitNummer} {wohnung.BezeichnungMitNummer} {art}: {_vertrag.Bezeichnung}";
        }

        private void IniBankkonten(Database database, Adresse adresse)
        {
            // The payer accounts come from the contract's address. If none qualify, construction
            // stops with an exception.
            var konten = BankkontoHelper.GetBankenByAdresse(database, adresse);
            if (konten.Count == 0)
                throw new ApplicationException(
                    "Der Zahlungspflichtige besitzt keine SEPA-fähigen Bankkonten mit gültiger IBAN!");
            BankkontenZahler = BankkontoViewModel.GetCollection(konten);

            // Gläubiger Bankkonten lesen, Global und dazu das von der ID zu welcher der Vertrag gehört
            var kontenG = GetGläubigerBankkonten();
            BankkontenGläubiger = BankkontoViewModel.GetCollection(kontenG);
        }

        /// <summary>
        /// Merges the building's accounts with the global ones, adding a global account only when
        /// its Id is not already present. For example, building accounts 3 and 5 plus global 5 and
        /// 7 give 3, 5 and 7. The result is then narrowed to SEPA-capable accounts and next to
        /// accounts with a valid creditor ID, and each stage throws with its own message if nothing
        /// is left.
        /// </summary>
        [NotNull]
        private List<Bankkonto> GetGläubigerBankkonten()
        {
            if(_gebäude == null)
                throw new NullReferenceException(nameof(_gebäude));

            var mgr = new BankkontenManager(_database);
            var kontenG = mgr.SelectByGebäude(_gebäude.Id, GebäudekontoTyp.Gebäude);
            var kontenG2 = mgr.SelectGlobale();
            foreach (var k1 in kontenG2)
            {
                var res = kontenG.Exists(x => x?.Id == k1.Id);
                if (!res)
                {
                    kontenG.Add(k1);
                }
            }
            if (kontenG == null || kontenG.Count == 0)
                throw new ApplicationException("Es existiert kein Gläubiger-Bankkonto!");

            // Nur mit gültiger IBAN
            kontenG = kontenG.FindAll(x => x != null && x.IstSepaFähig);
            if (kontenG.Count == 0)
                throw new ApplicationException("Es existiert kein Gläubiger-Bankkonto mit gültiger IBAN!");

            // Nur mit gültiger Gläubiger-ID
            kontenG = kontenG.FindAll(x => !string.IsNullOrEmpty(x?.GläubigerId) && GläubigerHelper.Validate(x.GläubigerId));
            if (kontenG.Count == 0)
                throw new ApplicationException("Es exístiert kein Gläubiger-Bankkonto mit gültiger Gläubiger-ID!");

            return kontenG;
        }

        /// <summary>
        /// With mandates present, it selects the _startId match or else the first row and tells the
        /// view the index. If _startId is not found, nothing is selected, but Neu stays enabled.
        /// With no mandates, it starts a new unsaved mandate and disables Neu.
        /// </summary>
        private void IniSelected()
        {
            if(SepaMandate == null)
                throw new NullReferenceException(nameof(SepaMandate));

            // Falls vorhanden das erste in der Liste auswählen
            if (SepaMandate.Count > 0)
            {
                var startmandat = _startId.HasValue
                     ? SepaMandate.Find(x => x?.Id == _startId)
                     : SepaMandate[0];

                if (startmandat != null)
                {
                    SelectedMandat = startmandat;
                    Main = startmandat.Original;
                    SelectInvoke(Main.Id);
                }

                ButtonNeuEnabled = true;
            }
            else
            {
                SetNewMandat();
                ButtonNeuEnabled = false;
            }
        }

        private void IniSepamandateList()
        {
            var list = new SepamandateManager(_database).SelectByVertrag(_vertragId, _istMieter);
            SepaMandate = SepamandatViewModel.GetCollection(list);
        }

        private void AddEvents()
        {
            SepamandateManager.Inserted += SepamandateManager_;
            SepamandateManager.Deleted += SepamandateManager_;
            SepamandateManager.Updated += SepamandateManager_;
        }

        private void RemoveEvents()
        {
            SepamandateManager.Inserted -= SepamandateManager_;
            SepamandateManager.Deleted -= SepamandateManager_;
            SepamandateManager.Updated -= SepamandateManager_;
        }

        /// <summary>
        /// Sender and arguments are ignored. Every notification reloads this contract's whole list
        /// and redoes the selection.
        /// </summary>
        private void SepamandateManager_(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            IniSepamandateList();
            IniSelected();
        }

        /// <summary>
        /// Clearing SelectedMandat first runs SelectedmandatChanged, which resets the creditor
        /// account but leaves Main as it was, because the selection is null. Main is then replaced
        /// by the fresh mandate, and Neu stays disabled while it is edited.
        /// </summary>
        public void SetNewMandat()
        {
            Logger.Log("SepamandateViewModel.SetNewMandat()");
            Logger.IndentLevel++;

            SelectedMandat = default;

            SelectedBankkontoGläubiger = default;

            var m = GetNewMandat();

            Main = m;
            ButtonNeuEnabled = false;
            Logger.IndentLevel--;
        }

        /// <summary>
        /// Deleting is done by marking the record Deleted and passing it to Update. Nothing here
        /// reloads the list directly.
        /// </summary>
        public void DeleteMandat()
        {
            if (SelectedMandat != null)
            {
                var obj = SelectedMandat.Original;
                obj.EditState = EditState.Deleted;
                new SepamandateManager(_database).Update(obj);
            }
        }

        /// <summary>
        /// Throws when no mandate is being edited. The Id is read before saving, and the view is
        /// asked to select that row only when Speichern_ reports a save.
        /// </summary>
        public void Speichern()
        {
            if(_main == null)
                throw new NullReferenceException(nameof(_main));

            var id = _main.Id;
            if(Speichern_())
                SelectInvoke(id);
        }

        public bool IstListDruck { get; }

        /// <summary>
        /// Removes the static event handlers added in Ini.
        /// </summary>
        public void Dispose()
        {
            RemoveEvents();
        }
        /// <summary>
        /// SelectedMandat changed
        /// </summary>
        private void SelectedmandatChanged()
        {
            Logger.Log("SepamandateViewModel.SelectedmandatChanged()");
            Logger.IndentLevel++;
            SelectedBankkontoGläubiger = null;

            if (SelectedMandat != null)
            {
                ButtonNeuEnabled = true;
                Main = SelectedMandat.Original;
            }

            Logger.IndentLevel--;
        }

        private void MainChanged()
        {
            // The payer account is cleared first. The lookup below then sets it again, copying the
            // current account's IBAN, BIC and holder back onto Main.
            BankkontoZahler = default;

            if (Main != null)
            {
                Logger.Log($"SepamandateViewModel.MainChanged({Main.InstanzeId}: {Main.Referenznummer})");

                // The choices depend on the current status, and the matching entry is selected,
                // which writes the same status back to Main.
                MandatStates = GetComboStates(Main.Status);
                SelectedMandatState = MandatStates.Find(x => x?.Id == (int) Main.Status);

                if (BankkontenZahler != null)
                    BankkontoZahler = BankkontenZahler.Find(x => x != null && x.Id == Main.BankkontoId);
            }

            SelectedBankkontoGläubiger = default;
        }

        [NotNull]
        private SepaMandat GetNewMandat()
        {
            if(_vertrag?.Adresse == null)
                throw new NullReferenceException(nameof(_vertrag.Adresse));
            if(_verwalter == null)
                throw new NullReferenceException(nameof(_verwalter));

            // A new mandate gets the next reference number, the debtor address from the contract
            // address's first-line fields, the manager's address as creditor address, and a link
            // to either the tenant or the owner Id.
            SepaMandat obj = SepaMandat.GetDefaultMandat();
            obj.Referenznummer = new SepamandatNrHelper(_database).GetNextReferenceNumber();

            obj.Strasse = _vertrag.Adresse.Strasse1;
            obj.Ort = _vertrag.Adresse.Ort1;
            obj.Plz = _vertrag.Adresse.Plz1;
            obj.GläubigerOrt = _verwalter.Ort;
            obj.GläubigerPlz = _verwalter.Plz;
            obj.GläubigerStrasse = _verwalter.Strasse;
            if (_istMieter)
                obj.MieterId = _vertragId;
            else
                obj.EigentümerId = _vertragId;
            return obj;
        }

        /// <summary>
        /// A blank or whitespace-only holder is replaced by the manager's first and last name
        /// joined by a space.
        /// </summary>
        public string GetGläubigerKontoInhaber(string kontoInhaber)
        {
            if(_verwalter == null)
                throw new NullReferenceException(nameof(_verwalter));

            if (!string.IsNullOrWhiteSpace(kontoInhaber))
                return kontoInhaber;

            return _verwalter.Vorname + " " + _verwalter.Nachname;
        }

        [NotNull]
        private static List<ComboValue> GetComboStates(SepamandatState status)
        {
            // Allowed moves: Aktiv to Inaktiv or Ungültig, Inaktiv to Wartend or Ungültig, Wartend
            // to Ungültig; any other status offers only itself.
            var list = new List<ComboValue>();
            var total = EnumHelper.GetListFromEnum(typeof(SepamandatState));

            // The current status always comes first. For example, Inaktiv yields Inaktiv, Wartend
            // and Ungültig, and Ungültig yields only itself.
            list.Add(total.Find(x => x != null && x.Id == (int) status));
            switch (status)
            {
                case SepamandatState.Aktiv:
                    list.Add(total.Find(x => x?.Id == (int) SepamandatState.Inaktiv));
                    list.Add(total.Find(x => x?.Id == (int) SepamandatState.Ungültig));
                    break;
                case SepamandatState.Inaktiv:
                    list.Add(total.Find(x => x?.Id == (int) SepamandatState.Wartend));
                    list.Add(total.Find(x => x?.Id == (int) SepamandatState.Ungültig));
                    break;
                case SepamandatState.Wartend:
                    list.Add(total.Find(x => x?.Id == (int) SepamandatState.Ungültig));
                    break;
            }

            return list;
        }

        private void SelectInvoke(int id)
        {
            var selectedIndex = GetIndex(id);

            ShowSelect?.Invoke(this, new IntCancelEventArgs(selectedIndex, ""));
        }

        /// <summary>
        /// Returns 0 unless the list has more than one entry and something is selected. IndexOf
        /// gives -1 if the selected wrapper is not in the current list.
        /// </summary>
        public int GetSelectedIndex()
        {
            int res = 0;
            if (SepaMandate != null && SepaMandate.Count > 1 && SelectedMandat != null)
                res = SepaMandate.IndexOf(SelectedMandat);
            return res;
        }

        /// <summary>
        /// An Id that is missing from the list gives 0, so the view selects the first row.
        /// </summary>
        private int GetIndex(int id)
        {
            var res = 0;
            if (SepaMandate?.Count > 0)
            {
                var find = SepaMandate.Find(x => x?.Id == id);
                if (find != null)
                {
                    res = SepaMandate.IndexOf(find);
                }
            }
            return res;
        }

        /// <returns>true = Fenster schließen</returns>
        private bool Speichern_()
        {
            var res = false;
            if (_main != null)
            {
                var obj = _main;

                if(BankkontoZahler == null)
                    throw new ApplicationException("Bitte ein Bankkonto auswählen!");
                obj.BankkontoId = BankkontoZahler.Id;

                // Only changed records are checked, and DataOk checks only waiting mandates.
                if (obj.EditState != EditState.Unchanged)
                {
                    var errorMsg = DataOk(obj);
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        throw new ApplicationException(errorMsg);
                    }

                    // nach dem Unterschreiben muss der Status auf Aktiv gesetzt werden,
                    // bevor das erste Lastschriftzeitraum beginnt!
                    // bei migrierten sind UnterschriebenAm null!
                    if (obj.UnterschriebenAm.HasValue || obj.IstMigriert)
                    {
                        // Falls das Mandat auf warte steht, zeige den Dialog
                        if (obj.Status == SepamandatState.Wartend)
                        {
                            var msg = "Das SEPA-Mandat wird nun aktiv geschaltet.\nÄnderungen sind danach nur noch eingeschränkt möglich.\nWollen sie wirklich fortfahren?";
                            if (AntwortIstPositiv(msg))
                            {
                                if (!obj.GültigAb.HasValue)
                                    obj.GültigAb = DateTime.Today;

                                obj.Status = SepamandatState.Aktiv;
                            }
                        }
                    }

                    // Read before Update, so the check for a new record reflects the state that
                    // went into the save.
                    var neu = obj.EditState == EditState.New;
                    new SepamandateManager(_database).Update(obj);

                    res = true;
                    if (neu)
                    {
                        UpdateSystemMandatNr(obj.Referenznummer);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Turns the reference number into its numeric counter. The system record is written only
        /// if its EditState is no longer Unchanged after the assignment.
        /// </summary>
        private void UpdateSystemMandatNr(string referenzNr)
        {
            var nr = SepamandatNrHelper.MandatNrToNummer(referenzNr);
            var mgr = new SystemdataManager(_database);
            var sys = mgr.SelectById();
            sys.LastMandatNr = nr;
            if (sys.EditState != EditState.Unchanged)
            {
                mgr.Update(sys);
            }
        }

        /// <summary>
        /// A blank holder is replaced by the first and last name from the contract's address.
        /// </summary>
        private  string GetZahlerKontoInhaber(string kontoInhaber)
        {
            if(_vertrag?.Adresse == null)
                throw new NullReferenceException(nameof(_vertrag.Adresse));

            if (!string.IsNullOrWhiteSpace(kontoInhaber))
                return kontoInhaber;

            return _vertrag.Adresse.Vorname + " " + _vertrag.Adresse.Nachname;
        }

        /// <summary>
        /// Nur wenn der Status auf warte steht, erfolgt die Prüfung.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>Error-Msg oder null</returns>
        [CanBeNull]
        private string DataOk([NotNull] SepaMandat obj)
        {
            if (obj.Status != SepamandatState.Wartend)
                return null;

            if (string.IsNullOrWhiteSpace(obj.Referenznummer))
                return "Die Mandatsreferenznummer darf nicht leer sein.";

            // Allows 1 to 35 characters: digits, Latin letters and ' : ? , - ( + . ) /. For
            // example, "ABC-17/4" passes, while "ABC 17" fails because of the space.
            var re = new System.Text.RegularExpressions.Regex(@"^[0-9A-Za-z'\:\?,\-\(\+\.\)\/]{1,35}$");
            if (!re.IsMatch(obj.Referenznummer))
                return "Die Mandatsreferenznummer enthält ungültige Zeichen. Gültige Zeichen sind: " +
                       "0 – 9 A – Z a – z ' : ? , - ( + . ) /";

            var mgr = new SepamandateManager(_database);
            if (mgr.MandatNrIsUsed(obj))
                return "Die Zeichenfolge '" + obj.Referenznummer + "' wurde bereits einem anderen SEPA-Mandat zugewiesen.";

            // A missing signature date compares as false, so it passes this check.
            if (obj.UnterschriebenAm > DateTime.Now)
                return "Das Unterschriftsdatum darf nicht in der Zukunft liegen!";

            // With no start date the comparison is false, so any end date passes.
            if (obj.GültigBis.HasValue && obj.GültigBis.Value < obj.GültigAb)
                return "Das Datum 'gültig bis' darf nicht kleiner als 'gültig von' sein!";

            if (string.IsNullOrWhiteSpace(obj.GläubigerId))
                return "Der GläubigerID darf nicht leer sein!";

            if (string.IsNullOrWhiteSpace(obj.GläubigerName))
                return "Der Gläubiger-Name darf nicht leer sein!";

            return null;
        }
    }
}
