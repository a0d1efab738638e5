/*
 * Holds an address record with a company name, personal names, two parallel sets of postal and
 * contact fields, several dated fields, free salutation texts and two optional bank accounts, plus
 * a small Anrede type used as a salutation list. Every backed property setter returns early when
 * the new value equals the stored one and only otherwise raises a change notification, so bindings
 * hear only real changes. Display names and salutation texts are built on demand from Firma,
 * Vorname, Nachname and the Anrede entry whose Id matches AnredeId, taken from a list the caller
 * passes in. Records sort by Id by default, or by company and name through the nested comparer.
 */
using Lib.Helpers;
using Lib.ViewModels;
using Lib.ViewModels.frmAdresse;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lib.Model
{


	#region Adresse

	[Serializable]
	public class Adresse : EditableViewModel, IComparable<Adresse>
	{
		#region Private Fields

		/// <summary>
		/// Key of an Anrede entry; the Baue methods resolve it against a caller-supplied list, and
		/// null means no salutation is chosen.
		/// </summary>
		private int? _anredeId;
		private string _firma;
		private string _vorname;
		private string _nachname;
		private string _strasse1;
		private string _plz1;
		private string _ort1;
		private string _telefon1;
		private string _mobil1;
		private string _telefax1;
		private string _email1;
		private string _web1;
		private string _telefonGeschäftlich1;
		private string _emailGeschäftlich1;
		private string _strasse2;
		private string _plz2;
		private string _ort2;
		private string _telefon2;
		private string _mobil2;
		private string _telefax2;
		private string _email2;
		private string _web2;
		private string _telefonGeschäftlich2;
		private string _emailGeschäftlich2;
		private string _notiz;
		private string _anredeFrei;
		private string _briefanredeFrei;
		private bool _freieAnredenEditieren;
		private DateTime? _einwilligungGedrucktAm;
		private DateTime? _einwilligungUnterschriebenAm;
		private DateTime? _verschwiegenheitGedrucktAm;
		private DateTime? _verschwiegenheitUnterschriebenAm;
		private DateTime? _auskunftErteiltAm;
		private string _einschränkungen;
		private string _steuernummer;
		private string _land1;
		private string _land2;

		#endregion


		#region Properties

		public int? AnredeId
		{
			get { return _anredeId; }
			set
			{
				// Reference-free string equality here means setting the same text again raises no
				// notification; the same guard pattern repeats in every backed setter below.
				if (value == _anredeId) { return; }
				_anredeId = value;
				OnPropertyChanged("AnredeId");
			}
		}


		public string AnredeFrei
		{
			get { return _anredeFrei; }
			set
			{
				if (value == _anredeFrei) { return; }
				_anredeFrei = value;
				OnPropertyChanged("AnredeFrei");
			}
		}


		public string BriefanredeFrei
		{
			get { return _briefanredeFrei; }
			set
			{
				if (value == _briefanredeFrei) { return; }
				_briefanredeFrei = value;
				OnPropertyChanged("BriefanredeFrei");
			}
		}


		public bool FreieAnredenEditieren
		{
			get { return _freieAnredenEditieren; }
			set
			{
				if (value == _freieAnredenEditieren) { return; }
				_freieAnredenEditieren = value;
				OnPropertyChanged("FreieAnredenEditieren");
			}
		}


		public string Firma
		{
			get { return _firma; }
			set
			{
				if (value == _firma) { return; }
				_firma = value;
				OnPropertyChanged("Firma");
			}
		}


		public string Vorname
		{
			get { return _vorname; }
			set
			{
				if (value == _vorname) { return; }
				_vorname = value;
				OnPropertyChanged("Vorname");
			}
		}


		public string Nachname
		{
			get { return _nachname; }
			set
			{
				if (value == _nachname) { return; }
				_nachname = value;
				OnPropertyChanged("Nachname");
			}
		}


		public string Strasse1
		{
			get { return _strasse1; }
			set
			{
				if (value == _strasse1) { return; }
				_strasse1 = value;
				OnPropertyChanged("Strasse1");
			}
		}


		public string Plz1
		{
			get { return _plz1; }
			set
			{
				if (value == _plz1) { return; }
				_plz1 = value;
				OnPropertyChanged("Plz1");
			}
		}


		public string Ort1
		{
			get { return _ort1; }
			set
			{
				if (value == _ort1) { return; }
				_ort1 = value;
				OnPropertyChanged("Ort1");
			}
		}


		public string Land1
		{
			get { return _land1; }
			set
			{
				if (value == _land1) { return; }
				_land1 = value;
				OnPropertyChanged("Land1");
			}
		}


		public string Telefon1
		{
			get { return _telefon1; }
			set
			{
				if (value == _telefon1) { return; }
				_telefon1 = value;
				OnPropertyChanged("Telefon1");
			}
		}


		public string Mobil1
		{
			get { return _mobil1; }
			set
			{
				if (value == _mobil1) { return; }
				_mobil1 = value;
				OnPropertyChanged("Mobil1");
			}
		}


		public string Telefax1
		{
			get { return _telefax1; }
			set
			{
				if (value == _telefax1) { return; }
				_telefax1 = value;
				OnPropertyChanged("Telefax1");
			}
		}


		public string Email1
		{
			get { return _email1; }
			set
			{
				if (value == _email1) { return; }
				_email1 = value;
				OnPropertyChanged("Email1");
			}
		}


		public string Web1
		{
			get { return _web1; }
			set
			{
				if (value == _web1) { return; }
				_web1 = value;
				OnPropertyChanged("Web1");
			}
		}


		public string TelefonGeschäftlich1
		{
			get { return _telefonGeschäftlich1; }
			set
			{
				if (value == _telefonGeschäftlich1) { return; }
				_telefonGeschäftlich1 = value;
				OnPropertyChanged("TelefonGeschäftlich1");
			}
		}


		public string EmailGeschäftlich1
		{
			get { return _emailGeschäftlich1; }
			set
			{
				if (value == _emailGeschäftlich1) { return; }
				_emailGeschäftlich1 = value;
				OnPropertyChanged("EmailGeschäftlich1");
			}
		}


		public string Strasse2
		{
			get { return _strasse2; }
			set
			{
				if (value == _strasse2) { return; }
				_strasse2 = value;
				OnPropertyChanged("Strasse2");
			}
		}


		public string Plz2
		{
			get { return _plz2; }
			set
			{
				if (value == _plz2) { return; }
				_plz2 = value;
				OnPropertyChanged("Plz2");
			}
		}


		public string Ort2
		{
			get { return _ort2; }
			set
			{
				if (value == _ort2) { return; }
				_ort2 = value;
				OnPropertyChanged("Ort2");
			}
		}


		public string Land2
		{
			get { return _land2; }
			set
			{
				if (value == _land2) { return; }
				_land2 = value;
				OnPropertyChanged("Land2");
			}
		}


		public string Telefon2
		{
			get { return _telefon2; }
			set
			{
				if (value == _telefon2) { return; }
				_telefon2 = value;
				OnPropertyChanged("Telefon2");
			}
		}


		public string Mobil2
		{
			get { return _mobil2; }
			set
			{
				if (value == _mobil2) { return; }
				_mobil2 = value;
				OnPropertyChanged("Mobil2");
			}
		}


		public string Telefax2
		{
			get { return _telefax2; }
			set
			{
				if (value == _telefax2) { return; }
				_telefax2 = value;
				OnPropertyChanged("Telefax2");
			}
		}


		public string Email2
		{
			get { return _email2; }
			set
			{
				if (value == _email2) { return; }
				_email2 = value;
				OnPropertyChanged("Email2");
			}
		}


		public string Web2
		{
			get { return _web2; }
			set
			{
				if (value == _web2) { return; }
				_web2 = value;
				OnPropertyChanged("Web2");
			}
		}


		public string TelefonGeschäftlich2
		{
			get { return _telefonGeschäftlich2; }
			set
			{
				if (value == _telefonGeschäftlich2) { return; }
				_telefonGeschäftlich2 = value;
				OnPropertyChanged("TelefonGeschäftlich2");
			}
		}


		public string EmailGeschäftlich2
		{
			get { return _emailGeschäftlich2; }
			set
			{
				if (value == _emailGeschäftlich2) { return; }
				_emailGeschäftlich2 = value;
				OnPropertyChanged("EmailGeschäftlich2");
			}
		}


		public string Notiz
		{
			get { return _notiz; }
			set
			{
				if (value == _notiz) { return; }
				_notiz = value;
				OnPropertyChanged("Notiz");
			}
		}


		public DateTime? EinwilligungGedrucktAm
		{
			get { return _einwilligungGedrucktAm; }
			set
			{
				// The nullable dates use object.Equals, which treats two nulls as equal and
				// compares boxed values, so clearing an already empty date raises no notification.
				if (Equals(value, _einwilligungGedrucktAm)) { return; }
				_einwilligungGedrucktAm = value;
				OnPropertyChanged("EinwilligungGedrucktAm");
			}
		}


		public DateTime? EinwilligungUnterschriebenAm
		{
			get { return _einwilligungUnterschriebenAm; }
			set
			{
				if (Equals(value, _einwilligungUnterschriebenAm)) { return; }
				_einwilligungUnterschriebenAm = value;
				OnPropertyChanged("EinwilligungUnterschriebenAm");
			}
		}


		public DateTime? VerschwiegenheitGedrucktAm
		{
			get { return _verschwiegenheitGedrucktAm; }
			set
			{
				if (Equals(value, _verschwiegenheitGedrucktAm)) { return; }
				_verschwiegenheitGedrucktAm = value;
				OnPropertyChanged("VerschwiegenheitGedrucktAm");
			}
		}


		public DateTime? VerschwiegenheitUnterschriebenAm
		{
			get { return _verschwiegenheitUnterschriebenAm; }
			set
			{
				if (Equals(value, _verschwiegenheitUnterschriebenAm)) { return; }
				_verschwiegenheitUnterschriebenAm = value;
				OnPropertyChanged("VerschwiegenheitUnterschriebenAm");
			}
		}


		public DateTime? AuskunftErteiltAm
		{
			get { return _auskunftErteiltAm; }
			set
			{
				if (Equals(value, _auskunftErteiltAm)) { return; }
				_auskunftErteiltAm = value;
				OnPropertyChanged("AuskunftErteiltAm");
			}
		}


		public string Einschränkungen
		{
			get { return _einschränkungen; }
			set
			{
				if (value == _einschränkungen) { return; }
				_einschränkungen = value;
				OnPropertyChanged("Einschränkungen");
			}
		}


		public string Steuernummer
		{
			get { return _steuernummer; }
			set
			{
				if (value == _steuernummer) { return; }
				_steuernummer = value;
				OnPropertyChanged("Steuernummer");
			}
		}


		/// <summary>
		/// These auto-properties have no backing field and raise no change notification, so bound
		/// views are not told when they change.
		/// </summary>
		public string Anrede { get; set; }
		
		public List<AdressVertrag> AdressVerträge { get; set; }

		public string RollenString { get; set; }

		/// <summary>
		/// Company name wins outright; otherwise the person is shown as "Nachname, Vorname", and an
		/// empty string is returned when all three are empty.
		/// </summary>
		public string Bezeichnung
		{
			get
			{
				if (!string.IsNullOrEmpty(Firma)) { return Firma; }
				// Either name alone is enough, so only Vorname "V" gives ", V" and only Nachname
				// "N" gives "N, " because the separator is always added.
				if (!string.IsNullOrEmpty(Nachname) || !string.IsNullOrEmpty(Vorname))
				{ return Nachname + ", " + Vorname; }
				return "";
			}
		}

		/// <summary>
		/// Unlike Bezeichnung, this puts the first name first and trims each part and the whole, so
		/// Vorname " V " and Nachname null give "V"; a company name is returned trimmed.
		/// </summary>
		public string BezeichnungFürBank
		{
			get
			{
				if (!string.IsNullOrEmpty(Firma)) { return Firma.Trim(); }
				return ((string.IsNullOrEmpty(Vorname) ? "" : Vorname.Trim()) + " " +
					   (string.IsNullOrEmpty(Nachname) ? "" : Nachname.Trim())).Trim();
			}
		}

		public Bankkonto Bankkonto1 { get; set; }

		public Bankkonto Bankkonto2 { get; set; }

		#endregion

		/// <summary>
		/// Builds a multi-line address heading: Firma on its own line, then the salutation looked
		/// up by AnredeId, then first and last name; returns null when nothing but whitespace
		/// results.
		/// </summary>
		public string BaueFreieAnrede(List<Anrede> anreden)
		{
			string anrede = null;
			var erg = new StringBuilder();
			if (!string.IsNullOrEmpty(Firma))
			{
				erg.Append(Firma);
				erg.Append(Environment.NewLine);
			}

			// A set AnredeId that matches no entry in the list is skipped silently, and the name
			// is then written without salutation or first name.
			if (AnredeId != null)
			{
				Anrede r = anreden.Find(x => x.Id == AnredeId);
				if (r != null)
				{
					anrede = r.Bezeichnung;
					// "Herr" becomes "Herrn" in this heading; any other Bezeichnung is used
					// unchanged.
					erg.Append(anrede == "Herr" ? "Herrn" : anrede);
					// With no company the salutation gets its own line, otherwise it shares the
					// line with the name; e.g. no Firma, "Herr", Vorname "V", Nachname "N" gives
					// "Herrn" newline "V N", while Firma "F" gives "F" newline "Herrn V N".
					erg.Append(string.IsNullOrEmpty(Firma) ? Environment.NewLine : " ");
				}
			}

			// The first name is written only when a salutation was found, and is left out for the
			// two group salutations, so "Familie" with Nachname "N" gives "Familie" newline "N".
			if (!string.IsNullOrEmpty(anrede) && anrede != "Eheleute" && anrede != "Familie")
			{
				erg.Append(Vorname);
				erg.Append(" ");
			}

			erg.Append(Nachname);

			// Trimming removes the trailing space or newline left when Nachname is empty.
			string s = erg.ToString().Trim();
			if (string.IsNullOrEmpty(s)) { s = null; }
			return s;
		}

		/// <summary>
		/// Returns the letter salutation line for the entry matched by AnredeId, or null when
		/// AnredeId is null, unmatched or names an empty Bezeichnung.
		/// </summary>
		public string BaueFreieBriefanrede(List<Anrede> anreden)
		{
			string anrede = "";
			if (AnredeId != null)
			{
				Anrede r = anreden.Find(x => x.Id == AnredeId);
				if (r != null)
				{
					anrede = r.Bezeichnung;
				}
			}

			if (string.IsNullOrEmpty(anrede)) { return null; }

			// The checks run in order and the first hit wins: a Bezeichnung containing "Herr",
			// "Frau" and "und" together gets the two-person form before the plain "Herr" check
			// could catch it.
			if (anrede == "Eheleute") { return "Sehr geehrte Frau " + Nachname + ", sehr geehrter Herr " + Nachname + ","; }
			if (anrede.Contains("Herr") && anrede.Contains("Frau") && anrede.Contains("und")) { return "Sehr geehrte Frau " + Nachname + ", sehr geehrter Herr " + Nachname + ","; }
			// Any other Bezeichnung merely containing "Herr" gets the single male form, so "Herrn"
			// would match here too.
			if (anrede.Contains("Herr")) { return "Sehr geehrter Herr " + Nachname + ","; }
			if (anrede == "Frau") { return "Sehr geehrte Frau " + Nachname + ","; }
			if (anrede == "Fräulein") { return "Sehr geehrtes Fräulein " + Nachname + ","; }
			if (anrede == "Familie") { return "Sehr geehrte Familie " + Nachname + ","; }
			// A found but unrecognised Bezeichnung falls back to the generic form, which uses no
			// name.
			return "Sehr geehrte Damen und Herren,";
		}

		/// <summary>
		/// Returns a new record with "xxx" in the name, salutation and first-address fields and
		/// defaults everywhere else; it does not call Constructed.
		/// </summary>
		public static Adresse GetAdresseGelöscht()
		{
			return new Adresse { Firma = "xxx", Anrede = "xxx", AnredeFrei = "xxx", BriefanredeFrei = "xxx", Nachname = "xxx", Vorname = "xxx", Strasse1 = "xxx", Plz1 = "xxx", Ort1 = "xxx", Land1 = "xxx" };
		}

		/// <summary>
		/// The base-class Constructed call runs after the object exists, which the
		/// object-initializer path of GetAdresseGelöscht does not do.
		/// </summary>
		public static Adresse GetNewAdresse()
		{
			var n = new Adresse();
			n.Constructed();
			return n;
		}


		#region IComparable<Adresse> Implementierung

		/// <summary>
		/// Orders by the Id inherited from the base class only, so two records with the same Id
		/// compare equal whatever their names.
		/// </summary>
		public int CompareTo(Adresse other)
		{
			return Id.CompareTo(other.Id);
		}

		#endregion

		/// <summary>
		/// Sorts by Firma, then Nachname, then Vorname with culture-aware comparison;
		/// string.Compare puts a null field before any non-null text.
		/// </summary>
		public class NameComparer : IComparer<Adresse>
		{
			public int Compare(Adresse x, Adresse y)
			{
				// Null records are rejected with an exception instead of being ordered first or
				// last.
				if (x == null || y == null){ throw new ApplicationException("Ich kann nicht Null-Adressen vergleichen!");}
				int len = string.Compare(x.Firma, y.Firma, StringComparison.CurrentCulture);
				if (len == 0) {len = string.Compare(x.Nachname, y.Nachname, StringComparison.CurrentCulture);
												if (len == 0) {len = string.Compare(x.Vorname, y.Vorname, StringComparison.CurrentCulture); } }
				return len;
			}
		}

		#region Override

		/// <summary>
		/// Lists and combo boxes showing an address display its Bezeichnung, so a record with no
		/// names shows as an empty string.
		/// </summary>
		public override string ToString()
		{
			return Bezeichnung;
		}

		#endregion
	}

	#endregion

	#region Anrede

	/// <summary>
	/// Salutation entry whose Bezeichnung text the address methods compare against fixed words to
	/// build headings and letter salutations.
	/// </summary>
	[Serializable]
	public class Anrede : EditableViewModel, IComparable<Anrede>
	{
		#region Private Fields

		private string _bezeichnung;

		#endregion

		#region Properties

		public string Bezeichnung
		{
			get { return _bezeichnung; }
			set
			{
				if (value == _bezeichnung) { return; }
				_bezeichnung = value;
				OnPropertyChanged("Bezeichnung");
			}
		}

		#endregion

		#region IComparable<Anrede> Implementierung

		/// <summary>
		/// Orders entries alphabetically by Bezeichnung under the current culture.
		/// </summary>
		public int CompareTo(Anrede other)
		{
			return string.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
		}

		#endregion
	}

	#endregion
}
