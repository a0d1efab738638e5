/*
 * Runs a CSV import wizard for the bank statement lines of one account. The constructor loads all
 * stored statement positions once for a duplicate check. When the column-assignment page is left,
 * the file rows are converted and any row matching a stored position is marked red, and the next
 * button's text and state follow the number of green rows. Importieren writes one statement header
 * and its green positions in a single database transaction. After the commit, it stores the column
 * assignment in the global configuration, where GetCsvZuordnungen reads it back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Config;
using Lib.Extensions;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.CsvImport.CsvImportKontoauszüge {
    public class CsvImportKontoauszügeViewModel : CsvImportBaseViewModel {
        /// <summary>
        /// This snapshot is taken in the constructor and never reloaded. Positions imported later
        /// by this instance therefore don't appear in the duplicate check.
        /// </summary>
        private readonly List<KontoauszugPosition> _listExistiert;
        private ObservableCollection<Bankkonto> _bankkonten;
        private Bankkonto _bankkonto;
        private ObservableCollection<ImportKontoauszugViewModel> _kontoauszugPositionen;

        public CsvImportKontoauszügeViewModel(Bankkonto bankkonto) {
            // The selection list holds exactly the passed account, so only that one can be chosen.
            Bankkonten = new ObservableCollection<Bankkonto>(new List<Bankkonto> {bankkonto});
            Bankkonto  = bankkonto;
            //alle Auszüge holen für die Prüfung
            _listExistiert = new KontoauszugpositionManager(Database).Select();
        }

        public Bankkonto Bankkonto {
            get => _bankkonto;
            set {
                // Assigning the same value returns early, so no change notification is raised.
                if (Equals(value, _bankkonto)) {
                    return;
                }

                _bankkonto = value;
                OnPropertyChanged(nameof(Bankkonto));
            }
        }

        public ObservableCollection<Bankkonto> Bankkonten {
            get => _bankkonten;
            set {
                if (Equals(value, _bankkonten)) {
                    return;
                }

                _bankkonten = value;
                OnPropertyChanged(nameof(Bankkonten));
            }
        }

        public ObservableCollection<ImportKontoauszugViewModel> KontoauszugPositionen {
            get => _kontoauszugPositionen;
            set {
                if (Equals(value, _kontoauszugPositionen)) {
                    return;
                }

                _kontoauszugPositionen = value;
                OnPropertyChanged(nameof(KontoauszugPositionen));
            }
        }

        /// <summary>
        /// Only green rows are written, sorted by booking date, so the first and last rows give the
        /// period. For example, green rows dated 3 May, 1 May and 2 May give Von 1 May, Bis 3 May
        /// and AnzahlGesamt 3. With no green row, the index access throws, the transaction is
        /// rolled back and the exception is rethrown.
        /// </summary>
        protected override bool Importieren() {
            if (KontoauszugPositionen == null) {
                throw new NullReferenceException(nameof(KontoauszugPositionen));
            }

            try {
                Database.BeginTransaction();
                var kontoauszug = new Kontoauszug();
                //alle Kontoauszugspositionen holen
                var auszugPositionen = KontoauszugPositionen.ToList().FindAll(x => x.IstGrün).OrderBy(x => x.Buchungsdatum).ToList();
                //Kontoauszug in DB speichern
                kontoauszug.Iban         = Bankkonto.Iban;
                kontoauszug.AnzahlGesamt = auszugPositionen.Count;
                kontoauszug.IstNeu       = true;
                kontoauszug.Datum        = DateTime.Now.TruncateToSecond();
                kontoauszug.Von          = auszugPositionen[0].Buchungsdatum;
                kontoauszug.Bis          = auszugPositionen[auszugPositionen.Count - 1].Buchungsdatum;
                // The value returned when the header is saved becomes the KontoauszugId of every
                // position below, so the header must be saved before the positions.
                var id = new KontoauszugManager(Database).Update(kontoauszug);
                //jetzt die updates
                var kontoauszugPositionManager = new KontoauszugpositionManager(Database);
                var list                       = new List<KontoauszugPosition>();
                foreach (var item in auszugPositionen) {
                    var kop = ImportkontoauszugHelper.Konvertiere(item);
                    kop.KontoauszugId = id;
                    list.Add(kop);
                }

                kontoauszugPositionManager.Update(list);

                Database.Commit();
                // The column assignment is saved only after a successful commit.
                SaveOptionen();
            } catch {
                Database.Rollback();
                throw;
            }

            return true;
        }

        protected override ObservableCollectionEx<Spalte> GetSpaltenList() {
            return new ObservableCollectionEx<Spalte> {
                new Spalte(KontoauszugFelder.Datum.ToString()),
                new Spalte(KontoauszugFelder.Bic.ToString()),
                new Spalte(KontoauszugFelder.Iban.ToString()),
                new Spalte(KontoauszugFelder.Inhaber.ToString()),
                new Spalte(KontoauszugFelder.Betrag.ToString()),
                new Spalte(KontoauszugFelder.Verwendungszweck.ToString()),
            };
        }

        protected override List<string> GetPageBeschreibungen() {
            // Holds one description per wizard page; the last page has none.
            return new List<string> {
                "Weisen Sie hier Ihrem Profil eine Datei zu",
                "Legen Sie das Spaltenformat fest",
                "Ordnen Sie die Spalten zu",
                ""
            };
        }

        private void SaveOptionen() {
            if (Global.Konfig == null) {
                throw new NullReferenceException(nameof(Global.Konfig));
            }

            var k = Global.Konfig;
            k.CsvImportKontoauszügeZuordnungen = CreateZuordnungOption();
        }

        /// <summary>
        /// The base check runs first. Leaving the start page then requires an account. Leaving the
        /// column-assignment page converts the file and fills KontoauszugPositionen. A failed
        /// requirement throws an ApplicationException carrying a user message.
        /// </summary>
        protected override bool NextErlaubt_() {
            var returns = NextErlaubt();
            switch (SelectedTab) {
                case ImportPages.Start:
                    if (Bankkonto == null) {
                        throw new ApplicationException("Wählen Sie bitte ein Bankkonto!");
                    }

                    break;

                case ImportPages.Spaltenzuordnung:
                    var auszugPositionen = GetKontoauszugPositionen();
                    if (auszugPositionen.Count == 0) {
                        throw new ApplicationException("Keine Daten konvertiert!");
                    }

                    KontoauszugPositionen = new ObservableCollection<ImportKontoauszugViewModel>(auszugPositionen);
                    break;
            }

            return returns;
        }

        protected override string GetCsvZuordnungen() {
            return Global.Konfig.CsvImportKontoauszügeZuordnungen;
        }

        private List<ImportKontoauszugViewModel> GetKontoauszugPositionen() {
            // Rows are converted using the current file data, the column mapping and the IBAN of
            // the selected account.
            var list = CsvImportHelper.GetKontoauszugPositionen(FileDaten.ToList(), ModelSpalten.ToList(), Bankkonto.Iban);
            return FillErrors(list);
        }

        /// <summary>
        /// For example, five converted rows of which two match stored positions give two red rows
        /// and the button text "3 (grün) Umsätze importieren" with the button enabled. If all five
        /// match, the count is 0 and the button is disabled.
        /// </summary>
        private List<ImportKontoauszugViewModel> FillErrors(List<ImportKontoauszugViewModel> list) {
            foreach (var item in list) {
                if (EintragExistiert(item)) {
                    item.IstRed = true;
                    item.Fehler = "Für die ermittelte Periode wurde der Umsatz bereits importiert.";
                }
            }

            var grünList = list.FindAll(x => x != null && x.IstGrün);

            ButtonNextText    = $"{grünList.Count} (grün) Umsätze importieren";
            ButtonNextEnabled = grünList.Count > 0;

            return list;
        }

        private bool EintragExistiert(ImportKontoauszugViewModel model) {
            // A row counts as already imported only when IBAN, booking date, amount, purpose and
            // holder all match one stored position. The strings are compared exactly with ==.
            return _listExistiert.Exists(x => x != null && x.Iban == model.Iban && x.Buchungsdatum == model.Buchungsdatum && x.Betrag.Equals(model.Betrag) && x.Verwendungszweck == model.Verwendungszweck && x.Inhaber == model.Inhaber);
        }

        protected override string GetImporttyp() {
            return "Kontoauszüge";
        }
    }
}
