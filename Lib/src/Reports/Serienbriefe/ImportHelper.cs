/*
 * Moves report files of the "Eigene Serienbriefe" report group into the user's own mail-merge
 * template folder and template database. For each such report, every file is found in the target
 * folder or copied there from the application's Reporting folder. A default template record is
 * added when no template with that file name was loaded up front. The report is marked deleted
 * once at least one of its files is present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Manager.Serienbriefe;
using Lib.Model;

namespace Lib.Reports.Serienbriefe
{
  public class ImportHelper
  {
    public static void DoWork(Database vorlagenDatabase)
    {
      string eigenes = VorlagenManager.GetEigeneSerienbriefeVerzeichnis();
      string reporting = Path.Combine(Global.ApplicationPath, "Reporting");

      var vorlagenMger = new VorlagenManager(vorlagenDatabase);
      List<Model.Serienbirefe.Vorlage> existierendeVorlagen = vorlagenMger.Select();

      // This check runs before any report is touched, so a missing Reporting folder aborts with no
      // changes made.
      if (!Directory.Exists(reporting))
        throw new ApplicationException("Verzeichnis '" + reporting + "' existiert nicht!");

      var db = Global.Database;
      var reportMger = new ReportManager(db);
      var reportFileMger = new ReportfileManager(db);

      List<Report> reports = reportMger.Select()
                                      .FindAll(x => x != null && x.Reportgruppe == "Eigene Serienbriefe");
      foreach (
         Report report in
            reports)
      {
        List<ReportFile> files = reportFileMger.SelectByReport(report.Id);
        // Word reports map to .doc files and all others to .crd. The file name is the ReportFile's
        // Bezeichnung plus this suffix.
        string suffix = report.IstWinword ? ".doc" : ".crd";
        int count = 0;
        foreach (ReportFile reportFile in files)
        {
          string dateiname = reportFile.Bezeichnung + suffix;
          if (DateiKopiertOderVorhanden(eigenes, reporting, dateiname))
          {
            // A new template takes its Beschreibung from the report, and the rest of its values
            // come from GetDefaultVorlage.
            if (existierendeVorlagen.Exists(x => x != null && x.Dateiname == dateiname) == false)
            {
               Model.Serienbirefe.Vorlage vorlage = Model.Serienbirefe.Vorlage.GetDefaultVorlage(dateiname);
               vorlage.Beschreibung = report.Beschreibung;
               vorlagenMger.Update(vorlage);
            }
            count++;
          }
        }
        // Only reports with at least one file now in the target folder are marked Deleted. A
        // report whose files were all missing stays untouched.
        if (count > 0)
        {
           report.EditState = EditState.Deleted;
           new ReportManager(db).Update(report);
        }
      }
    }

    /// <summary>
    /// Returns true if fileName already exists in zielOrdner, or after copying it there from
    /// quellOrdner. An existing target is never overwritten, and the result is false when neither
    /// folder has the file.
    /// </summary>
    private static bool DateiKopiertOderVorhanden([NotNull] string zielOrdner, [NotNull] string quellOrdner, [NotNull] string fileName)
    {
      string zielPfad = Path.Combine(zielOrdner, fileName);
      if (File.Exists(zielPfad))
        return true;

      string quellPfad = Path.Combine(quellOrdner, fileName);
      if (File.Exists(quellPfad))
      {
        File.Copy(quellPfad, zielPfad);
        return true;
      }
      return false;
    }
  }
}
