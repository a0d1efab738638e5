/*
 * Exports a XamDataGrid to a new .xlsx file in the temp folder and opens that file. Before each
 * export, it deletes files left over from earlier exports. A wait cursor is shown for the whole
 * run. Errors are shown to the user in a message box and are not passed on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.ExcelExporter;

namespace WpfControls.Helpers
{
    internal static class ExcelExportHelper
    {
        public static void ExportGrid(XamDataGrid datagrid)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Earlier exports are removed first, because each export creates a new file.
                DeleteOldFiles();

                var exporter = new DataPresenterExcelExporter();

                // The GUID keeps each name unique, and the fixed prefix lets DeleteOldFiles find
                // these files later.
                string fileName = Path.GetTempPath() + "lxhv_tmp_xls_" + Guid.NewGuid().ToString() + ".xlsx";
                exporter.Export(datagrid, fileName, Infragistics.Documents.Excel.WorkbookFormat.Excel2007);

                Process process = new Process();
                process.StartInfo.FileName = fileName;
                // Disposing releases only the Process object, not the program that opened the
                // file.
                using (process)
                {
                    process.Start();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.ToString(), "Excel-Export", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // The cursor is reset on success and on failure.
                Mouse.OverrideCursor = null;
            }
        }

        static void DeleteOldFiles()
        {
            // Matches any path in the temp folder that contains the prefix.
            string[] oldFileNames = System.Array.FindAll(Directory.GetFiles(Path.GetTempPath()), s => s.Contains("lxhv_tmp_xls_"));
            foreach (string fileName in oldFileNames)
            {
                try
                {
                    // Files that cannot be deleted, for example one that is still open, are
                    // skipped silently and retried on the next export.
                    File.Delete(fileName);
                }
                catch (Exception)
                {
                    // do nothing
                }
            }
        }
    }
}
