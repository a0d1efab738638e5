/*
 * Drives a rent-increase wizard whose pages are Start, Art, Datum and Fertig, and exposes its
 * inputs as bindable properties. The constructor loads the report named "Mieterhöhung" and its
 * report files, then sets default dates and options. NextPage and PreviousPage move SelectedTab,
 * and each move refreshes the button text and the step label. Leaving the Datum page builds a
 * MieterhöhungHelper from the mode, the ids and Datum, checks for an existing entry on that date,
 * and calculates the new rents into Mieterhöhungen. On the Fertig page, NextPage can ask a
 * DoReport handler for the letter, then applies the increase through the same helper and raises
 * Fertig. Validation problems leave NextPage as ApplicationException rather than as a return
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels.frmFlat;
using Lib.ViewModels.Serienbriefe;

namespace Lib.ViewModels.Mieterhöhungsassistent
{
    public class MieterhöhungAssistentViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised by NextPage only after the increase has been applied on the Fertig page.
        /// </summary>
        public event EventHandler<EventArgs> Fertig;
        /// <summary>
        /// Carries warnings for the view; FertigVorbereiten raises it when a calculated new rent is
        /// zero.
        /// </summary>
        public event EventHandler<StringEventArgs> InfoMessage;
        /// <summary>
        /// The handler must set the BoolEventArgs value to true for the increase to go ahead. With
        /// no handler the value stays false and nothing is applied.
        /// </summary>
        public event EventHandler<BoolEventArgs> DoReport;

        private readonly Database _database;
        /// <summary>
        /// Loaded in the constructor. ReportFileChanged replaces it with a freshly loaded copy each
        /// time it saves it.
        /// </summary>
        [NotNull]
        private Report _report;
        /// <summary>
        /// Null until the Datum page has been left going forward. It is rebuilt on every such step,
        /// so later changes to Mode or Datum take effect. Every method that needs it throws while
        /// it is still null.
        /// </summary>
        private MieterhöhungHelper _helper;

        private readonly int _gebäudeId;
        private readonly int _wohnungId;
        /// <summary>
        /// Null when the wizard was opened without an owner; EigentümerErlaubt mirrors that.
        /// </summary>
        private readonly int? _eigentümerId;

        private MieterhöhungsassistentMode _mode;
        private string _schrittBezeichnung;
        private MieterhöhungsassistentPages _selectedTab;
        private bool _buttonPreviousEnabled;
        private string _buttonNextText;
        private Mieterhöhungstyp _art;
        private double _mieteEuro;
        private double _mieteProzent;
        private double _meterUm;
        private double _meterAuf;
        private DateTime _datum;
        private DateTime _zustimmungsdatum;
        private System.Collections.ObjectModel.ObservableCollection<MieterhöhungViewModel> _mieterhöhungen;
        private System.Collections.ObjectModel.ObservableCollection<ReportFile> _reportFiles;
        private ReportFile _reportFile;
        private bool _mieterhöhungsschreiben;

        #region Properties

        public System.Collections.ObjectModel.ObservableCollection<ReportFile> ReportFiles
        {
            get => _reportFiles;
            set
            {
                if (Equals(value, _reportFiles)) return;
                _reportFiles = value;
                OnPropertyChanged(nameof(ReportFiles));
            }
        }

        public ReportFile ReportFile
        {
            get => _reportFile;
            set
            {
                if (Equals(value, _reportFile)) return;
                _reportFile = value;
                OnPropertyChanged(nameof(ReportFile));
                // Persists the chosen file on the report, including the initial selection made by
                // FillReportFiles.
                ReportFileChanged();
            }
        }

        public string WohnungBezeichnung { get; }

        public string GebäudeBezeichnung { get; }

        public string EigentümerBezeichnung { get; }

        public bool EigentümerErlaubt { get; }

        public double MieteEuro
        {
            get => _mieteEuro;
            set
            {
                if (value.Equals(_mieteEuro))
                    return;
                _mieteEuro = value;
                OnPropertyChanged(nameof(MieteEuro));
            }
        }

        public double MieteProzent
        {
            get => _mieteProzent;
            set
            {
                if (value.Equals(_mieteProzent))
                    return;
                _mieteProzent = value;
                OnPropertyChanged(nameof(MieteProzent));
            }
        }

        public double MeterUm
        {
            get => _meterUm;
            set
            {
                if (value.Equals(_meterUm))
                    return;
                _meterUm = value;
                OnPropertyChanged(nameof(MeterUm));
            }
        }

        public double MeterAuf
        {
            get => _meterAuf;
            set
            {
                if (value.Equals(_meterAuf))
                    return;
                _meterAuf = value;
                OnPropertyChanged(nameof(MeterAuf));
            }
        }

        public DateTime Datum
        {
            get => _datum;
            set
            {
                if (value.Equals(_datum))
                    return;
                _datum = value;
                OnPropertyChanged(nameof(Datum));
            }
        }

        public DateTime Zustimmungsdatum
        {
            get => _zustimmungsdatum;
            set
            {
                if (value.Equals(_zustimmungsdatum))
                    return;
                _zustimmungsdatum = value;
                OnPropertyChanged(nameof(Zustimmungsdatum));
            }
        }

        public MieterhöhungsassistentPages SelectedTab
        {
            get => _selectedTab;
            set
            {
                if (value == _selectedTab)
                    return;
                _selectedTab = value;
                OnPropertyChanged(nameof(SelectedTab));
                SelectedTabChanged();
            }
        }

        public string ButtonNextText
        {
            get => _buttonNextText;
            set
            {
                if (value == _buttonNextText)
                    return;
                _buttonNextText = value;
                OnPropertyChanged(nameof(ButtonNextText));
            }
        }

        public bool ButtonPreviousEnabled
        {
            get => _buttonPreviousEnabled;
            set
            {
                if (value == _buttonPreviousEnabled)
                    return;
                _buttonPreviousEnabled = value;
                OnPropertyChanged(nameof(ButtonPreviousEnabled));
            }
        }

        public string SchrittBezeichnung
        {
            get => _schrittBezeichnung;
            set
            {
                if (value == _schrittBezeichnung)
                    return;
                _schrittBezeichnung = value;
                OnPropertyChanged(nameof(SchrittBezeichnung));
            }
        }

        public MieterhöhungsassistentMode Mode
        {
            get => _mode;
            set
            {
                if (value == _mode)
                    return;
                _mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }

        public Mieterhöhungstyp Art
        {
            get => _art;
            set
            {
                if (value == _art)
                    return;
                _art = value;
                OnPropertyChanged(nameof(Art));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<MieterhöhungViewModel> Mieterhöhungen
        {
            get => _mieterhöhungen;
            set
            {
                if (Equals(value, _mieterhöhungen))
                    return;
                _mieterhöhungen = value;
                OnPropertyChanged(nameof(Mieterhöhungen));
            }
        }

        public bool Mieterhöhungsschreiben
        {
            get => _mieterhöhungsschreiben;
            set
            {
                if (value == _mieterhöhungsschreiben)
                    return;
                _mieterhöhungsschreiben = value;
                OnPropertyChanged(nameof(Mieterhöhungsschreiben));
            }
        }

        #endregion

        /// <summary>
        /// The owner label combines the building name with the owner name in parentheses.
        /// EigentümerErlaubt is true only when an owner id was passed in.
        /// </summary>
        public MieterhöhungAssistentViewModel([NotNull] Mieterhöhungsparameter mieterhöhungsparameter)
        {
            _database = Global.Database;
            // FillReportFiles and ReportFileChanged read the Id of this report without a null
            // check, so the lookup must find it.
            _report = new ReportManager(_database).SelectByName("Mieterhöhung", true);

            WohnungBezeichnung = mieterhöhungsparameter.WohnungBezeichnung;
            GebäudeBezeichnung = mieterhöhungsparameter.GebäudeBezeichnung;
            EigentümerBezeichnung = GebäudeBezeichnung + " (" + mieterhöhungsparameter.EigentümerBezeichnung + ")";
            _gebäudeId = mieterhöhungsparameter.GebäudeId;
            _wohnungId = mieterhöhungsparameter.WohnungId;
            _eigentümerId = mieterhöhungsparameter.EigentümerId;
            EigentümerErlaubt = _eigentümerId != null;

            // Defaults are set before the report files are loaded.
            Init();
        }

        private void Init()
        {
            IniDefaultEinstellungen();
            FillReportFiles();
        }

        private void FillReportFiles()
        {
            var manager = new ReportfileManager(_database);
            var files = manager.SelectByReport(_report.Id);

            ReportFiles = new System.Collections.ObjectModel.ObservableCollection<ReportFile>(files);
            // FirstOrDefault yields null when no file matches the report's ReportfileId;
            // ReportFileChanged then changes nothing.
            ReportFile = ReportFiles.FirstOrDefault(x => x?.Id == _report.ReportfileId);
        }

        private void ReportFileChanged()
        {
            try
            {
                if (ReportFile != null)
                {
                    _report.ReportfileId = ReportFile.Id;

                    // The report is saved only when its EditState is no longer Unchanged after the
                    // id has been assigned. A row that cannot be reloaded after the save becomes
                    // an exception, which OnException reports.
                    if (_report.EditState != EditState.Unchanged)
                    {
                        var manager = new ReportManager(_database);
                        manager.Update(_report);
                        _report = manager.SelectById(_report.Id, true) ?? throw new NullReferenceException($"Report mit Id={_report.Id} wurde nicht gefunden!");
                    }
                }
            }
            catch (Exception e)
            {
                OnException(e);
            }
        }

        private void IniDefaultEinstellungen()
        {
            Mode = MieterhöhungsassistentMode.AktuelleWohnung;
            Art = Mieterhöhungstyp.Maximal;
            // Example: if today is the 17th, AddDays(-16) gives the first of this month, and
            // AddMonths(2) then gives the first of the month after next.
            Datum = DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(2);
            // Example: if today is the 17th, adding 2 days and 3 months gives the 19th three
            // months ahead. Subtracting its day number then lands on the last day of the month
            // before, two months ahead. Near a month's end, the two extra days can push the result
            // one month further.
            var zustimmung = DateTime.Now.Date.AddDays(2).AddMonths(3);
            Zustimmungsdatum = zustimmung.AddDays(-zustimmung.Day);
            Mieterhöhungsschreiben = true;

            // SelectedTab starts at its default value and its setter skips unchanged values, so
            // the button state and step label must be set here explicitly.
            SelectedTabChanged();
        }

        public void NextPage()
        {
            // On the last page the button reads "Fertig!". Fertig is raised only when both the
            // letter step and the increase succeeded.
            if (SelectedTab == MieterhöhungsassistentPages.Fertig)
            {
                if (MieterhöhungDurchführen())
                    Fertig?.Invoke(this, EventArgs.Empty);
            }
            else
                SelectedTab = GetNextPage();
        }

        public void PreviousPage()
        {
            // Start has no case, so going back from it leaves the tab unchanged. Going back does
            // not reset _helper.
            switch (SelectedTab)
            {
                case MieterhöhungsassistentPages.Fertig:
                    SelectedTab = MieterhöhungsassistentPages.Datum;
                    break;
                case MieterhöhungsassistentPages.Datum:
                    SelectedTab = MieterhöhungsassistentPages.Art;
                    break;
                case MieterhöhungsassistentPages.Art:
                    SelectedTab = MieterhöhungsassistentPages.Start;
                    break;
            }
        }

        public Report Report => _report;

        private bool MieterhöhungDurchführen()
        {
            // Without the letter option, the increase is applied directly. If the letter step
            // returns false, nothing is changed and the wizard stays open.
            bool ergebnis = true;
            if (Mieterhöhungsschreiben)
                ergebnis = DoMieterhöhungsschreiben();

            if (ergebnis)
            {
                if (_helper == null)
                    throw new NullReferenceException(nameof(_helper));
                _helper.DoMieterhöhung();
            }

            return ergebnis;
        }

        private bool DoMieterhöhungsschreiben()
        {
            // Starts as false, so a missing handler, or one that never sets the value, cancels the
            // increase.
            var e = new BoolEventArgs(false);
            DoReport?.Invoke(this, e);

            return e.Value;
        }

        public List<Mieterhöhung> GetMieterhöhungen(string text)
        {
            // Works only after the Datum page has been passed. It hands the consent date and the
            // caller's text to the helper.
            if (_helper == null)
                throw new NullReferenceException(nameof(_helper));
            return _helper.GetErhöhungen(Zustimmungsdatum, text);
        }

        private void SelectedTabChanged()
        {
            ButtonPreviousEnabled = SelectedTab != MieterhöhungsassistentPages.Start;
            SetButtonNextText();

            // The step number is the enum's integer value plus one, so a value of 0 shows "Schritt
            // 1 von 4".
            var seite = (int)SelectedTab + 1;
            SchrittBezeichnung = $"Schritt {seite} von 4";
        }

        private void SetButtonNextText()
        {
            ButtonNextText = SelectedTab == MieterhöhungsassistentPages.Fertig
                                 ? "Fertig!"
                                 : "Weiter >";
        }

        [NotNull]
        private MieterhöhungHelper GetHelper()
        {
            // The building id is dropped only when Mode has the enum's default value. The flat id
            // is kept only in AktuelleWohnung mode and the owner id only in AktuelleEigentümer
            // mode. For example, AktuelleEigentümer passes the owner id but never the flat id.
            int? gebäudeId = Mode != default(MieterhöhungsassistentMode) ? _gebäudeId : (int?)null;
            int? wohnungId = Mode == MieterhöhungsassistentMode.AktuelleWohnung ? _wohnungId : (int?)null;
            int? eigentümerId = Mode == MieterhöhungsassistentMode.AktuelleEigentümer ? _eigentümerId : null;

            // Datum is captured at this moment and goes into the helper.
            return new MieterhöhungHelper(gebäudeId, wohnungId, eigentümerId, Datum);
        }

        private MieterhöhungsassistentPages GetNextPage()
        {
            // Starting from the current page means a false NextErlaubt keeps the wizard where it
            // is. Fertig has no case and also stays put.
            var nextPage = SelectedTab;

            if (NextErlaubt())
            {
                switch (SelectedTab)
                {
                    case MieterhöhungsassistentPages.Start:
                        nextPage = MieterhöhungsassistentPages.Art;
                        break;
                    case MieterhöhungsassistentPages.Art:
                        nextPage = MieterhöhungsassistentPages.Datum;
                        break;
                    case MieterhöhungsassistentPages.Datum:
                        nextPage = MieterhöhungsassistentPages.Fertig;
                        break;
                }
            }
            return nextPage;
        }

        private void FertigVorbereiten()
        {
            if (_helper == null)
                throw new NullReferenceException(nameof(_helper));

            // GetWert supplies the value field that matches Art.
            _helper.Calculate(Art, GetWert());

            // A MieteNeu of exactly 0 marks a flat for which no new rent could be computed. The
            // user is only warned; they can still continue and edit the values in the list.
            var liste = _helper.Data.FindAll(x => x != null && x.MieteNeu.Equals(0));
            if (liste.Count > 0)
            {
                var e = new StringEventArgs("Achtung: Für mindestens eine Wohnung konnte keine neue Miete berechnet werden. Bitte überprüfen Sie die angezeigten neuen Mietwerte und nehmen Sie ggf. Korrekturen vor. Sie können die angezeigten Werte direkt in der Liste ändern!");
                InfoMessage?.Invoke(this, e);
            }

            // A new collection replaces the old one on every pass, so the view rebinds to the
            // latest calculation.
            Mieterhöhungen = new System.Collections.ObjectModel.ObservableCollection<MieterhöhungViewModel>(_helper.Data);
        }

        /// <summary>
        /// Types without a case, such as Maximal, pass 0.
        /// </summary>
        private double GetWert()
        {
            switch (Art)
            {
                case Mieterhöhungstyp.AufGesamtPreis:
                    return MieteEuro;
                case Mieterhöhungstyp.UmProzent:
                    return MieteProzent;
                case Mieterhöhungstyp.AufQmPreis:
                    return MeterAuf;
                case Mieterhöhungstyp.UmQmPreis:
                    return MeterUm;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Only Art and Datum have checks. Passing the Datum check also runs the calculation, so
        /// the Fertig page shows numbers based on the current inputs. Failed checks arrive as
        /// exceptions from ArtOk or DatumOk, not as false.
        /// </summary>
        private bool NextErlaubt()
        {
            switch (SelectedTab)
            {
                case MieterhöhungsassistentPages.Art:
                    return ArtOk();
                case MieterhöhungsassistentPages.Datum:
                    // The helper must exist before DatumOk runs, because DatumOk queries it.
                    _helper = GetHelper();
                    bool ergebnis = DatumOk();
                    if (ergebnis)
                        FertigVorbereiten();
                    return ergebnis;
            }

            return true;
        }

        private bool ArtOk()
        {
            // Only the field that belongs to the chosen type must be positive; Maximal needs no
            // value.
            if (Art == Mieterhöhungstyp.AufGesamtPreis && MieteEuro <= 0)
                throw new ApplicationException("Bitte tragen Sie einen gültigen Wert für die neue Miete ein!");

            if (Art == Mieterhöhungstyp.UmProzent && MieteProzent <= 0)
                throw new ApplicationException("Bitte tragen Sie einen gültigen Prozentwert für die Mieterhöhung ein!");

            if (Art == Mieterhöhungstyp.UmQmPreis && MeterUm <= 0)
                throw new ApplicationException("Bitte tragen Sie einen gültigen Wert für die Mieterhöhung ein!");

            if (Art == Mieterhöhungstyp.AufQmPreis && MeterAuf <= 0)
                throw new ApplicationException("Bitte tragen Sie einen gültigen Wert für die Mieterhöhung ein!");

            return true;
        }

        private bool DatumOk()
        {
            if (_helper == null)
                throw new NullReferenceException(nameof(_helper));

            // An entry that already exists for Datum blocks the step, because only one entry per
            // date is allowed.
            if(_helper.KostenExistieren())
                throw new ApplicationException($"Ein Eintrag mit diesem Gültigkeitsdatum '{Datum:d}' ist bereits vorhanden. Es darf immer nur einen Eintrag mit diesem Datum geben!");

            return true;
        }
    }
}
