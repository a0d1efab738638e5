/*
 * Shows the owners of one flat, plus the selected owner's addresses, bank accounts and SEPA
 * mandate counts, and writes owner changes back through the manager classes. SetWohnung loads the
 * owners and selects the one active today. Selecting an owner goes through the Eigentümer setter,
 * which raises EigentümerChanged and reloads the addresses, bank accounts and mandate counts.
 * Edits are found through each owner's EditState and are written only by SaveData. Deleting an
 * owner, changing the owner and adding or removing an address write to the database at once.
 * Static manager events keep the mandate counts and the owner list current until Dispose
 * unsubscribes them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Lib.Tasks;

namespace Lib.ViewModels.wohnung
{
    public class CtrlEigentümerViewModel : BaseViewModel
    {
        /// <summary>
        /// Comes from Global.Database in the constructor, which throws if it is null, so the
        /// methods below use it without a check.
        /// </summary>
        [NotNull] private readonly Database _database;

        /// <summary>
        /// After FillEigentümers this holds the flat's owners ordered by Von, newest first. Where
        /// periods overlap, GetAktiveEigentümer therefore returns the owner that started latest.
        /// </summary>
        [NotNull] private ObservableCollection<Eigentümer> _eigentümers;
        private Eigentümer _eigentümer;
        private ObservableCollection<Adresse> _adressen;
        private ObservableCollection<Bankkonto> _bankkonten;
        private int _mandateGesamt;
        private int _mandateAktiv;
        private Adresse _adresse;
        /// <summary>
        /// Stays null until SetWohnung sets it; while it is null, FillEigentümers and
        /// DoEigentümerWechsel do nothing.
        /// </summary>
        private int? _wohnungId;
        private Bankkonto _bankkonto;
        private ObservableCollection<Zahlungsart> _zahlungsarten;

        public event EventHandler<EventArgs> EigentümerChanged;

        public CtrlEigentümerViewModel()
        {
            _database = Global.Database ?? throw new NullReferenceException("Global.Database");

            // The events are reached through the manager types, so they are static. This instance
            // keeps receiving them until Dispose calls RemoveEvents.
            AddEvents();

            _eigentümers = new ObservableCollection<Eigentümer>();
            // Payment methods load once here and are not reloaded when the flat or the owner
            // changes.
            List<Zahlungsart> zahlungsarten = new ZahlungsartenManager(_database).SelectSortiert();
            Zahlungsarten = new ObservableCollection<Zahlungsart>(zahlungsarten);
        }

        private void AddEvents()
        {
            // One handler serves insert, delete and update of any mandate, and it recounts the
            // mandates of the selected owner.
            SepamandateManager.Inserted+=SepamandateManager_;
            SepamandateManager.Deleted+=SepamandateManager_;
            SepamandateManager.Updated+=SepamandateManager_;

            // Reloads the owner list when an owner update transaction ends, which also reselects
            // the owner active today.
            EigentümerManager.UpdateTransactionBeendet+=EigentümerManager_UpdateTransactionBeendet;
        }

        private void SepamandateManager_(object sender, EventArgs e)
        {
            FillMandatsfelder();
        }

        private void RemoveEvents()
        {
            SepamandateManager.Inserted -= SepamandateManager_;
            SepamandateManager.Deleted -= SepamandateManager_;
            SepamandateManager.Updated -= SepamandateManager_;

            EigentümerManager.UpdateTransactionBeendet-=EigentümerManager_UpdateTransactionBeendet;
        }

        private void EigentümerManager_UpdateTransactionBeendet(object sender, EventArgs e)
        {
            FillEigentümers();
        }

        public ObservableCollection<Zahlungsart> Zahlungsarten
        {
            get { return _zahlungsarten; }
            set
            {
                if (Equals(value, _zahlungsarten))
                {
                    return;
                }

                _zahlungsarten = value;
                OnPropertyChanged(nameof(Zahlungsarten));
            }
        }

        public void SetWohnung(int? wohnungId)
        {
            // A null id is stored, but the current list stays as it is, because FillEigentümers
            // skips loading.
            _wohnungId = wohnungId;
            FillEigentümers();
        }

        public void SetEigentümer(int eigentümerId)
        {
            // Looks the id up only in the loaded list, so an unknown id leaves the selection
            // unchanged.
            Eigentümer eigentümer = Eigentümers.FirstOrDefault(x => x != null && x.Id == eigentümerId);

            if (eigentümer != null)
            {
                Eigentümer = eigentümer;
            }
        }

        public bool DataChanged()
        {
            return GetEigentümerChanges().Count > 0;
        }

        public void SaveData()
        {
            // Saves every changed owner in the list, not only the selected one, in a single Update
            // call. It does so only when something changed and DataOk passes.
            if (DataChanged() && DataOk())
            {
                List<Eigentümer> updatedEigentümer = GetEigentümerChanges();
                new EigentümerManager(_database).Update(updatedEigentümer);

                foreach (Eigentümer e in updatedEigentümer)
                {
                    // Resetting to Unchanged makes DataChanged return false until the next edit.
                    e.EditState = EditState.Unchanged;
                }
            }
        }

        public bool DataOk()
        {
            // Only the selected owner is checked. The method throws ApplicationException for
            // Lastschrift without a bank account and otherwise returns true, including when no
            // owner is selected.
            if (Eigentümer != null)
            {
                if (Eigentümer.BankkontoId == null && Eigentümer.ZahlungsartId == (int)ZahlungsartEnum.Lastschrift)
                {
                    throw new ApplicationException("Die Zahlungsart 'Lastschrift' kann bei einem Eigentümer nur gewählt werden, wenn zuvor eine Bankverbindung ausgewählt wurde.");
                }
            }

            return true;
        }

        public bool EigentümerAddAdresse(int adresseId)
        {
            if (Eigentümer != null)
            {
                // Links the address to the selected owner, then reloads the addresses and bank
                // accounts. Without a selected owner, nothing is written and false is returned.
                EigentümerAdresse e = new EigentümerAdresse
                {
                    AdresseId = adresseId,
                    EigentümerId = Eigentümer.Id
                };

                new EigentümeradressenManager(_database).Update(e);
                FillAdressData();

                return true;
            }

            return false;
        }

        public void EigentümerRemoveAdresse()
        {
            if (Adresse == null)
            {
                throw new ApplicationException("Wählen Sie eine Adresse zum Löschen!");
            }

            if (Eigentümer != null)
            {
                if (Adressen == null)
                {
                    throw new NullReferenceException(nameof(Adressen));
                }

                // An owner keeps at least one address: removing the last one deletes the owner
                // itself, with DeleteEigentümer's booking check and confirmation.
                if (Adressen.Count > 1)
                {
                    EigentümeradressenManager manager= new EigentümeradressenManager(_database);
                    // Finds the stored link for the selected address and marks it Deleted so that
                    // Update removes it. If no link matches, nothing is written, but the lists are
                    // still reloaded.
                    EigentümerAdresse eigentümerAdresse = manager.SelectByEigentümer(Eigentümer.Id).Find(x => x != null && x.AdresseId == Adresse.Id);

                    if (eigentümerAdresse != null)
                    {
                        eigentümerAdresse.EditState = EditState.Deleted;
                        manager.Update(eigentümerAdresse);
                    }

                    FillAdressData();
                    FillEigentümers();
                }
                else
                {
                    DeleteEigentümer();
                }
            }
        }

        public void DeleteEigentümer()
        {
            if (Eigentümer == null)
            {
                throw new ApplicationException("Kein Eigentümer gewählt. Funktion kann nicht ausgeführt werden!");
            }

            BuchungenManager m = new BuchungenManager(_database);

            // Deletion is refused while the owner still has bookings that are not cancelled.
            if (m.EsGibtNichtStornierteBuchungenByKonto(BuchungskontoType.Eigentümer, Eigentümer.Id))
            {
                throw new ApplicationException($"Es sind noch Buchungen für den Eigentümer '{Eigentümer.BezeichnungOhneDatum}' vorhanden. Damit der Eigentümer gelöscht werden kann, ist es erforderlich, dass Sie vorab alle Buchungen des Eigentümers im Bereich Buchen/ Buchungen stornieren.");
            }

            if (Antwort("Möchten Sie den aktuell ausgewählten Eigentümer wirklich löschen?", false, "Eigentümer löschen", false) == MessageboxResult.Yes)
            {
                if (Eigentümer == null)
                {
                    throw new NullReferenceException(nameof(Eigentümer));
                }

                Eigentümer total = Eigentümer;
                // The owner active on the day before the deleted owner's start takes over the
                // deleted owner's end date, so no gap is left. For example, previous owner days
                // 1–9 and deleted owner days 10–20: the lookup on day 9 finds the previous owner,
                // whose Bis becomes day 20. If no owner covers that day, only the delete runs.
                DateTime tsTemp = Eigentümer.Von.AddDays(-1);
                Eigentümer vorherigerEigentümer = GetAktiveEigentümer(tsTemp);

                if (vorherigerEigentümer != null)
                {
                    vorherigerEigentümer.Bis = total.Bis;
                }

                EigentümerManager m2 = new EigentümerManager(_database);
                total.EditState = EditState.Deleted;

                // The delete and the update commit together. Any exception rolls both back and is
                // rethrown, and the list is then not reloaded.
                try
                {
                    _database.BeginTransaction();
                    m2.DeleteKomplett(total);

                    if (vorherigerEigentümer != null)
                    {
                        m2.Update(vorherigerEigentümer);
                    }

                    _database.Commit();
                }
                catch
                {
                    _database.Rollback();
                    throw;
                }

                FillEigentümers();
            }
        }

        public void Dispose()
        {
            RemoveEvents();
        }

        public void DoEigentümerWechsel([NotNull] VertragwechselParameter par, int gebäudeId)
        {
            if (_wohnungId != null)
            {
                // A start date that equals an existing owner's Von exactly is refused.
                if (EigentümerSchonVorhanden(par.Datum))
                {
                    throw new ApplicationException("Mit dem angegebenen Anfangsdatum ist bereits ein anderer Eigentümer definiert worden. Bitte löschen Sie den bestehenden Eigentümer, bevor Sie einen neuen Eigentümer mit gleichem Anfangszeitraum definieren!");
                }

                Eigentümer neuer = Eigentümer.GetDefaultEigentümer();

                try
                {
                    // The insert, the address link and the persons count share one transaction. On
                    // failure all three are rolled back and the exception is rethrown.
                    _database.BeginTransaction();
                    neuer.WohnungId = _wohnungId.GetValueOrDefault();
                    neuer.Von = par.Datum;

                    new EigentümerManager(_database).InsertKomplett(neuer);

                    // The link uses neuer.Id, so it has to come after InsertKomplett.
                    EigentümerAdresse eigenAdresse = new EigentümerAdresse
                    {
                        AdresseId = par.Adresse.Id,
                        EigentümerId = neuer.Id
                    };

                    new EigentümeradressenManager(_database).Update(eigenAdresse);

                    // Writes par.AnzahlPersonen for the flat at par.Datum under
                    // WohnungszahlTyp.Personentage, in the same transaction.
                    new WohnungszahlenManager(_database).UpdateOrInsert(par.Datum, par.AnzahlPersonen, neuer.WohnungId, WohnungszahlTyp.Personentage);
                    _database.Commit();
                }
                catch
                {
                    _database.Rollback();
                    throw;
                }

                FillEigentümers();
            }
        }

        public bool DatenFürMandatsverwaltungOk()
        {
            // Returns false when no owner is selected. Otherwise it checks, in this order, for
            // unsaved changes, a selected bank account and Lastschrift, throwing at the first
            // failure; true means all passed.
            bool ret = false;

            if (Eigentümer != null)
            {
                Eigentümer eigentümer = Eigentümer;

                if (DataChanged())
                {
                    throw new ApplicationException("Bitte speichern Sie die Änderungen!");
                }

                if (Bankkonto == null)
                {
                    throw new ApplicationException("Bitte wählen Sie ein Bankkonto aus!");
                }

                if (eigentümer.ZahlungsartId != (int)ZahlungsartEnum.Lastschrift)
                {
                    throw new ApplicationException("Das Anlegen eines SEPA-Mandats setzt die Zahlungsart 'Lastschrift' voraus.");
                }

                ret = true;
            }

            return ret;
        }

        [NotNull]
        public ObservableCollection<Eigentümer> Eigentümers
        {
            get { return _eigentümers; }
            set
            {
                if (Equals(value, _eigentümers))
                {
                    return;
                }

                _eigentümers = value;
                OnPropertyChanged(nameof(Eigentümers));
            }
        }

        public Eigentümer Eigentümer
        {
            get { return _eigentümer; }
            set
            {
                if (Equals(value, _eigentümer))
                {
                    return;
                }

                _eigentümer = value;

                // An exception from the refresh goes to OnException. The new owner therefore stays
                // selected, and PropertyChanged still fires even if loading its addresses or
                // mandates fails.
                try
                {
                    EigentümerChanged_();
                }
                catch (Exception ex)
                {
                    OnException(ex);
                }

                OnPropertyChanged(nameof(Eigentümer));
            }
        }

        public ObservableCollection<Adresse> Adressen
        {
            get { return _adressen; }
            set
            {
                if (Equals(value, _adressen))
                {
                    return;
                }

                _adressen = value;
                OnPropertyChanged(nameof(Adressen));
            }
        }

        public Adresse Adresse
        {
            get { return _adresse; }
            set
            {
                if (Equals(value, _adresse))
                {
                    return;
                }

                _adresse = value;
                OnPropertyChanged(nameof(Adresse));
            }
        }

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
                OnPropertyChanged(nameof(Bankkonten));
            }
        }

        public Bankkonto Bankkonto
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

        public int MandateGesamt
        {
            get { return _mandateGesamt; }
            set
            {
                if (value == _mandateGesamt)
                {
                    return;
                }

                _mandateGesamt = value;
                OnPropertyChanged(nameof(MandateGesamt));
            }
        }

        public int MandateAktiv
        {
            get { return _mandateAktiv; }
            set
            {
                if (value == _mandateAktiv)
                {
                    return;
                }

                _mandateAktiv = value;
                OnPropertyChanged(nameof(MandateAktiv));
            }
        }

        private bool EigentümerSchonVorhanden(DateTime datum)
        {
            // DateTime values are compared exactly, so the same day at a different time of day
            // does not count as a duplicate.
            return Eigentümers.ToList().Exists(x => x != null && x.Von == datum);
        }

        [NotNull]
        private List<Eigentümer> GetEigentümerChanges()
        {
            return Eigentümers.ToList().FindAll(x => x != null && x.EditState != EditState.Unchanged);
        }

        public Eigentümer GetAktiveEigentümer(DateTime zeitpunkt)
        {
            if (Eigentümers.Count == 0)
            {
                return null;
            }

            // Returns the first owner in list order whose Von to Bis range contains zeitpunkt,
            // with both ends inclusive. Returns null when no owner matches.
            Eigentümer ret = Eigentümers.ToList().Find(x => x != null && x.Von <= zeitpunkt && x.Bis >= zeitpunkt);

            return ret;
        }

        private void FillEigentümers()
        {
            if (_wohnungId != null)
            {
                EigentümerManager m = new EigentümerManager(_database);
                List<Eigentümer> liste = m.SelectByWohnung(_wohnungId.Value).OrderByDescending(x => x?.Von).ToList();
                m.KomplettiereAdressen(liste, false);

                Eigentümers = new ObservableCollection<Eigentümer>(liste);
                // Setting the property goes through the setter, which raises EigentümerChanged and
                // reloads the addresses and mandates. If no owner is active today, the selection
                // becomes null.
                Eigentümer = GetAktiveEigentümer(DateTime.Today);
            }
        }

        public bool EigentümerVorhanden
        {
            get { return Eigentümer != null; }
        }

        private void EigentümerChanged_()
        {
            // The sender is the owner active today, which need not be the owner just selected.
            EigentümerChanged?.Invoke(GetAktiveEigentümer(DateTime.Today), EventArgs.Empty);
            OnPropertyChanged(nameof(EigentümerVorhanden));

            FillAdressData();
            FillMandatsfelder();
        }

        private void FillAdressData()
        {
            // With no owner selected, the address and bank account lists keep their previous
            // contents.
            if (Eigentümer != null)
            {
                EigentümerManager edm = new EigentümerManager(_database);
                List<Adresse> a = edm.GetAdressenByEigenümer(Eigentümer.Id);
                Adressen = new ObservableCollection<Adresse>(a);

                // Bank accounts are derived from the owner's addresses, so they change whenever
                // the address list does.
                List<Bankkonto> banken = BankkontoHelper.GetBankenByAdressen(_database, a);
                Bankkonten = new ObservableCollection<Bankkonto>(banken);
            }
        }

        private void FillMandatsfelder()
        {
            if (Eigentümer != null)
            {
                SepamandateManager sm = new SepamandateManager(_database);
                List<SepaMandat> mandate = sm.SelectByEigentümer(Eigentümer.Id);
                MandateGesamt = mandate.Count;
                // For example, three mandates with one of them Aktiv give MandateGesamt 3 and
                // MandateAktiv 1. With no owner selected, both counts keep their last values.
                MandateAktiv = mandate.FindAll(x => x != null && x.Status == SepamandatState.Aktiv).Count;
            }
        }
    }
}
