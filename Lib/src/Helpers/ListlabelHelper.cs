/*
 * Prints a report file from the Reporting folder under Global.ApplicationPath, or opens it in the
 * designer. All callers share one ListLabel instance, created lazily with German as its language.
 * ProcessReport checks the file and the data and sets the data source and project on that
 * instance. It then either calls Design with project loading blocked, or calls Print and, on
 * request, exports a PDF to a file picked in a save dialog under the Archiv folder. Both catch
 * blocks dispose the shared instance, so the next call builds a fresh one.
 */
using System;
using System.IO;
using System.Windows.Forms;
using combit.Reporting;

namespace Lib.Helpers
{
    public class ListLabelHelper
    {
        /// <summary>
        /// Static, so one instance serves every ListLabelHelper object; it is null until first use
        /// and again after DisposeListLabel succeeds.
        /// </summary>
        private static ListLabel _listLabel;

        private static ListLabel GetListLabel()
        {
            // The instance is rebuilt only when null, so settings left by an earlier report, such
            // as the designer's prohibited actions, stay on it until it is disposed.
            if (_listLabel == null)
            {
                _listLabel = new ListLabel
                {
                    LicensingInfo = "<LISTLABEL_LICENSING_INFO>",
                    Language = LlLanguage.German
                };
                // The null-conditional call skips the author option when ExportOptions is null.
                _listLabel.ExportOptions?.Add(LlExportOption.ReportAuthor, "BELRILIX");
            }

            return _listLabel;
        }

        public static void DisposeListLabel()
        {
            try
            {
                // If Dispose throws, the exception is only logged and the field is not reset, so
                // GetListLabel hands out the same instance again.
                _listLabel?.Dispose();
                _listLabel = null;
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
            }
        }

        /// <summary>
        /// Set only by a successful archive; a later run that does not archive leaves the previous
        /// path in place.
        /// </summary>
        public string ArchiveFilePath { get; private set; }

        /// <summary>
        /// Returns true only when Print ran, archiving was requested and the PDF exists afterwards.
        /// Design runs, plain prints, a cancelled save dialog and a user abort all return false.
        /// </summary>
        public bool ProcessReport(IntPtr handle, string reportName, bool designMode, System.Collections.IList data, bool archiviereReport,
            string dataMember)
        {
            Logger.Log("ListLabelHelper.ProzessReport(" + reportName + ")");
            try
            {
                var fullPathReport = GetFullPathReport(reportName);
                if (!File.Exists(fullPathReport))
                {
                    throw new ApplicationException($"Unbekannte Reportdatei. Die gewünschte Reportdatei '{fullPathReport}' existiert nicht!");
                }

                // Design mode may run with an empty list, so a layout can still be edited when
                // there are no records.
                if(data.Count == 0 && !designMode)
                {
                    throw new ApplicationException("Für den angeforderten Report gibt es keine Datensätze");
                }

                var ll = GetListLabel();

                ll.Core.ParentHandle = handle;

                // EndsWith here is case-sensitive: 'x.crd' gives a card project, while 'x.CRD' or
                // any other ending gives a list project.
                ll.AutoProjectType = reportName.EndsWith(".crd") ? LlProject.Card : LlProject.List;
                ll.DataSource = data;
                ll.DataMember = dataMember;

                ll.AutoMasterMode = LlAutoMasterMode.AsFields;

                ll.AutoProjectFile = fullPathReport;
                ll.AutoShowSelectFile = false;
                // For example, 'Report.lst' gives the dialog title 'Report'.
                ll.AutoDialogTitle = System.IO.Path.GetFileNameWithoutExtension(fullPathReport);

                if (designMode)
                {
                    // These three entries are added on every design call to the shared instance,
                    // so the list grows until the instance is disposed. They block loading or
                    // creating another project in the designer.
                    ll.DesignerWorkspace.ProhibitedActions.Add(LlDesignerAction.LoadProjectDefault);
                    ll.DesignerWorkspace.ProhibitedActions.Add(LlDesignerAction.LoadProject);
                    ll.DesignerWorkspace.ProhibitedActions.Add(LlDesignerAction.NewProject);
                    ll.Design();
                }
                else
                {
                    ll.Print();
                    // The PDF export runs after printing, on the same configured instance.
                    if(archiviereReport)
                        return ArchiviereReport(ll, reportName);
                }
            }
            catch (LL_User_Aborted_Exception)
            {
                // A user abort is not reported: the instance is disposed and the method falls
                // through to return false.
                DisposeListLabel();
            }
            catch (Exception e)
            {
                DisposeListLabel();
                // Matching on the text of e.ToString() also catches that exception type when it is
                // nested as an inner exception.
                if (e.ToString().Contains("LL_Already_Printing_Exception"))
                {
                    throw new ApplicationException("Es ist bereits ein Druckjob aktiv. Bitte warten Sie, bis dieser beendet wurde und führen Sie diese Funktion dann erneut aus.");
                }
                // This HResult is turned into a message about a faulty expression in the report.
                if (e.HResult == -2146233088)
                {
                    throw new ApplicationException("Einer der verwendeten Ausdrücke hat einen Fehler. Bearbeiten sie den Bericht um den Fehler zu beheben.");
                }

                // Any other error is rethrown with its stack trace intact.
                throw;
            }

            return false;
        }

        private bool ArchiviereReport(ListLabel ll, string reportName)
        {
            var fullPathReport = GetFullPathReport(reportName);
            var fullArchivePath = GetFullArchivePath();
            // A null path means the save dialog was cancelled, so nothing is exported.
            if (fullArchivePath != null)
            {
                var configuration = new ExportConfiguration(LlExportTarget.Pdf, fullArchivePath, fullPathReport);
                ll.Export(configuration);
                // Clear empties all export options of the shared instance, including the report
                // author set when it was created.
                ll.ExportOptions.Clear();
                if (File.Exists(fullArchivePath))
                {
                    ArchiveFilePath = fullArchivePath;
                    return true;
                }
            }
            return false;
        }

        private static string GetFullArchivePath()
        {
            // The Archiv folder is created if missing, so the dialog can open in it.
            var archiveFolder = Path.Combine(Global.ApplicationPath, "Archiv");
            if (!Directory.Exists(archiveFolder))
            {
                Directory.CreateDirectory(archiveFolder);
            }

            var saveFileDialog = new SaveFileDialog
            {
                Filter = @"pdf files (*.pdf)|*.pdf",
                AddExtension = true,
                InitialDirectory = archiveFolder,
                Title = @"Archiviere..."
            };
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                return saveFileDialog.FileName;
            }

            return null;
        }

        private static string GetFullPathReport(string reportName)
        {
            // reportName is not checked: if it is a rooted path, Path.Combine returns it unchanged
            // and the Reporting folder is ignored.
            var path = Path.Combine(Global.ApplicationPath, "Reporting");
            var fullPathVorschreibung = Path.Combine(path, reportName);
            return fullPathVorschreibung;
        }
    }
}
