/*
 * Wraps one Bankkonto as a bindable row with its display text, owner and balance as a decimal. Ini
 * copies these values from the account and is called again when the account is updated.
 */
using System;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.frmDashboard;

public class Banksaldo : BaseViewModel
{
	private Bankkonto _bankkonto;
	private string _bezeichnung;
	private string _inhaber;
	private decimal _saldo;

	public Banksaldo(Bankkonto bankkonto)
	{
		Ini(bankkonto);
	}

	/// <summary>
	/// The account must be non-null, since its members are read directly; values that are unchanged
	/// raise no notification.
	/// </summary>
	public void Ini(Bankkonto bankkonto)
	{
		Bankkonto = bankkonto;
		Bezeichnung = bankkonto.DisplayTextohneSaldo;
		Inhaber = bankkonto.Kontoinhaber;
		Saldo = Convert.ToDecimal(bankkonto.Saldo);
	}

	public Bankkonto Bankkonto
	{
		get => _bankkonto;
		// Unlike the other properties, this setter raises no change notification.
		set
		{
			if (Equals(value, _bankkonto)) return;
			_bankkonto = value;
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

	public string Inhaber
	{
		get => _inhaber;
		set
		{
			if (value == _inhaber) return;
			_inhaber = value;
			OnPropertyChanged(nameof(Inhaber));
		}
	}

	public decimal Saldo
	{
		get => _saldo;
		set
		{
			if (value == _saldo) return;
			_saldo = value;
			OnPropertyChanged(nameof(Saldo));
		}
	}
}
