/*
 * Spreads one special levy amount across the owners of a building and books it as a receivable for
 * each owner. Choosing a building runs GebäudeChanged from the setter: it builds an AnteileHelper,
 * reloads the building's reserve accounts and distribution keys, and preselects a key. Choosing a
 * key runs FillGrid, which fills Sonderumlagen with the helper's rows for that key.
 * BeträgeBerechnen spreads Betrag over those rows and sets Summe, and ListeBuchen posts every row
 * with a non-zero amount inside one database transaction. The constructor subscribes to a static
 * event, so Dispose must be called to unsubscribe.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Model;
using Lib.Manager;
using Lib.Tasks;
using Lib.ViewModels.FrmSonderumlagen;

namespace Lib.ViewModels.frmBuchungen
{
    public class SonderumlagenViewModel : BaseViewModel
    {
        /// <summary>
        /// Taken from Global.Database at construction, which throws if that is null, so every later
        /// manager call gets a non-null database.
        /// </summary>
        [NotNull] private readonly Database _database;
        /// <summary>
        /// Created anew in GebäudeChanged for the selected building; FillGrid depends on it and
        /// throws while no building has been applied.
        /// </summary>
        private AnteileHelper _helper;
        private ObservableCollection<GebäudeViewModel> _gebäuden;
        private GebäudeViewModel _gebäude;
        private ObservableCollection<Umlageschlüssel> _umlageschlüsseln;
        private Umlageschlüssel _umlageschlüssel;
        private ObservableCollection<SonderumlageViewModel> _sonderumlagen;
        private SonderumlageViewModel _sonderumlage;
        private double _betrag;
        private DateTime _buchungsdatum;
        private DateTime _zahlungsdatum;
        private string _buchungstext;
        private string _belegnummer;
        private string _summe;
        private ObservableCollection<Gebäudekonto> _rücklagen;
        private Gebäudekonto _rücklage;
        private EinnahmeArt _einnahmeartSonderumlage;
        private ObservableCollection<Buchungsziel> _buchungsziele;
        private Buchungsziel _buchungsziel;







        public SonderumlagenViewModel(int gebäudeId)
        {
            _database = Global.Database ?? throw new NullReferenceException("Global.Database");
            
            AddEvents();
            Gebäuden  = GetGebäuden();
            // Assigning Gebäude runs GebäudeChanged through the setter. If no active building has
            // this id, the result is null; because the field is still null the setter returns
            // early, so no helper, keys or grid are loaded.
            Gebäude   = Gebäuden.FirstOrDefault(x => x != null && x.Id == gebäudeId);
            // Reserve accounts are loaded by the id passed in, so this list is filled even when no
            // matching building was found. When one was found, it replaces the list GebäudeChanged
            // just built, again preselecting the first entry.
            var tmp = new GebäudekontenManager(_database).SelectByGebäude(gebäudeId, GebäudekontoTyp.Rücklage, false);
            Rücklagen = new ObservableCollection<Gebäudekonto>(tmp);
            if (Rücklagen.Count > 0)
            {
                Rücklage = Rücklagen[0];
            }

            // Reserve is the default kind for the levy, so ListeBuchen then needs a selected
            // reserve account.
            EinnahmeartSonderumlage = EinnahmeArt.Rücklage;
            // Runs after the properties above; with no earlier selection it picks the first target
            // in the sorted list.
            FillBuchungsziele();
            Buchungsdatum           = DateTime.Today;
            Zahlungsdatum           = DateTime.Today;
        }


        public ObservableCollection<Buchungsziel> Buchungsziele
        {
            get
            {
                return _buchungsziele;
            }
            set
            {
                if (Equals(value, _buchungsziele))
                {
                    return;
                }

                _buchungsziele = value;
                OnPropertyChanged("Buchungsziele");
            }
        }

        public Buchungsziel Buchungsziel
        {
            get
            {
                return _buchungsziel;
            }
            set
            {
                if (Equals(value, _buchungsziel))
                {
                    return;
                }

                _buchungsziel = value;
                OnPropertyChanged("Buchungsziel");
            }
        }

        public double Betrag
        {
            get
            {
                return _betrag;
            }
            set
            {
                if (value.Equals(_betrag))
                {
                    return;
                }

                _betrag = value;
                OnPropertyChanged("Betrag");
            }
        }


        public ObservableCollection<GebäudeViewModel> Gebäuden
        {
            get
            {
                return _gebäuden;
            }
            set
            {
                if (Equals(value, _gebäuden))
                {
                    return;
                }

                _gebäuden = value;
                OnPropertyChanged("Gebäuden");
            }
        }


        public GebäudeViewModel Gebäude
        {
            get
            {
                return _gebäude;
            }
            set
            {
                if (Equals(value, _gebäude))
                {
                    return;
                }

                _gebäude = value;
                OnPropertyChanged("Gebäude");

                GebäudeChanged();
            }
        }



        public ObservableCollection<Umlageschlüssel> Umlageschlüsseln
        {
            get
            {
                return _umlageschlüsseln;
            }
            set
            {
                if (Equals(value, _umlageschlüsseln))
                {
                    return;
                }

                _umlageschlüsseln = value;
                OnPropertyChanged("Umlageschlüsseln");
            }
        }

        public Umlageschlüssel Umlageschlüssel
        {
            get
            {
                return _umlageschlüssel;
            }
            set
            {
                if (Equals(value, _umlageschlüssel))
                {
                    return;
                }

                _umlageschlüssel = value;
                OnPropertyChanged("Umlageschlüssel");

                UmlageschlüsselChanged();
            }
        }


        public ObservableCollection<SonderumlageViewModel> Sonderumlagen
        {
            get
            {
                return _sonderumlagen;
            }
            set
            {
                if (Equals(value, _sonderumlagen))
                {
                    return;
                }

                _sonderumlagen = value;
                OnPropertyChanged("Sonderumlagen");
            }
        }

        public SonderumlageViewModel Sonderumlage
        {
            get
            {
                return _sonderumlage;
            }
            set
            {
                if (Equals(value, _sonderumlage))
                {
                    return;
                }

                _sonderumlage = value;
                OnPropertyChanged("Sonderumlage");
            }
        }

        public ObservableCollection<Gebäudekonto> Rücklagen
        {
            get
            {
                return _rücklagen;
            }
            set
            {
                if (Equals(value, _rücklagen))
                {
                    return;
                }

                _rücklagen = value;
                OnPropertyChanged("Rücklagen");
            }
        }

        public Gebäudekonto Rücklage
        {
            get
            {
                return _rücklage;
            }
            set
            {
                if (Equals(value, _rücklage))
                {
                    return;
                }

                _rücklage = value;
                OnPropertyChanged("Rücklage");
            }
        }

        public EinnahmeArt EinnahmeartSonderumlage
        {
            get
            {
                return _einnahmeartSonderumlage;
            }
            set
            {
                if (value == _einnahmeartSonderumlage)
                {
                    return;
                }

                _einnahmeartSonderumlage = value;
                OnPropertyChanged("EinnahmeartSonderumlage");
            }
        }


        public DateTime Buchungsdatum
        {
            get
            {
                return _buchungsdatum;
            }
            set
            {
                if (value.Equals(_buchungsdatum))
                {
                    return;
                }

                _buchungsdatum = value;
                OnPropertyChanged("Buchungsdatum");
            }
        }

        public string Buchungstext
        {
            get
            {
                return _buchungstext;
            }
            set
            {
                if (value == _buchungstext)
                {
                    return;
                }

                _buchungstext = value;
                OnPropertyChanged("Buchungstext");
            }
        }

        public string Belegnummer
        {
            get
            {
                return _belegnummer;
            }
            set
            {
                if (value == _belegnummer)
                {
                    return;
                }

                _belegnummer = value;
                OnPropertyChanged("Belegnummer");
            }
        }

        public DateTime Zahlungsdatum
        {
            get
            {
                return _zahlungsdatum;
            }
            set
            {
                if (value.Equals(_zahlungsdatum))
                {
                    return;
                }

                _zahlungsdatum = value;
                OnPropertyChanged("Zahlungsdatum");
            }
        }

        public string Summe
        {
            get
            {
                return _summe;
            }
            set
            {
                if (value == _summe)
                {
                    return;
                }

                _summe = value;
                OnPropertyChanged("Summe");
            }
        }

        /// <summary>
        /// Removes the static event subscription made in the constructor; call it once the view
        /// model is no longer used.
        /// </summary>
        public void Dispose()
        {
            RemoveEvents();
        }



        /// <summary>
        /// Number of rows posted by the last successful ListeBuchen. It is set only after the
        /// commit, so a failed run leaves the previous count.
        /// </summary>
        public int AnzahlGebucht { get; private set; }


        /// <summary>
        /// Spreads Betrag in proportion to Anteil × Tage. Rows with a manual correction first get
        /// their proportional share plus the correction. The rest of Betrag is then shared among
        /// the uncorrected rows, so the corrections come out of the other rows' shares rather than
        /// being added on top.
        /// </summary>
        public void BeträgeBerechnen()
        {
            if (Sonderumlagen == null) throw new NullReferenceException("Sonderumlagen");
            var liste     = Sonderumlagen.ToList();
            // Null rows are skipped throughout; this first rate uses the weight of all rows,
            // corrected or not.
            var uml       = Betrag / liste.FindAll(x => x != null).Sum(x => x.Anteil * x.Tage);
            var korrigiert = liste.FindAll(x => x != null && Math.Abs(x.ManuelleKorrektur) > 0.0001);
            foreach (var x in korrigiert)
            {
                // Example: Betrag 1000 with weights 100, 100 and 200 gives a rate of 2.5; a row
                // with weight 100 and correction 10 gets 2.5 × 100 + 10 = 260.00.
                var bt1 = Math.Round(uml * x.Anteil * x.Tage + x.ManuelleKorrektur, 2);
                x.Betrag = bt1;
            }


            var nichtKorrigiert = liste.FindAll(x => x != null && Math.Abs(x.ManuelleKorrektur) < 0.0001);
            // The rate is recomputed from what is left: (1000 − 260) / (100 + 200) ≈ 2.4667,
            // giving 246.67 and 493.33, so the total is again 1000.00. Rounding each row to cents
            // can leave the sum a few cents off Betrag.
            uml = (Betrag - korrigiert.Sum(x => x.Betrag)) / nichtKorrigiert.Sum(x => x.Anteil * x.Tage);
            foreach (var x in nichtKorrigiert)
            {
                var bt1 = Math.Round(uml * x.Anteil * x.Tage, 2);
                x.Betrag = bt1;
            }


            var summe = liste.FindAll(x => x != null).Sum(x => x.Betrag);
            // Summe is the sum of the rounded row amounts, formatted as currency for the current
            // culture, so it shows any rounding difference.
            Summe = summe.ToString("c");
        }



        /// <summary>
        /// Posts one receivable per row. Validation (building and target selected) throws before
        /// anything is written, and so does a row set with no amount of at least 0.01 in magnitude.
        /// All rows share one transaction: any exception rolls back every posting of this run and
        /// is rethrown.
        /// </summary>
        public void ListeBuchen()
        {
            if (BuchungsdataOk())
            {
                if (Sonderumlagen == null) throw new NullReferenceException("Sonderumlagen");
                // Rows are kept by magnitude, so negative amounts are posted too; rows below one
                // cent are left out.
                var liste = Sonderumlagen.ToList().FindAll(x => x != null && Math.Abs(x.Betrag) >= 0.01);
                if (liste.Count == 0)
                    throw new ApplicationException("Habe kein Betrag > 0 gefunden.");
                // Loaded once before the loop and shared by the helper of every owner.
                var mahngebühren = new MahngebührenManager(_database).SelectById();
                try
                {
                    if (Gebäude == null) throw new NullReferenceException("Gebäude");
                    _database.BeginTransaction();
                    foreach (var x in liste)
                    {
                        // For each owner the helper gets only that owner's own bookings and open
                        // items, so each posting is processed against that owner's account.
                        var lst = new BuchungenManager(_database).SelectByKonto(BuchungskontoType.Eigentümer,
                            x.Original.Id, true);
                        var helper = new Buchungshelper(_database)
                        {
                            Buchungen    = lst,
                            Eigentümers  = new List<Eigentümer> {x.Original},
                            OffenePostens  = new OffenepostenManager(_database).SelectByEigentümer(x.Original.Id),
                            Bankkonten   = new List<Bankkonto>(),
                            Mahngebühren = mahngebühren
                        };
                            //Sicherstellen, dass Mahnung, Mahnsperre etc. funktioniert
                        var buchung = new Buchung
                        {
                            GebäudeId                   = Gebäude.Id,
                            EigentümerId                = x.Original.Id,
                            IstForderung                = true,
                            Buchungstyp                   = Buchungstyp.Sonderbuchung,
                            Buchungstext                = Buchungstext,
                            Beleg                       = Belegnummer,
                            Betrag                      = x.Betrag,
                            Buchungsdatum               = Buchungsdatum,
                            Erfassungsdatum               = Zahlungsdatum,
                            Einnahmeart                 = EinnahmeArt.Sonderumlage,
                            EinnahmeartSonderumlage     = EinnahmeartSonderumlage,
                            BuchungszielId              = Buchungsziel.Id

                        };
                        // Only a levy of kind Rücklage is tied to the selected reserve account.
                        // Without a reserve account the exception aborts the run and rolls back
                        // all of it, including owners already processed.
                        if (buchung.EinnahmeartSonderumlage == EinnahmeArt.Rücklage)
                        {
                            if (Rücklage == null)
                            {
                                throw new ApplicationException(
                                    "Sie haben kein Rücklagenkonto im Gebäude hinterlegt. Eine Buchung der Rücklagen ist nicht möglich.");
                            }

                            buchung.GebäudekontoId = Rücklage.Id;
                        }
                        // Each owner's posting is saved inside the open transaction; the commit
                        // happens only after every row has succeeded.
                        helper.DoBuchung(buchung);
                        helper.SaveChanges();
                    }
                }
                catch
                {
                    _database.Rollback();
                    throw;
                }
                _database.Commit();

                AnzahlGebucht = liste.Count;
            }
        }

        /// <summary>
        /// Reloads the sorted booking targets and keeps the current selection when a target with
        /// the same Id is still present. With no earlier selection, the first target (if any) is
        /// chosen. When the old Id is no longer in the list, the selection is left as it was.
        /// </summary>
        private void FillBuchungsziele()
        {
            var mgr         = new BuchungszieleManager(_database);
            var liste       = mgr.SelectSortiert();
            var altId       = Buchungsziel?.Id;
            // The Id is read before the collection is replaced because the restore step below
            // matches the new objects by Id.
            Buchungsziele = new ObservableCollection<Buchungsziel>(liste);
            if (altId != null)
            {
                var l = liste.Find(x => x.Id == altId);
                if (l != null)
                {
                    Buchungsziel = l;
                    return;
                }
            }
            else
            {
                if (Buchungsziele.Count > 0)
                {
                    Buchungsziel = Buchungsziele[0];
                }
            }
        }


        /// <summary>
        /// Registers on a static event of BuchungszieleManager, so every instance reloads its
        /// targets when that event fires. A static event keeps a reference to the handler's object,
        /// so this instance stays reachable until Dispose removes the handler.
        /// </summary>
        private void AddEvents()
        {
            BuchungszieleManager.UpdateTransactionBeendet += BuchungszieleManager_UpdateTransactionBeendet;
        }

        private void RemoveEvents()
        {
            BuchungszieleManager.UpdateTransactionBeendet -= BuchungszieleManager_UpdateTransactionBeendet;
        }

        private void BuchungszieleManager_UpdateTransactionBeendet(object sender, EventArgs e)
        {
            FillBuchungsziele();
        }

        /// <summary>
        /// Never returns false: a missing building or booking target throws an ApplicationException
        /// carrying the message for the user.
        /// </summary>
        private bool BuchungsdataOk()
        {
            if (Gebäude == null) throw new ApplicationException("Bitte Gebäude auswählen!");
            if (Buchungsziel == null) throw new ApplicationException("Bitte Verwendungszweck auswählen!");
            return true;
        }

        private void UmlageschlüsselChanged()
        {
            FillGrid();
        }

        /// <summary>
        /// Reached only from the Gebäude setter after a real change. The reserve account resets to
        /// the first one of the new building, or to null if it has none.
        /// </summary>
        private void GebäudeChanged()
        {
            if (Gebäude == null) throw new NullReferenceException("Gebäude");
            _helper = new AnteileHelper(_database, Gebäude.Id);
            Rücklagen = new ObservableCollection<Gebäudekonto>(
                new GebäudekontenManager(_database).SelectByGebäude(Gebäude.Id, GebäudekontoTyp.Rücklage, false));
            Rücklage = Rücklagen.Count > 0 ? Rücklagen[0] : null;
            Umlageschlüsseln = new ObservableCollection<Umlageschlüssel>(_helper.UmlageschlüsselList);
            // Preselects the key with Id 8 if the building offers it, and the setter then runs
            // FillGrid. If no such key exists and one was selected before, the setter clears it,
            // and FillGrid leaves the previous rows in Sonderumlagen.
            Umlageschlüssel  = Umlageschlüsseln.FirstOrDefault(x => x?.Id == 8);
        }

        private void FillGrid()
        {
            if (_helper == null) throw new NullReferenceException("_helper");
            if (Umlageschlüssel != null)
            {
                // Does nothing while no key is selected; otherwise the whole collection is
                // replaced, and Summe is not recalculated here.
                Sonderumlagen = new ObservableCollection<SonderumlageViewModel>(_helper.GetData(Umlageschlüssel.Id));
            }
        }

        /// <summary>
        /// Only active buildings, in the order given by SelectSortiertAktive, each wrapped as a
        /// GebäudeViewModel.
        /// </summary>
        [NotNull]
        private ObservableCollection<GebäudeViewModel> GetGebäuden()
        {
            var mgr = new GebäudenManager(_database);
            return new ObservableCollection<GebäudeViewModel>(GebäudeViewModel.GetList(mgr.SelectSortiertAktive()));
        }
    }
}
