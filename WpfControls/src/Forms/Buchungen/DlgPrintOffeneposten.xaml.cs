/*
 * Prints the open items of one building from a modal dialog, and each call to ShowMe is logged. OK
 * prepares the report file through the view model and then prints through ReportHelper, with a
 * wait cursor set meanwhile. The dialog stays open afterwards, so it can print again, and only
 * Close ends it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels.frmBuchungen;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Forms.Buchungen;

public partial class DlgPrintOffeneposten
{
	[NotNull]
	private readonly PrintOffenepostenViewModel _model;

	public static void ShowMe(Window owner, int gebäudeId)
	{
		Logger.Log("DlgPrintOffeneposten.ShowMe()");

		var dlg = new DlgPrintOffeneposten(gebäudeId) { Owner = owner };
		dlg.ShowDialog();
	}

	public DlgPrintOffeneposten(int gebäudeId)
	{
		InitializeComponent();
		_model = new PrintOffenepostenViewModel(gebäudeId);
		DataContext = _model;
	}

	private void BtnOk_OnClick(object sender, RoutedEventArgs e)
	{
		try
		{
			Mouse.OverrideCursor = Cursors.Wait;
			// Runs before printing, and the third argument passed to PrintOffeneposten is the
			// negation of AlleDrucken.
			_model.SetReportfile();

			ReportHelper.PrintOffeneposten(this, _model.GebäudeId, !_model.AlleDrucken);
		}
		catch (Exception ex)
		{
			ShowException(ex, "Drucken");
		}
		finally
		{
			Mouse.OverrideCursor = null;
		}
	}

	private void BtnClose_OnClick(object sender, RoutedEventArgs e)
	{
		Close();
	}

	private void ShowHelp()
	{
		Hilfe.Show(HilfeId.BuchenOffeneposten);
	}

	private void DlgPrintOffeneposten_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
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
