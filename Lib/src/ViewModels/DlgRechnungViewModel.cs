/*
 * Holds the state of a dialog that edits or creates an invoice (Rechnung) for one building. The
 * constructor loads the building's Umlagekonten and Buchungsvorlagen, then either loads an invoice
 * by id or builds a new one. The dialog has two modes. With a Buchungsvorlage, the amount and
 * template id come from the template and UmlagekontoId is cleared. Without one, the user enters
 * the amount, and the selected Umlagekonto decides whether the Hnd and Menge inputs apply.
 * Speichern copies the given bank account into the invoice, validates it, zeroes hidden inputs,
 * and writes only changed invoices. Computed visibility properties are re-announced from the
 * setters they depend on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels
{
    public class DlgRechnungViewModel : BaseViewModel
    {
        [NotNull]
        private readonly Gebäude _gebäude;
        private readonly Database _database;
        private ObservableCollection<Umlagekonto> _umlagekonten;
        [NotNull]
        private Rechnung _rechnung;
        private Umlagekonto _umlagekonto;
        private ObservableCollection<Bankkonto> _bankkonten;
        private Bankkonto _bankkonto;
        /// <summary>
        /// This is a public delegate field, not an event. It is invoked on every Bankkonto change,
        /// including the one caused by assigning a new Rechnung.
        /// </summary>
        public EventHandler<EventArgs> NeuesBankkonto;
        private string _mengeEinheit;
        private bool _nutzeBuchungsvorlage;
        private Buchungsvorlage _buchungsvorlage;
        /// <summary>
        /// Both lists must be filled before Rechnung is set, because the Buchungsvorlage lookup
        /// below searches Buchungsvorlagen.
        /// </summary>
        public DlgRechnungViewModel(
            [NotNull] Gebäude gebäude
            , int? rechnungId
        ) {
            _database = Global.Database;
            _gebäude = gebäude;
            FillUmlagekonten();
            FillBuchungsvorlagen();
            // If no invoice has that id, Select returns null and the message names the id.
            Rechnung = (rechnungId.HasValue ? new RechnungManager(_database).Select(rechnungId.Value,false) : GetNewRechnung())??throw new InvalidOperationException($"Rechnung mit Id={rechnungId} existiert nicht!");
            if (Rechnung.BuchungsvorlageId != null) {
                NutzeBuchungsvorlage = true;
                // Find returns null when the template is not in this building's list. The setter
                // then loads an empty Verteilungen collection.
                Buchungsvorlage = Buchungsvorlagen.Find(x => x.Id == Rechnung.BuchungsvorlageId);
            }
        }

        public void AdresseAusgewählt([NotNull] AusgewählteAdresseEventArgs ausgewählteAdresseEventArgs)
        {
            var adresse = ausgewählteAdresseEventArgs.Adresse;
            // The selected address always sets the supplier name. Its bank account replaces the
            // current one only when the address has one.
            Rechnung.Lieferant = adresse.Bezeichnung;
            if (adresse.Bankkonto1!=null) {
                Bankkonto = adresse.Bankkonto1;
            }
        }

        public void NeueRechnung()
        {
            // Setting Bankkonten to null also re-announces BankkontoVisible, which becomes false.
            Bankkonten = null;
            Rechnung = GetNewRechnung();
            // HndType reads through Rechnung, so it must be re-announced after the invoice is
            // replaced.
            OnPropertyChanged(nameof(HndType));
        }

        public bool Speichern([NotNull] Bankkonto bankkonto)
        {
            // The bank and template values are copied in first, so DataOk validates the data that
            // will be stored.
            FillRechnung(bankkonto);        
            if (DataOk())
            {
                // Values of hidden inputs are cleared before saving. For example, a Menge entered
                // under a storable account is stored as 0 after switching to a non-storable one.
                if(!MengeIsVisible) Rechnung.Menge = 0;
                if(!HndIsVisible) Rechnung.HndType= HndType.Keine;
                if(Rechnung.HndType == HndType.Keine) Rechnung.HndValue = 0;
                // The write happens only when something changed. EditState is then reset, so a
                // second save without edits writes nothing.
                if (Rechnung.EditState != EditState.Unchanged)
                {
                    new RechnungManager(_database).UpdateTrans(Rechnung);
                    Rechnung.EditState = EditState.Unchanged;
                }
            }
            // Every path that does not throw returns true; failed checks leave as
            // ApplicationException from DataOk.
            return true;
        }

        public bool DataChanged([NotNull] Bankkonto bankkonto)
        {
            FillRechnung(bankkonto);
            // FillRechnung runs first, so the bank and template fields from the dialog are part of
            // the change check.
            return Rechnung.EditState != EditState.Unchanged;
        }

        private void FillRechnung([NotNull] Bankkonto bankkonto)
        {
            Rechnung.Zahlungsverkehr = true;
            Rechnung.Institut = bankkonto.Institut;
            Rechnung.Blz = bankkonto.Blz;
            Rechnung.Kontonummer = bankkonto.Kontonummer;
            Rechnung.Empfänger = bankkonto.Kontoinhaber;
            Rechnung.Bic = bankkonto.Bic;
            Rechnung.Iban = bankkonto.Iban;
            // In template mode, the amount is taken from the template, or 0 when none is chosen.
            // With no template, BuchungsvorlageId is null and DataOk rejects it.
            if (NutzeBuchungsvorlage) {
                Rechnung.UmlagekontoId = null;
                Rechnung.BuchungsvorlageId = Buchungsvorlage?.Id;
                Rechnung.Betrag = Buchungsvorlage?.Betrag ?? 0;
            }
            else {
                Rechnung.BuchungsvorlageId = null;
            }
        }

        private bool DataOk()
        {
            if (NutzeBuchungsvorlage) {
                if (!Rechnung.BuchungsvorlageId.HasValue) throw new ApplicationException("Wählen Sie bitte eine Buchungsvorlage!");
            }
            else {

                // Zero and negative amounts are rejected; template mode skips this check.
                if (Rechnung.Betrag <= 0) throw new ApplicationException("Der Betrag muss größer 0 sein!");

                if (HndIsVisible)
                {
                    if (Rechnung.HndType != HndType.Keine)
                    {
                        // A missing HndValue counts as 0. Any value under 0.01 in absolute terms
                        // counts as not entered.
                        if (Math.Abs(Rechnung.HndValue.GetValueOrDefault()) < 0.01)
                            throw new ApplicationException("Es wurde ein Typ nach § 35a EStG festgelegt, jedoch kein Betrag dafür erfasst. \r\nBitte setzen Sie den Typ auf '<Keine>' oder geben Sie einen Betrag ein.");
                        // For example, Betrag 100 with HndValue 120 is rejected.
                        if (Rechnung.Betrag<Rechnung.HndValue)
                            throw new ApplicationException("Der eingegebene Betrag der haushaltsnahen Dienstleistung nach § 35a EStG \r\nist größer als der Buchungsbetrag");
                    }
                    // The IBAN is checked only while HndIsVisible is true: an Umlagekonto is
                    // chosen, it is not fuel costs, and no template is in use.
                    if (!BankHelper.IsIbanValid(Rechnung.Iban)) throw new ApplicationException("Iban ist nicht gültig. Bitte geben Sie eine gültige Bankverbindung ein!");
                }
            }
            return true;
        }

        public bool NutzeBuchungsvorlage {
            get { return _nutzeBuchungsvorlage; }
            set {
                if(value==_nutzeBuchungsvorlage) return;
                _nutzeBuchungsvorlage = value;
                OnPropertyChanged(nameof(NutzeBuchungsvorlage));
                // Re-announces the computed properties that depend on the mode.
                BuchungsvorlageNutzenChanged();
            }
        }

        public bool KeineBuchungsvorlage => !NutzeBuchungsvorlage;

        public List<Buchungsvorlage> Buchungsvorlagen { get; set; }

        public Buchungsvorlage Buchungsvorlage {
            get { return _buchungsvorlage; }
            set {
                if(Equals(value, _buchungsvorlage)) return;
                _buchungsvorlage = value;
                OnPropertyChanged(nameof(Buchungsvorlage));
                // Each template change reloads that template's distribution lines.
                FillVerteilungen(_buchungsvorlage);
            }
        }

        private ObservableCollection<BuchungsvorlageVerteilung> _verteilungen;
        public ObservableCollection<BuchungsvorlageVerteilung> Verteilungen {
            get { return _verteilungen; }
            set {
                if(Equals(value, _verteilungen)) return;
                _verteilungen = value;
                OnPropertyChanged(nameof(Verteilungen));
            }
        }

        public ObservableCollection<Bankkonto> Bankkonten
        {
            get { return _bankkonten; }
            set
            {
                if (Equals(value, _bankkonten)) return;
                _bankkonten = value;
                OnPropertyChanged(nameof(Bankkonten));
                OnPropertyChanged(nameof(BankkontoVisible));
            }
        }

        public Bankkonto Bankkonto
        {
            get { return _bankkonto; }
            set
            {
                if (Equals(value, _bankkonto)) return;
                _bankkonto = value;
                OnPropertyChanged(nameof(Bankkonto));
                BankkontoChanged();
            }
        }

        /// <summary>
        /// The account choice is shown only when there are at least two accounts.
        /// </summary>
        public bool BankkontoVisible => Bankkonten!=null && Bankkonten.Count > 1;
        [NotNull]
        public Rechnung Rechnung
        {
            get { return _rechnung; }
            set
            {
                if (Equals(value, _rechnung)) return;
                _rechnung = value;
                OnPropertyChanged(nameof(Rechnung));
                // Each new invoice gets a Bankkonto built from its stored bank fields. Going
                // through the setter, this also invokes NeuesBankkonto.
                Bankkonto= GetBankkontoAusRechnung();
            }
        }

        /// <summary>
        /// Reads and writes Rechnung.HndType directly, and also re-announces HndValueIsVisible.
        /// </summary>
        public HndType HndType
        {
            get { return Rechnung.HndType; }
            set { 
                if(value==Rechnung.HndType) return;
                Rechnung.HndType = value;
                OnPropertyChanged(nameof(HndType));
                OnPropertyChanged(nameof(HndValueIsVisible));
            }
        }

        public ObservableCollection<Umlagekonto> Umlagekonten
        {
            get => _umlagekonten;
            set {
                if(Equals(value, _umlagekonten)) return;
                _umlagekonten = value;
                OnPropertyChanged(nameof(Umlagekonten));
            }
        }

        public Umlagekonto Umlagekonto
        {
            get => _umlagekonto;
            set {
                if(Equals(value, _umlagekonto)) return;
                _umlagekonto = value;
                OnPropertyChanged(nameof(Umlagekonto));
                UmlagekontoChanged();
            }
        }

        /// <summary>
        /// Hnd inputs need a chosen account that is not fuel costs, and no template in use.
        /// </summary>
        public bool HndIsVisible => Umlagekonto!=null && !Umlagekonto.IstBrennstoffkosten && KeineBuchungsvorlage;
        public bool HndValueIsVisible => HndIsVisible && HndType != HndType.Keine;
        /// <summary>
        /// Menge inputs need a chosen storable account and no template in use.
        /// </summary>
        public bool MengeIsVisible => Umlagekonto!=null && Umlagekonto.Lagerfähig && KeineBuchungsvorlage;

        public string MengeEinheit {
            get { return _mengeEinheit; }
            set {
                if(value==_mengeEinheit) return;
                _mengeEinheit = value;
                OnPropertyChanged(nameof(MengeEinheit));
            }
        }

        private void FillVerteilungen(Buchungsvorlage buchungsvorlage) {
            try {
                List<BuchungsvorlageVerteilung> verteilungen=new List<BuchungsvorlageVerteilung>();
                if (buchungsvorlage != null) {
                    var umlagekontenManager = new UmlagekontenManager(_database);
                    // Loads the template's distribution lines, then fetches each line's
                    // Umlagekonto with one query per line.
                    verteilungen = new BuchungsvorlageVerteilungenManager(_database)
                        .SelectByBuchungsvorlage(buchungsvorlage.Id);
                    foreach (var verteilung in verteilungen) {
                        verteilung.Umlagekonto = umlagekontenManager.Select(verteilung.UmlagekontoId, false);
                    }
                }
                // A null template produces an empty collection, not null.
                Verteilungen = new ObservableCollection<BuchungsvorlageVerteilung>(verteilungen);
            }
            catch (Exception ex) {
                // Errors are passed to OnException, so the Buchungsvorlage setter itself does not
                // throw.
                OnException(ex);
            }
        }

        private void BuchungsvorlageNutzenChanged() {
            OnPropertyChanged(nameof(KeineBuchungsvorlage));
            OnPropertyChanged(nameof(HndIsVisible));
            OnPropertyChanged(nameof(HndValueIsVisible));
            OnPropertyChanged(nameof(MengeIsVisible));
        }

        private void UmlagekontoChanged()
        {
            OnPropertyChanged(nameof(HndIsVisible));
            OnPropertyChanged(nameof(HndValueIsVisible));
            OnPropertyChanged(nameof(MengeIsVisible));
            if (Umlagekonto != null)
            {
                // The account's default booking text fills only an empty text; existing text is
                // kept.
                if(string.IsNullOrEmpty(Rechnung.Buchungstext))
                    Rechnung.Buchungstext = Umlagekonto.Standardbuchungstext;
                if (MengeIsVisible)
                {
                    // Fuel-cost accounts take their unit from the building, and other accounts use
                    // their own Verbrauchseinheit.
                    if (Umlagekonto.IstBrennstoffkosten)
                    {
                        MengeEinheit = new GebäudenManager(_database).GetVerbrauchseinheit(_gebäude);
                    }
                    else
                    {
                        MengeEinheit = Umlagekonto.Verbrauchseinheit;
                    }
                }
            }
        }

        private void BankkontoChanged()
        {
            // Tells listeners that the selected bank account was replaced.
            NeuesBankkonto?.Invoke(this, EventArgs.Empty);
        }

        [NotNull]
        private Rechnung GetNewRechnung()
        {
            var rechnung = new Rechnung
            {
                FälligAm = DateTime.Today, 
                HndValue = 0.0, 
                GebäudeId = _gebäude.Id
            };
            rechnung.Constructed();
            return rechnung;
        }

        private void FillUmlagekonten()
        {
            var liste = new UmlagekontenManager(_database).SelectByGebäude(_gebäude.Id);
            // Both lists are sorted with their element type's default comparison.
            liste.Sort();
            Umlagekonten = new ObservableCollection<Umlagekonto>(liste);
        }

        private void FillBuchungsvorlagen() {
            var liste = new BuchungsvorlagenManager(_database).SelectByGebäude(_gebäude.Id);
            liste.Sort();
            Buchungsvorlagen = liste;
        }

        private Bankkonto GetBankkontoAusRechnung()
        {
            // The reverse of FillRechnung's bank mapping: Empfänger becomes Kontoinhaber, and
            // every call returns a new object.
            return new Bankkonto
            {
                Blz = _rechnung.Blz
                ,Institut = _rechnung.Institut
                ,Kontonummer = _rechnung.Kontonummer
                ,Kontoinhaber = _rechnung.Empfänger
                ,Iban = _rechnung.Iban
                ,Bic = _rechnung.Bic
            };
        }
    }
}
