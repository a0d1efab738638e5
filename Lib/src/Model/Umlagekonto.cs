/*
 * Models one account with building, allocation-key, tax and fuel ids, percentages and balances as
 * a serializable, bindable object whose backed setters notify only on change. A calculated region
 * holds plain auto-properties for balances and related objects: keys, tax, fuel, bookings, stock
 * helpers and measurements. These are not notified, and several read-only properties derive from
 * them. Four fixed account numbers (4500, 4597, 4598, 4599) mark system accounts. GetNewKonto
 * builds the default new account, IstEmpty compares an account with a fresh default, and GetClone
 * returns a shallow copy.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Constants;
using Lib.Helpers;
using Lib.Manager;
using Lib.Parameters;
using Lib.ViewModels;

namespace Lib.Model
{
	[Serializable]
	public class Umlagekonto : EditableViewModel, IComparable<Umlagekonto>
	{
		#region fields

		private int? _gebäudeId;
		private int? _umlageschluesselId1;
		private int? _umlageschluesselId2;
		private int? _steuertypId;
		private int? _steuerkategorieId;
		private string _nummer;
		private string _bezeichnung;
		private string _standardbuchungstext;
		private bool _umlagefähig;
		private int _umlageprozent;
		private int _umlageprozent1;
		private bool _istUnterkonto;
		private bool _istRücklage;
		private bool _istNebenkosten;
		private bool _istWegEinnahme;
		private double _saldoVorjahr;
		private double _wpAktJahr;
		private double _wpVorjahr;
		private int? _brennstoffId;
		private bool _lagerfähig;
		private string _verbrauchseinheit;
		private bool _vermögensbericht;
		private bool _ausnahmeEigentümer;
		private double _endbestand;

		#endregion

		#region Properties

		#region foreign keys

		public int? GebäudeId
		{
			get => _gebäudeId;
			set
			{
				if (value == _gebäudeId) return;
				_gebäudeId = value;
				OnPropertyChanged(nameof(GebäudeId));
			}
		}

		public int? UmlageschlüsselId1
		{
			get => _umlageschluesselId1;
			set
			{
				if (value == _umlageschluesselId1) return;
				_umlageschluesselId1 = value;
				OnPropertyChanged(nameof(UmlageschlüsselId1));
			}
		}

		public int? UmlageschlüsselId2
		{
			get => _umlageschluesselId2;
			set
			{
				if (value == _umlageschluesselId2) return;
				_umlageschluesselId2 = value;
				OnPropertyChanged(nameof(UmlageschlüsselId2));
			}
		}

		public int? MwstTypId
		{
			get => _steuertypId;
			set
			{
				if (value == _steuertypId) return;
				_steuertypId = value;
				OnPropertyChanged(nameof(MwstTypId));
			}
		}

		public int? SteuerkategorieId
		{
			get => _steuerkategorieId;
			set
			{
				if (value == _steuerkategorieId) return;
				_steuerkategorieId = value;
				OnPropertyChanged(nameof(SteuerkategorieId));
			}
		}

		public int? BrennstoffId
		{
			get => _brennstoffId;
			set
			{
				if (value == _brennstoffId) return;
				_brennstoffId = value;
				OnPropertyChanged(nameof(BrennstoffId));
			}
		}

		#endregion

		public string Nummer
		{
			get => _nummer;
			set
			{
				if (value == _nummer) return;
				_nummer = value;
				OnPropertyChanged(nameof(Nummer));
			}
		}

		public string Bezeichnung
		{
			get => _bezeichnung;
			set
			{
				if (value == _bezeichnung) return;
				_bezeichnung = value;
				OnPropertyChanged(nameof(Bezeichnung));
			}
		}

		public string Standardbuchungstext
		{
			get => _standardbuchungstext;
			set
			{
				if (value == _standardbuchungstext)
					return;
				_standardbuchungstext = value;
				OnPropertyChanged(nameof(Standardbuchungstext));
			}
		}

		public string Verbrauchseinheit
		{
			get => _verbrauchseinheit;
			set
			{
				if (value == _verbrauchseinheit)
					return;
				_verbrauchseinheit = value;
				OnPropertyChanged(nameof(Verbrauchseinheit));
			}
		}

		public bool Umlagefähig
		{
			get => _umlagefähig;
			set
			{
				if (value == _umlagefähig) return;
				_umlagefähig = value;
				OnPropertyChanged(nameof(Umlagefähig));
			}
		}

		public int Umlageprozent
		{
			get => _umlageprozent;
			set
			{
				if (value == _umlageprozent) return;
				_umlageprozent = value;
				OnPropertyChanged(nameof(Umlageprozent));
			}
		}

		public int Umlageprozent1
		{
			get => _umlageprozent1;
			set
			{
				if (value == _umlageprozent1)
					return;
				_umlageprozent1 = value;
				OnPropertyChanged(nameof(Umlageprozent1));
			}
		}

		/// <summary>
		/// Always the remainder of Umlageprozent1 up to 100, so the two split shares sum to 100;
		/// for example, 70 gives 30. It is not notified when Umlageprozent1 changes.
		/// </summary>
		public int Umlageprozent2 => 100 - Umlageprozent1;

		/// <summary>
		/// Dividing by 100d forces floating-point division, so 80 becomes 0.8 instead of integer 0.
		/// </summary>
		public double Umlageanteil => Umlageprozent / 100d;

		public double Umlageanteil1 => Umlageprozent1 / 100d;

		public double Umlageanteil2 => Umlageprozent2 / 100d;

		public bool IstUnterkonto
		{
			get => _istUnterkonto;
			set
			{
				if (value.Equals(_istUnterkonto)) return;
				_istUnterkonto = value;
				OnPropertyChanged(nameof(IstUnterkonto));
			}
		}

		public bool IstRücklage
		{
			get => _istRücklage;
			set
			{
				if (value.Equals(_istRücklage)) return;
				_istRücklage = value;
				OnPropertyChanged(nameof(IstRücklage));
			}
		}

		public bool IstNebenkosten
		{
			get => _istNebenkosten;
			set
			{
				if (value.Equals(_istNebenkosten)) return;
				_istNebenkosten = value;
				OnPropertyChanged(nameof(IstNebenkosten));
			}
		}

		public bool IstWegEinnahme
		{
			get => _istWegEinnahme;
			set
			{
				if (value.Equals(_istWegEinnahme)) return;
				_istWegEinnahme = value;
				OnPropertyChanged(nameof(IstWegEinnahme));
			}
		}

		public bool Lagerfähig
		{
			get => _lagerfähig;
			set
			{
				if (value == _lagerfähig) return;
				_lagerfähig = value;
				OnPropertyChanged(nameof(Lagerfähig));
			}
		}

		public double SaldoVorjahr
		{
			get => _saldoVorjahr;
			set
			{
				if (value.Equals(_saldoVorjahr)) return;
				_saldoVorjahr = value;
				OnPropertyChanged(nameof(SaldoVorjahr));
			}
		}

		public double WpAktJahr
		{
			get => _wpAktJahr;
			set
			{
				if (value.Equals(_wpAktJahr)) return;
				_wpAktJahr = value;
				OnPropertyChanged(nameof(WpAktJahr));
			}
		}

		public double WpVorjahr
		{
			get => _wpVorjahr;
			set
			{
				if (value.Equals(_wpVorjahr)) return;
				_wpVorjahr = value;
				OnPropertyChanged(nameof(WpVorjahr));
			}
		}

		public bool Vermögensbericht
		{
			get => _vermögensbericht;
			set
			{
				if (value == _vermögensbericht)
					return;
				_vermögensbericht = value;
				OnPropertyChanged(nameof(Vermögensbericht));
			}
		}

		public bool AusnahmeEigentümer
		{
			get => _ausnahmeEigentümer;
			set
			{
				if (value == _ausnahmeEigentümer)
					return;
				_ausnahmeEigentümer = value;
				OnPropertyChanged(nameof(AusnahmeEigentümer));
			}
		}

		public double Endbestand
		{
			get => _endbestand;
			set
			{
				if (value.Equals(_endbestand)) return;
				_endbestand = value;
				OnPropertyChanged(nameof(Endbestand));
			}
		}

		#region calculated

		/// <summary>
		/// The properties in this region only store values, with no change notification.
		/// </summary>
		public double SaldoAktJahr { get; set; }

		public bool IstGlobal { get; set; }

		/// <summary>
		/// Exact comparison with 0.0, so a tiny rounding remainder such as 0.0000001 counts as not
		/// empty.
		/// </summary>
		public bool WpLeer => SaldoVorjahr.Equals(0) && WpVorjahr.Equals(0) && WpAktJahr.Equals(0);

		public double SaldoGesamt { get; set; }

		public Umlageschlüssel Umlageschlüssel1 { get; set; }

		public Umlageschlüssel Umlageschlüssel2 { get; set; }

		/// <summary>
		/// The null-conditional yields null when no key object has been assigned.
		/// </summary>
		public string Umlageschlüssel1Bezeichnung => Umlageschlüssel1?.Bezeichnung;

		public string Umlageschlüssel2Bezeichnung => Umlageschlüssel2?.Bezeichnung;

		public Mwst Mwst { get; set; }

		/// <summary>
		/// Null parts concatenate as empty, so an account with only Nummer 4500 shows "4500 - ".
		/// </summary>
		public string BezeichnungMitNummer => Nummer + " - " + Bezeichnung;

		/// <summary>
		/// Matches any of the four fixed numbers by exact ordinal string equality, so "4500 " with
		/// a trailing space does not count.
		/// </summary>
		public bool IsSystemKonto
			=> IstBrennstoffkosten || IstHeizanlage || IstWarmwasseraufbereitung || IstHeizkosten;


		public bool IstBrennstoffkosten => Nummer == "4500";

		public Brennstoff Brennstoff { get; set; }

		/// <summary>
		/// Requires the own Lagerfähig flag. With no Brennstoff assigned that flag alone decides;
		/// with one assigned, it must also be IstVorratsbrennstoff.
		/// </summary>
		public bool LagerfähigAll =>
			Lagerfähig && (Brennstoff == null || Brennstoff.IstVorratsbrennstoff);


		public bool IstWarmwasseraufbereitung => Nummer == "4598";

		public bool IstHeizkosten => Nummer == "4599";

		public bool IstHeizanlage => Nummer == "4597";

		public bool GehörtZuHeizanlage => IstHeizanlage || IstUnterkonto;

		public bool IstWwOderHk => IstWarmwasseraufbereitung || IstHeizkosten;

		public List<Buchung> Buchungen { get; set; }

		public List<MwstPeriode> MwstPerioden { get; set; }

		public LagerberechnungHelper Lagerhelper1 { get; set; }

		public LagerberechnungHelper Lagerhelper2 { get; set; }

		public List<UmlagekontoBestand> Messungen { get; set; }

		#endregion

		#endregion

		#region Methods

		/// <summary>
		/// Culture-sensitive text ordering, not numeric, so "10" sorts before "9". A null other
		/// throws a NullReferenceException.
		/// </summary>
		public int CompareTo([NotNull] Umlagekonto other) =>
			string.Compare(Nummer, other.Nummer, StringComparison.CurrentCulture);

		public override string ToString() => $"{Nummer} {Bezeichnung} {Id}";

		/// <summary>
		/// MemberwiseClone is shallow: the lists, helpers and related objects are shared between
		/// the copy and the original.
		/// </summary>
		public Umlagekonto GetClone() => (Umlagekonto)MemberwiseClone();

		[NotNull]
		public static Umlagekonto GetNewKonto()
		{
			// The initializer runs every setter first, and only afterwards is Constructed called
			// on the finished object.
			var konto = new Umlagekonto
			{
				Umlagefähig = true,
				Umlageprozent = 100,
				Umlageprozent1 = 100,
				IstNebenkosten = true,
				MwstTypId = SteuertypManager.KeineMwstId,
				SteuerkategorieId = 1,
				UmlageschlüsselId1 = UmlageschlüsselIds.Keiner,
				UmlageschlüsselId2 = UmlageschlüsselIds.Keiner
			};
			konto.Constructed();
			return konto;
		}

		[NotNull]
		public static Umlagekonto GetNewKontoOhneMwst()
		{
			var konto = GetNewKonto();
			// Identical to GetNewKonto except for a null tax type id; IstEmpty still compares
			// against GetNewKonto, not against this variant.
			konto.MwstTypId = null;
			return konto;
		}

		/// <summary>
		/// Builds a fresh default on each call and compares only the fields that GetNewKonto sets,
		/// plus the three texts, which must be null or empty. Umlageprozent1, GebäudeId, the other
		/// flags and the balances are not compared, so an account that differs only there still
		/// counts as empty.
		/// </summary>
		public bool IstEmpty()
		{
			var emptyKonto = GetNewKonto();
			return Umlagefähig == emptyKonto.Umlagefähig &&
			       Umlageprozent == emptyKonto.Umlageprozent &&
			       IstNebenkosten == emptyKonto.IstNebenkosten &&
			       MwstTypId == emptyKonto.MwstTypId &&
			       UmlageschlüsselId1 == emptyKonto.UmlageschlüsselId1 &&
			       UmlageschlüsselId2 == emptyKonto.UmlageschlüsselId2 &&
			       SteuerkategorieId == emptyKonto.SteuerkategorieId &&
			       string.IsNullOrEmpty(Nummer) && string.IsNullOrEmpty(Bezeichnung) &&
			       string.IsNullOrEmpty(Standardbuchungstext);
		}

		#endregion
	}
}
