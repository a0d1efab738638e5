/*
 * Holds one booking as a bindable object whose setters return early on an unchanged value and
 * otherwise raise a change notification named after the property. Value types are compared with
 * ==, while doubles, dates and nullable doubles use Equals. This keeps the early return working
 * for NaN and for null nullable values. Only Id is a plain property without notification.
 */
using System;
using Lib.Model;

namespace Lib.DB.Update._2016
{
	class Buchung2016 : EditableViewModel2016 // Buchung
	{
		/// <summary>
		/// Einnahmeart starts as Sonstiges instead of the enum default. The assignment runs through
		/// the setter, so it calls OnPropertyChanged only if Sonstiges differs from the default
		/// value.
		/// </summary>
		public Buchung2016()
		{
			Einnahmeart = Enums.EinnahmeArt.Sonstiges;
		}

		#region Properties
		public string Id { get; set; }

		private string _gebaudeId;
		public string GebaudeId
		{
			get { return _gebaudeId; }
			set
			{
				if (value == _gebaudeId) return;
				_gebaudeId = value;
				OnPropertyChanged();
			}
		}

		private string _kontoId;
		public string KontoId
		{
			get { return _kontoId; }
			set
			{
				if (value == _kontoId) return;
				_kontoId = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The lifted == on int? treats two nulls as equal and a null against a number as unequal.
		/// Clearing the account therefore raises one notification, and clearing it again raises
		/// none.
		/// </summary>
		private int? _gebaudekontoId;
		/// <summary>
		/// Falls die Kosten auf ein Gebäudekonto gebucht werden (werden müssen!)
		/// muss hier die Id dieses Kontos gesetzt werden.
		/// <remarks>Da die Kostenkonten in der Datenbank durch 'Int64, Identity, Key' definiert werden, bezeichnen wir KostenkontoId als int</remarks>
		/// </summary>
		public int? GebaudekontoId
		{
			get => _gebaudekontoId;
			set
			{
				if (value == _gebaudekontoId) return;
				_gebaudekontoId = value;
				OnPropertyChanged();
			}
		}

		private string _bankkontoStringId;
		public string BankkontoStringId
		{
			get { return _bankkontoStringId; }
			set
			{
				if (value == _bankkontoStringId) return;
				_bankkontoStringId = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// DateTime.Equals compares ticks only, so the same instant with a different Kind counts as
		/// unchanged and raises nothing.
		/// </summary>
		private DateTime _buchungsdatum;
		public DateTime Buchungsdatum
		{
			get { return _buchungsdatum; }
			set
			{
				if (value.Equals(_buchungsdatum)) return;
				_buchungsdatum = value;
				OnPropertyChanged();
			}
		}

		private DateTime _erfassungsdatum;
		public DateTime Erfassungsdatum
		{
			get { return _erfassungsdatum; }
			set
			{
				if (value.Equals(_erfassungsdatum)) return;
				_erfassungsdatum = value;
				OnPropertyChanged();
			}
		}


		private double _betrag;
		public double Betrag
		{
			get { return _betrag; }
			set
			{
				if (value.Equals(_betrag)) return;
				_betrag = value;
				OnPropertyChanged();
			}
		}

		private string _buchungstext;
		public string Buchungstext
		{
			get { return _buchungstext; }
			set
			{
				if (value == _buchungstext) return;
				_buchungstext = value;
				OnPropertyChanged();
			}
		}

		private Enums.Buchungstyp _buchungstyp;
		public Enums.Buchungstyp Buchungstyp
		{
			get { return _buchungstyp; }
			set
			{
				if (value == _buchungstyp) return;
				_buchungstyp = value;
				OnPropertyChanged();
			}
		}

		private Enums.Buchungsart _buchungsart;
		public Enums.Buchungsart Buchungsart
		{
			get { return _buchungsart; }
			set
			{
				if (value == _buchungsart) return;
				_buchungsart = value;
				OnPropertyChanged();
			}
		}
		private Enums.EinnahmeArt _einnahmeart;
		public Enums.EinnahmeArt Einnahmeart
		{
			get { return _einnahmeart; }
			set
			{
				if (value == _einnahmeart) return;
				_einnahmeart = value;
				OnPropertyChanged();
			}
		}

		private double _menge;
		public double Menge
		{
			get { return _menge; }
			set
			{
				if (value.Equals(_menge)) return;
				_menge = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Nullable Equals returns true for null against null and compares the numbers when both
		/// have values, e.g. 5.0 against null counts as a change.
		/// </summary>
		private double? _gesamtbetrag;
		public double? Gesamtbetrag
		{
			get { return _gesamtbetrag; }
			set
			{
				if (value.Equals(_gesamtbetrag)) return;
				_gesamtbetrag = value;
				OnPropertyChanged();
			}
		}

		private string _beleg;
		public string Beleg
		{
			get { return _beleg; }
			set
			{
				if (value == _beleg) return;
				_beleg = value;
				OnPropertyChanged();
			}
		}

		private string _stornoId;
		public string StornoId
		{
			get { return _stornoId; }
			set
			{
				if (value == _stornoId) return;
				_stornoId = value;
				OnPropertyChanged();
			}
		}

		private bool _mahnung;
		public bool Mahnung
		{
			get { return _mahnung; }
			set
			{
				if (value == _mahnung) return;
				_mahnung = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// HndType is a plain int that starts at 0, while HndValue below is nullable and starts as
		/// null.
		/// </summary>
		private int _hndType;
		public int HndType
		{
			get { return _hndType; }
			set
			{
				if (value == _hndType) return;
				_hndType = value;
				OnPropertyChanged();
			}
		}

		private double? _hndValue;
		public double? HndValue
		{
			get { return _hndValue; }
			set
			{
				if (value.Equals(_hndValue)) return;
				_hndValue = value;
				OnPropertyChanged();
			}
		}
		#endregion Properties
	}
}
