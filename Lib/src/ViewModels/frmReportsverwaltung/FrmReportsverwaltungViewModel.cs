/*
 * Backs a report management form. Reports from the shared global database are grouped into a tree
 * by Reportgruppe, and the selected tree node drives the detail fields, the list of report files
 * and the button states. Setting Item runs ItemChanged, which fills Titel, Beschreibung and
 * IstReport, reloads ReportFiles and then sets SelectedFile. Setting SelectedFile in turn
 * recomputes the enable flags and writes the chosen file id back to the report, and editing
 * Beschreibung is saved the same way through ItemSave. DeleteSelectedFile and CreateNewReportFile
 * change files on disk and rows in the database, then rebuild the file list.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.ctrlExplorer;

#endregion

namespace Lib.ViewModels.frmReportsverwaltung
{
    public class FrmReportsverwaltungViewModel : BaseViewModel
    {
        [NotNull] private readonly Database _database;
        [NotNull]
        private ObservableCollection<ItemViewModel> _items;
        private string _titel;
        private bool _istReport;
        private ItemViewModel _item;
        private ObservableCollection<ReportFile> _reportFiles;
        private ReportFile _selectedFile;
        private string _beschreibung;
        private bool _designerEnabled;
        private bool _neuEnabled;
        private bool _deleteEnabled;
        private bool _druckEnabled;

        public FrmReportsverwaltungViewModel()
        {
            // Construction throws at once when no global database exists. Every manager created in
            // this class works on this one instance, which the CreateNewReportFile transaction
            // depends on.
            _database = Global.Database ?? throw new NullReferenceException(nameof(Global.Database));

            var reportManager = new ReportManager(_database);
            var reports = reportManager.Select();
            var list = reports.ToList();
            var kategories = GetList(list);
            _items = new ObservableCollection<ItemViewModel>(kategories);
        }

        public void SetSelected([NotNull] Report report)
        {
            // Group nodes are matched by name, because GetList stores the group name as
            // Bezeichnung. Report nodes are matched only by their Bezeichnung, so two reports with
            // the same name in one group resolve to the first.
            var grp = Items.FirstOrDefault(x => x != null && x.Bezeichnung == report.Reportgruppe);
            if (grp != null)
            {
                grp.IsExpanded = true;
                var r = grp.Objekte?.FirstOrDefault(x => x?.Bezeichnung == report.Bezeichnung);
                if (r != null)
                {
                    r.IsSelected = true;
                }
            }
        }

        [NotNull]
        public ObservableCollection<ItemViewModel> Items
        {
            get => _items;
            set
            {
                // Equals on these collections compares references, so assigning a new collection
                // with identical content still raises the change notification.
                if (Equals(value, _items))
                {
                    return;
                }
                _items = value;
                OnPropertyChanged();
            }
        }

        public string Titel
        {
            get => _titel;
            set
            {
                if (value == _titel)
                {
                    return;
                }
                _titel = value;
                OnPropertyChanged();
            }
        }

        public string Beschreibung
        {
            get => _beschreibung;
            set
            {
                if (value == _beschreibung)
                {
                    return;
                }
                _beschreibung = value;
                OnPropertyChanged();
                // Each accepted change goes straight to ItemSave. ItemChanged also passes through
                // here when it loads a report's description, and ItemSave then only writes when
                // the report's EditState is no longer Unchanged.
                ItemSave(true);
            }
        }

        public bool IstReport
        {
            get => _istReport;
            set
            {
                if (value == _istReport)
                {
                    return;
                }
                _istReport = value;
                OnPropertyChanged();
            }
        }

        public ItemViewModel Item
        {
            get => _item;
            set
            {
                if (Equals(value, _item))
                {
                    return;
                }
                _item = value;
                OnPropertyChanged();
                ItemChanged();
            }
        }

        /// <summary>
        /// istBeschreibung selects the single field copied back: true copies the description, false
        /// copies the selected file id. Group nodes, whose Original is a string rather than a
        /// Report, are left untouched.
        /// </summary>
        private void ItemSave(bool istBeschreibung)
        {
            if (Item != null)
            {
                if (Item.Original is Report report)
                {
                    if (istBeschreibung)
                    {
                        report.Beschreibung = Beschreibung;
                    }
                    else
                    {
                        report.ReportfileId = SelectedFile?.Id;
                    }
                    // EditState is reset after the update so the same change is not written again
                    // by a later call.
                    if (report.EditState != EditState.Unchanged)
                    {
                        var reportManager = new ReportManager(_database);
                        _ = reportManager.Update(report);
                        report.EditState = EditState.Unchanged;
                    }
                }
            }
        }

        public bool DesignerEnabled
        {
            get => _designerEnabled;
            set
            {
                if (value == _designerEnabled)
                {
                    return;
                }
                _designerEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool DeleteEnabled
        {
            get => _deleteEnabled;
            set
            {
                if (value == _deleteEnabled)
                {
                    return;
                }
                _deleteEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool NeuEnabled
        {
            get => _neuEnabled;
            set
            {
                if (value == _neuEnabled)
                {
                    return;
                }
                _neuEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool DruckEnabled
        {
            get => _druckEnabled;
            set
            {
                if (value == _druckEnabled)
                {
                    return;
                }
                _druckEnabled = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<ReportFile> ReportFiles
        {
            get => _reportFiles;
            set
            {
                if (Equals(value, _reportFiles))
                {
                    return;
                }
                _reportFiles = value;
                OnPropertyChanged();
            }
        }

        public ReportFile SelectedFile
        {
            get => _selectedFile;
            set
            {
                if (Equals(value, _selectedFile))
                {
                    return;
                }
                _selectedFile = value;
                OnPropertyChanged();
                SelectedFileChanged();
            }
        }

        private void SelectedFileChanged()
        {
            // Designer and print only need some file to be selected. Deleting additionally needs
            // the checks in GetDeleteEnabled.
            DesignerEnabled = SelectedFile != null;
            DruckEnabled = SelectedFile != null;
            DeleteEnabled = GetDeleteEnabled();
            // This writes the selected file's id onto the report, or null when no file is
            // selected, and saves it if the report changed.
            ItemSave(false);
        }

        private bool GetDeleteEnabled()
        {
            var deleteEnabled = false;
            if (SelectedFile != null)
            {
                if (!SelectedFile.IstSystemReport)
                {
                    // At least one file must remain after a delete. A report with two non-system
                    // files allows deleting one, but with a single file it does not.
                    // DeleteSelectedFile relies on this when it reads ReportFiles[0] after
                    // removal.
                    if (ReportFiles?.Count > 1)
                    {
                        deleteEnabled = true;
                    }
                }
            }

            return deleteEnabled;
        }

        private bool GetNeuEnabled()
        {
            var neuEnabled = false;
            if (Item != null)
            {
                if (Item.Original is Report report)
                {
                    // Reports in the Textvorlagen group never get new files. For any other report,
                    // a selected file is required because CreateNewReportFile copies it as the
                    // template.
                    neuEnabled = !string.Equals(report.Reportgruppe, "Textvorlagen")
                              && SelectedFile != null;
                }
            }

            return neuEnabled;
        }

        [CanBeNull]
        public Report GetSelectedReport()
        {
            if (Item != null)
            {
                if (Item.Original is Report report)
                {
                    return report;
                }
            }

            return null;
        }

        private void ItemChanged()
        {
            var titel = "";
            var beschreibung = "";
            var istReport = false;
            if (Item != null)
            {
                if (Item.Original is Report report)
                {
                    titel = report.Bezeichnung;
                    beschreibung = report.Beschreibung;
                    istReport = true;
                }
            }

            // The order matters. The detail fields are set before the file list, and NeuEnabled
            // comes last because GetNeuEnabled reads the SelectedFile chosen by
            // SetReportfilesSource.
            Titel = titel;
            Beschreibung = beschreibung;
            IstReport = istReport;
            SetReportfilesSource();
            NeuEnabled = GetNeuEnabled();
        }

        private void SetReportfilesSource()
        {
            ReportFile selectedFile = null;
            var reportFiles = new List<ReportFile>();
            if (Item != null)
            {
                var report = Item.Original as Report;
                if (report != null)
                {
                    reportFiles = GetReportFiles(report);
                    // A stored ReportfileId that matches none of the loaded files leaves the
                    // selection null. Without a stored id, the first file after sorting is taken,
                    // or null if the list is empty.
                    if (report.ReportfileId.HasValue )
                    {
                        selectedFile = reportFiles.FirstOrDefault(x => x?.Id == report.ReportfileId);
                    }
                    else
                    {
                        if(reportFiles.Count > 0)
                        {
                            selectedFile = reportFiles[0];
                        }
                    }
                }
            }

            // A fresh collection is assigned before SelectedFile, so GetDeleteEnabled counts the
            // files of the newly selected report.
            ReportFiles = new ObservableCollection<ReportFile>(reportFiles);
            SelectedFile = selectedFile;
        }

        [NotNull]
        private  List<ReportFile> GetReportFiles([NotNull] Report report)
        {
            List<ReportFile> reportFiles;
            var reportfileManager = new ReportfileManager(_database);
            reportFiles = reportfileManager.SelectByReport(report.Id);
            // The sort uses ReportFile's own comparison, which decides which file becomes the
            // default when the report stores no file id.
            reportFiles.Sort();
            return reportFiles;
        }

        [NotNull]
        public static List<ItemViewModel> GetList([NotNull] List<Report> reports)
        {
            var items = new List<ItemViewModel>();
            // Null reports are skipped, and each group name appears once, in sorted order. A group
            // node's Original is its name string, which is how the rest of the class tells groups
            // apart from reports.
            var grpManes = reports
                          .Where(x => x is not null)
                          .Select(x => x.Reportgruppe)
                          .Distinct()
                          .ToList();
            grpManes.Sort();

            foreach (var grpName in grpManes)
            {
                var grp = new ItemViewModel
                {
                    Bezeichnung = grpName,
                    Original = grpName,
                    Objekte = new ObservableCollection<ItemViewModel>(),
                };
                var reportsIngrp = reports.FindAll(x => x != null && x.Reportgruppe == grp.Bezeichnung);
                // Reports inside a group are listed by name in ascending order.
                reportsIngrp = reportsIngrp.OrderBy(x => x.Bezeichnung).ToList();
                foreach (var report in reportsIngrp)
                {
                    var obj = new ItemViewModel
                    {
                        Bezeichnung = report.Bezeichnung,
                        Original = report
                    };

                    grp.Objekte.Add(obj);
                }

                items.Add(grp);
            }

            return items;
        }

        public bool DeleteSelectedFile()
        {
            if (SelectedFile == null)
            {
                throw new ApplicationException("Es ist keine Reportdatei ausgewählt!");
            }

            // Nothing is changed until the user confirms. If the user declines, the method still
            // returns true.
            var frage = "Sind Sie sicher, dass die gewählte Berichtsdatei '" + SelectedFile.Bezeichnung +
                        "' unwiderruflich gelöscht werden soll?";
            var istPositiv = AntwortIstPositiv(frage, "Berichtsdatei löschen");
            if (istPositiv)
            {
                var report = GetSelectedReport();
                if (report == null)
                {
                    throw new NullReferenceException(nameof(report));
                }
                report.OptionWinword = Global.Konfig.UseWord;
                var filepath = report.GetCompleteFilename(Global.ApplicationPath, SelectedFile.Bezeichnung ?? "");
                // The file on disk is deleted before the database row is touched. If the disk
                // delete fails, the row and the list stay as they were and the caller receives an
                // ApplicationException.
                try
                {
                    File.Delete(filepath);
                }
                catch
                {
                    throw new ApplicationException("Konnte die zugehörige Datei '" + SelectedFile.Bezeichnung +
                                                   "' nicht löschen!");
                }

                SelectedFile.EditState = EditState.Deleted;
                var reportfileManager = new ReportfileManager(_database);
                _ = reportfileManager.Update(SelectedFile);
                if (ReportFiles == null)
                {
                    throw new NullReferenceException(nameof(ReportFiles));
                }

                _ = ReportFiles.Remove(SelectedFile);
                if (ReportFiles[0] == null)
                {
                    throw new NullReferenceException(nameof(ReportFiles) + "[0]");
                }

                // The first remaining file becomes the report's file. SetReportfilesSource then
                // selects it, and the SelectedFile setter saves that id through ItemSave.
                report.ReportfileId = ReportFiles[0].Id;
                SetReportfilesSource();
            }
            return true;
        }

        public bool CreateNewReportFile([NotNull] string name)
        {
            if (SelectedFile == null)
            {
                throw new ApplicationException("Es ist keine Reportdatei ausgewählt!");
            }

            var report = GetSelectedReport();
            if (report == null)
            {
                throw new ApplicationException("Es ist kein Report ausgewählt");
            }

            report.OptionWinword = Global.Konfig.UseWord;
            var applicationPath = Global.ApplicationPath;
            // The currently selected file serves as the template that is copied under the new
            // name.
            var sourceFilepath = report.GetCompleteFilename(applicationPath, SelectedFile.Bezeichnung ?? "");
            if (!File.Exists(sourceFilepath))
            {
                throw new ApplicationException("Die zuletzt ausgewählte Berichtsdatei '" + sourceFilepath +
                                               "' kann nicht gefunden werden!");
            }

            var destFilepath = report.GetCompleteFilename(applicationPath, name);
            // If the target file already exists, the user can adopt it without copying. Declining
            // returns false and changes nothing.
            var fileExists = File.Exists(destFilepath);
            var result = true;
            if (fileExists)
            {
                var frage = "Die Berichtsdatei '" + destFilepath +
                            "' existiert schon. Soll sie in die Auswahl aufgenommen werden?";

                result = AntwortIstPositiv(frage, "Neue Reportdatei");
            }
            if (result)
            {
                try
                {
                    // The new file row, the report update and the file copy run inside one
                    // transaction. An exception from any of them, including File.Copy, rolls back
                    // the database changes and is rethrown.
                    _database.BeginTransaction();
                    var newReportfileId = CreateReportFile(report.Id, name);
                    report.ReportfileId = newReportfileId;
                    if (report.EditState != EditState.Unchanged)
                    {
                        var reportManager = new ReportManager(_database);
                        _ = reportManager.Update(report);
                        report.EditState = EditState.Unchanged;
                    }

                    if (!fileExists )
                    {
                        File.Copy(sourceFilepath, destFilepath);
                    }

                    _database.Commit();
                    SetReportfilesSource();
                }
                catch
                {
                    _database.Rollback();
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a ReportFile row linked to the report. The caller uses the value returned by
        /// Update as the new file's id and stores it as the report's ReportfileId.
        /// </summary>
        private int CreateReportFile(int reportId, string filename)
        {
            var reportfile = new ReportFile
            {
                ReportId = reportId,
                Bezeichnung = filename

            };
            var reportfileManager = new ReportfileManager(_database);
            return reportfileManager.Update(reportfile);

        }

        public void Dispose()
        {
        }
    }
}
