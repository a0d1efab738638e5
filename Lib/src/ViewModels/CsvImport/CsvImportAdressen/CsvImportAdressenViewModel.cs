/*
 * Turns the rows of a loaded file into contacts through the user's column mapping, marks those
 * that already exist, and saves the rest. When the column-mapping page is left, NextErlaubt_ calls
 * GetAdressen, which reads FileDaten and ModelSpalten, builds one row model per line with
 * GetAdresse, removes empty and repeated rows, and marks matches against the contacts loaded in
 * the constructor through FillErrors. The result is held in Adressen. Importieren later saves the
 * green rows from it and stores the mapping in Global.Konfig, where GetCsvZuordnungen reads it
 * back. Importieren therefore needs Adressen to have been filled first, or it throws.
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

namespace Lib.ViewModels.CsvImport.CsvImportAdressen {
    /// <summary>
    /// Wizard for importing contacts; a row is a duplicate when its combined text equals that of an
    /// existing address.
    /// </summary>
    public class CsvImportAdressenViewModel : CsvImportBaseViewModel {
        /// <summary>
        /// Loaded once in the constructor and never refreshed here, so contacts saved after the
        /// view model was created are not seen by EintragExistiert.
        /// </summary>
        private readonly List<ImportAdresseViewModel>   _adressenExistieren;
        /// <summary>
        /// Stays null until the mapping page is first left; after that it is replaced with a new
        /// collection on every pass.
        /// </summary>
        private          ObservableCollection<ImportAdresseViewModel> _adressen;

        public CsvImportAdressenViewModel() {
            // Existing addresses are read once and wrapped so they compare through GesamtString
            // like the imported rows.
            List<Adresse> list = new AdressenManager(Database).Select();
            _adressenExistieren = ImportAdresseViewModel.GetList(list);
        }

        /// <summary>
        /// ObservableCollection does not override Equals, so the setter compares references. Each
        /// pass assigns a new collection, so the change notification is raised every time.
        /// </summary>
        public ObservableCollection<ImportAdresseViewModel> Adressen {
            get => _adressen;
            set {
                if (Equals(value, _adressen)) {
                    return;
                }

                _adressen = value;
                OnPropertyChanged(nameof(Adressen));
            }
        }

        /// <summary>
        /// Returns the mapping that SaveOptionen stored after the last successful import, so a new
        /// import starts with the columns assigned the same way.
        /// </summary>
        protected override string GetCsvZuordnungen() {
            return Global.Konfig.CsvImportAdressenZuordnungen;
        }

        /// <summary>
        /// The base answer is taken before the rows are built. If GetAdressen throws, the exception
        /// leaves this method and no answer is returned. The rows are rebuilt every time the
        /// mapping page is left, so going back and changing the mapping gives fresh rows and fresh
        /// markings.
        /// </summary>
        protected override bool NextErlaubt_() {
            var returns = NextErlaubt();

            if (SelectedTab == ImportPages.Spaltenzuordnung) {
                var adressen = GetAdressen();
                if (adressen.Count == 0) {
                    throw new ApplicationException("Keine Daten konvertiert!");
                }

                Adressen = new ObservableCollection<ImportAdresseViewModel>(adressen);
            }

            return returns;
        }

        /// <summary>
        /// Gives one text per wizard page, in page order; the fourth page has an empty text.
        /// </summary>
        protected override List<string> GetPageBeschreibungen() {
            return new List<string> {
                "Wählen Sie eine Datei aus",
                "Legen Sie das Spaltenformat fest",
                "Ordnen Sie die Spalten zu",
                ""
            };
        }

        protected override string GetImporttyp() {
            return "Kontakte";
        }

        /// <summary>
        /// Lists the target fields in the order shown. GetAdresse reads a column only when its
        /// Bezeichnung1 parses as an AdresseFelder name; any other column is skipped without an
        /// error.
        /// </summary>
        protected override ObservableCollectionEx<Spalte> GetSpaltenList() {
            return new ObservableCollectionEx<Spalte> {
                new Spalte(AdresseFelder.AnredeFrei),
                new Spalte(AdresseFelder.Firma),
                new Spalte(AdresseFelder.Nachname),
                new Spalte(AdresseFelder.Vorname),
                new Spalte(AdresseFelder.BriefanredeFrei),
                new Spalte(AdresseFelder.Strasse1),
                new Spalte(AdresseFelder.Plz1),
                new Spalte(AdresseFelder.Ort1),
                new Spalte(AdresseFelder.Land1),
                new Spalte(AdresseFelder.Telefon1),
                new Spalte(AdresseFelder.TelefonGeschäftlich1),
                new Spalte(AdresseFelder.Mobil1),
                new Spalte(AdresseFelder.Telefax1),
                new Spalte(AdresseFelder.Email1),
                new Spalte(AdresseFelder.EmailGeschäftlich1),
                new Spalte(AdresseFelder.Web1),
                new Spalte(AdresseFelder.Steuernummer),
                new Spalte(AdresseFelder.Strasse2),
                new Spalte(AdresseFelder.Plz2),
                new Spalte(AdresseFelder.Ort2),
                new Spalte(AdresseFelder.Land2),
                new Spalte(AdresseFelder.Telefon2),
                new Spalte(AdresseFelder.TelefonGeschläftlich2),
                new Spalte(AdresseFelder.Mobil2),
                new Spalte(AdresseFelder.Telefax2),
                new Spalte(AdresseFelder.Email2),
                new Spalte(AdresseFelder.EmailGeschäftlich2),
                new Spalte(AdresseFelder.Web2),
            };
        }

        /// <summary>
        /// Empty rows are dropped, and Distinct removes repeats through the GesamtString equality.
        /// Only green rows are saved, as the button offers; red rows exist already.
        /// </summary>
        protected override bool Importieren() {
            // This is reached when Importieren runs before the mapping page has been left and
            // Adressen is still unset.
            if (Adressen == null) {
                throw new NullReferenceException(nameof(Adressen));
            }

            var adressen = Adressen.ToList().FindAll(x => !x.IstLeer() && x.IstGrün).Distinct().ToList();
            try {
                // One transaction covers the whole Update, so if saving fails, none of the
                // selected contacts stays stored.
                Database.BeginTransaction();
                // With nothing left to save, the transaction is still committed and the mapping
                // saved.
                if (adressen.Count > 0) {
                    // Original is the Adresse built by GetAdresse for that row, so the values are
                    // saved as they were truncated there.
                    List<Adresse> list = adressen.Select(x => x.Original).ToList();
                    new AdressenManager(Database).Update(list);
                }

                Database.Commit();
                // The mapping is stored only after the commit succeeded, so a failed import does
                // not overwrite the previous mapping.
                SaveOptionen();
            } catch {
                Database.Rollback();
                // A bare throw passes the original exception and its stack trace on to the caller.
                throw;
            }

            return true;
        }

        /// <summary>
        /// Marks rows that match an existing contact and sets the button text and state from the
        /// green count.
        /// </summary>
        private void FillErrors(List<ImportAdresseViewModel> list) {
            // Every row is compared with every existing contact, so the work grows with the number
            // of file rows times the number of stored contacts. Rows without a match are left as
            // they are.
            foreach (var item in list) {
                if (EintragExistiert(item)) {
                    item.IstRed = true;
                    item.Fehler = "Der Kontakt existiert bereits";
                }
            }

            var grünList = list.FindAll(x => x != null && x.IstGrün);

            // For example, three green rows give "3 (grün) Kontakte importieren". With no green
            // row the button is disabled and the import cannot be started.
            ButtonNextText    = $"{grünList.Count} (grün) Kontakte importieren";
            ButtonNextEnabled = grünList.Count > 0;
        }

        private bool EintragExistiert(ImportAdresseViewModel model) {
            // String == compares ordinally, so two contacts that differ only in case or spacing
            // count as different, and the row is treated as new.
            return _adressenExistieren.Exists(x => x.GesamtString == model.GesamtString);
        }

        /// <summary>
        /// Throws when the file has no rows or no column is mapped, since neither case can produce
        /// a contact.
        /// </summary>
        private List<ImportAdresseViewModel> GetAdressen() {
            // The rows and the column definitions come from the base wizard. Both are copied to
            // lists so they can be indexed and filtered here.
            List<object> daten   = FileDaten.ToList();
            List<Spalte> spalten = ModelSpalten.ToList();

            var adressen = new List<ImportAdresseViewModel>();
            if (daten.Count == 0) {
                throw new ApplicationException("Die Daten sind nicht vorhanden!");
            }

            // Only columns that have a file column (Child) assigned are read.
            List<Spalte> notNull = spalten.FindAll(x => x.Child != null);
            if (notNull.Count == 0) {
                throw new ApplicationException("Sie haben keine Felder für die Übernahme ausgewählt!");
            }

            // The zero-based index is passed on for error messages. The first row that fails stops
            // the whole conversion, because GetAdresse rethrows its error.
            for (int i = 0; i < daten.Count; i++) {
                var adresse = GetAdresse(daten[i], notNull, i);
                adressen.Add(adresse);
            }

            // Rows whose combined text is empty are removed and duplicates within the file
            // collapse to one before marking, so the count check below sees the real number of
            // rows.
            adressen = adressen.FindAll(x => !x.IstLeer()).Distinct().ToList();
            // Marking runs before the count check, so the button text and state are updated even
            // when the method then throws.
            FillErrors(adressen);
            if (adressen.Count == 0) {
                throw new ApplicationException("Keine Daten für die Übernahme gefunden!");
            }

            return adressen;
        }

        /// <summary>
        /// Puts the current column assignment from CreateZuordnungOption into the configuration
        /// object. GetCsvZuordnungen reads it from there on the next import.
        /// </summary>
        private void SaveOptionen() {
            if (Global.Konfig == null) {
                throw new NullReferenceException(nameof(Global.Konfig));
            }

            var k = Global.Konfig;
            k.CsvImportAdressenZuordnungen = CreateZuordnungOption();
        }

        /// <summary>
        /// Builds one address from a file row; values are cut to fixed maximum lengths, e.g. a
        /// 12-character postcode keeps its first 10.
        /// </summary>
        private static ImportAdresseViewModel GetAdresse(object obj, List<Spalte> spalten, int line) {
            // A new Adresse is created for each row, so fields that are not mapped keep the
            // defaults of a new Adresse.
            var adresse = new Adresse();
            try {
                foreach (var spalte in spalten) {
                    //gibt es das Feld in der Enum?
                    if (Enum.TryParse(spalte.Bezeichnung1, out AdresseFelder feld)) {
                        // A null value from the row makes ToString throw, which the catch below
                        // reports for this line.
                        object value = ObjectHelper.GetValue(obj, spalte.Child.Bezeichnung1);
                        // ToString is called before the length limit is applied, so a number or
                        // date from the row is stored as its text, cut to the field's limit.
                        switch (feld) {
                            case AdresseFelder.AnredeFrei:
                                adresse.AnredeFrei = value.ToString().SubstringMax(255);
                                break;
                            case AdresseFelder.BriefanredeFrei:
                                adresse.BriefanredeFrei = value.ToString().SubstringMax(255);
                                break;
                            case AdresseFelder.Firma:
                                adresse.Firma = value.ToString().SubstringMax(60);
                                break;
                            case AdresseFelder.Vorname:
                                adresse.Vorname = value.ToString().SubstringMax(60);
                                break;
                            case AdresseFelder.Nachname:
                                adresse.Nachname = value.ToString().SubstringMax(60);
                                break;
                            case AdresseFelder.Strasse1:
                                adresse.Strasse1 = value.ToString().SubstringMax(60);
                                break;
                            case AdresseFelder.Plz1:
                                adresse.Plz1 = value.ToString().SubstringMax(10);
                                break;
                            case AdresseFelder.Ort1:
                                adresse.Ort1 = value.ToString().SubstringMax(60);
                                break;
                            case AdresseFelder.Telefon1:
                                adresse.Telefon1 = value.ToString().SubstringMax(31);
                                break;
                            case AdresseFelder.TelefonGeschäftlich1:
                                adresse.TelefonGeschäftlich1 = value.ToString().SubstringMax(31);
                                break;
                            case AdresseFelder.Mobil1:
                                adresse.Mobil1 = value.ToString().SubstringMax(31);
                                break;
                            case AdresseFelder.Telefax1:
                                adresse.Telefax1 = value.ToString().SubstringMax(51);
                                break;
                            case AdresseFelder.Email1:
                                adresse.Email1 = value.ToString().SubstringMax(100);
                                break;
                            case AdresseFelder.EmailGeschäftlich1:
                                adresse.EmailGeschäftlich1 = value.ToString().SubstringMax(100);
                                break;
                            case AdresseFelder.Web1:
                                adresse.Web1 = value.ToString().SubstringMax(255);
                                break;
                            case AdresseFelder.Strasse2:
                                adresse.Strasse2 = value.ToString().SubstringMax(60);
                                break;
                            case AdresseFelder.Plz2:
                                adresse.Plz2 = value.ToString().SubstringMax(10);
                                break;
                            case AdresseFelder.Ort2:
                                adresse.Ort2 = value.ToString().SubstringMax(60);
                                break;
                            case AdresseFelder.Telefon2:
                                adresse.Telefon2 = value.ToString().SubstringMax(31);
                                break;
                            // The member name TelefonGeschläftlich2 differs in spelling from the
                            // property it fills, TelefonGeschäftlich2.
                            case AdresseFelder.TelefonGeschläftlich2:
                                adresse.TelefonGeschäftlich2 = value.ToString().SubstringMax(31);
                                break;
                            case AdresseFelder.Mobil2:
                                adresse.Mobil2 = value.ToString().SubstringMax(31);
                                break;
                            case AdresseFelder.Telefax2:
                                adresse.Telefax2 = value.ToString().SubstringMax(51);
                                break;
                            case AdresseFelder.Email2:
                                adresse.Email2 = value.ToString().SubstringMax(100);
                                break;
                            case AdresseFelder.EmailGeschäftlich2:
                                adresse.EmailGeschäftlich2 = value.ToString().SubstringMax(100);
                                break;
                            case AdresseFelder.Web2:
                                adresse.Web2 = value.ToString().SubstringMax(255);
                                break;
                            case AdresseFelder.Steuernummer:
                                adresse.Steuernummer = value.ToString().SubstringMax(50);
                                break;
                            case AdresseFelder.Land1:
                                adresse.Land1 = value.ToString().SubstringMax(60);
                                break;
                            case AdresseFelder.Land2:
                                adresse.Land2 = value.ToString().SubstringMax(60);
                                break;
                            // Reached only for enum members that have no case here.
                            default: throw new ApplicationException($"Das Feld {feld} ist nicht vorgesehen!");
                        }
                    }
                }
            } catch(Exception exception) {
                // line is zero-based, so the message shows it one-based: index 0 reads "Zeile 1".
                throw new ApplicationException($"Fehler in der Zeile {line +1}:{exception.Message}");
            }

            // Wrapping the address gives it the GesamtString that the empty-row filter, Distinct
            // and EintragExistiert all compare.
            return new ImportAdresseViewModel(adresse);
        }
    }
}
