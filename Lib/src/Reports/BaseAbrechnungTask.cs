/*
 * Stores a report object in a binary file under a relative Reporting directory and reads it back.
 * Subclasses supply only the file name through GetFileName; SaveData and ReadData both build the
 * path from it, so a save and a later read by the same subclass meet in the same file. Reading
 * goes through a nested SerializationBinder that checks every type named in the stream before it
 * is bound.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Lib.Annotations;

namespace Lib.Reports
{
    public abstract class BaseAbrechnungTask
    {       
        protected void SaveData([NotNull] object abrechnung)
        {
            // Without a Reporting directory in the current working directory nothing is written
            // and no error is raised.
            if (!Directory.Exists("Reporting"))
                return;
            var binaryWriter = new BinaryFormatter();
            var fs = new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.None);
            binaryWriter.Serialize(fs, abrechnung);
            fs.Close();
        }

        protected object ReadData()
        {
            object obj = null;
            var filename = FileName;
            // Returns null when the file is missing or when reading fails; the exception is
            // logged, not rethrown.
            if (File.Exists(filename))
            {
                FileStream? fs = null;
                try
                {
                    var binaryReader = new BinaryFormatter { Binder = new ReportingBinder() };
                    fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                    obj = binaryReader.Deserialize(fs);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.ToString());
                }
                finally
                {
                    if (fs != null)
                        fs.Close();
                }
            }

            return obj;
        }

        protected abstract string GetFileName();

        [NotNull]
        private string FileName => Path.Combine("Reporting", GetFileName());

        private sealed class ReportingBinder : SerializationBinder
        {
            private static readonly string[] GesperrteNamespaces =
            {
                "System.Security", "System.Runtime.Remoting", "System.Reflection"
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = Type.GetType(typeName + ", " + assemblyName, true);
                PrüfeTyp(type);
                return type;
            }

            private static void PrüfeTyp(Type type)
            {
                // Strips array, pointer and by-ref wrappers, so Foo[][] is checked as Foo.
                while (type.HasElementType)
                    type = type.GetElementType();
                var assembly = type.Assembly;
                // Only types from this library's assembly, the core library holding object, or the
                // assembly holding Uri pass; delegates are refused from any assembly.
                var erlaubt = assembly == typeof(BaseAbrechnungTask).Assembly
                              || assembly == typeof(object).Assembly
                              || assembly == typeof(Uri).Assembly;
                if (!erlaubt
                    || typeof(Delegate).IsAssignableFrom(type)
                    || type.FullName == "System.DelegateSerializationHolder")
                    throw new SerializationException("Unerlaubter Typ: " + type.FullName);
                var ns = type.Namespace ?? "";
                // Prefix match, so System.Reflection.Emit is refused along with System.Reflection.
                foreach (var gesperrt in GesperrteNamespaces)
                    if (ns.StartsWith(gesperrt, StringComparison.Ordinal))
                        throw new SerializationException("Unerlaubter Typ: " + type.FullName);
                // Generic arguments are checked recursively: for List<Foo> both List and Foo must
                // pass.
                if (type.IsGenericType)
                    foreach (var argument in type.GetGenericArguments())
                        PrüfeTyp(argument);
            }
        }
    }
}
