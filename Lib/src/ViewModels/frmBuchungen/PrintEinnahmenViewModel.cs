/*
 * Collects the options for the income journal of one building, optionally narrowed to one tenant
 * or owner, and lets the user choose the report file to print with. The constructor defaults the
 * period to the building's Nebenkosten settlement period and enables every income category. It
 * also puts an "all reserves" entry in front of the reserve accounts and loads the files of the
 * "Einnahmenjournal" report. IstEigentümer and the chosen file together decide RücklageVisible.
 * GetOptionen turns the state into EinnahmenjournalOptionen, and SetReportfile stores the chosen
 * file on the report.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Reports.Einnahmenjournal;

namespace Lib.ViewModels.frmBuchungen
{
    public class PrintEinnahmenViewModel : BaseViewModel
    {
        /// <summary>
        /// Fixed at construction; null means no tenant was given, and GetOptionen also passes null
        /// while AlleBuchungen is set.
        /// </summary>
        private readonly int? _mieterId;
        private readonly int? _eigentümerId;
        private bool _alleBuchungen;
        private System.DateTime _von;
        private System.DateTime _bis;
        private ObservableCollection<Gebäudekonto> _rücklagenList;
        private Gebäudekonto _selectedRücklage;
        private bool _miete;
        private bool _garagenmiete;
        private bool _sonderzahlungen;
        private bool _nebenkosten;
        private bool _heizkosten;
        private bool _hausgeld;
        private bool _rücklagen;
        private bool _sonderumlagen;
        private bool _rückzahlungen;
        private bool _mahngebühren;
        private bool _rücklageVisible;
        /// <summary>
        /// Never null after construction, because the constructor throws if the report's current
        /// file is not among its files.
        /// </summary>
        [NotNull]
        private ReportFile _reportFile;
        private bool _istEigentümer;
        private bool _istMieter;
        private bool _nachBuchungsdatum;

        public PrintEinnahmenViewModel(int gebäudeId, int? mieterId, int? eigentümerId)
        {
            GebäudeId = gebäudeId;
            _mieterId = mieterId;
            _eigentümerId = eigentümerId;
            Gebäude? gebäude = new GebäudenManager(Global.Database).Select(gebäudeId, false);
            if (gebäude == null)
            {
                throw new System.NullReferenceException($"Gebäude mit Id ={gebäudeId} wurde nicht gefunden!");
            }

            Von = gebäude.AbrechnungsperiodeNebenkosten.Von;
            Bis = gebäude.AbrechnungsperiodeNebenkosten.Bis;
            // Every income type starts enabled, so GetOptionen initially sets none of the No
            // flags.
            NachBuchungsdatum = true;
            Miete = true;
            Garagenmiete = true;
            Sonderzahlungen = true;
            Nebenkosten = true;
            Heizkosten = true;
            Hausgeld = true;
            Rücklagen = true;
            Sonderumlagen = true;
            Rückzahlungen = true;
            Mahngebühren = true;
            var list = new GebäudekontenManager(Global.Database).SelectByGebäude(GebäudeId,
                GebäudekontoTyp.Rücklage, false);
            // This placeholder with Id 0 is selected by default, so GetOptionen passes
            // GebäudekontoId 0 until the user picks a real reserve account.
            list.Insert(0, new Gebäudekonto(){Bezeichnung = "<Alle Rücklagen>", Id = 0});
            RücklagenList = new ObservableCollection<Gebäudekonto>(list);
            SelectedRücklage = RücklagenList[0];
            Report = new ReportManager(Global.Database).SelectByName("Einnahmenjournal", true);
            var files = new ReportfileManager(Global.Database).SelectByReport(Report.Id);
            ReportFiles = new ObservableCollection<ReportFile>(files);
            // Assigned to the field rather than the property, so ChangeVisibility is not run
            // before Report and the flags are ready; a missing match aborts construction with the
            // stored ReportfileId in the message.
            _reportFile = ReportFiles.FirstOrDefault(x => x?.Id == Report.ReportfileId) ??
                          throw new System.NullReferenceException($"Report.ReportfileId={Report.ReportfileId}");
            // Must run last: setting IstEigentümer calls ChangeVisibility, which reads both
            // ReportFile and Report, and both are assigned just above.
            SetMieterEigentümer();
        }

        public void SetReportfile()
        {
            // Writes the chosen file's Id into the report, and updates the database only if the
            // report's EditState is no longer Unchanged.
            Report.ReportfileId = ReportFile.Id;
            if (Report.EditState != EditState.Unchanged)
            {
                new ReportManager(Global.Database).Update(Report);
            }
        }

        [NotNull]
        public EinnahmenjournalOptionen GetOptionen()
        {
            // With AlleBuchungen set, both person filters are dropped; for example, a _mieterId of
            // 7 becomes null. Each No flag is the inverse of its checkbox, so unchecking Miete
            // sets NoMiete to true.
            var optionen = new EinnahmenjournalOptionen()
            {
                GebäudeId = GebäudeId,
                Von = Von,
                Bis = Bis,
                NachBuchungsdatum = NachBuchungsdatum,
                MieterId = AlleBuchungen ? null : _mieterId,
                EigentümerId = AlleBuchungen ? null : _eigentümerId,
                NoMiete = !Miete,
                NoGaragenmiete = !Garagenmiete,
                NoSonderzahlung = !Sonderzahlungen,
                NoNebenkonsten = !Nebenkosten,
                NoHeizkosten = !Heizkosten,
                NoHausgeld = !Hausgeld,
                NoRücklagen = !Rücklagen,
                NoSonderumlage = !Sonderumlagen,
                NoZahlung = !Rückzahlungen,
                NoMahnung = !Mahngebühren,
                GebäudekontoId = SelectedRücklage.Id
            };
            return optionen;
        }

        public int GebäudeId { get; }

        public bool IstMieter
        {
            get => _istMieter;
            set
            {
                if (value == _istMieter) return;
                _istMieter = value;
                OnPropertyChanged();
            }
        }

        public bool IstEigentümer
        {
            get => _istEigentümer;
            set
            {
                if (value == _istEigentümer) return;
                _istEigentümer = value;
                OnPropertyChanged();
                // Only the owner flag affects visibility; IstMieter does not call
                // ChangeVisibility.
                ChangeVisibility();
            }
        }

        private void SetMieterEigentümer()
        {
            // Both flags are true while AlleBuchungen is set. Otherwise each one shows whether the
            // matching Id was passed: mieterId 5 with eigentümerId null gives IstMieter true and
            // IstEigentümer false.
            IstMieter = _mieterId != null || AlleBuchungen;
            IstEigentümer = _eigentümerId != null || AlleBuchungen;
        }

        public ObservableCollection<ReportFile> ReportFiles { get; set; }

        [NotNull]
        public ReportFile ReportFile
        {
            get => _reportFile;
            set
            {
                if (Equals(value, _reportFile)) return;
                _reportFile = value;
                OnPropertyChanged();

                //Sichtbarkeit Rücklage ändern
                ChangeVisibility();
            }
        }

        private void ChangeVisibility()
        {
            // The reserve selector is shown only when IstEigentümer is set and the chosen file's
            // Bezeichnung equals the report's own Bezeichnung. Any other file, or a view without
            // owner, hides it.
            RücklageVisible = ReportFile.Bezeichnung == Report.Bezeichnung && IstEigentümer;
        }

        /// <summary>
        /// Loaded by name in the constructor; it supplies the list of files and receives the file
        /// Id stored by SetReportfile.
        /// </summary>
        [NotNull]
        private Report Report { get; }

        public bool AlleBuchungen
        {
            get => _alleBuchungen;
            set
            {
                if (value == _alleBuchungen) return;
                _alleBuchungen = value;
                OnPropertyChanged();
                // Toggling AlleBuchungen recomputes both person flags, which can in turn change
                // RücklageVisible.
                SetMieterEigentümer();
            }
        }

        public System.DateTime Von
        {
            get => _von;
            set
            {
                if (value.Equals(_von)) return;
                _von = value;
                OnPropertyChanged();
            }
        }

        public System.DateTime Bis
        {
            get => _bis;
            set
            {
                if (value.Equals(_bis)) return;
                _bis = value;
                OnPropertyChanged();
            }
        }

        public bool NachBuchungsdatum
        {
            get => _nachBuchungsdatum;
            set
            {
                if (value == _nachBuchungsdatum) return;
                _nachBuchungsdatum = value;
                OnPropertyChanged();
            }
        }

        public bool RücklageVisible
        {
            get => _rücklageVisible;
            // Private because the value is only derived in ChangeVisibility.
            private set
            {
                if (value == _rücklageVisible) return;
                _rücklageVisible = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<Gebäudekonto> RücklagenList
        {
            get => _rücklagenList;
            set
            {
                if (Equals(value, _rücklagenList)) return;
                _rücklagenList = value;
                OnPropertyChanged();
            }
        }

        public Gebäudekonto SelectedRücklage
        {
            get => _selectedRücklage;
            set
            {
                if (Equals(value, _selectedRücklage)) return;
                _selectedRücklage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each income-type flag from here on maps to one inverted No option in GetOptionen.
        /// </summary>
        public bool Miete
        {
            get => _miete;
            set
            {
                if (value == _miete) return;
                _miete = value;
                OnPropertyChanged();
            }
        }

        public bool Garagenmiete
        {
            get => _garagenmiete;
            set
            {
                if (value == _garagenmiete) return;
                _garagenmiete = value;
                OnPropertyChanged();
            }
        }

        public bool Sonderzahlungen
        {
            get => _sonderzahlungen;
            set
            {
                if (value == _sonderzahlungen) return;
                _sonderzahlungen = value;
                OnPropertyChanged();
            }
        }

        public bool Nebenkosten
        {
            get => _nebenkosten;
            set
            {
                if (value == _nebenkosten) return;
                _nebenkosten = value;
                OnPropertyChanged();
            }
        }

        public bool Heizkosten
        {
            get => _heizkosten;
            set
            {
                if (value == _heizkosten) return;
                _heizkosten = value;
                OnPropertyChanged();
            }
        }

        public bool Hausgeld
        {
            get => _hausgeld;
            set
            {
                if (value == _hausgeld) return;
                _hausgeld = value;
                OnPropertyChanged();
            }
        }

        public bool Rücklagen
        {
            get => _rücklagen;
            set
            {
                if (value == _rücklagen) return;
                _rücklagen = value;
                OnPropertyChanged();
            }
        }

        public bool Sonderumlagen
        {
            get => _sonderumlagen;
            set
            {
                if (value == _sonderumlagen) return;
                _sonderumlagen = value;
                OnPropertyChanged();
            }
        }

        public bool Rückzahlungen
        {
            get => _rückzahlungen;
            set
            {
                if (value == _rückzahlungen) return;
                _rückzahlungen = value;
                OnPropertyChanged();
            }
        }

        public bool Mahngebühren
        {
            get => _mahngebühren;
            set
            {
                if (value == _mahngebühren) return;
                _mahngebühren = value;
                OnPropertyChanged();
            }
        }
    }
}
