/*
 * Holds the options a user picks before printing one kind of accounting report for one building,
 * and exposes them as change-notifying properties for data binding. The constructor fills these
 * options from the global configuration, from the system data record that holds invoice numbering,
 * and from the building's accounting periods. SaveEinstellungen writes the print options back to
 * the configuration, and writes the invoice prefix and last number back to that same system data
 * object. The report type passed in is fixed for the instance and decides the help topic and every
 * read-only visibility flag. Two setter chains keep derived state current: changing IstNkPeriode
 * reloads Perioden and Periode, and changing RechnungNr or RechnungsnummerPrefix rebuilds
 * RechnungsnummerFormatiert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.Config;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;


namespace Lib.ViewModels
{
    public class AbrechnungsoptionenViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared connection taken from Global in the constructor; FillPerioden and the initial
        /// reads use it, but SaveEinstellungen does not.
        /// </summary>
        private readonly Database _database;
        /// <summary>
        /// Read once in the constructor; FillPerioden uses its Id and AbrechnungsperiodeIstVisible
        /// reads its DiffAbrZeiträume flag.
        /// </summary>
        private readonly Gebäude   _gebäude;
        /// <summary>
        /// Set only in the constructor; GetHilfeId and all the visibility properties branch on this
        /// value.
        /// </summary>
        private readonly ReportType _reportType;
        /// <summary>
        /// True selects non-heating periods and false selects heating periods; see FillPerioden.
        /// </summary>
        private bool _istNkPeriode;
        private int _rechnungNr;
        private string _rechnungsnummerPrefix;
        private string _rechnungsnummerFormatiert;
        /// <summary>
        /// Minimum digit count for the invoice number, taken from system data. Being readonly, it
        /// cannot change after construction, so it is the same padding width for every reformat.
        /// </summary>
        private readonly int _rechAnzahlStellen;
        private bool _istBenutzerdefiniertePeriode;
        private DateTime _von;
        private DateTime _bis;
        private bool _kontenentwicklungDrucken;
        private bool _anlageBeiträgeDrucken;
        private bool _testdruck;
        private bool _kontrolllisteDrucken;
        private bool _personentaglisteDrucken;
        private bool _titelblattDrucken;
        private bool _dokumentArchivieren;
        private bool _rechnungNrDrucken;
        private HndAuswertungTypen _hndAuswertungTyp;
        /// <summary>
        /// The same instance is read in the constructor and then modified and stored by
        /// SaveEinstellungen.
        /// </summary>
        [NotNull] private readonly Systemdata _systemdata;
        private bool _bankkontenMitNullAusblenden;
        private DateTime _zahlungsziel;
        private bool _berechnungdetailsDrucken;
        private bool _istVerwalteradresse;
        private List<Abrechnungsperiode> _perioden;
        private Abrechnungsperiode _periode;
        private bool _istZielgruppeMieter;
        private bool _aufteilungProEigentümer;

        /// <summary>
        /// A plain auto-property with no change notification. SaveEinstellungen writes it to the
        /// configuration, but the constructor never assigns it.
        /// </summary>
        public SortierungUmlagekonten SortierungUmlagekonten { get; set; }

        /// <summary>
        /// Field order matters: _database and _gebäude must be set before IstNkPeriode, whose
        /// setter calls FillPerioden and reads both.
        /// </summary>
        public AbrechnungsoptionenViewModel(int gebäudeId, ReportType reportType)
        {
            _database   = Global.Database;
            // The meaning of the false argument is not visible here, so it is kept as is.
            _gebäude    = new GebäudenManager(_database).Select(gebäudeId, false);
            _reportType = reportType;

            // The field starts false, so setting true here fires the setter and already loads the
            // non-heating periods.
            IstNkPeriode    = true;
            // This setter only notifies when the value differs from the field's current value.
            HndAuswertungTyp = HndAuswertungTypen.Ausweis;
            // The default range is the whole previous calendar year: run in year N, Von is 1 Jan
            // of N-1 and Bis is 31 Dec of N-1.
            Von             = new DateTime(DateTime.Now.Year - 1, 1, 1);
            Bis             = new DateTime(DateTime.Now.Year - 1, 12, 31);

            // Print options start from the last saved configuration; SaveEinstellungen writes the
            // same set back.
            ConfigManager konfig = Global.Konfig;
            KontenentwicklungDrucken          = konfig.KontenentwicklungDrucken;
            BankkontenMitNullAusblenden       = konfig.BankkontenMitNullAusblenden;
            AufteilungProEigentümer           = konfig.AufteilungProEigentümer;
            AnlageBeiträgeDrucken             = konfig.AnlageBeiträgeDrucken;
            TitelblattDrucken                 = konfig.TitelblattDrucken;
            PersonentaglisteDrucken           = konfig.PersonentaglisteDrucken;
            KontrolllisteDrucken              = konfig.KontrolllisteDrucken;
            BerechnungdetailsDrucken          = konfig.BerechnungdetailsDrucken;
            DokumentArchivieren               = konfig.DokumentArchivieren;
            IstVerwalteradresse               = konfig.IstVerwalterAdresseByAbrechnung;
            IstZielgruppeMieter               = konfig.IstZielgruppeMieter;

            // The payment due date is today plus the configured number of days, then moved by
            // Arbeitstage.ErsteArbeitstagAbDem.
            DateTime startZahlungsziel = DateTime.Today.AddDays(konfig.MieterabrechnungZahlungsziel);
            Zahlungsziel               = Arbeitstage.ErsteArbeitstagAbDem(startZahlungsziel);

            // The record is read over the shared connection; any later change is written through a
            // separate connection in SaveEinstellungen.
            _systemdata                = new SystemdataManager(_database).SelectById();
            // _rechAnzahlStellen must be assigned before RechnungNr and RechnungsnummerPrefix,
            // because both setters format the number with it.
            _rechAnzahlStellen         = _systemdata.RechnungsnummerAnzahlStellen;
            // RechnungNr is set before the prefix, so the first formatting briefly has a null
            // prefix, which string concatenation treats as empty.
            RechnungNr                 = _systemdata.RechnungnummerLastNr;
            RechnungsnummerPrefix      = _systemdata.RechnungsnummerPrefix;
            // Periods are loaded again here, after the system data has been read.
            FillPerioden();
        }

        /// <summary>
        /// Maps the report type to its help topic; every ReportType not listed, such as
        /// Wirtschaftsplan, throws.
        /// </summary>
        public HilfeId GetHilfeId()
        {
            switch (_reportType)
            {
                case ReportType.Einzelabrechnung:
                    return HilfeId.AbrOptEinzelabrechnung;
                case ReportType.Mieterabrechnung:
                    return HilfeId.AbrOptMieterabrechnung;
                case ReportType.HaushaltsnaheDienstleistungen:
                    return HilfeId.AbrOptHnd;
                case ReportType.HeizkostenAbrechnung:
                    return HilfeId.AbrOptHeizkostenabrechnung;
                case ReportType.Gesamtabrechnung:
                    return HilfeId.AbrOptGesamtabrechnung;
                case ReportType.Vermögensbericht:
                    return HilfeId.AbrOptVermögensbericht;
                case ReportType.Jahresabschluss:
                    return HilfeId.AbrOptJahresabschluss;
                case ReportType.BetriebswirtschaftlicheAuswertung:
                    return HilfeId.AbrOptBwa;
                case ReportType.RücklagenÜbersicht:
                    return HilfeId.AbrOptRückagenübersicht;
                case ReportType.HeizkostenAufstellung:
                    return HilfeId.AbrOptHeizkostenaufstellung;
                case ReportType.Abrechnungsinformation:
                    return HilfeId.AbrOptAbrechnungsinformation;
            }

            // Reached for any report type without a case above; the message includes the enum
            // value's name through string.Format.
            throw new ApplicationException(string.Format("Der typ '{0}' ist nicht für Hilfe vorgesehen!", _reportType));
        }

        /// <summary>
        /// Configuration values are always written back, while system data is stored only when its
        /// EditState shows a change.
        /// </summary>
        public void SaveEinstellungen()
        {
            ConfigManager konfig = Global.Konfig;
            // Each option goes back under the same configuration name it was read from.
            // RechnungNrDrucken and Testdruck are not written here.
            konfig.KontenentwicklungDrucken      = KontenentwicklungDrucken;
            konfig.BankkontenMitNullAusblenden   = BankkontenMitNullAusblenden;
            konfig.AufteilungProEigentümer   = AufteilungProEigentümer;
            konfig.AnlageBeiträgeDrucken         = AnlageBeiträgeDrucken;
            konfig.TitelblattDrucken             = TitelblattDrucken;
            konfig.PersonentaglisteDrucken       = PersonentaglisteDrucken;
            konfig.KontrolllisteDrucken          = KontrolllisteDrucken;
            konfig.BerechnungdetailsDrucken      = BerechnungdetailsDrucken;
            konfig.DokumentArchivieren           = DokumentArchivieren;
            konfig.AbrechnungSortierungUmlagekonten = SortierungUmlagekonten;
            konfig.IstVerwalterAdresseByAbrechnung = IstVerwalteradresse;
            // The field and the IstZielgruppeMieter property hold the same value.
            konfig.IstZielgruppeMieter          = _istZielgruppeMieter;
          

            // Prefix and last number are stored as shown in the dialog, so an edited number
            // becomes the new stored last number.
            _systemdata.RechnungsnummerPrefix = RechnungsnummerPrefix;
            // The number is stored exactly as held in RechnungNr; nothing in this class increments
            // it.
            _systemdata.RechnungnummerLastNr = RechnungNr;

            // Update runs only when EditState is not Unchanged. Whether the two assignments above
            // change that state is decided by Systemdata.
            if (_systemdata.EditState != EditState.Unchanged)
            {
                // Saving uses its own connection, opened and disposed here, not the shared
                // _database.
                using (Database db = DatabaseFactory.CreateDatabase())
                {
                    db.Open();
                    new SystemdataManager(db).Update(_systemdata);
                }
            }
        }

        #region Properties


        public List<Abrechnungsperiode> Perioden
        {
            get { return _perioden; }
            set
            {
                // The static Equals falls back to reference equality for List, so assigning the
                // same list instance is ignored. Any new list, even one with equal contents,
                // notifies.
                if (Equals(value, _perioden))
                { return; }

                _perioden = value;
                OnPropertyChanged("Perioden");
            }
        }

        public Abrechnungsperiode Periode
        {
            get { return _periode; }
            set
            {
                // The static Equals treats two nulls as equal, so clearing an already empty
                // selection raises no notification. Otherwise Abrechnungsperiode's own Equals
                // decides.
                if (Equals(value, _periode))
                { return; }

                _periode = value;
                OnPropertyChanged("Periode");
            }
        }

        public bool IstNkPeriode
        {
            get { return _istNkPeriode; }
            set
            {
                // The list is reloaded only on a real change; setting the current value again does
                // not query the database.
                if (value == _istNkPeriode)
                { return; }
                _istNkPeriode = value;
                // The flag's notification fires before the reload, so Perioden and Periode notify
                // afterwards with the new contents.
                OnPropertyChanged("IstNkPeriode");
                // Switching between operating-cost and heating periods reloads the list and resets
                // the selected Periode.
                FillPerioden();
            }
        }

        public HndAuswertungTypen HndAuswertungTyp
        {
            get { return _hndAuswertungTyp; }
            set
            {
                if (value == _hndAuswertungTyp)
                {
                    return;
                }

                _hndAuswertungTyp = value;
                OnPropertyChanged("HndAuswertungTyp");
            }
        }

        public DateTime Von
        {
            get { return _von; }
            set
            {
                // DateTime.Equals compares ticks, so a value with the same date but a different
                // time of day still counts as a change.
                if (value.Equals(_von))
                { return; }
                _von = value;
                OnPropertyChanged("Von");
            }
        }

        public DateTime Bis
        {
            get { return _bis; }
            set
            {
                if (value.Equals(_bis))
                { return; }
                _bis = value;
                OnPropertyChanged("Bis");
            }
        }

        public bool KontenentwicklungDrucken
        {
            get { return _kontenentwicklungDrucken; }
            set
            {
                if (value == _kontenentwicklungDrucken)
                { return; }
                _kontenentwicklungDrucken = value;
                OnPropertyChanged("KontenentwicklungDrucken");
            }
        }

        public bool BankkontenMitNullAusblenden
        {
            get { return _bankkontenMitNullAusblenden; }
            set
            {
                if (value == _bankkontenMitNullAusblenden)
                { return; }
                _bankkontenMitNullAusblenden = value;
                OnPropertyChanged("BankkontenMitNullAusblenden");
            }
        }

        public bool AufteilungProEigentümer
        {
            get { return _aufteilungProEigentümer; }
            set
            {
                if (value == _aufteilungProEigentümer)
                { return; }
                _aufteilungProEigentümer = value;
                OnPropertyChanged("AufteilungProEigentümer");
            }
        }

        /// <summary>
        /// Not read from the configuration and not saved, so it starts false for every new
        /// instance.
        /// </summary>
        public bool RechnungNrDrucken
        {
            get { return _rechnungNrDrucken; }
            set
            {
                if (value == _rechnungNrDrucken)
                { return; }
                _rechnungNrDrucken = value;
                OnPropertyChanged("RechnungNrDrucken");
            }
        }

        public bool AnlageBeiträgeDrucken
        {
            get { return _anlageBeiträgeDrucken; }
            set
            {
                if (value == _anlageBeiträgeDrucken)
                { return; }
                _anlageBeiträgeDrucken = value;
                OnPropertyChanged("AnlageBeiträgeDrucken");
            }
        }

        public bool TitelblattDrucken
        {
            get { return _titelblattDrucken; }
            set
            {
                if (value == _titelblattDrucken)
                { return; }
                _titelblattDrucken = value;
                OnPropertyChanged("TitelblattDrucken");
            }
        }

        public bool PersonentaglisteDrucken
        {
            get { return _personentaglisteDrucken; }
            set
            {
                if (value == _personentaglisteDrucken)
                { return; }
                _personentaglisteDrucken = value;
                OnPropertyChanged("PersonentaglisteDrucken");
            }
        }

        public bool KontrolllisteDrucken
        {
            get { return _kontrolllisteDrucken; }
            set
            {
                if (value == _kontrolllisteDrucken)
                { return; }
                _kontrolllisteDrucken = value;
                OnPropertyChanged("KontrolllisteDrucken");
            }
        }

        public bool BerechnungdetailsDrucken
        {
            get { return _berechnungdetailsDrucken; }
            set
            {
                if (value == _berechnungdetailsDrucken)
                    return;
                _berechnungdetailsDrucken = value;
                OnPropertyChanged("BerechnungdetailsDrucken");
            }
        }

        /// <summary>
        /// Starts false on every instance; neither the constructor nor SaveEinstellungen touches
        /// it.
        /// </summary>
        public bool Testdruck
        {
            get { return _testdruck; }
            set
            {
                if (value == _testdruck)
                { return; }
                _testdruck = value;
                OnPropertyChanged("Testdruck");
            }
        }

        public bool DokumentArchivieren
        {
            get { return _dokumentArchivieren; }
            set
            {
                if (value == _dokumentArchivieren)
                { return; }
                _dokumentArchivieren = value;
                OnPropertyChanged("DokumentArchivieren");
            }
        }

        public int RechnungNr
        {
            get { return _rechnungNr; }
            set
            {
                // An unchanged number returns early and skips reformatting.
                if (value == _rechnungNr)
                { return; }
                _rechnungNr = value;
                OnPropertyChanged("RechnungNr");
                // Called after the field update, so the formatter reads the new number through the
                // RechnungNr getter.
                SetRechnungsnummerFormatiert();
            }
        }

        public string RechnungsnummerPrefix
        {
            get { return _rechnungsnummerPrefix; }
            set
            {
                // Uses ordinal string equality; assigning null while the prefix is already null
                // returns here without reformatting.
                if (value == _rechnungsnummerPrefix)
                { return;
                }
                _rechnungsnummerPrefix = value;
                OnPropertyChanged("RechnungsnummerPrefix");
                // Rebuilds the formatted number with the current RechnungNr, so the prefix and
                // number can be set in either order.
                SetRechnungsnummerFormatiert();
            }
        }

        /// <summary>
        /// The setter is public, but any later change to RechnungNr or RechnungsnummerPrefix
        /// overwrites a value set here directly.
        /// </summary>
        public string RechnungsnummerFormatiert
        {
            get { return _rechnungsnummerFormatiert; }
            set
            {
                if (value == _rechnungsnummerFormatiert)
                { return; }
                _rechnungsnummerFormatiert = value;
                OnPropertyChanged("RechnungsnummerFormatiert");
            }
        }

        /// <summary>
        /// IstWirtschaftsperiode is derived from this flag, so a change notifies both properties.
        /// </summary>
        public bool IstBenutzerdefiniertePeriode
        {
            get { return _istBenutzerdefiniertePeriode; }
            set
            {
                if (value == _istBenutzerdefiniertePeriode)
                {
                    return;
                }
                _istBenutzerdefiniertePeriode = value;
                OnPropertyChanged("IstBenutzerdefiniertePeriode");
                // Without this notification, bindings on IstWirtschaftsperiode would keep the old
                // value.
                OnPropertyChanged("IstWirtschaftsperiode");
            }
        }

        public DateTime Zahlungsziel
        {
            get { return _zahlungsziel; }
            set
            {
                // As with Von and Bis, a different time of day on the same date counts as a
                // change.
                if (value.Equals(_zahlungsziel))
                { return; }
                _zahlungsziel = value;
                OnPropertyChanged("Zahlungsziel");
            }
        }
        #endregion // Properties

        #region Sichtbarkeiten

        public bool IstWirtschaftsperiode
        {
            // Computed from IstBenutzerdefiniertePeriode; its change notification is raised from
            // that property's setter.
            get { return !IstBenutzerdefiniertePeriode; }
        }

        /// <summary>
        /// A user-defined period is offered for every report except Jahresabschluss and
        /// Abrechnungsinformation.
        /// </summary>
        public bool BenutzerdefiniertIstVisible
        {
            get { return _reportType != ReportType.Jahresabschluss && _reportType != ReportType.Abrechnungsinformation; }
        }

        /// <summary>
        /// Separate accounting periods are shown only when the building is set up for them.
        /// </summary>
        public bool AbrechnungsperiodeIstVisible
        {
            get
            {
                // Both conditions must hold: for Wirtschaftsplan this is false whatever the
                // building's setting.
                return _reportType != ReportType.Wirtschaftsplan && _gebäude.DiffAbrZeiträume;
            }
        }

        public bool AbrechnungszeitraumIstVisible
        {
            get
            {
                // Depends only on the report type; Wirtschaftsplan is the single type that hides
                // the period range.
                return _reportType != ReportType.Wirtschaftsplan;
            }
        }

        public bool ArchivierenIstVisible
        {
            // Hidden only for Jahresabschluss; every other report type shows the archive option.
            get { return _reportType != ReportType.Jahresabschluss; }
        }

        public bool IstEinzelabrechnung
        {
            // Also feeds SortierungIstVisible.
            get { return _reportType == ReportType.Einzelabrechnung; }
        }

        public bool IstMieterabrechnung
        {
            get { return _reportType == ReportType.Mieterabrechnung; }
        }

        public bool SortierungIstVisible
        {
            // True only for Einzelabrechnung and Mieterabrechnung.
            get { return IstEinzelabrechnung || IstMieterabrechnung; }
        }

        public bool ZielgruppeIstVisible
        {
            // Shown for Abrechnungsinformation and HaushaltsnaheDienstleistungen, the two report
            // types for which IstZielgruppeMieter is offered.
            get { return _reportType == ReportType.Abrechnungsinformation || _reportType == ReportType.HaushaltsnaheDienstleistungen; }
        }

        public bool IstHaushaltsnaheDienstleistungen
        {
            get { return _reportType == ReportType.HaushaltsnaheDienstleistungen; }
        }

        public bool RechnungInfoIstVisible
        {
            // Einzelabrechnung, Mieterabrechnung and Gesamtabrechnung are the only report types
            // that show the invoice number fields.
            get { return _reportType == ReportType.Einzelabrechnung
                         || _reportType == ReportType.Mieterabrechnung
                         || _reportType == ReportType.Gesamtabrechnung; }
        }

        public bool IstVerwalteradresse
        {
            // Loaded from IstVerwalterAdresseByAbrechnung in the configuration and written back
            // there by SaveEinstellungen.
            get { return _istVerwalteradresse; }
            set
            {
                if (value == _istVerwalteradresse)
                {
                    return;
                }

                _istVerwalteradresse = value;
                OnPropertyChanged("IstVerwalteradresse");
            }
        }

        public bool IstZielgruppeMieter
        {
            get
            {
                // Read through this property when loaded, but SaveEinstellungen copies the field
                // directly.
                return _istZielgruppeMieter;
            } set
            {
                if (value == _istZielgruppeMieter)
                    return;
                _istZielgruppeMieter = value;
                OnPropertyChanged("IstZielgruppeMieter");
            }
        }
        #endregion // Sichtbarkeiten

        /// <summary>
        /// Loads the building's periods and keeps only heating periods or only non-heating periods,
        /// depending on IstNkPeriode.
        /// </summary>
        private void FillPerioden()
        {
            // Queries the shared connection on every call, so each toggle of IstNkPeriode triggers
            // a fresh load.
            List<Abrechnungsperiode> perioden = new AbrechnungsperiodenManager(_database).SelectByGebäude(_gebäude.Id, false);

            // FindAll returns a new list each time, so Perioden always receives a new reference
            // and its setter always notifies. If no period of the chosen kind exists, the list is
            // empty.
            perioden = IstNkPeriode ? perioden.FindAll(x=>!x.IstHeizung) : perioden.FindAll(x =>x.IstHeizung);

            // Sorting relies on the Abrechnungsperiode comparison.
            perioden.Sort();
            // The list is published before the selection, so a bound list already holds the new
            // entries when Periode changes.
            Perioden = perioden;
            // Selects the first active period in sorted order; if none is active, Periode becomes
            // null.
            Periode= perioden.Find(x => x.IstAktiv);
        }

        /// <summary>
        /// Pads the number with leading zeros to _rechAnzahlStellen digits. With prefix "R-", 5
        /// digits and number 42 the result is "R-00042". A number longer than the width is not cut,
        /// so 1234567 stays "R-1234567".
        /// </summary>
        private void SetRechnungsnummerFormatiert()
        {
            // With _rechAnzahlStellen at 5 the format string is "D5". With 0 it is "D0", which
            // adds no leading zeros.
            string anzStellen = "D"+_rechAnzahlStellen;

            // A negative number keeps its sign before the zeros: prefix "R-", 5 digits and -42
            // give "R--00042". A null prefix adds nothing, so 42 alone gives "00042".
            RechnungsnummerFormatiert = RechnungsnummerPrefix + RechnungNr.ToString(anzStellen);
        }
    }
}
