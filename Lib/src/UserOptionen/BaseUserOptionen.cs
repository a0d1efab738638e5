/*
 * Persists a user options class as XML in a file named after GetFileName() with a .bin extension,
 * resolved against the current working directory. The generic parameter is the derived class
 * itself. This lets the static Read create a T to learn the file name. Read returns a fresh T
 * whenever the file is missing or cannot be read.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Lib.Annotations;

namespace Lib.UserOptionen
{
	[Serializable]
	public abstract class BaseUserOptionen<T> where T : BaseUserOptionen<T>, new()
	{
		protected abstract string GetFileName();

		[NotNull]
		protected string FileName => $"{GetFileName()}.bin";

		public void Save()
		{
			var serializer = new XmlSerializer(GetType());
			var stream = new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.None);
			serializer.Serialize(stream, this);
			stream.Close();
		}

		[NotNull]
		public static T Read()
		{
			T? returnValue = default;
			var fileName = new T().FileName;
			if (File.Exists(fileName))
			{
				FileStream? stream = null;
				try
				{
					var serializer = new XmlSerializer(typeof(T));
					stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
					returnValue = (T?) serializer.Deserialize(stream);
				}
				catch (Exception e)
				{
					Logger.Log(e.ToString());
				}
				finally
				{
					stream?.Close();
				}
			}

			return returnValue ?? new T();
		}
	}
}
