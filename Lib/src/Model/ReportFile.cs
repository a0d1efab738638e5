/*
 * Links a named report file to its report, flags system reports and sorts files by name using the
 * current culture.
 */
using System;
using Lib.Annotations;
using Lib.ViewModels;

namespace Lib.Model;

public class ReportFile : EditableViewModel, IComparable<ReportFile>
{
    public int ReportId { get; set; }

    public string Bezeichnung { get; set; }

    public bool IstSystemReport { get; set; }

    public int CompareTo([NotNull] ReportFile other) => string.Compare(
        Bezeichnung,
        other.Bezeichnung,
        StringComparison.CurrentCulture);

    /// <summary>
    /// A null name shows as an empty string.
    /// </summary>
    public override string? ToString() => Bezeichnung ?? "";
}
