using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lib.Config
{
	/// <summary>
	/// Key/value store of the settings; XmlSerializer writes it as a list of Eintrag elements,
	/// because a Dictionary cannot be serialised. A missing key reads as null.
	/// </summary>
	public class MyDictionary
	{
		[XmlElement("Eintrag")]
		public List<MyDictionaryEintrag> Einträge { get; set; } = new List<MyDictionaryEintrag>();

		public string this[string key]
		{
			get { return Einträge.Find(x => x.Key == key)?.Value; }

			set
			{
				var eintrag = Einträge.Find(x => x.Key == key);
				if (eintrag == null)
					Einträge.Add(new MyDictionaryEintrag { Key = key, Value = value });
				else
					eintrag.Value = value;
			}
		}

		public bool Exists(string key)
		{
			return Einträge.Exists(x => x.Key == key);
		}
	}

	public class MyDictionaryEintrag
	{
		[XmlAttribute]
		public string Key { get; set; }

		[XmlAttribute]
		public string Value { get; set; }
	}
}
