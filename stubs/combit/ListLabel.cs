// Stand-in for the List & Label report engine (combit.Reporting.ListLabel), a renderer: no designer,
// no printer, no PDF. It takes the data source the code registers and writes it out as plain text:
// Export() to the export file, Print() to a text file in the temp folder, so a run shows what the
// report would have printed. Design() has no designer to open and returns at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace combit.Reporting
{
    public enum LlLanguage { Default, German, English }

    public enum LlProject { List, Card, Label }

    public enum LlAutoMasterMode { None, AsFields, AsVariables }

    public enum LlDesignerAction { LoadProjectDefault, LoadProject, NewProject }

    public enum LlExportTarget { Pdf, Text }

    public enum LlExportOption { ReportAuthor }

    public class ExportOptions : Dictionary<LlExportOption, string>
    {
    }

    public class LlCore
    {
        public IntPtr ParentHandle { get; set; }
    }

    public class DesignerWorkspace
    {
        public List<LlDesignerAction> ProhibitedActions { get; } = new List<LlDesignerAction>();
    }

    /// <summary>Thrown when the user breaks off a print or export.</summary>
    public class LL_User_Aborted_Exception : Exception
    {
    }

    public class ExportConfiguration
    {
        public ExportConfiguration(LlExportTarget target, string exportFile, string projectFile)
        {
            Target = target;
            ExportFile = exportFile;
            ProjectFile = projectFile;
        }

        public LlExportTarget Target { get; }
        public string ExportFile { get; }
        public string ProjectFile { get; }
    }

    public class ListLabel : IDisposable
    {
        public string LicensingInfo { get; set; }
        public LlLanguage Language { get; set; }
        public ExportOptions ExportOptions { get; } = new ExportOptions();
        public LlCore Core { get; } = new LlCore();
        public DesignerWorkspace DesignerWorkspace { get; } = new DesignerWorkspace();
        public LlProject AutoProjectType { get; set; }
        public object DataSource { get; set; }
        public string DataMember { get; set; }
        public LlAutoMasterMode AutoMasterMode { get; set; }
        public string AutoProjectFile { get; set; }
        public bool AutoShowSelectFile { get; set; }
        public string AutoDialogTitle { get; set; }

        public void Design()
        {
        }

        /// <summary>
        /// No print dialog opens, so the user can't cancel and LL_User_Aborted_Exception never
        /// arises from this stub, unlike a cancelled print in the engine.
        /// </summary>
        public void Print()
        {
            var name = string.IsNullOrEmpty(AutoDialogTitle) ? "Report" : AutoDialogTitle;
            File.WriteAllText(Path.Combine(Path.GetTempPath(), name + ".txt"), Text(AutoProjectFile), Encoding.UTF8);
        }

        public void Export(ExportConfiguration configuration)
        {
            File.WriteAllText(configuration.ExportFile, Text(configuration.ProjectFile), Encoding.UTF8);
        }

        private string Text(string projekt)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Report: " + Path.GetFileName(projekt) + " (" + AutoProjectType + ")");
            foreach (var option in ExportOptions)
            {
                sb.AppendLine(option.Key + ": " + option.Value);
            }
            var nr = 0;
            // A DataTable or DataSet isn't IEnumerable, so such a source gives only the header and
            // no records, while List & Label reads both.
            foreach (var satz in DataSource as IEnumerable ?? new object[0])
            {
                sb.AppendLine();
                sb.AppendLine("[" + (DataMember ?? "Daten") + " " + ++nr + "]");
                Felder(sb, satz, "", 0, "");
            }
            return sb.ToString();
        }

        private static bool IstWert(object wert) => wert is string || wert is DateTime || wert is decimal || wert is Enum || wert.GetType().IsPrimitive;

        /// <summary>Public properties as "Name: value"; a record's objects as "Name.Feld: value", lists below a record indented.</summary>
        private static void Felder(StringBuilder sb, object satz, string einzug, int tiefe, string präfix)
        {
            if (satz == null) return;
            if (IstWert(satz))
            {
                sb.AppendLine(einzug + satz);
                return;
            }
            foreach (var p in satz.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length > 0) continue;
                object wert;
                try
                {
                    wert = p.GetValue(satz);
                }
                catch (TargetInvocationException)
                {
                    continue;
                }
                if (wert is IEnumerable liste && !(wert is string))
                {
                    if (tiefe > 0) continue;
                    var i = 0;
                    foreach (var unter in liste)
                    {
                        sb.AppendLine(einzug + "  [" + p.Name + " " + ++i + "]");
                        Felder(sb, unter, einzug + "    ", tiefe + 1, "");
                    }
                }
                else if (wert != null && !IstWert(wert) && präfix.Split('.').Length < 3)
                {
                    Felder(sb, wert, einzug, tiefe, präfix + p.Name + ".");
                }
                else
                {
                    sb.AppendLine(einzug + präfix + p.Name + ": " + wert);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
