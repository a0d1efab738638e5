/*
 * Models a bank account in two layers: the base holds bank code, account number, BIC, IBAN and
 * institute with derived display and validity values, and the derived account adds owner, balance,
 * online banking, flags and bank-day settings. Setters notify only on real changes, and the IBAN
 * setter also clears a cached computed BIC so the next read of BicBerechnet recomputes it through
 * BankHelper. Bank-day counts resolve in a fixed order: manual values, then the BacAccount values,
 * then defaults chosen by SepacoreTyp. Accounts sort non-empty first, then by whether an IBAN
 * exists, then by IBAN text and institute.
 */
using Lib.Annotations;
using Lib.Enums;
using Lib.Extensions;
using Lib.Helpers;
using Lib.ViewModels;
using System;

namespace Lib.Model
{

	#region BankkontoBase

	[Serializable]
	public class BankkontoBase : EditableViewModel
	{
		#region Private Fields

		private string _blz;
		private string _kontonummer;
		private string _bic;
		private string _iban;
		private string _institut;
		/// <summary>
		/// Cache for the BIC derived from Iban; null means not yet computed, and the Iban setter
		/// resets it.
		/// </summary>
		private string _bicBerechnet;


		#endregion

		public string Blz
		{
			get { return _blz; }
			set
			{
				if (value == _blz) { return; }
				_blz = value;
				OnPropertyChanged("Blz");
			}
		}


		public string Kontonummer
		{
			get { return _kontonummer; }
			set
			{
				if (value == _kontonummer) { return; }
				_kontonummer = value;
				OnPropertyChanged("Kontonummer");
			}
		}


		public string Bic
		{
			get { return _bic; }
			set
			{
				if (value == _bic) { return; }
				_bic = value;
				OnPropertyChanged("Bic");
			}
		}


		public string Iban
		{
			get { return _iban; }
			set
			{
				if (value == _iban) { return; }
				_iban = value;
				// Clearing the cache here keeps BicBerechnet from returning a BIC derived from the
				// previous IBAN.
				_bicBerechnet = null;
				OnPropertyChanged("Iban");
			}
		}


		public string Institut
		{
			get { return _institut; }
			set
			{
				if (value == _institut) { return; }
				_institut = value;
				OnPropertyChanged("Institut");
			}
		}

		/// <summary>
		/// Formats the IBAN through the GetIbanString extension for display; a null IBAN shows as
		/// an empty string.
		/// </summary>
		public string IbanAnzeige
		{
			get
			{
				if (Iban != null) return Iban.GetIbanString();
				return "";
			}
		}

		public bool IbanIsValid { get { return BankHelper.IsIbanValid(Iban); } }

		/// <summary>
		/// An entered Bic always wins; otherwise the BIC is derived from the IBAN once and cached,
		/// but only when the trimmed IBAN is longer than nine characters, so a short or null IBAN
		/// yields null.
		/// </summary>
		public string BicBerechnet
		{
			get
			{
				if (!string.IsNullOrEmpty(Bic)) return Bic;
				if (_bicBerechnet == null && Iban != null && Iban.Trim().Length > 9)
				{
					_bicBerechnet = BankHelper.GetBicFromIban(Iban);
				}
				return _bicBerechnet;
			}
		}


		/// <summary>
		/// Tied entirely to IbanIsValid; no BIC or other field is checked.
		/// </summary>
		public bool IstSepaFähig { get { return IbanIsValid; } }
	}

	#endregion

	[Serializable]
	public class Bankkonto : BankkontoBase, IComparable<Bankkonto>
	{
		#region Private Felder

		private string _kontoinhaber;
		private bool _onlinebanking;
		private double _saldo;
		private bool _istVerwalterBankkonto;
		private int? _adresseId;
		private string _benutzerkennung;
		private string _gläubigerId;
		private bool _sammelimport;
		private int? _banktageMaxManuell;
		private int? _banktageMinManuell;
		private bool _banktageManuell;
		private Sepacore _sepacoreTyp;
		private bool _istHauptkonto;

		#endregion

		#region Public Properties

		public int? AdresseId
		{
			get { return _adresseId; }
			set
			{
				if (value == _adresseId) { return; }
				_adresseId = value;
				OnPropertyChanged("AdresseId");
			}
		}


		public string Kontoinhaber
		{
			get { return _kontoinhaber; }
			set
			{
				if (value == _kontoinhaber) { return; }
				_kontoinhaber = value;
				OnPropertyChanged("Kontoinhaber");
			}
		}


		public bool Onlinebanking
		{
			get { return _onlinebanking; }
			set
			{
				if (value == _onlinebanking) { return; }
				_onlinebanking = value;
				OnPropertyChanged("Onlinebanking");
			}
		}


		public string Benutzerkennung
		{
			get { return _benutzerkennung; }
			set
			{
				if (value == _benutzerkennung) { return; }
				_benutzerkennung = value;
				OnPropertyChanged("Benutzerkennung");
			}
		}


		public double Saldo
		{
			get { return _saldo; }
			set
			{
				if (value.Equals(_saldo)) { return; }
				_saldo = value;
				OnPropertyChanged("Saldo");
			}
		}


		public string GläubigerId
		{
			get { return _gläubigerId; }
			set
			{
				if (value == _gläubigerId) { return; }
				_gläubigerId = value;
				OnPropertyChanged("GläubigerId");
			}
		}

		public Sepacore SepacoreTyp
		{
			get { return _sepacoreTyp; }
			set
			{
				if (value == _sepacoreTyp) { return; }
				_sepacoreTyp = value;
				OnPropertyChanged("SepacoreTyp");
			}
		}


		public bool Sammelimport
		{
			get { return _sammelimport; }
			set
			{
				if (value == _sammelimport) { return; }
				_sammelimport = value;
				OnPropertyChanged("Sammelimport");
			}
		}


		public bool IstVerwalterBankkonto
		{
			get { return _istVerwalterBankkonto; }
			set
			{
				if (value == _istVerwalterBankkonto) { return; }
				_istVerwalterBankkonto = value;
				OnPropertyChanged("IstVerwalterBankkonto");
			}
		}


		public bool IstHauptkonto
		{
			get { return _istHauptkonto; }
			set
			{
				if (value == _istHauptkonto) { return; }
				_istHauptkonto = value;
				OnPropertyChanged("IstHauptkonto");
			}
		}

		public bool BanktageManuell
		{
			get { return _banktageManuell; }
			set
			{
				if (value == _banktageManuell) { return; }
				_banktageManuell = value;
				OnPropertyChanged("BanktageManuell");
			}
		}


		public int? BanktageMinManuell
		{
			get { return _banktageMinManuell; }
			set
			{
				if (value == _banktageMinManuell) { return; }
				_banktageMinManuell = value;
				OnPropertyChanged("BanktageMinManuell");
			}
		}


		public int? BanktageMaxManuell
		{
			get { return _banktageMaxManuell; }
			set
			{
				if (value == _banktageMaxManuell) { return; }
				_banktageMaxManuell = value;
				OnPropertyChanged("BanktageMaxManuell");
			}
		}

		/// <summary>
		/// Effective minimum bank days; see GetBanktage for the order in which sources are tried.
		/// </summary>
		public int Banktage { get { return GetBanktage(); } }

		public int BanktageMax { get { return GetMaxBanktage(); } }

		public int? BanktageBacAccount { get; set; }

		public int? BanktageMaxBacAccount { get; set; }

		#endregion
	
		/// <summary>
		/// Defaults used when neither manual nor BacAccount values are set: 6 minimum and 14
		/// maximum when SepacoreTyp is NichtAngegeben, otherwise 3 and 15.
		/// </summary>
		private int BanktageSepacore 
		{ get { return SepacoreTyp == Sepacore.NichtAngegeben ? 6 : 3; } }

		private int BanktageMaxSepacore 
		{ get { return SepacoreTyp == Sepacore.NichtAngegeben ? 14 : 15; } }

		/// <summary>
		/// A manual minimum counts only while BanktageManuell is true; e.g. BanktageManuell false
		/// with BanktageMinManuell 2 and BanktageBacAccount null falls through to the default,
		/// giving 3 or 6.
		/// </summary>
		private int GetBanktage()
		{
			if (BanktageManuell && BanktageMinManuell != null) { return (int)BanktageMinManuell; }
			if (BanktageBacAccount != null) { return (int)BanktageBacAccount; }
			return BanktageSepacore;
		}

		/// <summary>
		/// Same precedence as GetBanktage, applied to the maximum, so manual, BacAccount and
		/// default values can mix between minimum and maximum.
		/// </summary>
		private int GetMaxBanktage()
		{
			if (BanktageManuell && BanktageMaxManuell != null) { return (int)BanktageMaxManuell; }
			if (BanktageMaxBacAccount != null) { return (int)BanktageMaxBacAccount; }
			return BanktageMaxSepacore;
		}

		/// <summary>
		/// Formats the balance as currency under the current culture.
		/// </summary>
		public string SaldoString { get { return Saldo.ToString("C"); } }

		public string OnlinebankingString { get { return Onlinebanking ? "HBCI / FinTS" : "Nein"; } }

		public string DisplayTextohneSaldo { get { return Institut + " (" + IbanAnzeige + ")"; } }
		
		[NotNull]
		public string DisplayText { get { return DisplayTextohneSaldo + " (Saldo: " + SaldoString + ")"; } }


		#region Override

		public override string ToString()
		{
			return DisplayText;
		}

		#endregion


		/// <summary>
		/// MemberwiseClone copies field values, so the clone shares every referenced object with
		/// the original while later assignments to either stay separate.
		/// </summary>
		public Bankkonto ShallowCopy()
		{
			return (Bankkonto)MemberwiseClone();
		}

		/// <summary>
		/// Empty means no usable IBAN and no institute; Blz, account number and owner are not
		/// considered.
		/// </summary>
		public bool IsEmpty { get { return string.IsNullOrWhiteSpace(Iban) && string.IsNullOrEmpty(Institut); } }

		/// <summary>
		/// Concatenating treats nulls as empty, so the account counts as fully empty when these
		/// five fields are null or only whitespace.
		/// </summary>
		public bool IstLeerKomplett { get { return (Blz + Kontonummer + Iban + Institut + Kontoinhaber).Trim().Length == 0; } }

		/// <summary>
		/// A new account counts as changed only once something has been entered, so a blank new
		/// account is not reported as changed.
		/// </summary>
		public bool IsChanged
		{
			get { return (EditState == EditState.Modified) || (EditState == EditState.New && !IstLeerKomplett); }
		}


		#region IComparable<Bankkonto> Implementierung

		public int CompareTo([NotNull] Bankkonto other)
		{
			// false sorts before true, so non-empty accounts come first, and within them accounts
			// with an IBAN come before those without.
			int erg = IsEmpty.CompareTo(other.IsEmpty);
			if (erg == 0) { erg = string.IsNullOrEmpty(Iban).CompareTo(string.IsNullOrEmpty(other.Iban)); }
			if (erg == 0) { erg = string.Compare(Iban, other.Iban, StringComparison.CurrentCulture); }
			if (erg == 0) { erg = string.Compare(Institut, other.Institut, StringComparison.CurrentCulture); }
			return erg;
		}
		
		#endregion


	}
}
