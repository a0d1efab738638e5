/*
 * Manages the tenants of one flat for an editing panel. SetWohnung loads the flat's tenants from
 * the database, newest start date first, and selects the one whose period covers today. Setting
 * Mieter raises MieterChanged and reloads that tenant's addresses, the bank accounts found through
 * those addresses, and the SEPA mandate counts. Field edits collect in the Mieters items through
 * their EditState and are written by SaveData, while address links, tenant changes and deletions
 * go to the database at once through the manager classes. The constructor subscribes to static
 * manager events, and Dispose must be called to detach them, since a static event keeps each
 * subscribed instance reachable and refreshing.
 */
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Lib.Tasks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Lib.ViewModels.wohnung
{
    public class CtrlMieterViewModel : BaseViewModel
    {
        
        /// <summary>
        /// Taken from Global.Database in the constructor, which throws when that is null, so every
        /// manager created here shares this one connection.
        /// </summary>
        [NotNull]
        private readonly Database _database;
        /// <summary>
        /// Stays null until SetWohnung. While it is null, FillMieters does nothing and
        /// DoMieterWechsel returns without changes.
        /// </summary>
        private int? _wohnungId;
        private ObservableCollection<Mieter> _mieters;
        private ObservableCollection<Adresse> _adressen;
        private Adresse _adresse;
        private ObservableCollection<Bankkonto> _bankkonten;
        private Bankkonto _bankkonto;
        private int _mandateGesamt;
        private int _mandateAktiv;
        private Mieter _mieter;

        private ObservableCollection<Zahlungsart> _zahlungsarten;

        /// <summary>
        /// The sender passed with this event is the tenant active today, found by GetAktiveMieter,
        /// not necessarily the tenant just selected.
        /// </summary>
        public event EventHandler<EventArgs> MieterChanged;

        public CtrlMieterViewModel()
        {
            Logger.Log("CtrlMieterViewModel.Constructor");
            Logger.IndentLevel++;
            _database = Global.Database ?? throw new NullReferenceException("Global.Database");
            // These handlers sit on static events, so they stay attached until Dispose calls
            // RemoveEvents.
            AddEvents();

            // The payment types are read once here and are not reloaded later.
            List<Zahlungsart> zahlungsarten = new ZahlungsartenManager(_database).SelectSortiert();
            Zahlungsarten = new ObservableCollection<Zahlungsart>(zahlungsarten);
            Logger.IndentLevel--;
        }

        
        private void AddEvents( )
        {
            Logger.Log("CtrlMieterViewModel.AddEvents");
            // One handler serves all three mandate events. Any insert, delete or update of a
            // mandate recounts the mandates of the currently selected tenant.
            SepamandateManager.Inserted += SepamandateManager_;
            SepamandateManager.Deleted += SepamandateManager_;
            SepamandateManager.Updated += SepamandateManager_;

            // After a tenant update transaction ends, the whole list is reloaded, and the
            // selection is reset to the tenant active today.
            MieterManager.UpdateTransactionBeendet += MieterManager_UpdateTransactionBeendet;
        }

        private void RemoveEvents( )
        {
            Logger.Log("CtrlMieterViewModel.RemoveEvents");
            SepamandateManager.Inserted -= SepamandateManager_;
            SepamandateManager.Deleted -= SepamandateManager_;
            SepamandateManager.Updated -= SepamandateManager_;
            
            MieterManager.UpdateTransactionBeendet -= MieterManager_UpdateTransactionBeendet;
        }

        
        private void MieterManager_UpdateTransactionBeendet(object sender, EventArgs e)
        {
            FillMieters();
        }

        private void SepamandateManager_( object sender, EventArgs e)
        {
            FillMandatsfelder();
        }

        public ObservableCollection<Zahlungsart> Zahlungsarten
        {
            get => _zahlungsarten;
            set
            {
                if (Equals(value, _zahlungsarten)) return;
                _zahlungsarten = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// When wohnungId is null, FillMieters skips loading, so Mieters and Mieter keep whatever
        /// values they held before.
        /// </summary>
        public void SetWohnung(int? wohnungId)
        {
            _wohnungId = wohnungId;
            FillMieters();
            
        }

        /// <summary>
        /// Throws if no list has been loaded yet. An id that is not in Mieters leaves the current
        /// selection unchanged.
        /// </summary>
        public void SetMieter(int mieterId)
        {
            if (Mieters == null) throw new NullReferenceException(nameof(Mieters));

            var myMieters = Mieters.FirstOrDefault(x => x != null && x.Id == mieterId);
            if (myMieters != null)
            {
                Mieter = myMieters;
                
            }
            
            
        }

        /// <summary>
        /// Returns false when Mieters is null, because GetMieterChanges then returns null.
        /// </summary>
        public bool DataChanged()
        {
            var res = GetMieterChanges();
            return res != null && res.Count > 0;
        }


        /// <summary>
        /// DataOk throws an ApplicationException instead of returning false, so an invalid
        /// direct-debit setup reaches the caller as an exception and nothing is written.
        /// </summary>
        public void SaveData()
        {
            if (!DataChanged()) return;
            if (!DataOk()) return;
            var changes = GetMieterChanges();
            if (changes == null || changes.Count <= 0) return;
            var manager = new MieterManager(_database);
            // The states are reset to Unchanged only after Update returns. If Update throws, the
            // items keep their states, and DataChanged still reports changes.
            manager.Update(changes);

          

            // und alle Items mit editState Unchanged kennzeichnen.
            foreach (var mieterItem in changes)
            {
                mieterItem.EditState = EditState.Unchanged;
            }


        }

        public bool DataOk()
        {
            // A tenant may use the payment type Lastschrift only if a BankkontoId is set. Only the
            // selected tenant is checked, not the other changed tenants in Mieters.
            if ((Mieter != null) && (Mieter.BankkontoId == null) && (Mieter.ZahlungsartId == (int)ZahlungsartEnum.Lastschrift)) throw new ApplicationException("Die Zahlungsart 'Lastschrift' kann bei einem Mieter nur gewählt werden, wenn zuvor eine Bankverbindung ausgewählt wurde.");
            return true;
        }

        /// <summary>
        /// Writes the address link at once, without waiting for SaveData, then reloads addresses
        /// and bank accounts. Returns false when no tenant is selected.
        /// </summary>
        public bool MieterAddAdresse(int adresseId)
        {
            if (Mieter != null)
            {

                MieterAdresse ma = new MieterAdresse() { AdresseId = adresseId, MieterId = Mieter.Id };
                MieteradressenManager mam = new MieteradressenManager(_database);
                mam.Update(ma);
                FillAdressData();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Removing the tenant's last remaining address deletes the whole tenant through
        /// DeleteMieter(true), including its confirmation prompt.
        /// </summary>
        public void MieterRemoveAdresse()
        {

            if(Adresse == null) throw new ApplicationException("Wählen Sie eine Adresse zum Löschen!");

            if (Mieter != null)
            {
                if(Adressen == null) throw new NullReferenceException(nameof(Adressen));

                if (Adressen.Count > 1)
                {
                    MieteradressenManager mam = new MieteradressenManager(_database);

                    // The link is found by tenant id and address id. If none exists, nothing is
                    // written, but the lists are still reloaded.
                    MieterAdresse ma = mam.SelectByMieter(Mieter.Id).Find(x => x != null && x.AdresseId == Adresse.Id);
                    if (ma != null)
                    {
                        ma.EditState = EditState.Deleted;
                        mam.Update(ma);
                    }
                    FillAdressData();
                    // FillMieters selects the tenant active today again, so the selection may move
                    // to another tenant.
                    FillMieters();
                }
                else
                {
                    DeleteMieter(true);
                }

            }
        }

        /// <summary>
        /// The steps run in this order: refuse if the tenant has non-reversed bookings, warn if the
        /// tenant came from an owner change, ask for confirmation, extend the predecessor, delete
        /// in a transaction, then reload.
        /// </summary>
        public void DeleteMieter( bool löschungAusGemeinschaft )
        {
            Logger.Log($"CtrlMieterViewModel.DeleteMieter()");
            Logger.IndentLevel++;
            if (Mieter == null) throw new ApplicationException("Kein Mieter gewählt. Funktion kann nicht ausgeführt werden!");

            Mieter myRenter = Mieter;
            if (new BuchungenManager(_database).EsGibtNichtStornierteBuchungenByKonto(BuchungskontoType.Mieter, myRenter.Id))
                throw new ApplicationException($"Es sind noch Buchungen für den Mieter '{Mieter.BezeichnungOhneDatum}' vorhanden. Damit der Mieter gelöscht werden kann, ist es erforderlich, dass Sie vorab alle Buchungen des Mieters im Bereich Buchen/ Buchungen stornieren.");

            // A tenant counts as generated automatically when an owner entry of the same flat
            // starts on exactly the same date.
            if (IsAutomaticGeneratedRenter(myRenter))
            {
                string msg = "Der zu löschende Mieter wurde automatisch vom Programm angelegt, da zum gleichen Zeitpunkt ein Eigentümerwechsel vorliegt.\n" +
                              "Um die Abrechnung für Eigentümer und Mieter korrekt zu erstellen ist dieser eingetragene Wechsel zwingend erforderlich.\n" +
                              "Ohne diesen Mieterwechsel werden die Abrechnungen möglicherweise nicht korrekt erstellt!\n\n" +
                              $"Möchten Sie den Mieter wirklich löschen?";
                if (OnFrage(msg, true) == MessageboxResult.No) return;
            }

            if (WirklichLöschen(löschungAusGemeinschaft))
            {
                // The predecessor is the tenant whose period covers the day before the deleted
                // tenant starts. Its Bis takes over the deleted tenant's Bis, so no gap is left.
                // Example: if the deleted tenant starts on day D, the tenant covering day D−1 now
                // ends where the deleted one ended.
                DateTime predecessorRenterTimespanTo = myRenter.Von.AddDays(-1);
                Mieter predecessorRenter = GetAktiveMieter(predecessorRenterTimespanTo);
                if (predecessorRenter != null)
                    predecessorRenter.Bis = myRenter.Bis;

                // und auch in der DB entsprechend löschen
                MieterManager myManager = new MieterManager(_database);
                myRenter.EditState = EditState.Deleted;
                // Deleting the tenant and updating the predecessor form one transaction. On any
                // error it is rolled back and the exception is rethrown.
                try
                {
                    _database.BeginTransaction();
                    myManager.DeleteKomplett(myRenter);
                    if (predecessorRenter != null)
                        myManager.Update(predecessorRenter);

                    _database.Commit();
                }

                catch
                {
                    _database.Rollback();
                    throw;
                }


                
                // The list is reloaded only after a confirmed deletion.
                FillMieters();
                
            }
        Logger.IndentLevel--;
        }

        private bool WirklichLöschen( bool löschungAusGemeinschaft )
        {
            // Placeholder {0} is filled with the wording for a single tenant or for the last
            // tenant of a tenant community.
            string msg = "Beim Löschen {0} zugehörigen Verbrauchsdaten gelöscht! Möchten Sie den aktuell ausgewählten Mieter wirklich löschen?";

            msg = string.Format(msg, löschungAusGemeinschaft 
                ? "des letzten Mieters einer Mietergemeinschaft wird das gesamte Mieter-Gebilde mit allen" 
                : "eines Mieters werden alle");
            return AntwortIstPositiv(msg, "Mieter löschen");
        }

        private bool IsAutomaticGeneratedRenter( [NotNull] Mieter myRenter)
        {
            
            // Compares start dates exactly, as DateTime values.
            return new EigentümerManager(_database).SelectByWohnung(myRenter.WohnungId).Exists(x => x != null && x.Von == myRenter.Von);
        }

        /// <summary>
        /// Creates a new tenant for the flat starting at par.Datum. Without an address the tenant
        /// is marked as a vacancy. The number of persons is stored from that date as a Personentage
        /// figure. All writes share one transaction.
        /// </summary>
        public void DoMieterWechsel( [NotNull] VertragwechselParameter par, int gebäudeId)
        {
            Logger.Log($"CtrlMieterViewModel.DoMieterWechsel()");
            Logger.IndentLevel++;
            if (_wohnungId == null) return;

            // Checks only the tenants already loaded in Mieters for an identical start date, and
            // throws if Mieters is null.
            if (MieterSchonVorhanden(par.Datum)) throw new ApplicationException("Mit dem angegebenen Anfangsdatum ist bereits ein anderer Mieter definiert worden. Bitte löschen Sie den bestehenden Mieter, bevor Sie einen neuen Mieter mit gleichem Anfangszeitraum definieren!");

            Mieter mieter = Mieter.GetDefaultMieter();
            try
            {
                _database.BeginTransaction();
                mieter.WohnungId = _wohnungId.GetValueOrDefault();
                mieter.Von = par.Datum;
                mieter.Leerstand = (par.Adresse == null);

                // The address link below reads mieter.Id after this call, so it depends on the
                // insert having assigned the id.
                new MieterManager(_database).InsertKomplett(mieter);
                if (par.Adresse != null)
                {
                    MieterAdresse ma = new MieterAdresse() { AdresseId = par.Adresse.Id, MieterId = mieter.Id };
                    new MieteradressenManager(_database).Update(ma);
                }
                new WohnungszahlenManager(_database).UpdateOrInsert(par.Datum, par.AnzahlPersonen, mieter.WohnungId, WohnungszahlTyp.Personentage);

                _database.Commit();
            }
            catch
            {
                _database.Rollback();
                throw;
            }

            FillMieters();
            Logger.IndentLevel--;
            Logger.Log($"CtrlMieterViewModel.DoMieterWechsel()-Finisch");
        }

        /// <summary>
        /// Returns false when no tenant is selected. Otherwise it throws on the first unmet
        /// condition, checked in this order: unsaved changes, then a selected bank account, then
        /// payment type Lastschrift.
        /// </summary>
        public bool DatenFürMandatsverwaltungOk()
        {
            bool res = false;

            if (Mieter != null)
            {
                if (DataChanged()) throw new ApplicationException("Speichern Sie bitte erst die Änderungen!");

                if (Bankkonto == null) throw new ApplicationException("Wählen sie bitte erst ein Bankkonto!");

                if (Mieter.ZahlungsartId != (int)ZahlungsartEnum.Lastschrift) throw new ApplicationException("Das Anlegen eines SEPA-Mandats setzt die Zahlungsart 'Lastschrift' voraus.");
                res = true;
            }

            return res;
        }


        /// <summary>
        /// Must be called when the view closes, to detach the static event handlers.
        /// </summary>
        public void Dispose()
        {
            RemoveEvents();
        }

        /// <summary>
        /// Gibt die Mieter mit Adressen zur Wohnung zurück, sortiert nach Von-Datum absteigend.
        /// </summary>
        public ObservableCollection<Mieter> Mieters
        {
            get => _mieters;
            set
            {
                if (Equals(value, _mieters)) return;
                _mieters = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// der aktuelle Mieter, d.h. der bearbeitet gerade verwaltet wird. Die Mieter lassen sich
        /// direkt auch in der Combobox auswählen, enthalten aber dann keine Adressen.
        /// </summary>
        public Mieter Mieter
        {
            get => _mieter;
            // Errors raised while reloading the dependent data go to OnException instead of out of
            // the setter. PropertyChanged fires only after that reload.
            set
            {
                if (Equals(value, _mieter)) return;
                _mieter = value;
                try
                {
                    MieterChanged_();
                }
                catch(Exception myException)
                {
                    OnException(myException);
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// False for a vacancy entry, even though a Mieter object exists.
        /// </summary>
        public bool MieterVorhanden => Mieter != null && !Mieter.Leerstand;

        public bool MieterNotNull => Mieter != null;

        public ObservableCollection<Adresse> Adressen
        {
            get => _adressen;
            set
            {
                if (Equals(value, _adressen)) return;
                _adressen = value;
                OnPropertyChanged();
            }
        }

        public Adresse Adresse
        {
            get => _adresse;
            set
            {
                if (Equals(value, _adresse)) return;
                _adresse = value;
                OnPropertyChanged();
            }
        }

       
        public ObservableCollection<Bankkonto> Bankkonten
        {
            get => _bankkonten;
            set
            {
                if (Equals(value, _bankkonten)) return;
                _bankkonten = value;
                OnPropertyChanged();
            }
        }

       
        public Bankkonto Bankkonto
        {
            get => _bankkonto;
            set
            {
                if (Equals(value, _bankkonto)) return;
                _bankkonto = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Counts all mandates of the selected tenant. MandateAktiv counts only those with status
        /// Aktiv.
        /// </summary>
        public int MandateGesamt
        {
            get => _mandateGesamt;
            set
            {
                if (value == _mandateGesamt) return;
                _mandateGesamt = value;
                OnPropertyChanged();
            }
        }

        public int MandateAktiv
        {
            get => _mandateAktiv;
            set
            {
                if (value == _mandateAktiv) return;
                _mandateAktiv = value;
                OnPropertyChanged();
            }
        }

        private bool MieterSchonVorhanden( DateTime datum)
        {
            if(Mieters == null) throw new NullReferenceException(nameof(Mieters));

            // prüfen, ob der Mieter mit angegeben Datum bereits vorhanden ist
            return  Mieters.ToList().Exists(x => x != null && x.Von == datum);
        }


        /// <summary>
        /// Returns null when Mieters is null, otherwise a new list of the non-null items whose
        /// EditState is not Unchanged.
        /// </summary>
        private List<Mieter> GetMieterChanges()
        {
            ObservableCollection<Mieter> myChanges = Mieters;
            return myChanges?.ToList().FindAll(x => x != null && x.EditState != EditState.Unchanged);
        }

        /// <summary>
        /// Gibt den Mieter zurück, der an einem bestimmten Datum aktuell ist, Ermittlung anhand
        /// von Von-, und Bis-Datum.
        /// </summary>
        /// <param name="zeitpunkt">Angabe des Datums</param>
        /// <returns>der gefundene Mieter, NULL falls keiner gefunden wird</returns>
        private Mieter GetAktiveMieter(DateTime zeitpunkt)
        {
            Mieter myMieter = null;
            
            if (Mieters != null && Mieters.Count > 0)
            {
                // Returns the first match in list order. After FillMieters, that order is newest
                // start date first, so if periods overlap, the tenant with the latest start wins.
                myMieter = Mieters.ToList().Find(x => x != null && x.Von <= zeitpunkt && x.Bis >= zeitpunkt);
            }
            return myMieter;
        }


        private void FillMieters()
        {
            if (_wohnungId != null)
            {
                MieterManager manager = new MieterManager(_database);

                // Sorting by Von descending puts the newest tenant first, for example start dates
                // in the order newest, middle, oldest.
                List<Mieter> myMieters = manager.SelectByWohnung(_wohnungId.Value).OrderByDescending(x => x?.Von).ToList();
                manager.KomplettiereAdressen(myMieters, false);
                Mieters = new ObservableCollection<Mieter>(myMieters);

                // May set null when no tenant covers today. The setter then sees no tenant, and
                // FillAdressData and FillMandatsfelder leave the previous values in place.
                Mieter = GetAktiveMieter(DateTime.Today);
            }
        }

        private void MieterChanged_()
        {
            // Sends today's active tenant as the sender, which can differ from Mieter after a
            // manual selection.
            MieterChanged?.Invoke(GetAktiveMieter(DateTime.Today), EventArgs.Empty);
            OnPropertyChanged(nameof(MieterNotNull));
            OnPropertyChanged(nameof(MieterVorhanden));
            FillAdressData();
            FillMandatsfelder();
        }

        private void FillAdressData()
        {
            if (Mieter != null)
            {
                List<Adresse> myAdressen = new MieterManager(_database).GetAdressenByMieter(Mieter.Id);
                Adressen = new ObservableCollection<Adresse>(myAdressen);

                // und noch alle Bankkonten
                List<Bankkonto> myKonten = BankkontoHelper.GetBankenByAdressen(_database, myAdressen);
                Bankkonten = new ObservableCollection<Bankkonto>(myKonten);
            }
        }

        private void FillMandatsfelder()
        {
            // With no tenant, the counts keep their previous values.
            if (Mieter == null) return;
            List<SepaMandat> l = new SepamandateManager(_database).SelectByMieter(Mieter.Id);
            MandateGesamt = l.Count;
            MandateAktiv = l.FindAll(x => x != null && x.Status == SepamandatState.Aktiv).Count;
        }
    }
}
