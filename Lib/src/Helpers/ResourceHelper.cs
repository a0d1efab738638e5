/*
 * Reads a text resource embedded in an assembly. The manifest name is the assembly name plus the
 * file path, with spaces turned into underscores and slashes into dots; e.g. 'Sql/Get Data.sql' in
 * assembly Lib becomes 'Lib.Sql.Get_Data.sql'.
 */
using System.IO;
using System.Reflection;
using Lib.Annotations;
using System;

namespace Lib.Helpers
{
    public class ResourceHelper
    {
        public string GetEmbeddedResource([NotNull] string fileName)
        {
            // GetType() returns the runtime type, so a derived class in another assembly reads
            // from that assembly.
            var assembly = GetType().Assembly;
            return GetEmbeddedResource(fileName, assembly);
        }

        public static string GetEmbeddedResource([NotNull] string fileName, [NotNull] Assembly assembly)
        {
            var fullResourceName = FormatResourceName(assembly, fileName);
            var manifestResourceStream = assembly.GetManifestResourceStream(fullResourceName);
            // A missing resource raises an ApplicationException naming the file.
            if (manifestResourceStream == null)
            {
                throw new ApplicationException("Die Resource von der Datei '" + fileName + "' ist null!");
            }
            using (manifestResourceStream)
            using (var reader = new StreamReader(manifestResourceStream))
            {
                return reader.ReadToEnd();
            }
        }

        private static string FormatResourceName([NotNull] Assembly assembly, [NotNull] string resourceName)
        {
            return assembly.GetName().Name + "." + resourceName.Replace(" ", "_")
                                                .Replace("\\", ".")
                                                .Replace("/", ".");
        }
    }
}
