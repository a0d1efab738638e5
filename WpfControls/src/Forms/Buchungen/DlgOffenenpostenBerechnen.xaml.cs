/*
 * Recalculates the open items of one building, given by gebäudeId, through
 * OffenenpostenBerechnenViewModel. Start runs the calculation and then closes the dialog, whether
 * it succeeded or an error was shown. Berechnen sets a wait cursor while it runs and reports
 * either success or the exception in a message box.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms.Buchungen;

public partial class DlgOffenenpostenBerechnen
{
	[NotNull]
	private readonly OffenenpostenBerechnenViewModel _model;

	public static void ShowDialog(Window owner, int gebäudeId)
	{
		var dlg = new DlgOffenenpostenBerechnen(gebäudeId) { Owner = owner };
		dlg.ShowDialog();
	}

	public DlgOffenenpostenBerechnen(int gebäudeId)
	{
		InitializeComponent();
		_model = new OffenenpostenBerechnenViewModel(gebäudeId);
		DataContext = _model;
	}

	private void BtnStart_OnClick(object sender, RoutedEventArgs e)
	{
		Berechnen();
		// Runs after Berechnen returns, and Berechnen catches its own errors, so the dialog closes
		// in both cases.
		Close();
	}

	private void BtnAbbrechnen_OnClick(object sender, RoutedEventArgs e)
	{
		Close();
	}

	private void Berechnen()
	{
		try
		{
			Mouse.OverrideCursor = Cursors.Wait;
			_model.Berechnen();
			MessageBoxEx.Show(this, $"Offene Posten wurden erfolgreich neu berechnet.");
		}
		catch (Exception ex)
		{
			ShowException(ex, "Offenen Posten neu erzeugen");
		}
		finally
		{
			// Placed in finally so the wait cursor is cleared even when the calculation throws.
			Mouse.OverrideCursor = null;
		}
	}

	private void ShowHelp()
	{
		Hilfe.Show(HilfeId.BuchenOffeneposten);
	}

	private void DlgOffenenpostenBerechnen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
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
