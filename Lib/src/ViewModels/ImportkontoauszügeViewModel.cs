/*
 * Reads bank statement files, shows their lines as a preview, and imports the accepted lines into
 * the database. DateiVerarbeiten takes a path and sends it to zip, '<'-prefixed file or plain-text
 * reading. Each parsed statement adds a Kontoauszug header to _kontoauszügeOrig, and its lines
 * become rows in Positionen. FillErrors marks a row red when the owning account is unknown or the
 * line is already stored, and it sets the button labels. Importieren saves the headers with their
 * green rows in one transaction and then resets the state through Ini.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DDBAC.Net.Swift;
using Lib.Annotations;
using Lib.DB;
using Lib.Extensions;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels
{
    public class ImportkontoauszügeViewModel : BaseViewModel
    {
        public ImportkontoauszügeViewModel()
        {
            // Every manager below uses this database, so construction stops at once if there is no
            // global database.
            if (Global.Database == null) throw new NullReferenceException(nameof(Global.Database));
            _database = Global.Database;
            TempDir = Path.Combine(FileHelper.GetApplicationPath(), "zipTemp");
            var list = new BankkontenManager(_database).SelectGlobale();
            // Only SEPA-capable accounts count as known; a statement for any other IBAN turns all
            // its rows red in FillErrors.
            _bankkonten = list.FindAll(x => x is {IstSepaFähig: true});
            _dateipfad = "";
            Positionen = null;
            // This snapshot of all stored positions is what EintragExistiert checks for
            // duplicates; only the constructor and Ini load it.
            _listExistiert = new KontoauszugpositionManager(_database).Select();
            _kontoauszügeOrig = new List<Kontoauszug>();
            ImportbuttonBezeichnung = "Import";
            AbbrechenbuttonBezeichnung = "Schließen";
            ImportbuttonEnabled = false;
        }

        /// <summary>
        /// Returns the view to its empty state; reloading _listExistiert makes the rows just
        /// imported count as duplicates for the next file.
        /// </summary>
        private void Ini()
        {
            Dateipfad = "";
            Positionen = null;
            _listExistiert = new KontoauszugpositionManager(_database).Select();
            _kontoauszügeOrig = new List<Kontoauszug>();
            ImportbuttonBezeichnung = "Import";
            AbbrechenbuttonBezeichnung = "Schließen";
            ImportbuttonEnabled = false;
        }

        /// <summary>
        /// Ini runs only when the import succeeded; if Importieren_ throws, the preview and its
        /// rows stay in place.
        /// </summary>
        public void Importieren()
        {
            Importieren_();
            Ini();
        }

        private void Importieren_()
        {
            if (_kontoauszügeOrig == null) throw new NullReferenceException(nameof(_kontoauszügeOrig));
            var konten = ImportkontoauszugHelper.GruppiereProIban(_kontoauszügeOrig);
            try
            {
                // All headers and positions share one transaction: any failure rolls back
                // everything written so far, and the exception is rethrown.
                _database.BeginTransaction();
                foreach (var k in konten) ImportiereKontoauszug(k);
                _database.Commit();
            }
            catch
            {
                _database.Rollback();
                throw;
            }
        }

        /// <summary>
        /// The header must be written first, because the id returned by Update becomes the
        /// KontoauszugId of each position.
        /// </summary>
        private void ImportiereKontoauszug([NotNull] Kontoauszug kontoauszug)
        {
            var kontoauszugManager = new KontoauszugManager(_database);
            var kontoauszugpositionManager = new KontoauszugpositionManager(_database);
            if (Positionen == null) throw new NullReferenceException(nameof(Positionen));
            // Rows are matched to this header through AuftraggeberIban, which GetInhalt copied
            // from the header; red rows are left out, so 5 lines with 2 red give AnzahlGesamt 3.
            var list = Positionen.FindAll(x => x is {IstGrün: true} && x.AuftraggeberIban == kontoauszug.Iban);
            kontoauszug.AnzahlGesamt = list.Count;
            kontoauszug.IstNeu = true;
            // This is the import time cut to whole seconds, not the statement period, which stays
            // in Von and Bis.
            kontoauszug.Datum = DateTime.Now.TruncateToSecond();
            var id = kontoauszugManager.Update(kontoauszug);
            var list2 = new List<KontoauszugPosition>();
            foreach (var p in list)
            {
                var kp = ImportkontoauszugHelper.Konvertiere(p);
                kp.KontoauszugId = id;
                list2.Add(kp);
            }

            kontoauszugpositionManager.Update(list2);
        }

        [field: NotNull]
        private readonly Database _database;

        [NotNull]
        public string Dateipfad
        {
            get => _dateipfad;
            set
            {
                if (value == _dateipfad) return;
                _dateipfad = value;
                OnPropertyChanged(nameof(Dateipfad));
            }
        }

        [CanBeNull]
        public List<ImportKontoauszugViewModel> Positionen
        {
            get => _positionen;
            set
            {
                // Equals on lists compares references, so assigning a new list always notifies,
                // even when the content is the same.
                if (Equals(value, _positionen)) return;
                _positionen = value;
                OnPropertyChanged(nameof(Positionen));
            }
        }

        public string ImportbuttonBezeichnung
        {
            get => _importbuttonBezeichnung;
            set
            {
                if (value == _importbuttonBezeichnung) return;
                _importbuttonBezeichnung = value;
                OnPropertyChanged(nameof(ImportbuttonBezeichnung));
            }
        }

        public bool ImportbuttonEnabled
        {
            get => _importbuttonEnabled;
            set
            {
                if (value == _importbuttonEnabled) return;
                _importbuttonEnabled = value;
                OnPropertyChanged(nameof(ImportbuttonEnabled));
                // Enabling import turns the close button into a cancel button: true shows
                // "Abbrechen", false shows "Schließen".
                AbbrechenbuttonBezeichnung = value ? "Abbrechen" : "Schließen";
            }
        }

        public string AbbrechenbuttonBezeichnung
        {
            get => _abbrechenbuttonBezeichnung;
            set
            {
                if (value == _abbrechenbuttonBezeichnung) return;
                _abbrechenbuttonBezeichnung = value;
                OnPropertyChanged(nameof(AbbrechenbuttonBezeichnung));
            }
        }

        [NotNull] private string TempDir { get; }

        /// <summary>
        /// The header list is reset before reading because GetInhalt appends to it. Positionen is
        /// set only after FillErrors, so the view first sees rows that are already coloured.
        /// </summary>
        public void DateiVerarbeiten([NotNull] string path)
        {
            Dateipfad = path;
            _kontoauszügeOrig = new List<Kontoauszug>();
            var list = DatenAuslesen();
            FillErrors(list);
            Positionen = list;
        }

        /// <summary>
        /// Each row gets at most one error, in this order: unknown owning IBAN, then duplicate;
        /// rows without an error get an acceptance message. Example: 4 rows with 1 unknown and 1
        /// duplicate give "2 (grün) Umsätze importieren" and an enabled button.
        /// </summary>
        private void FillErrors([NotNull] List<ImportKontoauszugViewModel> list)
        {
            foreach (var model in list.Where(x => x != null))
            {
                if (!_bankkonten.Exists(x => x is {} && x.Iban == model.AuftraggeberIban))
                {
                    model.IstRed = true;
                    model.Fehler = $"Das Bankkonto mit der IBAN='{model.AuftraggeberIban}' ist nicht vorhanden, bitte erst anlegen.";
                }
                else if (EintragExistiert(model))
                {
                    model.IstRed = true;
                    model.Fehler = $"Für die ermittelte Periode wurde der Umsatz bereits importiert.";
                }

                //Zu importierende Datensätze freigeben
                if (model.IstGrün) model.Fehler = $"Der Umsatz wird für die ermittelte Periode importiert.";
            }

            var grüneUeberweisungen = list.FindAll(x => x is { IstGrün: true });
            ImportbuttonBezeichnung = $"{grüneUeberweisungen.Count} (grün) Umsätze importieren";
            ImportbuttonEnabled = grüneUeberweisungen.Count > 0;
        }

        /// <summary>
        /// A row is a duplicate when a stored position has the same counterparty IBAN, booking
        /// date, exact amount, purpose and holder; the payment date and business code are not
        /// compared.
        /// </summary>
        private bool EintragExistiert([NotNull] ImportKontoauszugViewModel model) => _listExistiert.Exists(x =>
            {
                if (x != null
                    && x.Iban == model.Iban
                    && x.Buchungsdatum == model.Buchungsdatum
                    && x.Betrag.Equals(model.Betrag) 
                    && x.Verwendungszweck == model.Verwendungszweck
                    && x.Inhaber == model.Inhaber) return true;

                return false;
            }
        );

        [NotNull]
        private List<ImportKontoauszugViewModel> DatenAuslesen()
        {
            var list = new List<ImportKontoauszugViewModel>();
            // An empty or missing path yields an empty list, so there are no rows and the import
            // button stays disabled.
            if (!string.IsNullOrEmpty(Dateipfad) && File.Exists(Dateipfad))
            {
                if (Path.GetExtension(Dateipfad).ToLower() == ".zip") list = ZipAuslesen(); 
                else list = DateiAuslesen();
            }

            return list;
        }

        /// <summary>
        /// Builds one header per statement and one preview row per line. Missing counterparty data
        /// falls back in steps: with no IBAN the account number is used, and with neither the value
        /// is "&lt;leer&gt;". The holder and purpose go through SubstringMax with 54 and 255.
        /// </summary>
        [NotNull]
        private List<ImportKontoauszugViewModel> GetInhalt([NotNull] BACSwiftStatement st)
        {
            var listeKontoauszugPositionDialog = new List<ImportKontoauszugViewModel>();
            var kontoauszug = new Kontoauszug
            {
                Iban = ImportkontoauszugHelper.GetIbanAusIdentificationCode(st.AccountIdentificationCode),
                Von = st.OpeningBalanceDate, 
                Bis = st.ClosingBalanceDate, 
                KontostandAlt = Convert.ToDouble(st.OpeningBalanceAmount),
                KontostandNeu = Convert.ToDouble(st.ClosingAvailableBalanceAmount)
            };
            _kontoauszügeOrig.Add(kontoauszug);
            if (st.StatementLines == null) throw new NullReferenceException(nameof(st.StatementLines));
            foreach (var sl in st.StatementLines)
            {
                var m = new ImportKontoauszugViewModel
                {
                    AuftraggeberIban = kontoauszug.Iban,
                    Iban = string.IsNullOrEmpty(sl.IBAN) ? string.IsNullOrEmpty(sl.AccountNumber) ? "<leer>" : sl.AccountNumber : sl.IBAN,
                    Bic = string.IsNullOrEmpty(sl.BIC) ? string.IsNullOrEmpty(sl.BankCode) ? "<leer>" : sl.BankCode : sl.BIC,
                    Buchungsdatum = sl.EntryDate,
                    Zahlungsdatum = sl.ValidityDate,
                    Inhaber = string.IsNullOrEmpty(sl.Name) ? "<leer>" : sl.Name.SubstringMax(54),
                    Verwendungszweck = sl.SepaPurpose.SubstringMax(255),
                    Betrag = Convert.ToDouble(sl.Amount),
                    BusinessCode = sl.BusinessTransactionCode
                };

                listeKontoauszugPositionDialog.Add(m);
            }

            return listeKontoauszugPositionDialog;
        }

        /// <summary>
        /// Each block from GetSplitted is parsed as its own statement, so one text file can hold
        /// several accounts or periods.
        /// </summary>
        [NotNull]
        private List<ImportKontoauszugViewModel> Mt940Auslesen([NotNull] string dateiInhalt)
        {
            var listePositionViewModel = new List<ImportKontoauszugViewModel>();
            var list = GetSplitted(dateiInhalt);
            foreach (var item in list)
            {
                var stream = GenerateStreamFromString(item);
                var st = new BACSwiftStatement();
                st.Parse(stream, true);
                var i = GetInhalt(st);
                listePositionViewModel.AddRange(i);
            }
            return listePositionViewModel;
        }

        /// <summary>
        /// The stream is rewound to position 0 after writing, so the parser reads from the start
        /// and not from the end.
        /// </summary>
        [NotNull]
        public static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Splits at each line break followed by "-", then trims and drops blank pieces; for
        /// example "A\r\n-\r\nB\r\n-" gives "A" and "B".
        /// </summary>
        [NotNull]
        private List<string> GetSplitted([NotNull] string dateiInhalt)
        {
            var list = new List<string>();
            var temp = dateiInhalt.Split(new[] {"\r\n-"}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var l in temp)
            {
                if (!string.IsNullOrWhiteSpace(l)) list.Add(l.Trim());
            }

            return list;
        }

        [NotNull]
        private List<ImportKontoauszugViewModel> DateiAuslesen()
        {
            List<ImportKontoauszugViewModel> list;
            var inhalt = File.ReadAllText(Dateipfad);
            // Text that starts with "<" is loaded from the path by BACSwiftStatement.Load as one
            // statement; any other text goes to Mt940Auslesen.
            if (inhalt.StartsWith("<"))
            {
                var st = new BACSwiftStatement();
                st.Load(Dateipfad);
                list = GetInhalt(st);
            }
            else list = Mt940Auslesen(inhalt);

            return list;
        }

        [NotNull]
        private List<ImportKontoauszugViewModel> ZipAuslesen()
        {
            var list = new List<ImportKontoauszugViewModel>();
            // Each extracted file is loaded with Load, without the "<" check that DateiAuslesen
            // makes.
            var dateien = GetFiles();
            foreach (var item in dateien)
            {
                var st = new BACSwiftStatement();
                st.Load(item);
                var l = GetInhalt(st);
                list.AddRange(l);
            }
            
            FileHelper.DeleteDirectory(TempDir);
            
            return list;
        }

        [NotNull]
        private string[] GetFiles()
        {
            // Recreating the folder first clears files left from an earlier archive, which would
            // otherwise clash with extraction or be read again.
            FileHelper.RecreateDirectory(TempDir);
            ZipFile.ExtractToDirectory(Dateipfad, TempDir);

            // Only top-level files are returned, so files in subfolders of the archive are not
            // read.
            return Directory.GetFiles(TempDir);
        }

        /// <summary>
        /// The accounts are never reloaded, so an account created later is only known to a new view
        /// model.
        /// </summary>
        private readonly List<Bankkonto> _bankkonten;
        [field: NotNull]
        private string _dateipfad;
        private List<ImportKontoauszugViewModel> _positionen;
        [field: NotNull]
        private List<KontoauszugPosition> _listExistiert;
        [field: NotNull]
        private List<Kontoauszug> _kontoauszügeOrig;
        private string _importbuttonBezeichnung;
        private bool _importbuttonEnabled;
        private string _abbrechenbuttonBezeichnung;
    }
}
