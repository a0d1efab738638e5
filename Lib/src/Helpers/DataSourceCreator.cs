using System.Text.RegularExpressions;

namespace Lib.Helpers
{
  /// <summary>
  /// Names that DataSourceExtension.ToDataSource can turn into properties of the row objects: a
  /// letter or underscore first, then letters, digits or underscores.
  /// </summary>
  public static class DataSourceCreator
  {
    public static readonly Regex PropertNameRegex = new Regex(@"^[\p{L}_][\p{L}\p{Nd}_]*$", RegexOptions.Compiled);
  }
}
