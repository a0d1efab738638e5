/*
 * Keeps string key-value settings in a MyDictionary that is loaded from and saved to an XML file
 * with XmlSerializer. The constructor reads the file once if it exists. The typed GetValue
 * overloads return the caller's default only when a key is absent. Save writes the whole
 * dictionary back, replacing the file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Lib.Annotations;

namespace Lib.Config
{
	public class ConfigHelper
	{
		[NotNull]
		private readonly string _pathToXml;

		[NotNull]
		private MyDictionary _dictionary;

		public string this[string key]
		{
			get { return _dictionary[key]; }

			set { _dictionary[key] = value; }
		}

		/// <summary>
		/// Parse runs only for present keys; a present key holding null becomes an empty string, so
		/// Parse throws instead of returning the default.
		/// </summary>
		public bool GetValue(string key, bool defaultValue)
		{
			if (!_dictionary.Exists(key))
				return defaultValue;

			return bool.Parse(_dictionary[key] ?? "");
		}

		public string GetValue(string key, string defaultValue)
		{
			if (!_dictionary.Exists(key))
				return defaultValue;

			return _dictionary[key];
		}

		public int GetValue(string key, int defaultValue)
		{
			if (!_dictionary.Exists(key))
				return defaultValue;

			return int.Parse(_dictionary[key] ?? "");
		}

		public double GetValue(string key, double defaultValue)
		{
			if (!_dictionary.Exists(key))
				return defaultValue;

			// Invariant culture makes "1.5" parse as one and a half whatever the machine locale.
			return double.Parse(_dictionary[key] ?? "", CultureInfo.InvariantCulture);
		}

		public DateTime GetValue(string key, DateTime defaultValue)
		{
			if (!_dictionary.Exists(key))
				return defaultValue;

			return DateTime.Parse(_dictionary[key]);
		}

		public ConfigHelper([NotNull] string pathToXml)
		{
			_dictionary = new MyDictionary();
			_pathToXml = pathToXml;
			if (File.Exists(_pathToXml))
			{
				try
				{
					Read();
				}
				catch (Exception ex)
				{
					// A failed read is only logged and the empty dictionary created above is kept,
					// so every GetValue returns its default.
					Logger.LogException(ex);
				}
			}
		}

		public void Save()
		{
			var serializer = new XmlSerializer(typeof(MyDictionary));
			using (var stream = new FileStream(_pathToXml, FileMode.Create, FileAccess.Write))
			{
				serializer.Serialize(stream, _dictionary);
			}
		}

		private void Read()
		{
			var serializer = new XmlSerializer(typeof(MyDictionary));
			using (var stream = new FileStream(_pathToXml, FileMode.Open, FileAccess.Read))
			{
				var result = serializer.Deserialize(stream) as MyDictionary;
				if (result != null)
					_dictionary = result;
			}
		}
	}
}
