/*
 * Sets the dunning level of one open item in a modal dialog backed by SetMahnungViewModel. OK
 * calls DatenÜbernehmen and closes only if that does not throw; otherwise the error is shown and
 * the user can retry. Close leaves without calling the view model, and F1 opens the dunning-level
 * help.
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

public partial class DlgSetMahnstufe
{
	[NotNull]
	private readonly SetMahnungViewModel _model;

	public static void ShowMe(Window owner, [NotNull] OffenePosten offenePosten)
	{
		var dlg = new DlgSetMahnstufe(offenePosten) { Owner = owner };
		dlg.ShowDialog();
	}

	public DlgSetMahnstufe([NotNull] OffenePosten offenePosten)
	{
		InitializeComponent();
		_model = new SetMahnungViewModel(offenePosten);
		DataContext = _model;
	}

	private void BtnOk_OnClick(object sender, RoutedEventArgs e)
	{
		try
		{
			_model.DatenÜbernehmen();
			Close();
		}
		catch (Exception ex)
		{
			ShowException(ex, "Fehler");
		}
	}

	private void BtnClose_OnClick(object sender, RoutedEventArgs e)
	{
		Close();
	}

	private void ShowHelp()
	{
		Hilfe.Show(HilfeId.MahnStufen);
	}

	private void DlgSetMahnstufe_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
	{
		if (e.Key != Key.F1)
			return;

		// Marking the key handled stops the F1 press from being processed further up after help
		// opens.
		e.Handled = true;
		ShowHelp();
	}

	private void ShowException(Exception ex, string caption = "Fehler")
	{
		MessageBoxEx.ShowException(this, ex, caption);
	}
}
