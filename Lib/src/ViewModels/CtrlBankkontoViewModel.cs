/*
 * Backs an editor for one Bankkonto. Each editable field is forwarded to the wrapped entity and
 * raises a change notification, and several setters also re-notify Iban so that bound validation
 * runs again. LoadData or FillForm sets the account and refreshes the two flags held in fields.
 * Setting a valid Iban looks up the BIC and bank name and offers to overwrite existing values.
 * IDataErrorInfo reports per-field messages. Speichern saves through BankkontenManager.UpdateTrans
 * only after DataOk has checked the banking-day range, duplicate IBANs and active SEPA mandates,
 * and has asked for confirmation if any field error remains.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Lib.Annotations;
using Lib.Enums;
using Lib.Extensions;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels
{
    public class CtrlBankkontoViewModel : BaseViewModel, IDataErrorInfo
    {
        private bool _showAll;
        /// <summary>
        /// Backs IbanBerechnungMöglich. SetIbanBerechnung sets it to true only while both Blz and
        /// Kontonummer are non-empty.
        /// </summary>
        private bool _ibanBerechnungMöglich;
        private bool _showSalden;
        private bool _showBankingTage;
        /// <summary>
        /// Taken from Global.Database at construction. Every manager this class creates is built on
        /// it.
        /// </summary>
        private readonly DB.Database _database;
        private bool _showButtons;
        private bool _ribbonVisible;

        /// <summary>
        /// Starts with an empty Bankkonto so that bound wrapper properties have an instance to read
        /// before LoadData or FillForm runs.
        /// </summary>
        public CtrlBankkontoViewModel()
        {
            _database = Global.Database;
            Bankkonto = new Bankkonto();
        }

        /// <summary>
        /// Besides the visibility flags, ShowAll also decides whether DataOk checks the manual
        /// banking-day range. ShowSalden is reset to false on every call.
        /// </summary>
        public void Init(bool schowAll, bool showButtons)
        {
            ShowAll = schowAll;
            ShowButtons = showButtons;
            ShowSalden = false;
        }

        /// <summary>
        /// A null or zero id means a new account. LoadData(null, 7) and LoadData(0, 7) both build
        /// an unsaved Bankkonto with AdresseId 7. LoadData(12, 7) reads account 12 from the
        /// database and ignores adresseId.
        /// </summary>
        public void LoadData(int? bankkontoId, int? adresseId)
        {
            Bankkonto bank = bankkontoId is not null and not 0 
                ? new BankkontenManager(_database).Select(bankkontoId.Value) 
                : new Bankkonto{ AdresseId = adresseId };

            FillForm(bank);
        }

        /// <summary>
        /// A null account throws ApplicationException. The IBAN-calculation and banking-day flags
        /// are stored, not computed on read, so they must be recalculated here or they would still
        /// describe the previous account.
        /// </summary>
        public void FillForm(Bankkonto bankkonto)
        {
            Bankkonto = bankkonto ?? throw new ApplicationException("Bankkonto darf nicht null sein!");
            SetIbanBerechnung();
            SetShowBankingTage();
        }

        public bool DataChanged()
        {
            return Bankkonto.IsChanged;
        }

        /// <summary>
        /// An unchanged account counts as saved, and nothing is written. Otherwise the account is
        /// written only when DataOk returns true. An ApplicationException from DataOk reaches the
        /// caller with nothing saved. With mitLoad, the account is read back by Id so the form
        /// shows the stored state.
        /// </summary>
        public bool Speichern(bool mitLoad)
        {
            var result = false;

            var man = new BankkontenManager(_database);
            if (Bankkonto.EditState != EditState.Unchanged)
            {
                if(DataOk())
                {
                    man.UpdateTrans(Bankkonto);
                    if (mitLoad)
                    {
                        FillForm( man.Select(Bankkonto.Id));
                    }
                    result = true;
                }
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Returns false when the user declines a prompt, and throws ApplicationException for
        /// errors that cannot be overridden. The checks run in this order: banking-day range,
        /// required IBAN, duplicate IBAN, SEPA mandates, then field errors.
        /// </summary>
        public bool DataOk()
        {
            // The manual banking-day range is validated only when it is shown and enabled; an
            // unchanged account then skips the IBAN checks.
            if (ShowAll && BanktageManuell)
            {
                var min = BanktageMin;
                var max = BanktageMax;
                // This compares int? values, so the test is false if either value is null: a
                // missing bound passes. For example, min 5 and max 3 throws, while min 5 and max
                // null does not.
                if (min > max )
                {
                    throw new ApplicationException("Min-Tage dürfen nicht größer als Max-Tage sein!");
                }
            }
            if (Bankkonto.EditState == EditState.Unchanged)
            {
                return true;
            }
            
            if (string.IsNullOrEmpty(Bankkonto.Iban))
            {
                throw new ApplicationException("Bitte IBAN ausfüllen!");
            }

            // All accounts are loaded once here. The duplicate check and SepaIstOk both use this
            // list, so they compare against stored values.
            var bankkonten = new BankkontenManager(_database).Select();

            if (Bankkonto.AdresseId is null)
            {
                // Uniqueness is enforced only among accounts without an AdresseId. Accounts linked
                // to an address may share an IBAN. Excluding the account's own Id keeps a modified
                // account from matching itself.
                var bks = bankkonten.FindAll(x => x is { AdresseId: null });

                if (bks.Exists(x => x != null && x.Iban == Bankkonto.Iban && x.Id != Bankkonto.Id))
                {
                    throw new ApplicationException("Es gibt schon ein Bankkonto mit dem IBAN='" + Bankkonto.IbanAnzeige + "'");
                }
            }

            if (!SepaIstOk(bankkonten))
            {
                return false;
            }

            // Any IBAN, Gläubiger-ID or BIC message becomes a yes/no question rather than a hard
            // error, so the account can still be saved if the user agrees.
            var err = Error;
            if (err != null)
            {
                err = "Sie haben keine korrekte Bankverbindung angegeben! Bitte beachten Sie, dass " +
                      "die Bankverbindung bei Benutzung des Zahlungsverkehr-Moduls unbedingt korrekt sein muss. " +
                      "Möchten Sie trotzdem fortfahren?";

                return AntwortIstPositiv(err, "Konto speichern");
            }

            return true;
        }

        /// <summary>
        /// Only modified accounts are checked. The stored version must be in the list, or
        /// NullReferenceException is thrown. Mandates are considered only when the IBAN changed and
        /// no other account still holds the old IBAN.
        /// </summary>
        private bool SepaIstOk([NotNull] List<Bankkonto> bankkonten)
        {
            if (Bankkonto.EditState == EditState.Modified)
            {
                var orig = bankkonten.Find(x => x != null && x.Id == Bankkonto.Id) ?? throw new NullReferenceException($"Bankkonto mit Id={Bankkonto.Id}");

                // orig comes from the database list, so orig.Iban is the stored IBAN. For example,
                // if A is changed to B while another account still holds A, the mandates are left
                // alone.
                if (Bankkonto.Iban != orig.Iban && bankkonten.FindAll(x => x != null && x.Iban == orig.Iban && x.Id != orig.Id).Count == 0)
                {
                    // Only active mandates attached to this account's Id are collected.
                    var mandate = new SepamandateManager(_database).Select().FindAll(x => x != null && x.BankkontoId == Bankkonto.Id && x.Status == SepamandatState.Aktiv);
                    if (mandate.Count > 0)
                    {
                        var verb = mandate.Count == 1 ? "existiert" : "existieren";
                        var man = mandate.Count == 1 ? "Mandat" : "Mandate";
                        var text = "Sie haben die IBAN='" + orig.Iban + "' auf IBAN '" + Bankkonto.Iban + "' geändert. "
                            + $"Mit der ursprunglichen IBAN {orig.Iban} {verb} {mandate.Count} aktive Mandate. "
                            + $"Möchten Sie diese {man} auf ungültig setzen?";

                        // Cancel stops the save. Yes invalidates the mandates. Any other answer
                        // keeps them active and lets the save continue.
                        var result = Antwort(text, true);

                        if (result == MessageboxResult.Cancel)
                        {
                            return false;
                        }

                        if (result == MessageboxResult.Yes)
                        {
                            foreach (var sepamandat in mandate)
                            {
                                sepamandat.Status = SepamandatState.Ungültig;
                            }
                            // The mandate update is written here, inside DataOk, before Speichern
                            // calls UpdateTrans for the account.
                            new SepamandateManager(_database).Update(mandate);
                        }
                    }
                }
            }
            return true;
        }

        public bool IbanBerechnungMöglich
        {
            get { return _ibanBerechnungMöglich; }
            set
            {
                if (value == _ibanBerechnungMöglich)
                {
                    return;
                }
                _ibanBerechnungMöglich = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Blz and Kontonummer must be non-null, and both are trimmed before BankHelper.GetIban is
        /// called. An empty result throws. An existing, different IBAN is replaced only after a
        /// positive answer. Assigning through the Iban setter also triggers the BIC and bank-name
        /// lookup.
        /// </summary>
        public void IbanBerechnen()
        {
            if (Blz == null)
            {
                throw new NullReferenceException("Bankleitzahl ist nicht ausgefüllt!");
            }
            if (Kontonummer == null)
            {
                throw new NullReferenceException("Kontonummer");
            }
            var iban = BankHelper.GetIban(Blz.Trim(), Kontonummer.Trim());
            if (string.IsNullOrEmpty(iban))
            {
                throw new ApplicationException("Konnte anhand Blz='" + Blz + "' und Kontonummer='" + Kontonummer +"' keine IBAN generieren!");
            }

            if (!string.IsNullOrEmpty(Iban) && iban != Iban)
            {
                var text = "Möchten Sie die IBAN='" + Iban + "' durch '" + iban + "' ersetzen?";
                if (AntwortIstPositiv(text))
                {
                    Iban = iban;
                }
            }
            else
            {
                Iban = iban;
            }
        }

        /// <summary>
        /// This is the per-column part of IDataErrorInfo. Only the exact names Iban, GläubigerId
        /// and Bic are validated. Any other name returns null, which means no error.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string result = null;
                if (name == "Iban")
                {
                    result = IbanErrorMessage();
                }
                else if (name == "GläubigerId")
                {
                    result = GläubigerErrorMessage();
                }
                else if (name == "Bic")
                {
                    result = BicErrorMessage();
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the first message in this order: IBAN, then Gläubiger-ID, then BIC. Returns null
        /// only when all three are valid.
        /// </summary>
        public string Error
        {
            get
            {
                var result = IbanErrorMessage();
                if (result != null)
                {
                    return result;
                }
                result = GläubigerErrorMessage();
                if (result != null)
                {
                    return result;
                }
                return BicErrorMessage();
            }
        }


        /// <summary>
        /// Returns whatever GläubigerValidator.IsValid writes to its out parameter. Error and
        /// DataOk treat null as no error.
        /// </summary>
        public string GläubigerErrorMessage()
        {
            GläubigerValidator.IsValid(GläubigerId, out var result);

            return result;
        }

        /// <summary>
        /// An empty BIC is accepted. A non-empty BIC must pass IsBicValid, and if the IBAN is valid
        /// and a BIC can be derived from it, the two must match. When no BIC can be derived, no
        /// comparison is made.
        /// </summary>
        private string BicErrorMessage()
        {
            if (!string.IsNullOrEmpty(Bic))
            {
                if (!BankHelper.IsBicValid(Bic))
                {
                    return "BIC '" + Bic + "' ist nicht gültig!";
                }

                if (!string.IsNullOrEmpty(Iban) && BankHelper.IsIbanValid(Iban))
                {
                    var bic = BankHelper.GetBicFromIban(Iban);
                    if (!string.IsNullOrEmpty(bic) && bic != Bic)
                    {
                        return "BIC '" + Bic + "' passt nicht zur IBAN '" + Iban + "', richtiger BIC=='" + bic + "'";
                    }
                }
            }

            return null;
        }

        private string IbanErrorMessage()
        {
            // An empty IBAN is an error only when the account is not IstLeerKomplett, so a
            // completely blank account passes this check.
            if (String.IsNullOrEmpty(Iban) && !Bankkonto.IstLeerKomplett)
            {
                return "IBAN darf nicht leer sein!";
            }

            if (!String.IsNullOrEmpty(Iban) && !BankHelper.IsIbanValid(Iban))
            {
                return "Der Text '" + Iban + "' wurde nicht als IBAN erkannt!";
            }
            
            return null;
        }

        public bool RibbonVisible
        {
            get { return _ribbonVisible; }
            set
            {
                if (value == _ribbonVisible)
                {
                    return;
                }
                _ribbonVisible = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// True whenever Settings.IsQuickimmo is false.
        /// </summary>
        public bool IsLxhv => !Settings.IsQuickimmo;

        public bool ShowAll
        {
            get { return _showAll; }
            set
            {
                if (value == _showAll)
                {
                    return;
                }
                _showAll = value;
                OnPropertyChanged();
            }
        }

        public bool ShowButtons
        {
            get { return _showButtons; }
            set
            {
                if (value == _showButtons)
                {
                    return;
                }
                _showButtons = value;
                OnPropertyChanged();
            }
        }

        public bool ShowSalden
        {
            get => _showSalden;
            set
            {
                if (value == _showSalden)
                {
                    return;
                }
                _showSalden = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replaced only by the constructor and FillForm. Every wrapper property reads and writes
        /// the instance currently held here.
        /// </summary>
        [NotNull]
        public Bankkonto Bankkonto { get; private set; }

        public Sepacore SepacoreTyp
        {
            get => Bankkonto.SepacoreTyp;
            set
            {
                if (value == Bankkonto.SepacoreTyp) return;
                Bankkonto.SepacoreTyp = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Maps the entity's bool to two enum values. Setting any value other than Hbci stores
        /// false. ShowBankingTage is recalculated afterwards.
        /// </summary>
        public OnlinebankingTypen OnlineTyp
        {
            get => Bankkonto.Onlinebanking ? OnlinebankingTypen.Hbci : OnlinebankingTypen.Nein;
            set
            {
                if (Equals(value, OnlineTyp)) return;
                Bankkonto.Onlinebanking = value == OnlinebankingTypen.Hbci;
                OnPropertyChanged();
                SetShowBankingTage();
            }
        }

        public bool ShowBankingTage
        {
            get => _showBankingTage;
            set
            {
                if (value == _showBankingTage) return;
                _showBankingTage = value;
                OnPropertyChanged();
            }
        }

        public string Kontoinhaber
        {
            get => Bankkonto.Kontoinhaber;
            set
            {
                if (value == Bankkonto.Kontoinhaber) return;
                Bankkonto.Kontoinhaber = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Iban)); // wird für AvV gebraucht, um zu prüfen, ob im Mandat der Kontoinhaber gesetzt wurde.
            }
        }

        /// <summary>
        /// The value is trimmed before it is compared, so a change that only adds surrounding
        /// whitespace raises no notification and no lookup. Null stays null.
        /// </summary>
        public string Iban
        {
            get => Bankkonto.Iban;
            set
            {
                var iban = value?.Trim();
                if (iban == Bankkonto.Iban) return;
                Bankkonto.Iban = iban;
                OnPropertyChanged();
                SetIbanAbhängigkeiten();
            }
        }

        public string Institut
        {
            get => Bankkonto.Institut;
            set
            {
                if (value == Bankkonto.Institut) return;
                Bankkonto.Institut = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Iban)); // wird für AvV gebraucht, um zu prüfen, ob im Mandat das Institut gesetzt wurde.
            }
        }

        public string Bic
        {
            get => Bankkonto.Bic;
            set
            {
                if (value == Bankkonto.Bic) return;
                Bankkonto.Bic = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Iban)); // wird für AvV gebraucht, um zu prüfen, ob im Mandat das Bic gesetzt wurde.
            }
        }

        public string Blz
        {
            get => Bankkonto.Blz;
            set
            {
                if (value == Bankkonto.Blz) return;
                Bankkonto.Blz = value;
                OnPropertyChanged();
                // Re-notifying Iban makes bound validation run again. The calculation flag follows
                // the new Blz.
                OnPropertyChanged(nameof(Iban));
                SetIbanBerechnung();
            }
        }

        public string Kontonummer
        {
            get => Bankkonto.Kontonummer;
            set
            {
                if (value == Bankkonto.Kontonummer) return;
                Bankkonto.Kontonummer = value;
                OnPropertyChanged();
                // Same pattern as Blz: revalidate Iban, then recalculate IbanBerechnungMöglich.
                OnPropertyChanged(nameof(Iban));
                SetIbanBerechnung();
            }
        }

        public string GläubigerId
        {
            get => Bankkonto.GläubigerId;
            set
            {
                if (value == Bankkonto.GläubigerId) return;
                Bankkonto.GläubigerId = value;
                OnPropertyChanged();
            }
        }

        public string Benutzerkennung
        {
            get => Bankkonto.Benutzerkennung;
            set
            {
                if (value == Bankkonto.Benutzerkennung) return;
                Bankkonto.Benutzerkennung = value;
                OnPropertyChanged();
            }
        }

        public bool BanktageManuell
        {
            get => Bankkonto.BanktageManuell;
            set
            {
                if (value == Bankkonto.BanktageManuell) return;
                Bankkonto.BanktageManuell = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// BanktageMin and BanktageMax are checked against each other in DataOk only when ShowAll
        /// and BanktageManuell are both true.
        /// </summary>
        public int? BanktageMin
        {
            get => Bankkonto.BanktageMinManuell;
            set
            {
                if (value == Bankkonto.BanktageMinManuell) return;
                Bankkonto.BanktageMinManuell = value;
                OnPropertyChanged();
            }
        }

        public int? BanktageMax
        {
            get => Bankkonto.BanktageMaxManuell;
            set
            {
                if (value == Bankkonto.BanktageMaxManuell) return;
                Bankkonto.BanktageMaxManuell = value;
                OnPropertyChanged();
            }
        }

        private void SetShowBankingTage()
        {
            ShowBankingTage = OnlineTyp == OnlinebankingTypen.Hbci;
        }

        /// <summary>
        /// Runs only when the entity reports a valid IBAN. The bank name is looked up only after a
        /// BIC has been derived, and it is cut to at most 50 characters. The name is applied before
        /// the BIC, and each step may ask the user.
        /// </summary>
        private void SetIbanAbhängigkeiten()
        {
            if (Bankkonto.IbanIsValid)
            {
                var bic = BankHelper.GetBicFromIban(Iban);
                if (!String.IsNullOrEmpty(bic))
                {
                    var bankname = BankHelper.GetBanknameByBic(bic);
                    if (!String.IsNullOrEmpty(bankname))
                    {
                        SetInstitut(bankname.SubstringMax(50));
                    }
                    SetBic(bic);
                }
            }
        }

        /// <summary>
        /// An empty suggestion is ignored. An empty field is filled without asking. An equal value
        /// is a no-op. A different existing name is replaced only after a positive answer.
        /// </summary>
        private void SetInstitut(string institut)
        {
            if (!string.IsNullOrEmpty(institut))
            {
                var ok = true;
                if (!string.IsNullOrEmpty(Institut) && Institut != institut)
                {
                    var text = "Möchten Sie den Banknamen='" + Institut + "' durch '" + institut + "' ersetzen?";
                    ok = AntwortIstPositiv(text);
                }
                if (ok)
                {
                    Institut = institut;
                }
            }
        }

        /// <summary>
        /// Same rules as SetInstitut: empty suggestions are ignored, empty fields are filled
        /// silently, and differing values are replaced only after confirmation.
        /// </summary>
        private void SetBic(string bic)
        {
            if (!string.IsNullOrEmpty(bic))
            {
                var ok = true;
                if (!string.IsNullOrEmpty(Bic) && Bic != bic)
                {
                    var text = "Möchten Sie BIC='" + Bic + "' durch '" + bic + "' ersetzen?";
                    ok = AntwortIstPositiv(text);
                }
                if (ok)
                {
                    Bic = bic;
                }
            }
        }

        private void SetIbanBerechnung()
        {
            IbanBerechnungMöglich = !string.IsNullOrEmpty(Blz) && !string.IsNullOrEmpty(Kontonummer);
        }
    }
}
