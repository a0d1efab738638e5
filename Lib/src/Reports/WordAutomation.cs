/*
 * Drives Word through COM interop for two jobs: copying a document's whole content into a new,
 * unsaved document, and running a mail merge from a text data source into a letter document. Both
 * start a visible Word instance and release the COM references they took in a finally block, but
 * never quit Word, so its window stays open. CreateSerienbrief turns any failure into an
 * ApplicationException with a German message.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;

namespace Lib.Reports
{
    public class WordAutomation
    {
        // ReSharper disable InconsistentNaming
        private static readonly int wdDefaultFirstRecord = 1;
        /// <summary>
        /// FirstRecord and LastRecord for the merge's record range, applied only when the merge is
        /// executed.
        /// </summary>
        private static readonly int wdDefaultLastRecord = -16;
        // ReSharper restore InconsistentNaming

        /// <summary>
        /// Öffnet die Datei 'path' in Word, kopiert alle Inhalte
        /// und öffnet ein neues Dokument, fügt die Inhalte dort ein.
        /// </summary>
        /// <param name="path">Pfad zu einer doc-Datei</param>
        public static void ÖffneKopie(string path)
        {
            Document docQuelle = null;
            Document docZiel = null;
            Application app = null;
            try
            {
                app = new Application { Visible = true };
                app.Activate();
                if (app.Documents == null) throw new NullReferenceException("app.Documents");
                // The copy goes through the clipboard: select everything in the source, copy, add
                // a new document, paste into it. The source is closed without saving; the new
                // document stays open.
                docQuelle = app.Documents.Open(path);
                if (docQuelle == null) throw new NullReferenceException("Kann die Datei '" + path + "' in Word nicht öffnen!");
                if (app.Selection == null) throw new NullReferenceException("app.Selection");
                app.Selection.WholeStory();
                app.Selection.Copy();
                docZiel = app.Documents.Add();
                app.Selection.Paste();
                docQuelle.Close(false);
            }
            finally
            {
                // Releasing the references neither closes the pasted document nor quits Word.
                if (docQuelle != null) Marshal.ReleaseComObject(docQuelle);
                if (docZiel != null) Marshal.ReleaseComObject(docZiel);
                if (app != null) Marshal.ReleaseComObject(app);
            }
        }

        //Serienbrief erstellen
        public static void CreateSerienbrief(string sourcePath, string serienbriefPath, bool designMode)
        {
            Logger.Log("WordAutomation.CreateSerienbrief()");
            Logger.IndentLevel++;
            Application? app = null;
            Document? doc = null;
            try
            {
                app = new Application { Visible = true };
                app.Activate();
                if (app.Documents == null) throw new NullReferenceException("app.Documents");
                doc = app.Documents.Open(serienbriefPath);
                if (doc == null) throw new NullReferenceException("Kann die Datei '" + serienbriefPath + "' in Word nicht öffnen!");
                if (doc.MailMerge == null) throw new NullReferenceException("doc.MailMerge");

                // Attaches sourcePath as the merge data source; the empty strings leave passwords,
                // connection and SQL statement unset.
                doc.MailMerge.OpenDataSource(Name: sourcePath, Format: 0, ConfirmConversions: false, ReadOnly: false,
                    LinkToSource: true, AddToRecentFiles: false, PasswordDocument: "", PasswordTemplate: "",
                    Revert: false, WritePasswordDocument: "", WritePasswordTemplate: "", Connection: "",
                    SQLStatement: "", SubType: 0);
                // In design mode the letter stays open with its data source attached; otherwise
                // the merge runs into a new document with blank lines suppressed, and the letter
                // is closed without saving.
                if (!designMode)
                {
                    doc.MailMerge.Destination = WdMailMergeDestination.wdSendToNewDocument;
                    doc.MailMerge.SuppressBlankLines = true;
                    if (doc.MailMerge.DataSource == null) throw new NullReferenceException("doc.MailMerge.DataSource");
                    doc.MailMerge.DataSource.FirstRecord = wdDefaultFirstRecord;
                    doc.MailMerge.DataSource.LastRecord = wdDefaultLastRecord;
                    doc.MailMerge.Execute(false);
                    doc.Close(false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                // A message containing 0x80040154 is reported as Word not being installed; any
                // other failure keeps its original message inside the user text.
                throw new ApplicationException(ex.Message.Contains("0x80040154")
                    ? "Microsoft Word ist nicht installiert!"
                    : "'Word' konnte die Serienbriefe nicht erzeugen. Bitte beenden Sie 'Word' gegebenenfalls manuell." +
                      "(" + ex.Message + ")"
                );
            }
            finally
            {
                if (doc != null)
                    Marshal.ReleaseComObject(doc);
                if (app != null)
                    Marshal.ReleaseComObject(app);
            }
            Logger.IndentLevel--;
            Logger.Log("WordAutomation.CreateSerienbrief()-finisch");
        }
    }
}
