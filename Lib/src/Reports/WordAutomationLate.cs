/*
 * Opens Word documents through late-bound COM. Each public method gets a visible Word instance
 * from GetApp, opens a file, and then either runs a mail merge against a data source or copies the
 * whole file into a new document. Missing COM objects raise NullReferenceException. The Word
 * reference is released in finally even when a step throws.
 */
using Lib;
using System;
using System.Runtime.InteropServices;
using Lib.Annotations;

namespace Lib.Reports
{
  public class WordAutomationLate
  {
    private static int wdDefaultFirstRecord = 1;
    private static int wdDefaultLastRecord = -16;

    public static void CreateSerienbrief(string sourcePath, string serienbriefPath, bool designMode)
    {
      dynamic app = null;
      try
      {
        app = GetApp();
        app.Visible = true;
        app.Activate();
        if (app.Documents == null) throw new NullReferenceException("app.Documents");
        var doc = app.Documents.Open(serienbriefPath);
        if (doc == null)  throw new NullReferenceException("Kann die Datei '" + serienbriefPath + "' in Word nicht öffnen!");
        if (doc.MailMerge == null) throw new NullReferenceException("doc.MailMerge");
        doc.MailMerge.OpenDataSource(Name: sourcePath, ConfirmConversions: false, ReadOnly: false, LinkToSource: true, AddToRecentFiles: false, PasswordDocument: "", PasswordTemplate: "", WritePasswordDocument: "", WritePasswordTemplate: "", Revert: false, Format: 0, Connection: "", SQLStatement: "", SubType: 0);
        // In design mode the main document stays open with its data source attached for editing;
        // otherwise the merge runs and the main document is closed without saving.
        if (!designMode)
        {
          doc.MailMerge.Destination = 0;
          doc.MailMerge.SuppressBlankLines = true;
          if (doc.MailMerge.DataSource == null) throw new NullReferenceException("doc.MailMerge.DataSource");
          doc.MailMerge.DataSource.FirstRecord = wdDefaultFirstRecord;
          doc.MailMerge.DataSource.LastRecord = wdDefaultLastRecord;
          doc.MailMerge.Execute(false);
          doc.Close(false);
        }
      }
      finally
      {
        // Releasing the COM reference does not quit Word, so the visible Word window stays open
        // for the user.
        if (app != null) Marshal.ReleaseComObject(app);
      }
    }

    public static void ÖffneKopie(string path)
    {
      dynamic app = null;
      dynamic doc = null;

      try
      {
        app = GetApp();
        app.Visible = true;
        app.Activate();
        if (app.Documents == null) throw new NullReferenceException("app.Documents");
        var sourceDoc = app.Documents.Open(path);
        if (sourceDoc == null) throw new NullReferenceException("Kann die Datei '" + path + "' in Word nicht öffnen!");
        if (app.Selection == null) throw new NullReferenceException("app.Selection");
        // Selection is in the just-opened document, so the copy must happen before Documents.Add
        // moves the selection into the new document.
        app.Selection.WholeStory();
        app.Selection.Copy();
        doc = app.Documents.Add();
        app.Selection.Paste();
        // The source is closed without saving, leaving only the unsaved copy open.
        sourceDoc.Close(false);
      }
      finally
      {
        if (doc != null) Marshal.ReleaseComObject(doc);
        if (app != null) Marshal.ReleaseComObject(app);
      }
    }

    [NotNull]
    private static dynamic GetApp()
    {
      var errMsg = "Konnte Word nicht starten. Prüfen Sie bitte, ob Word richtig installiert wurde";

      // Returns null when no "Word.Application" ProgID is registered; CreateInstance then starts a
      // new Word instance.
      var type = Type.GetTypeFromProgID("Word.Application");
      if (type == null) throw new ApplicationException(errMsg);

      dynamic app = Activator.CreateInstance(type);
      if (app == null) throw new ApplicationException(errMsg);

      return app;
    }
  }
}
