/*
 * Exports a list of report row objects to a semicolon-separated CSV file and passes it, together
 * with a Word template, to the Word mail-merge automation. The header and every row are built by
 * reflection over the element type. Simple properties (string, int, double, DateTime and their
 * nullable forms) become quoted cells, and properties whose type lives in a Lib namespace are
 * expanded recursively with their display name as an underscore prefix. GetWordKopf and
 * GetWordValues both visit simple properties first and nested ones after, and GetWordString checks
 * that every row has as many cells as the header.
 */
#region Using

using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Lib.Annotations;

#endregion

namespace Lib.Reports.Serienbriefe
{
    public class WordHelper
    {

        private const string _C = "\"";
        private const string _BindeZeichen = "_";
        private const string _SourcePath = "WordSource.csv";

        /// <summary>
        /// The CSV goes to a fixed file name in the application folder before Word is started, so
        /// each run replaces the previous source file.
        /// </summary>
        public static void ProcessReport(string vorlagePath, bool designMode, IList data)
        {
            string sourcePath = Path.Combine(Global.ApplicationPath, _SourcePath);
            CreateSource(data, sourcePath);
            WordAutomationLate.CreateSerienbrief(sourcePath, vorlagePath, designMode);
        }

        #region Work with *.CSV file

        private static void CreateSource(IList data, [NotNull] string path)
        {
            string s = GetWordString(data);
            try
            {
                // The old file must be removed first, because File.OpenWrite does not truncate and
                // shorter new content would otherwise leave the tail of the old file behind. A
                // failed delete is rethrown as an ApplicationException asking the user to close
                // Word documents.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException($"Kann die Datei '{path}' nicht löschen. Schließen alle Word-Dokumente. ({ex.Message})");
            }
            using (Stream stream = File.OpenWrite(path))
            {
                // UTF8Encoding(true) makes the file start with a UTF-8 byte order mark, which
                // marks the encoding of umlauts such as those in Gebäude.
                using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(true))
                )
                {
                    writer.Write(s);
                }
            }
        }

        #region CSV methods

        public static string GetWordString(IList list)
        {
            Logger.Log("WordHelper.GetWordString()");
            StringBuilder result = new StringBuilder();
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            Type type = list.GetType();
            // Only List<T> is accepted, because the column layout is taken from the type argument
            // T and not from the items.
            if (!type.IsGenericType || (type.GetGenericTypeDefinition() != typeof(System.Collections.Generic.List<>)))
            {
                throw new ArgumentException("Type must be List<>, but was " + type.FullName, "list");
            }
            // The trailing semicolon is removed so that Split counts columns: a header
            // "Nummer";"Von"; becomes "Nummer";"Von" and gives 2.
            string kopf = GetWordKopf(type.GetGenericArguments()[0]).TrimEnd(';');
            int kopfLaenge = kopf.Split(';').Length;
            result.AppendLine(kopf);
            foreach (object o in list)
            {
                // A null item yields one empty cell for each header column.
                string values = (o == null ? GetEmptyValues(type.GetGenericArguments()[0]) : GetWordValues(o)).TrimEnd(';');
                if (values != null)
                {
                    int valuesLaenge = values.Split(';').Length;
                    // Any mismatch aborts the whole export rather than writing a shifted row.
                    // String values cannot add separators, since GetStringValue replaces ';' with
                    // '_'.
                    if (valuesLaenge != kopfLaenge)
                        throw new ApplicationException(
                                                       $"Kopf hat die Länge:{kopfLaenge}, Values:{valuesLaenge} ");
                }
                result.AppendLine(values);
            }
            string s = result.ToString();
            Logger.Log("WordHelper.GetWordString(): result=" + Environment.NewLine + s);
            return s;
        }

        [NotNull]
        public static string GetWordValues([NotNull] object obj)
        {
            StringBuilder builder = new StringBuilder();
            Type type = obj.GetType();
            var properties = GetSimpleProperties(type);
            // The object's own simple properties come first, then each nested Lib object in turn,
            // matching the column order that GetWordKopf produces.
            string value = GetValues(obj, properties);
            builder.Append(value);
            properties = GetClassProperties(type);
            if (properties.Count > 0)
            {
                foreach (var property in properties.Where(x => x != null))
                {
                    // A null nested object yields one empty cell for each of its header columns.
                    object nested = property.GetValue(obj);
                    value = nested == null ? GetEmptyValues(property.PropertyType) : GetWordValues(nested);
                    builder.Append(value);
                }
            }
            value = builder.ToString();
            return value;
        }

        [NotNull]
        private static string GetEmptyValues([NotNull] Type type)
        {
            var builder = new StringBuilder();
            foreach (var info in GetSimpleProperties(type))
            {
                // Writes one empty quoted cell "" followed by ';' for each simple property, and
                // recurses into nested types so the count equals the header's.
                builder.Append(_C).Append(_C).Append(";");
            }
            foreach (var property in GetClassProperties(type))
            {
                builder.Append(GetEmptyValues(property.PropertyType));
            }
            return builder.ToString();
        }

        [NotNull]
        private static string GetValues(object obj, [NotNull] System.Collections.Generic.List<PropertyInfo> infos)
        {
            var builder = new StringBuilder();
            foreach (var info in infos.Where(x => x != null))
            {
                builder.Append(_C);
                string value = GetStringValue(obj, info);
                if (value != null)
                {
                    builder.Append(value);
                }
                builder.Append(_C);
                builder.Append(";");
            }
            return builder.ToString();
        }

        [NotNull]
        private static string GetStringValue(object obj, [NotNull] PropertyInfo info)
        {
            string result = "";
            object value = info.GetValue(obj);
            Type type = info.PropertyType;
            if (value != null)
            {
                // Strings have ';' changed to '_' and double quotes changed to single quotes, so
                // they cannot split or end a cell. Dates become dd.MM.yyyy, and doubles use
                // GetFormat in the current culture. A null value leaves the cell empty.
                if (type == typeof(String))
                    result = ((string) value).Replace(";", "_").Replace(_C, "'");
                else if (type == typeof(System.DateTime))
                    result = ((System.DateTime) value).ToString("dd.MM.yyyy");
                else if (type == typeof(System.DateTime?))
                    result = ((System.DateTime?) value).Value.ToString("dd.MM.yyyy");
                else if (type == typeof(double))
                    result = ((double) value).ToString(GetFormat(info));
                else if (type == typeof(double?))
                    result = ((double?) value).Value.ToString(GetFormat(info));
                else if (type == typeof(int))
                    result = value.ToString();
            }
            return result;
        }

        private static string GetFormat(PropertyInfo info)
        {
            Type type = info.PropertyType;
            if (type == typeof(DateTime) || type == typeof(DateTime?))
            {
                return "dd.MM.yyyy";
            }
            if (type == typeof(double) || type == typeof(double?))
            {
                // A WordFormat attribute overrides the default pattern. With the default #,##0.00,
                // the value 1234.5 becomes 1.234,50 under a German culture.
                var attrs = info.GetCustomAttributes(typeof(WordFormat), true);
                if (attrs.Length == 0)
                    return "#,##0.00";
                var attr = (WordFormat) attrs[0];
                return attr.Format;
            }
            return null;
        }

        [NotNull]
        public static string GetWordKopf([NotNull] Type type, string parentClass="")
        {
            StringBuilder builder = new StringBuilder(); 
            var info = GetSimpleProperties(type);
            builder.Append(GetWordKopf(info, parentClass));
            info = GetClassProperties(type);
            if (info.Count > 0)
            {
                foreach (PropertyInfo prop in info)
                {
                    // The prefix chains through the nesting: a property Nummer of Vertrag becomes
                    // Vertrag_Nummer, and each deeper level is joined on again with '_'.
                    string pclass = (string.IsNullOrEmpty(parentClass) ? "" : parentClass + "_")+GetDisplayName(prop);
                    var str = GetWordKopf(prop.PropertyType, pclass);
                    builder.Append(str);
                }
            }
            // This rename step runs at every recursion level, so it also reaches nested parts
            // before they are joined into the outer header.
            return AusnahmenEinsetzen(builder.ToString());
        }

        [NotNull]
        private static string AusnahmenEinsetzen([NotNull] string wordKopf)
        {
            // The order matters. Verwalter_Strasse must become VerwalterStraße before the general
            // Verwalter_ rule removes the underscore, and the third rule then maps
            // VerwalterBankkonto_X, which the second rule produced, to VerwalterX.
            return wordKopf
                .Replace("Verwalter_Strasse", "VerwalterStraße")
                .Replace("Verwalter_", "Verwalter")
                .Replace("VerwalterBankkonto_", "Verwalter");
        }

        private static string GetDisplayName([NotNull] PropertyInfo prop)
        {
            // A WordbezeichnungAttribute wins over a DisplayNameAttribute, and the plain property
            // name is the fallback; inherited attributes are not considered here.
            var attrs = prop.GetCustomAttributes(typeof(WordbezeichnungAttribute), false);
            if (attrs.Length != 0)
            {
                WordbezeichnungAttribute attr = (WordbezeichnungAttribute) attrs[0];
                return attr?.Bezeichnung;
            }
            attrs = prop.GetCustomAttributes(typeof(DisplayNameAttribute), false);
            if (attrs.Length != 0)
            {
                DisplayNameAttribute attr = (DisplayNameAttribute) attrs[0];
                return attr?.DisplayName;
            }
            return prop.Name;
        }

        [NotNull]
        private static string GetWordKopf([NotNull] System.Collections.Generic.List<PropertyInfo> propInfos, string parentClass)
        {
            StringBuilder builder = new StringBuilder();
            string prefix = string.IsNullOrEmpty(parentClass) ? "" : parentClass + "_";
            foreach (PropertyInfo info in propInfos.Where(x => x != null))
            {
                builder.Append(_C);
                builder.Append(prefix);
                builder.Append(GetDisplayName(info));
                builder.Append(_C);
                builder.Append(";");
            }
            return builder.ToString();
        }

        [NotNull]
        private static System.Collections.Generic.List<PropertyInfo> GetClassProperties([NotNull] Type type)
        {
            var result = new System.Collections.Generic.List<PropertyInfo>();
            var infos = type.GetProperties().Where(pi =>
                                                   {
                                                       // Any BrowsableAttribute removes the property,
                                                       // whatever its value. Of the remaining properties,
                                                       // only those whose type's full name starts with
                                                       // "Lib." are treated as nested objects.
                                                       bool isBrowsable = Attribute.IsDefined(
                                                            pi,
                                                            typeof(BrowsableAttribute)
                                                        );
                                                       return !isBrowsable;
                                                   }
            );
            foreach (PropertyInfo info in infos)
            {
                if (info.PropertyType.FullName!=null && info.PropertyType.FullName.StartsWith("Lib."))
                { 
                    result.Add(info);
                }
            }
            return result;
        }

        [NotNull]
        private static System.Collections.Generic.List<PropertyInfo> GetSimpleProperties([NotNull] Type type)
        {
            var result = new System.Collections.Generic.List<PropertyInfo>();
            // Properties with BrowsableAttribute or WordNotRelevantAttribute are skipped. Only the
            // six listed types count as simple, so a bool property, for example, produces no
            // column.
            var infos = type.GetProperties().Where(pi => !Attribute.IsDefined(
                                                        pi,
                                                        typeof(BrowsableAttribute)
                                                    ) && !Attribute.IsDefined(
                                                                              pi,
                                                                              typeof(WordNotRelevantAttribute)
                                                                             )
            );
            foreach (PropertyInfo info in infos)
            {
                if (info.PropertyType == typeof(String)
                    || info.PropertyType == typeof(Double)
                    || info.PropertyType == typeof(Double?)
                    || info.PropertyType == typeof(int)
                    || info.PropertyType == typeof(DateTime)
                    || info.PropertyType == typeof(DateTime?)
                )
                {
                    result.Add(info);
                }
            }
            return result;
        }

        #endregion

        #endregion

    }


    /// <summary>
    /// Its mere presence hides a property from the CSV; WordHelper never reads the Relevant flag.
    /// </summary>
    public class WordNotRelevantAttribute : Attribute
    {

        public WordNotRelevantAttribute(bool relevant)
        {
            Relevant = relevant;
        }

        public bool Relevant { get; }
    }

}
