/*
 * Describes a report definition and works out where its template file lives. The folder and
 * extension depend on the report group, the Word option and the report type. Text templates use
 * Word only when OptionWinword is set.
 */
using System.IO;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels;

namespace Lib.Model;

public class Report : EditableViewModel
{
    /// <summary>
    /// The literal "Textvorlagen" in the members below has the same value as this constant.
    /// </summary>
    public const string Textvorlagen = "Textvorlagen";

    private int? _lastReportfileId;

    private string _beschreibung;

    public int? ReportfileId
    {
        get
        {
            return _lastReportfileId;
        }
        set
        {
            if (!(value == _lastReportfileId))
            {
                _lastReportfileId = value;
                OnPropertyChanged("ReportfileId");
            }
        }
    }

    public string Bezeichnung { get; set; }

    public string Reportgruppe { get; set; }

    public string Beschreibung
    {
        get
        {
            return _beschreibung;
        }
        set
        {
            if (!(value == _beschreibung))
            {
                _beschreibung = value;
                OnPropertyChanged("Beschreibung");
            }
        }
    }

    public ReportTyp Typ { get; set; }

    public bool IstSerienbrief { get; set; }

    public int Serienbrieftyp { get; set; }

    public bool IstWinword { get; set; }

    public ReportKategorie Kategorie { get; set; }

    public string FileName { get; set; }

    [NotNull]
    public string FilenNameMitExt => FileName + "." + Extension;

    private string Extension => GetExtension();

    [NotNull]
    private string Verzeichnis
    {
        get
        {
            // "Word" only when the group is Textvorlagen and OptionWinword is set. Every other
            // combination uses "Reporting".
            if (!(Reportgruppe == "Textvorlagen") || !OptionWinword)
            {
                return "Reporting";
            }
            return "Word";
        }
    }

    public bool OptionWinword { get; set; }

    public bool IstTextVorlage => Reportgruppe == "Textvorlagen";

    public bool UseWord
    {
        get
        {
            if (Reportgruppe == "Textvorlagen")
            {
                return OptionWinword;
            }
            return false;
        }
    }

    private string GetExtension()
    {
        // Word is checked first, so a Word text template gets "doc" whatever its Typ. Otherwise a
        // Liste gets "lst" and any other type gets "crd".
        if (UseWord)
        {
            return "doc";
        }
        if (Typ != ReportTyp.Liste)
        {
            return "crd";
        }
        return "lst";
    }

    [NotNull]
    public string GetCompleteFilename(
        [NotNull] string appPath,
        [NotNull] string fileName)
    {
        // For example, appPath X, fileName Brief and a non-Word report of Typ Liste give
        // X/Reporting/Brief.lst.
        var path = Path.Combine(appPath, Verzeichnis);
        var path2 = fileName + "." + Extension;
        return Path.Combine(path, path2);
    }

    public override string? ToString() => Bezeichnung ?? "";
}
