/*
 * Holds one building with its billing periods, heating parameters and related lists as a bindable
 * object. Most setters return early on an unchanged value and otherwise raise a change
 * notification. Id, StringId, RuecklagenkontoId, BankkontoId and the two lists are plain
 * properties that raise none. Read-only properties derive display text and a heating-method flag
 * from stored values, and GetAbrechnungsperiode picks either the Hk or the Nk date pair.
 */
using System;
using System.Collections.Generic;
using Lib.Abrechnung;
using Lib.Enums;
using Lib.Model;

namespace Lib.DB.Update._2016
{
	public class Gebaude2016 : EditableViewModel2016
	{
		#region Properties

		public int Id { get; set; }
		public string StringId { get; set; }

		private string _nummer;
		public string Nummer
		{
			get { return _nummer; }
			set
			{
				if (value == _nummer) return;
				_nummer = value;
				OnPropertyChanged();
			}
		}

		private string _bezeichnung;
		public string Bezeichnung
		{
			get { return _bezeichnung; }
			set
			{
				if (value == _bezeichnung) return;
				_bezeichnung = value;
				OnPropertyChanged();
			}
		}

		private string _strasse;
		public string Strasse
		{
			get { return _strasse; }
			set
			{
				if (value == _strasse) return;
				_strasse = value;
				OnPropertyChanged();
			}
		}
		private string _plz;
		public string Plz
		{
			get { return _plz; }
			set
			{
				if (value == _plz) return;
				_plz = value;
				OnPropertyChanged();
			}
		}

		private string _ort;
		public string Ort
		{
			get { return _ort; }
			set
			{
				if (value == _ort) return;
				_ort = value;
				OnPropertyChanged();
			}
		}


		private bool _diffAbrZeitraume;
		// für ab V10.3.0, bisher wird hier 1 geschrieben!
		public bool DiffAbrZeitraume
		{
			get { return _diffAbrZeitraume; }
			set
			{
				if (value == _diffAbrZeitraume) return;
				_diffAbrZeitraume = value;
				OnPropertyChanged();
			}
		}
		private Abrechnungsart _heizkostenabrechnungTyp;
		public Abrechnungsart HeizkostenabrechnungTyp
		{
			get { return _heizkostenabrechnungTyp; }
			set
			{
				if (value == _heizkostenabrechnungTyp) return;
				_heizkostenabrechnungTyp = value;
				OnPropertyChanged("HkAbrechnungsart");
			}
		}

		/// <summary>
		/// The Nk and Hk period bounds are non-nullable DateTime values that start at
		/// DateTime.MinValue until set. Of the Vorjahr bounds further down, only the Hk pair is
		/// nullable.
		/// </summary>
		private DateTime _periodeVonNk;
		public DateTime PeriodeVonNk
		{
			get { return _periodeVonNk; }
			set
			{
				if (value.Equals(_periodeVonNk)) return;
				_periodeVonNk = value;
				OnPropertyChanged();
			}
		}

		private DateTime _periodeBisNk;
		public DateTime PeriodeBisNk
		{
			get { return _periodeBisNk; }
			set
			{
				if (value.Equals(_periodeBisNk)) return;
				_periodeBisNk = value;
				OnPropertyChanged();
			}
		}

		private DateTime _periodeVonHk; 
		public DateTime PeriodeVonHk
		{
			get { return _periodeVonHk; }
			set
			{
				if (value.Equals(_periodeVonHk)) return;
				_periodeVonHk = value;
				OnPropertyChanged();
			}
		}

		private DateTime _periodeBisHk; 
		public DateTime PeriodeBisHk
		{
			get => _periodeBisHk;
			set
			{
				if (value.Equals(_periodeBisHk)) return;
				_periodeBisHk = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// RuecklagenkontoId here and BankkontoId further down hold text keys without change
		/// notifications.
		/// </summary>
		public string RuecklagenkontoId { get; set; }


		/// <summary>
		/// Equals on double? treats null against null as unchanged, so clearing the balance
		/// repeatedly raises only one notification.
		/// </summary>
		private double? _ruecklagenSaldo;
		public double? RuecklagenSaldo
		{
			get { return _ruecklagenSaldo; }
			set
			{
				if (value.Equals(_ruecklagenSaldo)) return;
				_ruecklagenSaldo = value;
				OnPropertyChanged();
			}
		}

		private bool _printKontenentwicklung; 
		public bool PrintKontenentwicklung
		{
			get { return _printKontenentwicklung; }
			set
			{
				if (value == _printKontenentwicklung) return;
				_printKontenentwicklung = value;
				OnPropertyChanged();
			}
		}

		private string _appName;
		public string AppName
		{
			get { return _appName; }
			set
			{
				if (value == _appName) return;
				_appName = value;
				OnPropertyChanged();
			}
		}

		public string BankkontoId { get; set; }

		private DateTime _periodeVonNkVorjahr;
		public DateTime PeriodeVonNkVorjahr
		{
			get { return _periodeVonNkVorjahr; }
			set
			{
				if (value.Equals(_periodeVonNkVorjahr)) return;
				_periodeVonNkVorjahr = value;
				OnPropertyChanged();
			}
		}

		private DateTime _periodeBisNkVorjahr;
		public DateTime PeriodeBisNkVorjahr
		{
			get { return _periodeBisNkVorjahr; }
			set
			{
				if (value.Equals(_periodeBisNkVorjahr)) return;
				_periodeBisNkVorjahr = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// These two Hk bounds accept null, unlike PeriodeVonNkVorjahr and PeriodeBisNkVorjahr.
		/// </summary>
		private DateTime? _periodeVonHkVorjahr;
		public DateTime? PeriodeVonHkVorjahr
		{
			get { return _periodeVonHkVorjahr; }
			set
			{
				if (value.Equals(_periodeVonHkVorjahr)) return;
				_periodeVonHkVorjahr = value;
				OnPropertyChanged();
			}
		}

		private DateTime? _periodeBisHkVorjahr;
		public DateTime? PeriodeBisHkVorjahr
		{
			get { return _periodeBisHkVorjahr; }
			set
			{
				if (value.Equals(_periodeBisHkVorjahr)) return;
				_periodeBisHkVorjahr = value;
				OnPropertyChanged();
			}
		}


		private double _heizwert;
		public double Heizwert
		{
			get { return _heizwert; }
			set
			{
				if (value.Equals(_heizwert)) return;
				_heizwert = value;
				OnPropertyChanged();
			}
		}

		private double _brauchwassertemperatur;
		public double Brauchwassertemperatur
		{
			get { return _brauchwassertemperatur; }
			set
			{
				if (value.Equals(_brauchwassertemperatur)) return;
				_brauchwassertemperatur = value;
				OnPropertyChanged();
			}
		}

		private int _brauchwasser;
		public int Brauchwasser
		{
			get { return _brauchwasser; }
			set
			{
				if (value == _brauchwasser) return;
				_brauchwasser = value;
				OnPropertyChanged();
			}
		}


		private int _baujahr;
		public int Baujahr
		{
			get { return _baujahr; }
			set
			{
				if (value == _baujahr) return;
				_baujahr = value;
				OnPropertyChanged();
			}
		}

		private string _notiz;
		public string Notiz
		{
			get { return _notiz; }
			set
			{
				if (value == _notiz) return;
				_notiz = value;
				OnPropertyChanged();
			}
		}

		#endregion Properties

		/// <summary>
		/// Both lists are plain properties that stay null until assigned and raise no notification
		/// when replaced.
		/// </summary>
		public List<Wohnung> Wohnungen { get; set; }
		public List<Umlagekonto> Umlagekonten { get; set; }

		/// <summary>
		/// Casts the enum to its underlying number and returns true from 10 upward, e.g. a value of
		/// 12 gives true and 3 gives false.
		/// </summary>
		public bool HkAbrechnungsartIstNeu =>(int) HeizkostenabrechnungTyp >= 10;
		/// <summary>
		/// The text comes from the GetDescription extension applied to the current
		/// HeizkostenabrechnungTyp.
		/// </summary>
		public string HkAbrechnungsartText => HeizkostenabrechnungTyp.GetDescription();
		/// <summary>
		/// Joins the two with a separator, e.g. Nummer 7 and Bezeichnung Haus A give 7 - Haus A. A
		/// null part is treated as empty, so a null Nummer gives " - Haus A".
		/// </summary>
		public string BezeichnungMitNummer => Nummer + " - " + Bezeichnung;

		/// <summary>
		/// Gibt die gewünschte Abrechnungsperiode des Gebäudes zurück. 
		/// </summary>
		/// <param name="abrechnungsperiodeType">Gibt an welche Abrechnungsperiode (NK/HK) gewünscht wird.</param>
		/// <returns>Die Abrechnungsperiode</returns>
		public Periode GetAbrechnungsperiode(AbrechnungsperiodeType abrechnungsperiodeType)
		{
			// Only AbrechnungsperiodeType.Heizkosten selects the Hk pair; every other value falls
			// through to the Nk pair.
			if (abrechnungsperiodeType == AbrechnungsperiodeType.Heizkosten)
				return new Periode(PeriodeVonHk, PeriodeBisHk);
			return new Periode(PeriodeVonNk, PeriodeBisNk);
		}
	}
}
