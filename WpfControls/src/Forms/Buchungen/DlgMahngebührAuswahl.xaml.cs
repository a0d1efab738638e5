/*
 * Lets the user enter a dunning fee in a modal dialog and hands it back through GetMahngebühr. The
 * entered amount lives in the view model's Betrag and is copied to the public Mahgebühr field only
 * when OK is pressed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels.frmBuchungen;
using WpfElements;

namespace WpfControls.Forms.Buchungen;

public partial class DlgMahngebührAuswahl
{
	[NotNull]
	private readonly MahngebührauswahlViewModel _model;

	/// <summary>
	/// Stays null unless OK is pressed with a positive amount.
	/// </summary>
	public double? Mahgebühr;

	public static double? GetMahngebühr(Window owner)
	{
		var dlg = new DlgMahngebührAuswahl { Owner = owner };
		dlg.ShowDialog();

		return dlg.Mahgebühr;
	}

	public DlgMahngebührAuswahl()
	{
		InitializeComponent();
		_model = new MahngebührauswahlViewModel();
		DataContext = _model;
	}

	private void BtnOk_OnClick(object sender, RoutedEventArgs e)
	{
		try
		{
			// A Betrag of 0 or less leaves Mahgebühr null, so the caller gets the same result as
			// for Cancel, whereas 2.5 would be returned as 2.5.
			if (_model.Betrag > 0)
				Mahgebühr = _model.Betrag;

			Close();
		}
		catch (Exception ex)
		{
			ShowException(ex, "Fehler");
		}
	}

	private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
	{
		Close();
	}

	private void ShowHelp()
	{
		Hilfe.Show(HilfeId.MahnStufen);
	}

	private void DlgMahngebührAuswahl_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
	{
		if (e.Key != Key.F1)
			return;

		e.Handled = true;
		ShowHelp();
	}

	private void ShowException(Exception ex, string caption = "Fehler")
	{
		MessageBoxEx.ShowException(this, ex, caption);
	}
}
