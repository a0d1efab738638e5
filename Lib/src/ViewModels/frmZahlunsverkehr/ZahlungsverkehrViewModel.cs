/*
 * Runs a payments screen. It loads the active buildings and the SEPA-capable online-banking
 * accounts, builds payment sections for the chosen building and account, and from them writes SEPA
 * XML files, sends orders over FinTS, imports account statements and marks or books payments.
 * Setters for Gebäude, Bankkonto and SelectedTab start the Fill methods that replace the bound
 * collections, and static manager and Payment events start the same refills. _payments, the
 * current database, the Ddbac authentication and _zahlungsverkehrList are shared by these paths.
 * The constructor subscribes to static events, and Dispose must be called to unsubscribe them and
 * save the option flags.
 */
namespace Lib.ViewModels.frmZahlunsverkehr
{
    using Enums;
    using Events;
    using frmPayments;
    using Hbci;
    using Manager;
    using Model;
    using Optionen;
    using Parameters;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Annotations;
    using Extensions;
    using Tasks;
    using UserOptionen;
    using DB;
    using DDBAC.Net;
    using DDBAC.Net.FinTS;
    using DDBAC.Net.Swift;

    public class ZahlungsverkehrViewModel : BaseViewModel
    {
#region Variables

        /// <summary>
        /// These are public delegate fields, not events, so any holder can also replace or invoke
        /// them. BankkontoChangedEvent is invoked from BankkontoChanged after every accepted
        /// account change, before the payment lists are reloaded.
        /// </summary>
        public EventHandler<EventArgs> BankkontoChangedEvent;
        /// <summary>
        /// Raised by ExecuteOrder, and forwarded from the Überweisungen and Lastschriften helpers:
        /// first with true and a message text, then with false and null when the order ends.
        /// </summary>
        public EventHandler<HbciProgress> Progress;
        /// <summary>
        /// ShowBusy and CloseBusy come in pairs around long operations, and CloseBusy is always
        /// raised from a finally block. The sender is this instance in some calls and null in
        /// others.
        /// </summary>
        public EventHandler<EventArgs> ShowBusy;
        public EventHandler<EventArgs> CloseBusy;
        /// <summary>
        /// Used in HbciBanking to report the account balance after a successful run.
        /// </summary>
        public EventHandler<StringEventArgs> InfoMessage;
        /// <summary>
        /// Raised with empty args after a successful HBCI run that had at least one order. The
        /// collected results are then available from GetZahlungsverkehrList.
        /// </summary>
        public EventHandler<EventArgs> CreateHomebankingReport;
        /// <summary>
        /// Carries a List&lt;SepaPrenotification&gt; inside ObjectEventArgs and is raised only when
        /// that list is not empty.
        /// </summary>
        public EventHandler<ObjectEventArgs> CreatePrenotifikationReport;

        [NotNull]
        private Database _database;

        [NotNull]
        private readonly List<Zahlungsverkehr> _zahlungsverkehrList;
        private ZahlungsverkehrTabs _selectedTab;
        private bool _sammelüberweisung;
        private bool _sammellastschrift;
        private bool _sammelbuchungenProKonto;
        private bool _zahlungenBeiErfolgBuchen;
        private Gebäude _gebäude;
        private ObservableCollection<Gebäude> _gebäuden1;
        private ObservableCollection<Bankkonto> _bankkonten;
        private Bankkonto _bankkonto;
        private ObservableCollection<Paymentsection> _paymentsRechnungen;
        /// <summary>
        /// The sections returned by PaymentHelper.GetPayments. The field stays null until
        /// FillEbankingListe has run once, and SelectAll and FälligkeitAnpassen throw while it is
        /// null.
        /// </summary>
        private List<Paymentsection> _payments;
        private ObservableCollection<Paymentsection> _paymentsEbanking;
        private ObservableCollection<Paymentsection> _paymentsÜberweisungen;
        private ObservableCollection<Paymentsection> _paymentsLastschriften;
        /// <summary>
        /// Held as object. GetAktiveRechnung returns an invoice only when the selected item is a
        /// Payment.
        /// </summary>
        private object _paymentRechnung;
        /// <summary>
        /// True between Payment.SpeichernAnfang and Payment.SpeichernEnde. While it is set,
        /// RechnungManager_Updated does not reload.
        /// </summary>
        private bool _interneSpeichen;
        private bool _sammellastschriftInEinerPosition;

#endregion

#region Properties

        [NotNull]
        private DdbacParameter Ddbac { get; }

        public ObservableCollection<Gebäude> Gebäuden
        {
            get { return _gebäuden1; }
            set
            {
                if (Equals(value, _gebäuden1)) return;
                _gebäuden1 = value;
                OnPropertyChanged();
            }
        }

        public Gebäude Gebäude
        {
            get { return _gebäude; }
            set
            {
                // Exceptions from the change handling go to OnException, so the setter never
                // throws back into the binding.
                if (Equals(value, _gebäude)) return;
                _gebäude = value;
                OnPropertyChanged();

                try
                {
                    // GebäudeChanged reloads the accounts, which can set Bankkonto, and its setter
                    // reloads the payment lists. GebäudeChanged then reloads them once more, so
                    // one building change can run FillEbankingListe twice.
                    GebäudeChanged();
                }
                catch (Exception e)
                {
                    OnException(e);
                }
            }
        }

        /// <summary>
        /// False for the "Alle Gebäude" entry (Id 0). That disables online banking and stops
        /// FillBankkonten from choosing a default account.
        /// </summary>
        public bool GebäudeOk => Gebäude != null && Gebäude.Id != 0;

        /// <summary>
        /// Requires a real building (not Id 0), a selected account, and that account's
        /// Onlinebanking flag. Change notification for it is raised only from BankkontoChanged.
        /// </summary>
        public bool OnlineBankingEnabled => GebäudeOk && Bankkonto != null && Bankkonto.Onlinebanking;
        /// <summary>
        /// Hidden whenever Settings.IsQuickimmo is set, whatever the building and account are.
        /// </summary>
        public bool OnlineBankingVisible => !Settings.IsQuickimmo;

        public ObservableCollection<Bankkonto> Bankkonten
        {
            get { return _bankkonten; }
            set
            {
                if (Equals(value, _bankkonten)) return;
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

                try
                {
                    // BankkontoChanged refreshes OnlineBankingEnabled, raises
                    // BankkontoChangedEvent and rebuilds the payment sections for the new account.
                    BankkontoChanged();
                }
                catch (Exception e)
                {
                    OnException(e);
                }
            }
        }

        public ZahlungsverkehrTabs SelectedTab
        {
            get { return _selectedTab; }
            set
            {
                if (value == _selectedTab) return;
                _selectedTab = value;
                OnPropertyChanged();

                try
                {
                    // Adds the "Alle Gebäude" entry when entering the e-banking tab and removes it
                    // when leaving. Throws into OnException if the building list is empty.
                    SelectedTabChanged();
                }
                catch (Exception e)
                {
                    OnException(e);
                }
            }
        }

        /// <summary>
        /// This flag and the four after it are read from ZahlungenOptionen in the constructor and
        /// written back only by Dispose. They are passed to the helpers on every send or file run.
        /// </summary>
        public bool Sammelüberweisung
        {
            get { return _sammelüberweisung; }
            set
            {
                if (value == _sammelüberweisung) return;
                _sammelüberweisung = value;
                OnPropertyChanged();
            }
        }

        public bool Sammellastschrift
        {
            get { return _sammellastschrift; }
            set
            {
                if (value == _sammellastschrift) return;
                _sammellastschrift = value;
                OnPropertyChanged();
            }
        }

        public bool SammellastschriftInEinerPosition
        {
            get { return _sammellastschriftInEinerPosition; }
            set
            {
                if (value == _sammellastschriftInEinerPosition) return;
                _sammellastschriftInEinerPosition = value;
                OnPropertyChanged();
            }
        }

        public bool SammelbuchungenProKonto
        {
            get { return _sammelbuchungenProKonto; }
            set
            {
                if (value == _sammelbuchungenProKonto) return;
                _sammelbuchungenProKonto = value;
                OnPropertyChanged();
            }
        }

        public bool ZahlungenBeiErfolgBuchen
        {
            get { return _zahlungenBeiErfolgBuchen; }
            set
            {
                if (value == _zahlungenBeiErfolgBuchen) return;
                _zahlungenBeiErfolgBuchen = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<Paymentsection> PaymentsRechnungen
        {
            get { return _paymentsRechnungen; }
            set
            {
                if (Equals(value, _paymentsRechnungen)) return;
                _paymentsRechnungen = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also set by GetAktiveRechnung, which copies PaymentActive here when nothing is selected,
        /// so reading the invoice can raise PropertyChanged.
        /// </summary>
        public object PaymentRechnung
        {
            get { return _paymentRechnung; }
            set
            {
                if (Equals(value, _paymentRechnung)) return;
                _paymentRechnung = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A plain property with no change notification. Only GetAktiveRechnung reads it, as the
        /// fallback selection.
        /// </summary>
        public object PaymentActive { get; set; }

        public ObservableCollection<Paymentsection> PaymentsÜberweisungen
        {
            get { return _paymentsÜberweisungen; }
            set
            {
                if (Equals(value, _paymentsÜberweisungen)) return;
                _paymentsÜberweisungen = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<Paymentsection> PaymentsLastschriften
        {
            get { return _paymentsLastschriften; }
            set
            {
                if (Equals(value, _paymentsLastschriften)) return;
                _paymentsLastschriften = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<Paymentsection> PaymentsEbanking
        {
            get { return _paymentsEbanking; }
            set
            {
                if (Equals(value, _paymentsEbanking)) return;
                _paymentsEbanking = value;
                OnPropertyChanged();
            }
        }

#endregion

#region Ctor and Events
        /// <summary>
        /// The steps run in order: product registration, Ddbac, database (throws if Global.Database
        /// is null), static subscriptions, options, buildings (throws if none are active). No
        /// building is selected here; IniOrAktiviereGebäude does that later.
        /// </summary>
        public ZahlungsverkehrViewModel()
        {
            _zahlungsverkehrList = new List<Zahlungsverkehr>();
            // The product registration must happen before any FinTS dialog is opened.
            BACBanking.SetProductNameAndVersion("FINTS_PRODUCT_REGISTRATION_ID", null);
            Ddbac = new DdbacParameter();

            _database = GetDatabase();

            AddEvents();
            // LoadOptionen goes through the property setters, so PropertyChanged is already raised
            // during construction.
            LoadOptionen();

            // Sets the field directly, so no notification is raised. Gebäude stays null until
            // IniOrAktiviereGebäude picks one.
            _gebäuden1 = new ObservableCollection<Gebäude>(GetGebäuden());
        }

        [NotNull]
        private Database GetDatabase()
        {
            // A missing Global.Database fails at once, here in the constructor or in Refresh,
            // instead of later inside a manager.
            return Global.Database ?? throw new NullReferenceException("Global.Database");
        }

        /// <summary>
        /// All of these are static events, so the subscriptions outlive the view and reach this
        /// instance until RemoveEvents runs from Dispose.
        /// </summary>
        private void AddEvents()
        {
            DatabaseFactory.DatabaseChanged += DatabaseFactory_DatabaseChanged;

            BankkontenManager.Inserted += BankkontenManager_Inserted;
            BankkontenManager.Updated += BankkontenManager_Updated;
            BankkontenManager.Deleted += BankkontenManager_Deleted;

            RechnungManager.Inserted += RechnungManager_Inserted;
            RechnungManager.Updated += RechnungManager_Updated;
            RechnungManager.Deleted += RechnungManager_Deleted;

            Payment.AusgewähltChanged += AusgewähltChanged;
            Payment.SpeichernAnfang += SpeichernAnfang;
            Payment.SpeichernEnde += SpeichernEnde;
        }

        private void RemoveEvents()
        {
            DatabaseFactory.DatabaseChanged -= DatabaseFactory_DatabaseChanged;

            BankkontenManager.Inserted -= BankkontenManager_Inserted;
            BankkontenManager.Updated -= BankkontenManager_Updated;
            BankkontenManager.Deleted -= BankkontenManager_Deleted;

            RechnungManager.Inserted -= RechnungManager_Inserted;
            RechnungManager.Updated -= RechnungManager_Updated;
            RechnungManager.Deleted -= RechnungManager_Deleted;

            Payment.AusgewähltChanged -= AusgewähltChanged;
            Payment.SpeichernAnfang -= SpeichernAnfang;
            Payment.SpeichernEnde -= SpeichernEnde;
        }

        private void DatabaseFactory_DatabaseChanged(object sender, EventArgs e)
        {
            Refresh();
        }
        private void Refresh()
        {
            // Takes the new database before reloading, so GetGebäuden queries the current one. The
            // rebuilt list is fresh from the database and has no "Alle Gebäude" entry, even on the
            // e-banking tab.
            _database = GetDatabase();
            FillGebäuden();
        }

        private void AusgewähltChanged(object sender, EventArgs e)
        {
            // Every change to any payment's selection recalculates the totals of all current
            // sections. Nothing happens before the first FillEbankingListe.
            RefreshBeträge();
        }

        private void SpeichernEnde(object sender, EventArgs e)
        {
            _interneSpeichen = false;
        }

        private void SpeichernAnfang(object sender, EventArgs e)
        {
            _interneSpeichen = true;
        }

        private void RechnungManager_Deleted(object sender, EventArgs e)
        {
            // Any invoice deletion rebuilds every payment list for the current building and
            // account.
            FillEbankingListe();
        }

        private void RechnungManager_Updated(object sender, EventArgs e)
        {
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(RechnungManager_Updated)}()");

            // Payment raises SpeichernAnfang/SpeichernEnde around its own saves. Updates inside
            // that window are skipped so the lists are not rebuilt while a payment is still being
            // saved. Inserts and deletes always reload.
            if (_interneSpeichen) return;
            FillEbankingListe();
        }

        private void RechnungManager_Inserted(object sender, EventArgs e)
        {
            FillEbankingListe();
        }

        private void BankkontenManager_Deleted(object sender, EventArgs e)
        {
            // Inserts, updates and deletes of accounts all refill the list, and for a real
            // building this also resets the selected account to the default.
            FillBankkonten();
        }

        private void BankkontenManager_Updated(object sender, EventArgs e)
        {
            FillBankkonten();
        }

        private void BankkontenManager_Inserted(object sender, EventArgs e)
        {
            FillBankkonten();
        }

#endregion

#region Methoden

        public void AktiviereTab(ZahlungsverkehrTabs tab)
        {
            // Goes through the setter, so the "Alle Gebäude" entry is added or removed just as for
            // a switch made in the view.
            SelectedTab = tab;
        }

        /// <summary>
        /// Does nothing while the building list is empty. On the first call it picks the default
        /// id. On later calls it switches only when the given id exists. Example: with Gebäude
        /// null, gebäudeId null and Global.GebäudeId 5, the building with Id 5 is chosen.
        /// </summary>
        public void IniOrAktiviereGebäude(int? gebäudeId)
        {
            if (Gebäuden == null || Gebäuden.Count <= 0) return;

            if (Gebäude == null)
            {
                // If no building has the chosen id, Gebäude stays null.
                Gebäude = Gebäuden.FirstOrDefault(x => x != null && x.Id == GetDefaultGebäudeId(gebäudeId));
            }
            else if (gebäudeId != null)
            {
                Gebäude gebäude = Gebäuden.FirstOrDefault(x => x != null && x.Id == gebäudeId);
                if (gebäude != null)
                {
                    Gebäude = gebäude;
                }
            }
        }

        public void RechnungLöschen()
        {
            // Uses the same fallback as the view, so a delete can act on PaymentActive when
            // nothing else is selected.
            Rechnung rechnung = GetAktiveRechnung();
            if (rechnung == null)
            {
                // The message stays in German because it is shown to the user.
                throw new ApplicationException("Bitte wählen Sie zuerst eine Rechnung aus!");
            }

            // The deletion is performed by UpdateTrans with EditState.Deleted.
            rechnung.EditState = EditState.Deleted;
            new RechnungManager(_database).UpdateTrans(rechnung);
        }

        /// <summary>
        /// Has a side effect: it can change PaymentRechnung. Callers only need the invoice, but the
        /// bound selection may move as well.
        /// </summary>
        public Rechnung GetAktiveRechnung()
        {
            // Falls back to the active payment and stores it as the selected invoice.
            if (PaymentRechnung == null && PaymentActive != null)
            {
                PaymentRechnung = PaymentActive;
            }
            if (PaymentRechnung != null)
            {
                // Selections that are not a Payment return null.
                return (PaymentRechnung as Payment)?.Rechnung;
            }
            return null;
        }

        public HilfeId GetHilfeId()
        {
            // Any tab without a case here throws, so a new tab value needs its own help id.
            switch (SelectedTab)
            {
                case ZahlungsverkehrTabs.Rechnungen: return HilfeId.ZahlungenRechnungen;
                // Transfers and debits share one help page.
                case ZahlungsverkehrTabs.Überweisungen:
                case ZahlungsverkehrTabs.Lastschriften: return HilfeId.ZahlungenLastschriften;
                case ZahlungsverkehrTabs.Ebanking: return HilfeId.ZahlungenBanking;
                case ZahlungsverkehrTabs.Bankauszug: return HilfeId.ZahlungenBankauszüge;
                default: throw new ApplicationException($"Die Seite {SelectedTab} wurde für Hilfe nicht berücksichtigt!");
            }
        }

        /// <summary>
        /// async void, so callers cannot await the import or see its errors. Items are processed
        /// one after another, and DdbacKontoauszug sends each failure to OnException, so one
        /// failing item does not stop the rest.
        /// </summary>
        public async void DoSammelImport([NotNull] List<SammelimportItem> list)
        {
            foreach (SammelimportItem item in list.Where(x => x!= null))
            {
                await DdbacKontoauszug(item);
            }
        }

        /// <summary>
        /// Works only on section index 2, which is the invoice section in FillEbankingListe's
        /// layout. Throws if the sections were never loaded or there are fewer than three.
        /// </summary>
        public void FälligkeitAnpassen()
        {
            if (_payments == null)
            {
                throw new NullReferenceException(nameof(_payments));
            }
            if (_payments.Count < 3 || _payments[2] == null)
            {
                throw new NullReferenceException($"{nameof(_payments)}.Count <3 || {nameof(_payments)}[2] == null");
            }

            foreach (Paymentgruppe paymentgruppe in _payments[2].KontoPayments)
            {
                foreach (Payment payment in paymentgruppe.Payments)
                {
                    // Due dates earlier than the first valid bank date (today plus the account's
                    // Banktage) are moved forward. Later dates are kept.
                    DateTime date = Arbeitstage.GetFirstValidBankDatum(DateTime.Today, payment.Bankkonto.Banktage);
                    if (payment.Fällig < date)
                    {
                        payment.Fällig = date;
                    }
                }
            }
        }

        /// <summary>
        /// Goes through every section, group and payment. Payments that fail the check are not
        /// deselected; they keep their earlier state. Example: with 10 payments of which 2 lack
        /// data, 8 are selected and the message reports 2.
        /// </summary>
        public void SelectAll()
        {
            int fehlerCount = 0;

            if (_payments == null)
            {
                throw new NullReferenceException(nameof(_payments));
            }
            foreach (Paymentsection section in _payments)
            {
                foreach (Paymentgruppe gruppe in section.KontoPayments)
                {
                    foreach (Payment payment in gruppe.Payments)
                    {
                        // Only SEPA-capable payments that can be sent are selected. All others are
                        // counted, and the exception is raised after the valid ones are already
                        // selected.
                        if (payment.IstSepaFähig && payment.EbankingIstPossible)
                        {
                            payment.Ausgewählt = true;
                        }
                        else
                        {
                            fehlerCount++;
                        }
                    }
                }
            }

            if (fehlerCount > 0)
            {
                throw new ApplicationException(
                    $"Aufgrund fehlender Daten konnten {fehlerCount} Zahlungen nicht ausgewählt werden. Bitte prüfen sie die Stammdaten.");
            }
        }

        /// <summary>
        /// Returns without doing anything when no account is chosen. The payment lists are reloaded
        /// even if the run throws, and the exception still reaches the caller.
        /// </summary>
        public async Task OnlineBanking()
        {
            if (Bankkonto == null) return;

            try
            {
                await HbciBanking();
            }
            finally
            {
                FillEbankingListe();
            }
        }

        /// <summary>
        /// Wraps the file creation with logging and the busy indicator. The result is false as soon
        /// as one debit or transfer file fails.
        /// </summary>
        public bool XmlErzeugen([NotNull] DtaOptionen dtaOptionen, [NotNull] Transfer transfer)
        {
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(XmlErzeugen)}()");
            Logger.IndentLevel ++;
            bool result;
            try
            {
                ShowBusy?.Invoke(this, EventArgs.Empty);
                result = XmlErzeugen_(dtaOptionen, transfer);
            }
            finally
            {
                // The busy indicator is closed even when file creation throws.
                CloseBusy?.Invoke(this, EventArgs.Empty);
            }
            Logger.IndentLevel --;
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(XmlErzeugen)}()-Finisch");
            return result;
        }

        /// <summary>
        /// Walks the de-duplicated accounts. For each one it writes the debit files grouped by
        /// execution date, then one transfer file. res carries over from one account to the next.
        /// </summary>
        private bool XmlErzeugen_([NotNull] DtaOptionen dtaOptionen, [NotNull] Transfer transfer)
        {
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(XmlErzeugen_)}()");
            Logger.IndentLevel++;
            bool res = true;

            string path = dtaOptionen.SelectedPath;
            // GetBankkonten lists each account once, even when it has both transfers and debits.
            foreach (Bankkonto bankkonto in GetBankkonten(transfer))
            {
                // One file is created per account and per execution date.
                List<TransferInfo> stafus = transfer.Lastschriften.FindAll(x => x?.Bankkonto != null && x.Bankkonto.Id == bankkonto.Id);
                // Example: debits for one account due on the 1st and the 15th give two date
                // groups, so two files are written, or up to four with CoreAlt.
                List<DateTime> daten = stafus.Select(x => x.Ausführungsdatum).Distinct().ToList();
                bool printBegleitzettel = dtaOptionen.PrintLastschriftenBegleitzettel;
                foreach (DateTime datum in daten)
                {
                    // The first failed file ends the run, also for later accounts, so a later
                    // success can't hide it.
                    if (!res) break;
                    List<TransferInfo>stafusDatum = stafus.FindAll(x => x != null && x.Ausführungsdatum == datum);
                    // For Sepacore.CoreAlt, sequence type 0 and 1 go into separate files, and
                    // type 1 is written only if type 0 succeeded. Other types write all entries of
                    // the date as type 1.
                    if (bankkonto.SepacoreTyp == Sepacore.CoreAlt)
                    {
                        res = CreateLastschriften(path, bankkonto, datum, 0, stafusDatum.FindAll(x => x != null && x.SequenzTyp == 0), printBegleitzettel);
                        if (res)
                        {
                            res = CreateLastschriften(path, bankkonto, datum, 1, stafusDatum.FindAll(x => x != null && x.SequenzTyp == 1), printBegleitzettel);
                        }
                    }
                    else
                    {
                        // Sequence type 1 is passed here for every entry, whatever its own
                        // SequenzTyp is.
                        res = CreateLastschriften(path, bankkonto, datum,1,stafusDatum,printBegleitzettel);
                    }
                }
                // Transfers are written only while the debit files for this account succeeded.
                if (res 
                    && transfer.Überweisungen.Count > 0)
                {
                    // Transfers are not grouped by date, so an account with transfers gets one
                    // transfer file for all of them.
                    List<TransferInfo> stafus2 = transfer.Überweisungen.FindAll(x => x?.Bankkonto != null && x.Bankkonto.Id == bankkonto.Id);

                    // Transfer files always use tomorrow as the execution date.
                    res = new SepaXml().CreateUeberweisungenXml(path, bankkonto, DateTime.Today.AddDays(1), stafus2, dtaOptionen.PrintUeberweisungenBegleitzettel);
                }
            }
            Logger.IndentLevel--;
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(XmlErzeugen_)}()");
            return res;
        }

        /// <summary>
        /// The view reads the results of the last HbciBanking run here. The list is cleared when
        /// the next run starts.
        /// </summary>
        public List<Zahlungsverkehr> GetZahlungsverkehrList()
        {
            return _zahlungsverkehrList;
        }

        /// <summary>
        /// Saves the options and unhooks the static events. Without this the static managers keep
        /// this instance alive and keep calling it.
        /// </summary>
        public void Dispose()
        {
            SaveOptionen();

            RemoveEvents();
        }

        /// <summary>
        /// Requests the booked statement lines for one account and period and stores them as a
        /// Kontoauszug with its positions. Every error, from validation, the bank or the database,
        /// ends in OnException and is not thrown.
        /// </summary>
        private async Task DdbacKontoauszug([NotNull] SammelimportItem item)
        {
            try
            {
                // Statements can only be requested up to yesterday. For example, if today is the
                // 10th, Bis may be the 9th at the latest.
                if (item.Bis > DateTime.Today.AddDays(-1))
                {
                    throw new ApplicationException("Das Datum 'Bis' darf maximal bis gestern sein!");
                }
                Bankkonto bankkonto = item.Bankkonto;

                // Authentication is kept across items with the same KontaktId. Because
                // DoSammelImport awaits each item in turn, a batch for one contact authenticates
                // only once.
                if (Ddbac.IbacSecurity == null || Ddbac.KontaktId != item.KontaktId)
                {
                    if (item.BacAccount?.Contact != null)
                    {
                        if (item.BacAccount.Contact== null)
                        {
                            throw new NullReferenceException("SammelimportItem.BacAccount?.Contact");
                        }
                        // The authentication result is stored together with the contact id, so the
                        // check below passes for this item and the next item with the same
                        // KontaktId skips the login.
                        Ddbac.IbacSecurity = item.BacAccount.Contact.AuthenticateUI();
                        Ddbac.KontaktId = item.KontaktId;
                    }
                    else
                    {
                        throw new ApplicationException(
                            $"Bitte prüfen Sie die HBCI-Kontakte. Zu der gewählten IBAN '{bankkonto?.Iban}' wurde kein HBCI-Kontakt gefunden.");
                    }
                }

                // The order is only sent once the stored authentication belongs to this item's
                // contact.
                if (Ddbac.IbacSecurity != null && Ddbac.KontaktId == item.KontaktId)
                {
                    if (bankkonto == null)
                    {
                        throw new NullReferenceException("Bankkonto ist nicht initialisiert!");
                    }
                    // Datum is the import time truncated to whole seconds. IstNeu marks the
                    // statement as newly imported.
                    Kontoauszug kontoauszug = new Kontoauszug
                    {
                        Datum = DateTime.Now.TruncateToSecond(),
                        Bic = bankkonto.Bic,
                        Iban = bankkonto.Iban,
                        Von = item.Von,
                        Bis = item.Bis,
                        IstNeu = true
                    };

                    // The order is built for the item's BACAccount, which is also inserted as the
                    // ordering account, with All_Acct off and the item's Von..Bis as the date
                    // range.
                    AcctMvmtsSpecifiedPeriod aOrder = new AcctMvmtsSpecifiedPeriod(item.BacAccount);
                    aOrder.InsertOrderingAccount(item.BacAccount);
                    aOrder.All_Acct = false;
                    aOrder.StartDate = kontoauszug.Von;
                    aOrder.EndDate = kontoauszug.Bis;

                    if (item.BacAccount == null)
                    {
                        throw new NullReferenceException(nameof(item.BacAccount));
                    }
                    // ExecuteOrder returns false for bank errors and BACExceptions alike. The
                    // order's ErrorMessage becomes the exception text, which OnException then
                    // receives.
                    if (!await ExecuteOrder(item.BacAccount, aOrder, "Kontoauszüge abrufen"))
                    {
                        throw new ApplicationException(aOrder.ErrorMessage);
                    }
                    if (aOrder.getResponse != null)
                    {
                        BACSwiftStatement bacSwiftStatement = aOrder.getResponse.BookedTrans;
                        if (bacSwiftStatement == null)
                        {
                            throw new NullReferenceException(nameof(bacSwiftStatement));
                        }

                        // Only lines inside Von..Bis are kept, even if the bank returns more.
                        var kontoauszugpositionen = KontoauszugpositionManager.StatementsAufPeriodeBegrenzen(GetStatements(bacSwiftStatement.StatementLines), kontoauszug.Von, kontoauszug.Bis);

                        // The statement header is saved first so that its Id exists before the
                        // positions are linked to it. Both writes happen inside one transaction,
                        // which is rolled back when either of them fails.
                        _database.BeginTransaction();
                        try
                        {
                            // Example: 12 lines returned → AnzahlGesamt 12. AnzahlGebucht starts at 0
                            // because nothing has been booked from this statement yet.
                            kontoauszug.AnzahlGesamt = kontoauszugpositionen.Count;
                            kontoauszug.AnzahlGebucht = 0;
                            // The balances and amounts from the SWIFT statement are converted to
                            // double for storage.
                            kontoauszug.KontostandAlt = Convert.ToDouble(bacSwiftStatement.OpeningBalanceAmount);
                            kontoauszug.KontostandNeu = Convert.ToDouble(bacSwiftStatement.ClosingBalanceAmount);
                            // Update is relied on to assign kontoauszug.Id, which the next loop
                            // copies into every position.
                            new KontoauszugManager(_database).Update(kontoauszug);

                            foreach (var position in kontoauszugpositionen)
                            {
                                position.KontoauszugId = kontoauszug.Id;
                            }

                            new KontoauszugpositionManager(_database).Update(kontoauszugpositionen);

                            _database.Commit();
                        }
                        catch
                        {
                            _database.Rollback();
                            throw;
                        }
                    }
                    else
                    {
                        // Without a response only the header is stored: no positions, counts or
                        // balances.
                        new KontoauszugManager(_database).Update(kontoauszug);
                    }
                }
            }
            catch (Exception e)
            {
                OnException(e);
            }
        }

        /// <summary>
        /// Maps SWIFT statement lines to unsaved positions. A null collection gives an empty list,
        /// and null lines are skipped.
        /// </summary>
        [NotNull]
        private List<KontoauszugPosition> GetStatements(BACSwiftStatementLines lines)
        {
            List<KontoauszugPosition> kontoauszugpositionen = new List<KontoauszugPosition>();
            if (lines != null)
            {
                foreach (BACSwiftStatementLine line in lines.Where(x => x != null))
                {
                    // The SEPA purpose text is preferred. The plain purpose is used only when the
                    // SEPA purpose is blank.
                    string verwendungszweck = string.IsNullOrWhiteSpace(line.SepaPurpose) ? line.Purpose : line.SepaPurpose;
                    // Texts are cut to 27, 255 and 54 characters. IBAN falls back to the account
                    // number and BIC to the bank code, then to "<leer>" when both are empty.
                    KontoauszugPosition position = new KontoauszugPosition
                    {
                        Buchungsdatum = line.EntryDate,
                        Zahlungsdatum = line.ValidityDate,
                        BusinessText = line.BusinessTransactionText.SubstringMax(27),
                        BusinessCode = line.BusinessTransactionCode,
                        Verwendungszweck = verwendungszweck.SubstringMax(255),
                        Betrag = Convert.ToDouble(line.Amount),
                        Iban =  string.IsNullOrEmpty(line.IBAN) ? string.IsNullOrEmpty(line.AccountNumber) ? "<leer>" : line.AccountNumber : line.IBAN,
                        Bic =  string.IsNullOrEmpty(line.BIC) ? string.IsNullOrEmpty(line.BankCode) ? "<leer>" : line.BankCode : line.BIC,
                        Inhaber = string.IsNullOrEmpty(line.Name) ? "<leer>" : line.Name.SubstringMax(54)
                    };
                    kontoauszugpositionen.Add(position);
                }
            }
            return kontoauszugpositionen;
        }

        /// <summary>
        /// Runs one FinTS order in a new dialog for the account's contact, using the stored
        /// IbacSecurity. Returns true only when the order and its last transaction succeed.
        /// Exceptions other than BACException still propagate, after the closing progress event.
        /// </summary>
        private async Task<bool> ExecuteOrder([NotNull] BACAccount account, [NotNull] BACTransactionBase aOrder, string message)
        {
            bool success = false;
            Progress?.Invoke(this, new HbciProgress(true,message));
            try
            {
                // Reuses the global ticket when one exists; otherwise a new ticket is created for
                // this dialog.
                BACTicket bacTicket = BACBanking.Ticket ?? new BACTicket();

                // ParentHandle is set to Global.MainHandler, and the dialog runs with the
                // authentication from Ddbac, so one of the authenticate paths must have run
                // before.
                BACDialog aDialog = new BACDialog(account.Contact, null, Ddbac.IbacSecurity, bacTicket) {ParentHandle = Global.MainHandler};

                await HbciBase.ExecuteOrder(aDialog, aOrder);

                // When the bank reports changed contact data, the new user ID, customer ID and
                // login name are taken over.
                if (aDialog.BeginDialogResult != null && aDialog.BeginDialogResult.MustChangeContactData())
                {
                    aDialog.BeginDialogResult.NewUserID();
                    aDialog.BeginDialogResult.NewCustomerID();
                    aDialog.BeginDialogResult.NewLoginName();
                }

                // Success needs both an empty ErrorMessage and a successful last transaction. A
                // BACException also counts as failure rather than being rethrown.
                if (string.IsNullOrEmpty(aOrder.ErrorMessage))
                {
                    success = aDialog.WasLastTransactionSuccessful;
                }
            }
            catch (BACException)
            {
                success = false;
            }
            finally
            {
                // Sent in finally so the progress display always closes, even on failure.
                Progress?.Invoke(this, new HbciProgress(false, null));
            }
            return success;
        }

        /// <summary>
        /// Sends the selected payments for the current account. Unlike the statement import, it
        /// authenticates again on every call. If AuthenticateUI yields null, no order is built and
        /// the method only logs and returns.
        /// </summary>
        private async Task HbciBanking()
        {
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(HbciBanking)}()");
            Logger.IndentLevel++;

            // Cleared on every run, then refilled by DoÜberweisungen and DoLastschriften for the
            // report.
            _zahlungsverkehrList.Clear();
            if (Bankkonto == null) throw new NullReferenceException(nameof(Bankkonto));

            Bankkonto aktivesBankkonto = Bankkonto;
            // The account is looked up by the IBAN of the selected Bankkonto. No match, or a match
            // without a contact, leads to the ApplicationException below.
            BACAccount account = GetBacAccount(Bankkonto);
            if (account?.Contact != null)
            {
                Ddbac.IbacSecurity = account.Contact.AuthenticateUI(Global.MainHandler);
                // The stored KontaktId is the contact's CustomerSystemID, which DdbacKontoauszug
                // compares with SammelimportItem.KontaktId.
                Ddbac.KontaktId = account.Contact.CustomerSystemID;
            }
            else
            {
                throw new ApplicationException(
                    $"Bitte prüfen Sie Ihre HBCI-Kontakte. Zu der gewählten IBAN '{aktivesBankkonto.IbanAnzeige}' wurde kein HBCI-Kontakt gefunden.");
            }

            if (Ddbac.IbacSecurity != null)
            {
                 // Built from the current _payments, so the run sends what the last
                 // FillEbankingListe loaded and the user selected.
                 Transfer res = AufträgeErzeugenSepa();
                 bool buchen = ZahlungenBeiErfolgBuchen;
                // The booking helper exists only when bookings on success are enabled; otherwise
                // null is passed on.
                Buchungshelper helper = buchen ? GetBuchungshelper() : null;

                // Order matters. Transfers go first and debits run only if they succeeded.
                // Bookings are saved only if both succeeded, and the balance query and reports
                // follow only after that.
                bool ok = await DoÜberweisungen(account, res.Überweisungen, helper);
                if (ok)
                {
                    ok = await DoLastschriften(account, res.Lastschriften, buchen, helper);

                    if (ok && buchen)
                    {
                        // helper is not null here, because it is created whenever buchen is true.
                        // A false result from SaveChanges skips the balance query and reports.
                        ok = helper.SaveChanges();
                    }

                    if (ok)
                    {
                        string kontostand = await GetHbciKontostandForSepa(account);
                        if (!string.IsNullOrEmpty(kontostand))
                        {
                            InfoMessage?.Invoke(this, new StringEventArgs("Ihr aktueller Kontostand beträgt : " + kontostand + " €"));
                        }

                        // The homebanking report is raised only if at least one order existed.
                        // Prenotifications are handled separately.
                        int auftragCount = res.Lastschriften.Count + res.Überweisungen.Count;
                        Logger.Text($"Insgesamt Aufträge:{auftragCount}");

                        if (auftragCount > 0)
                        {
                            CreateHomebankingReport?.Invoke(this, EventArgs.Empty);
                        }

                        // Called after every successful run. The method itself returns at once
                        // when there are no debits.
                        CreateMyPrenotificationReport(res.Lastschriften);
                    }
                }
            }
            Logger.IndentLevel --;
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(HbciBanking)}()-Finisch");
        }

        /// <summary>
        /// Public, so the view can also produce prenotifications for a Transfer of its own. An
        /// empty list does nothing and does not show the busy indicator.
        /// </summary>
        public void CreateMyPrenotificationReport([NotNull] List<TransferInfo> infos)
        {
            if (infos.Count > 0)
            {
                try
                {
                    ShowBusy?.Invoke(null, EventArgs.Empty);
                    CreateMyPrenotificationReport_(infos);
                }
                finally
                {
                    CloseBusy?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Builds one prenotification for each qualifying info. An exception from
        /// GetPrenotification ends the whole report and reaches the caller.
        /// </summary>
        private void CreateMyPrenotificationReport_([NotNull] List<TransferInfo> infos)
        {
            List<SepaPrenotification> pnList = new List<SepaPrenotification>();

            // Only infos with a prenotification duration get a prenotification.
            foreach (TransferInfo info in infos.Where(x => x?.DauerPnDrucken != null).ToList())
            {
                SepaPrenotification pn = GetPrenotification(info);
                pnList.Add(pn);
            }

            if (pnList.Count > 0)
            {
                CreatePrenotifikationReport?.Invoke(this, new ObjectEventArgs(pnList));
            }
        }

        /// <summary>
        /// Throws as soon as a payment, its SepaZahlung, the mandate or the account is missing, so
        /// an info with incomplete data stops the report.
        /// </summary>
        private static SepaPrenotification GetPrenotification([NotNull] TransferInfo info)
        {
            // Mandate and account data are taken from the first payment of the info.
            if (info.Payments.Count == 0 || info.Payments[0] == null)
            {
                throw new NullReferenceException("info.Payments.Count == 0 || info.Payments[0] == null");
            }
            SepaZahlung zahlung = info.Payments[0].SepaZahlung;
            if (zahlung == null)
            {
                throw new ApplicationException("Bei GetPrenotification die SepaZahlung ist null!");
            }
            SepaMandat sepaMandat = zahlung.SepaMandat;
            if (sepaMandat == null) throw new NullReferenceException(nameof(zahlung.SepaMandat));
            if (zahlung.Bankkonto == null) throw new NullReferenceException(nameof(zahlung.Bankkonto));
            Bankkonto bankkonto = zahlung.Bankkonto;

            // The debtor's address and the creditor data come from the mandate. The institute, BIC
            // and IBAN come from the SepaZahlung's account, and the amount and due date from the
            // info.
            return new SepaPrenotification
            {
                Kontoinhaber = sepaMandat.Kontoinhaber,
                Ort = sepaMandat.Ort,
                Strasse = sepaMandat.Strasse,
                Plz = sepaMandat.Plz,
                Amount = info.Betrag,
                Institut = bankkonto.Institut,
                Bic = bankkonto.BicBerechnet,
                GläubigerId = sepaMandat.GläubigerId,
                GläubigerName = sepaMandat.GläubigerName,
                GläubigerStrasse = sepaMandat.GläubigerStrasse,
                GläubigerPlz = sepaMandat.GläubigerPlz,
                GläubigerOrt = sepaMandat.GläubigerOrt,
                DauerPn = info.DauerPnDrucken.GetValueOrDefault(),
                FälligAm = info.Ausführungsdatum,
                Iban = bankkonto.Iban,
                Referenznummer = sepaMandat.Referenznummer
            };
        }

        /// <summary>
        /// Asks the bank for the balance of one account. Returns an empty string when the order
        /// fails, and the caller then shows no message.
        /// </summary>
        private async Task<string> GetHbciKontostandForSepa([NotNull] BACAccount account)
        {
            Logger.Log(nameof(GetHbciKontostandForSepa) + "()");
            Logger.IndentLevel++;
            string result = string.Empty;

            AcctBal aOrder = new AcctBal(account);
            aOrder.InsertOrderingAccount(account);
            aOrder.All_Acct = false;

            if (await ExecuteOrder(account, aOrder, "Kontostand abrufen..."))
            {
                foreach (AcctBal.Response response in aOrder)
                {
                    // A debit flag "D" is shown with a leading minus. With several responses the
                    // last one wins.
                    result = response.Current_ValutaBal.DebitCreditFlag.Equals("D")
                        ? "-" + response.Current_ValutaBal.AmountValue
                        : response.Current_ValutaBal.AmountValue.ToString();
                }
            }
            Logger.IndentLevel--;
            Logger.Log($"{nameof(GetHbciKontostandForSepa)}()-finisch");
            return result;
        }
        /// <summary>
        /// Looks up the DDBAC account by IBAN only. HbciBanking turns a null result, or one without
        /// a contact, into an ApplicationException.
        /// </summary>
        private BACAccount GetBacAccount([NotNull] Bankkonto bankkonto)
        {
            DdbacHelper helper = new DdbacHelper();
            return helper.GetBacAccount(bankkonto.Iban);
        }

        [NotNull]
        public Transfer AufträgeErzeugenSepa()
        {
            AuftraegeHelper helper = new AuftraegeHelper(_payments, SammelbuchungenProKonto);
            List<TransferInfo> überweisungen = helper.GetUeberweisungen();
            List<TransferInfo> lastschriften = helper.GetLastschriften();
            return new Transfer(überweisungen, lastschriften);
        }

        [NotNull]
        private Buchungshelper GetBuchungshelper()
        {
            Buchungshelper helper = new Buchungshelper(_database);
            helper.LoadData(GetAktiveGebäudeId());
            return helper;
        }

        /// <summary>
        /// An empty list returns true without contacting the bank, so the debits can still run. The
        /// question and progress handlers are attached only for this call and removed in finally,
        /// even when DoWork throws.
        /// </summary>
        private async Task<bool> DoÜberweisungen(BACAccount account, [NotNull] List<TransferInfo> infos, [CanBeNull] Buchungshelper buchungshelper)
        {
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(DoÜberweisungen)}(infos.count={infos.Count})");
            Logger.IndentLevel++;
            bool result = true;
            if (infos.Count > 0)
            {
                Überweisungen total = new Überweisungen(account, Ddbac, _database, buchungshelper, ZahlungenBeiErfolgBuchen, SammelbuchungenProKonto);

                total.FrageMessage += HelperFrageMessage;
                total.Progress += HelperProgress;
                try
                {
                    // Results are added to _zahlungsverkehrList only when DoWork returns; after an
                    // exception nothing from this helper is recorded.
                    result = await total.DoWork(infos, Sammelüberweisung);
                    _zahlungsverkehrList.AddRange(total.ZahlungsverkehrList);
                }
                finally
                {
                    total.FrageMessage -= HelperFrageMessage;
                    total.Progress -= HelperProgress;
                }
            }

            Logger.IndentLevel--;
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(DoÜberweisungen)}(res={result})-finisch");
            return result;
        }

        /// <summary>
        /// Works like DoÜberweisungen. The Gläubiger-ID is taken from the selected Bankkonto
        /// property, not from the BACAccount that was passed in.
        /// </summary>
        private async Task<bool> DoLastschriften([NotNull] BACAccount account, [NotNull] List<TransferInfo> infos, bool buchen, [CanBeNull] Buchungshelper buchungshelper)
        {
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(DoLastschriften)}(infos.count={infos.Count})");
            Logger.IndentLevel++;
            bool result = true;
            if (infos.Count > 0)
            {
                // Debits are sent only when the selected account has a Gläubiger-ID. Without one
                // they are skipped and the result stays true.
                string glaeubigerId = Bankkonto?.GläubigerId;
                if (!String.IsNullOrEmpty(glaeubigerId))
                {
                    Lastschriften einzugsauftrag = new Lastschriften(account, Ddbac, _database, buchungshelper, buchen, SammelbuchungenProKonto);
                    einzugsauftrag.FrageMessage += HelperFrageMessage;
                    einzugsauftrag.Progress += HelperProgress;
                    try
                    {
                        // The last argument is the negation of SammellastschriftInEinerPosition.
                        result = await einzugsauftrag.DoWork(infos, glaeubigerId, Sammellastschrift, !SammellastschriftInEinerPosition);
                        _zahlungsverkehrList.AddRange(einzugsauftrag.ZahlungsverkehrList);
                    }
                    finally
                    {
                        einzugsauftrag.FrageMessage -= HelperFrageMessage;
                        einzugsauftrag.Progress -= HelperProgress;
                    }
                }
            }

            Logger.IndentLevel--;
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(DoLastschriften)}(res={result})-finisch");
            return result;
        }

        private void HelperProgress(object sender, HbciProgress e)
        {
            // Passes on the helper's own sender, so the view sees the helper as the source of
            // these progress events.
            Progress?.Invoke(sender, e);
        }

        /// <summary>
        /// Asks the user through AntwortIstPositiv and writes Yes or No back into the event args,
        /// so the raising helper gets the answer from e.Result.
        /// </summary>
        private void HelperFrageMessage(object sender, [NotNull]FrageEventArgs e)
        {
            bool ok = AntwortIstPositiv(e.Message, e.Header);
            e.Result = ok ? MessageboxResult.Yes : MessageboxResult.No;
        }

        /// <summary>
        /// Example: transfers on account A and debits on accounts A and B give [A, B]. Entries
        /// without an account are dropped.
        /// </summary>
        [NotNull]
        private List<Bankkonto> GetBankkonten([NotNull] Transfer transfer)
        {
            List<Bankkonto> result1 = transfer.Überweisungen
                .Where(x => x != null)
                .Select(info => info.Bankkonto).ToList();

            result1.AddRange(transfer.Lastschriften.Where(x => x != null)
                .Select(info => info.Bankkonto).ToList());
            // Accounts are de-duplicated by Id, keeping the first occurrence, so each account is
            // processed once even if it has both transfers and debits.
            return result1.Where(x => x != null)
                .GroupBy(x => x.Id)
                .Select(x => x.First()).ToList();
        }

        /// <summary>
        /// Writes one debit file for an account, date and sequence type. An empty list writes
        /// nothing and returns true, so a CoreAlt date with only type 1 entries still goes on.
        /// </summary>
        private bool CreateLastschriften(string path, [NotNull] Bankkonto bankkonto, DateTime datum, int typ, [NotNull] List<TransferInfo> infos, bool printBegleitzettel)
        {
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(CreateLastschriften)}(infos.count={infos.Count})");
            Logger.IndentLevel++;
            bool res = true;
            if (infos.Count > 0)
            {
                // Debits are merged into one position only when both collective flags are set.
                bool sammel = Sammellastschrift && SammellastschriftInEinerPosition;

                // sammel is passed as the last argument, so entries are merged into one position
                // only when both flags are set.
                res = new SepaXml().CreateLastschriftenXml(path, bankkonto, datum, typ, infos, printBegleitzettel, sammel);

                SepamandateManager manager = new SepamandateManager(_database);

                if (res)
                {
                    foreach (TransferInfo info in infos.Where(x => x != null))
                    {
                        // The first payment stands for the whole TransferInfo; its SepaZahlung
                        // must exist.
                        if (info.Payments[0]?.SepaZahlung == null)
                        {
                            throw new ApplicationException("Bei Lastschrift SepaZahlung ist null!");
                        }

                        SepaMandat mandat = info.Payments[0].SepaZahlung.SepaMandat;
                        if (mandat != null)
                        {
                            // The mandate's usage is updated only after the file was written, and
                            // stored only when that changed the mandate.
                            mandat.UpdateUsage(info.Ausführungsdatum);
                            if (mandat.EditState != EditState.Unchanged)
                            {
                                manager.Update(mandat);
                            }
                        }
                    }
                }
            }
            Logger.IndentLevel--;
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(CreateLastschriften)}()-Finisch");
            return res;
        }

        /// <summary>
        /// Marks the transfer's payments as finished and optionally books them, without sending
        /// anything to the bank. The booking helper is loaded before the transaction begins.
        /// </summary>
        public void MarkierenUndVerbuchen([NotNull] Transfer transfer, [NotNull] DtaOptionen optionen)
        {
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(MarkierenUndVerbuchen)}()");
            Logger.IndentLevel ++;
            Buchungshelper buchungshelper = GetBuchungshelper();
            Database database = _database;
            try
            {
                ShowBusy?.Invoke(this, EventArgs.Empty);
                // Marking, booking and SaveChanges share one transaction. Any exception, including
                // one from SaveChanges, rolls everything back and is rethrown.
                database.BeginTransaction();

                // Each kind is processed only when its Markiere option is set. Its Verbuche option
                // then decides whether it is also booked.
                if (optionen.MarkiereLastschriftenAsFinished)
                {
                    MarkierenUndVerbuchen_(transfer.Lastschriften, optionen.VerbucheLastschriften, buchungshelper);
                }
                if (optionen.MarkiereUeberweisungenAsFinished)
                {
                    MarkierenUndVerbuchen_(transfer.Überweisungen, optionen.VerbucheUeberweisungen, buchungshelper);
                }
                buchungshelper.SaveChanges();
                database.Commit();
            }
            catch
            {
                database.Rollback();
                throw;
            }
            finally
            {
                CloseBusy?.Invoke(null, EventArgs.Empty);
            }
            Logger.IndentLevel --;
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(MarkierenUndVerbuchen)}()-Finish");
        }

        /// <summary>
        /// Hands each info to the static processing method that matches its first payment's type.
        /// Null infos are skipped, and a null first payment throws and rolls back the caller's
        /// transaction.
        /// </summary>
        private void MarkierenUndVerbuchen_([NotNull] List<TransferInfo> infos, bool buchen, Buchungshelper buchungshelper)
        {
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(MarkierenUndVerbuchen_)}()");
            Logger.IndentLevel++;

            foreach (TransferInfo info in infos.Where(x => x != null))
            {
                Payment payment = info.Payments[0];
                if (payment == null)
                {
                    throw new NullReferenceException("info.Payments[0]");
                }
                // The first payment's type decides the processing. Types other than these three
                // are left unchanged.
                if (payment.PaymentTyp == PaymentTyp.Lastschrift)
                {
                    Lastschriften.ProcessLastschrift(info, _database, buchen, buchungshelper);
                }
                else if (payment.PaymentTyp == PaymentTyp.ÜberweisungPerson)
                {
                    Überweisungen.ProcessÜberweisungen(info, _database, buchen, buchungshelper);
                }
                else if (payment.PaymentTyp == PaymentTyp.ÜberweisungLieferant)
                {
                    // Only supplier transfers receive SammelbuchungenProKonto as well.
                    Überweisungen.ProcessRechnungen(info, _database, buchen, buchungshelper, SammelbuchungenProKonto);
                }
            }

            Logger.IndentLevel--;
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(MarkierenUndVerbuchen_)}()-finish");
        }

        private void FillGebäuden()
        {
            List<Gebäude> gebäuden = GetGebäuden();

            // A new collection replaces the old one, so a pseudo entry added for the e-banking tab
            // is gone afterwards.
            Gebäuden = new ObservableCollection<Gebäude>(gebäuden);
        }

        [NotNull]
        private List<Gebäude> GetGebäuden()
        {
            // Reads through GebäudenManager.SelectSortiertAktive on the current database. An empty
            // result throws below.
            List<Gebäude> gebäuden = new GebäudenManager(_database).SelectSortiertAktive();

            if (gebäuden.Count == 0)
            {
                // With no active buildings the view cannot work, so the constructor fails here.
                throw new ApplicationException("Es gibt keine Gebäuden. Bearbeitung ist nicht möglich!");
            }
            return gebäuden;
        }

        /// <summary>
        /// Example: with no passed id and Global.GebäudeId 5 the result is 5; with neither it is
        /// the Id of the first list entry. A passed id is returned even if no building has it.
        /// </summary>
        private int GetDefaultGebäudeId(int? startGebäudeId)
        {
            if (Gebäuden == null || Gebäuden.Count == 0 || Gebäuden[0] == null)
            {
                throw new NullReferenceException("Gebäuden sind nicht vorhanden!");
            }
            // Priority: the passed id, then the global building, then the first list entry.
            if (startGebäudeId != null)
            {
                return startGebäudeId.Value;
            }

            if (Global.GebäudeId != null)
            {
                return Global.GebäudeId.Value;
            }

            return Gebäuden[0].Id;
        }

        private void LoadOptionen()
        {
            // Runs from the constructor, so the flags always start from the stored options.
            ZahlungenOptionen zahlungenOptionen = ZahlungenOptionen.Read();
            Sammelüberweisung = zahlungenOptionen.Sammelüberweisung;
            Sammellastschrift = zahlungenOptionen.Sammellastschrift;
            SammelbuchungenProKonto = zahlungenOptionen.SammelbuchungenProKonto;
            ZahlungenBeiErfolgBuchen = zahlungenOptionen.ZahlungenBeiErfolgBuchen;
            SammellastschriftInEinerPosition = zahlungenOptionen.SammellastschriftInEinerPosition;
        }

        /// <summary>
        /// Only Dispose calls this, so flag changes are stored only when the view model is
        /// disposed.
        /// </summary>
        private void SaveOptionen()
        {
            ZahlungenOptionen zahlungenOptionen = new ZahlungenOptionen
            {
                Sammelüberweisung = Sammelüberweisung,
                Sammellastschrift = Sammellastschrift,
                SammelbuchungenProKonto = SammelbuchungenProKonto,
                ZahlungenBeiErfolgBuchen = ZahlungenBeiErfolgBuchen,
                SammellastschriftInEinerPosition = SammellastschriftInEinerPosition
            };

            zahlungenOptionen.Save();
        }

        private void SelectedTabChanged()
        {
            AddOrRemoveAlleGebäudeEintrag();
        }

        /// <summary>
        /// Changes the bound collection in place with Insert and RemoveAt, so the view updates
        /// without the list being replaced.
        /// </summary>
        private void AddOrRemoveAlleGebäudeEintrag()
        {
            if (Gebäuden == null || Gebäuden.Count == 0 || Gebäuden[0] == null)
            {
                throw new NullReferenceException("Gebäuden sind nicht vorhanden!");
            }

            if (SelectedTab == ZahlungsverkehrTabs.Ebanking)
            {
                // The pseudo entry is inserted only when the first item is not already Id 0, so
                // switching tabs repeatedly never adds it twice.
                if (Gebäuden[0].Id != 0)
                {
                    // The entry is a new, unsaved Gebäude with Id 0, which GebäudeOk,
                    // GetAktiveGebäudeId and FillEbankingListe all treat as "all buildings".
                    Gebäuden.Insert(0, new Gebäude {Id = 0, Bezeichnung = "Alle Gebäude"});
                }
            }
            else
            {
                // When leaving the e-banking tab the pseudo entry is removed again. If nothing is
                // selected afterwards, the first real building becomes the selection.
                if (Gebäuden[0].Id == 0)
                {
                    Gebäuden.RemoveAt(0);
                    if (Gebäude == null)
                    {
                        // Goes through the setter, so the accounts and payment lists are reloaded
                        // for that building.
                        Gebäude = Gebäuden[0];
                    }
                }
            }
        }
        private void GebäudeChanged()
        {
            // GebäudeOk depends on Gebäude and must be refreshed manually.
            OnPropertyChanged("GebäudeOk");

            // The accounts go first: FillBankkonten can change Bankkonto, and the following
            // FillEbankingListe then uses the new account.
            FillBankkonten();
            FillEbankingListe();
        }

        private void BankkontoChanged()
        {
            // OnlineBankingEnabled depends on Bankkonto and must be refreshed manually.
            OnPropertyChanged("OnlineBankingEnabled");
            BankkontoChangedEvent?.Invoke(this, EventArgs.Empty);

            FillEbankingListe();
        }

        /// <summary>
        /// With no building, Bankkonten becomes null but Bankkonto keeps its old value.
        /// </summary>
        private void FillBankkonten()
        {
            if (Gebäude != null)
            {
                List<Bankkonto> bankkonten = new BankkontenManager(_database).SelectGlobale();
                // Only online-banking, SEPA-capable accounts are listed, sorted by display text.
                // The list is global, not filtered by building.
                bankkonten = bankkonten.FindAll(x => x != null && x.Onlinebanking && x.IstSepaFähig);
                bankkonten = bankkonten.OrderBy(x => x.DisplayText).ToList();

                // Fills in the minimum and maximum bank days of each account before the list is
                // bound.
                new DdbacHelper().FillBankkontenMinMaxTage(bankkonten);

                Bankkonten = new ObservableCollection<Bankkonto>(bankkonten);

                // Every refill for a real building resets the selection to the default account.
                if (bankkonten.Count > 0 && GebäudeOk)
                {
                    // Goes through the Bankkonto setter, which reloads the payment lists only when
                    // the default differs from the current account.
                    Bankkonto = GetDefaultBankkonto();
                }
            }
            else
            {
                Bankkonten = null;
            }
        }

        /// <summary>
        /// Called only when the list is not empty. Bankkonten[0] is then the first entry after
        /// sorting by DisplayText.
        /// </summary>
        private Bankkonto GetDefaultBankkonto()
        {
            if (Gebäude == null)
            {
                throw new NullReferenceException("Es ist kein Gebäude ausgewählt!");
            }
            if (Bankkonten == null)
            {
                throw new NullReferenceException(nameof(Bankkonten));
            }
            // The building's main account is preferred if it is in the list; otherwise the first
            // listed account is used. The caller ensures the list is not empty.
            Gebäudekonto hauptkonto = new GebäudekontenManager(_database).SelectByGebäude((long)Gebäude.Id, false).Find(x => x != null && x.Hauptkonto);
            if (hauptkonto != null)
            {
                Bankkonto standardKonto = Bankkonten.FirstOrDefault(x => x != null && x.Id == hauptkonto.BankkontoId);
                if (standardKonto != null)
                {
                    return standardKonto;
                }
            }
            return Bankkonten[0];
        }

        /// <summary>
        /// Example: Id 7 gives 7, while Id 0 or no building gives null, which the loaders read as
        /// all buildings.
        /// </summary>
        private int? GetAktiveGebäudeId()
        {
            return Gebäude == null || Gebäude.Id == 0 ? (int?)null : Gebäude.Id;
        }

        /// <summary>
        /// Public and called from many paths: building and account changes, invoice events,
        /// OnlineBanking and the view. Every call replaces all four bound collections with new
        /// instances.
        /// </summary>
        public void FillEbankingListe()
        {
            Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(FillEbankingListe)}()");
            Logger.IndentLevel++;

            try
            {
                ShowBusy?.Invoke(this, EventArgs.Empty);
                // Id 0 is the "Alle Gebäude" entry that exists only on the e-banking tab. It loads
                // payments for every building, and GetAktiveGebäudeId passes null for it.
                bool alleGebäude = Gebäude == null || Gebäude.Id == 0;
                // alleGebäude is also true when no building is selected, so the list then covers
                // all buildings too.
                PaymentHelper helper = new PaymentHelper(_database, alleGebäude);

                // GetPayments must return at least three sections. Index 0 and 1 feed the debit
                // and transfer views, index 2 feeds the invoice view, and the e-banking view shows
                // all three. FälligkeitAnpassen also relies on index 2.
                _payments = helper.GetPayments(GetAktiveGebäudeId(), Bankkonto);
                List<Paymentsection> paymentsÜberweisungen = new List<Paymentsection>
                {
                    _payments[1]
                };
                List<Paymentsection> paymentsLastschriften = new List<Paymentsection>
                {
                    _payments[0], _payments[1]
                };
                List<Paymentsection> paymentsRechnung = new List<Paymentsection>
                {
                    _payments[2]
                };
                List<Paymentsection> paymentsEbanking = new List<Paymentsection>
                {
                    _payments[0], _payments[1], _payments[2]
                };

                PaymentsRechnungen = new ObservableCollection<Paymentsection>(paymentsÜberweisungen);
                PaymentsÜberweisungen = new ObservableCollection<Paymentsection>(paymentsLastschriften);
                PaymentsLastschriften = new ObservableCollection<Paymentsection>(paymentsRechnung);
                PaymentsEbanking = new ObservableCollection<Paymentsection>(paymentsEbanking);
                Logger.IndentLevel--;
                Logger.Log($"{nameof(ZahlungsverkehrViewModel)}.{nameof(FillEbankingListe)}-Finisch");
            }
            finally
            {
                CloseBusy?.Invoke(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Asks each section to recalculate its totals in place. The collections are not rebuilt,
        /// so the bindings stay as they are.
        /// </summary>
        private void RefreshBeträge()
        {
            if (_payments != null)
            {
                foreach (Paymentsection section in _payments)
                {
                    section.RefreshBeträge();
                }
            }
        }
#endregion

#region Classes
        /// <summary>
        /// Pairs the transfer and debit orders built by AufträgeErzeugenSepa. The constructor
        /// stores the given lists themselves, and the two properties have getters only.
        /// </summary>
        public class Transfer
        {
            public Transfer([NotNull] List<TransferInfo> überweisungen, [NotNull] List<TransferInfo> lastschriften)
            {
                Überweisungen = überweisungen;
                Lastschriften = lastschriften;
            }

            [NotNull]
            public List<TransferInfo> Überweisungen { get; }

            [NotNull]
            public List<TransferInfo> Lastschriften { get; }

            /// <summary>
            /// True as soon as either list has an entry.
            /// </summary>
            public bool EsGibtAufträge => Überweisungen.Count > 0 || Lastschriften.Count  > 0;
        }
#endregion
    }
}
