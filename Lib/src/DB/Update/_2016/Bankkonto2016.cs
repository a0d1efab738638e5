/*
 * Holds one row of the BankKonten table as a bindable object. Every property except Id and
 * StringId raises a change notification named after itself. Each setter returns early when the
 * value is unchanged, so listeners only hear real changes. BankkontenManager2016 fills and reads
 * these properties in its fixed column order.
 */
using System;
using Lib.Model;
using Lib.Enums;

namespace Lib.DB.Update._2016
{
	class Bankkonto2016 : EditableViewModel2016//Bankkonto
	{
		#region Properties
		/// <summary>
		/// Id is the numeric table key and StringId is the text key stored in column bkID; neither
		/// raises notifications.
		/// </summary>
		public int Id { get; set; }
		public string StringId { get; set; }

		private string _blz;
		public string Blz
		{
			get { return _blz; }
			set
			{
				if (value == _blz) return;
				_blz = value;
				OnPropertyChanged();
			}
		}

		private string _kontonummer;
		public string Kontonummer
		{
			get { return _kontonummer; }
			set
			{
				if (value == _kontonummer) return;
				_kontonummer = value;
				OnPropertyChanged();
			}
		}

		private string _bic;
		public string Bic
		{
			get { return _bic; }
			set
			{
				if (value == _bic) return;
				_bic = value;
				OnPropertyChanged();
			}
		}

		private string _iban;
		public string Iban
		{
			get { return _iban; }
			set
			{
				if (value == _iban) return;
				_iban = value;
				OnPropertyChanged();
			}
		}

		private string _institut;
		public string Institut
		{
			get { return _institut; }
			set
			{
				if (value == _institut) return;
				_institut = value;
				OnPropertyChanged();
			}
		}

		private string _kontoinhaber;
		public string Kontoinhaber
		{
			get { return _kontoinhaber; }
			set
			{
				if (value == _kontoinhaber) return;
				_kontoinhaber = value;
				OnPropertyChanged();
			}
		}

		private int _onlinebanking;
		public int Onlinebanking
		{
			get { return _onlinebanking; }
			set
			{
				if (value == _onlinebanking) return;
				_onlinebanking = value;
				OnPropertyChanged();
			}
		}

		private string _benutzerkennung;
		public string Benutzerkennung
		{
			get { return _benutzerkennung; }
			set
			{
				if (value == _benutzerkennung) return;
				_benutzerkennung = value;
				OnPropertyChanged();
			}
		}

		private string _parentId;
		public string ParentId
		{
			get { return _parentId;}
			set
			{
				if (value == _parentId) return;
				_parentId = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The manager's SelectFuerGebäudeRücklagen selects accounts with Virtual set only when
		/// their ParentId matches the given building.
		/// </summary>
		private bool _virtual;
		public bool Virtual
		{
			get { return _virtual; }
			set
			{
				if (value == _virtual) return;
				_virtual = value;
				OnPropertyChanged();
			}
		}

		private double _saldo;
		public double Saldo
		{
			get { return _saldo; }
			set
			{
				// double.Equals treats two NaN values as equal, so storing NaN again raises
				// nothing, unlike a plain == test.
				if (value.Equals(_saldo)) return;
				_saldo = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Formats Saldo as currency using the current culture, e.g. 1234.5 may show as 1.234,50 €
		/// under a German culture.
		/// </summary>
		public string SaldoString => Saldo.ToString("C");

		private string _gläubigerId;
		public string GläubigerId
		{
			get { return _gläubigerId; }
			set
			{
				if (value == _gläubigerId) return;
				_gläubigerId = value;
				OnPropertyChanged();
			}
		}

		private bool _sammelimport;
		public bool Sammelimport
		{
			get { return _sammelimport; }
			set
			{
				if(value == _sammelimport) return;
				_sammelimport = value;
				OnPropertyChanged();
			}
		}
		#endregion Properties
	}
}
