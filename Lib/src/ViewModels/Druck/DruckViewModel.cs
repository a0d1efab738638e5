/*
 * Loads a report by name together with its report files from Global.Database, exposes them for
 * binding, and stores the user's file choice back on the report. Ini has to run first: it sets the
 * report, then the file list, then the preselected file. Every later change of SelectedFile is
 * written through SaveReportSettings straight away, so there is no separate save step.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lib.Annotations;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.Druck
{
    public class DruckViewModel : INotifyPropertyChanged
    {
        private List<ReportFile> _reportFiles;
        private ReportFile _selectedFile;
        private Report _report;

        public void Ini(string reportName, string abbrechenText)
        {
            var database = Global.Database;
            _report = new ReportManager(database).SelectByName(reportName, true);
            ReportFiles = new ReportfileManager(database).SelectByReport(_report.Id);
            // If no file matches ReportfileId, Find returns null, and the setter returns early
            // because the field is still null, so nothing is saved.
            SelectedFile = ReportFiles.Find(x => x != null && x.Id == _report.ReportfileId);
            AbbrechenText = abbrechenText;
        }

        public Report Report => _report;

        public string AbbrechenText { get; private set; }

        public List<ReportFile> ReportFiles
        {
            get => _reportFiles;
            set
            {
                if (Equals(value, _reportFiles)) return;
                _reportFiles = value;
                OnPropertyChanged();
            }
        }

        public ReportFile SelectedFile
        {
            get => _selectedFile;
            set
            {
                // Reference comparison, so selecting the same instance again neither notifies nor
                // saves.
                if (value == _selectedFile) return;
                _selectedFile = value;
                OnPropertyChanged();
                // Throws if Ini has not run or if the value is null, but only after the field is
                // set and the notification has been raised.
                SaveReportSettings();
            }
        }

        private void SaveReportSettings()
        {
            var database = Global.Database;
            if (SelectedFile == null) throw new System.NullReferenceException("SelectedFile");
            if (Report == null) throw new System.NullReferenceException("Report");
            Report.ReportfileId = SelectedFile.Id;
            // The database write is skipped while EditState is Unchanged, and it is reset after a
            // write so later saves only write once the report is marked changed again.
            if (Report.EditState != Enums.EditState.Unchanged)
            {
                new ReportManager(database).Update(Report);
                Report.EditState = Enums.EditState.Unchanged;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
