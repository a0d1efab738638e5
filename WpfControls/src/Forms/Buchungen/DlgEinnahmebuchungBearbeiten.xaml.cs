/*
 * Edits an income booking in a modal dialog whose data context is an EinnahmeBearbeitenViewModel
 * built from the booking. OK calls BuchungFüllen and closes only when it succeeds, while an
 * exception is shown and keeps the dialog open. Close leaves without calling the view model, and
 * F1 opens the income-booking help.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;
using Lib.ViewModels.frmBuchungen;
using WpfElements;

namespace WpfControls.Forms.Buchungen;

public partial class DlgEinnahmebuchungBearbeiten
{
	[NotNull]
	private readonly EinnahmeBearbeitenViewModel _model;

	public static void EditBuchung(Window owner, [NotNull] Buchung buchung)
	{
		var dlg = new DlgEinnahmebuchungBearbeiten(buchung) { Owner = owner };
		dlg.ShowDialog();
	}

	public DlgEinnahmebuchungBearbeiten([NotNull] Buchung buchung)
	{
		InitializeComponent();
		_model = new EinnahmeBearbeitenViewModel(buchung);
		DataContext = _model;
	}

	private void BtnOk_OnClick(object sender, RoutedEventArgs e)
	{
		try
		{
			_model.BuchungFüllen();
			Close();
		}
		catch (Exception ex)
		{
			ShowException(ex, "Buchung speichern");
		}
	}

	private void BtnClose_OnClick(object sender, RoutedEventArgs e)
	{
		Close();
	}

	private void ShowHelp()
	{
		Hilfe.Show(HilfeId.BuchenEinnahmen);
	}

	private void DlgEinnahmebuchungBearbeiten_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
	{
		if (e.Key != Key.F1)
			return;

		// Marked handled so the F1 press is not processed further up the element tree after help
		// is shown.
		e.Handled = true;
		ShowHelp();
	}

	private void ShowException(Exception ex, string caption = "Fehler")
	{
		MessageBoxEx.ShowException(this, ex, caption);
	}
}
