/*
 * Edits an expense booking in a modal dialog backed by BuchungbearbeitenViewModel, which receives
 * the booking and the hndMöglich flag and is the window's data context. The view model can ask
 * yes/no questions through FrageMessage, which are answered here with a message box. Saving calls
 * BuchungFüllen and closes only if that does not throw, and F1 opens the expense-booking help.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.Model;
using Lib.ViewModels.frmBuchungen;
using WpfElements;

namespace WpfControls.Forms.Buchungen;

public partial class DlgAusgabenbuchungBearbeiten
{
	[NotNull]
	private readonly BuchungbearbeitenViewModel _model;

	#region public static void EditBuchung(Window owner, [NotNull] Buchung buchung, bool hndMöglich = true)

	/// <summary>
	/// Blocks until the dialog is closed and returns nothing to the caller.
	/// </summary>
	public static void EditBuchung(Window owner, [NotNull] Buchung buchung, bool hndMöglich = true)
	{
		var dlg = new DlgAusgabenbuchungBearbeiten(buchung, hndMöglich) { Owner = owner };
		dlg.ShowDialog();
	}

	#endregion

	#region public DlgAusgabenbuchungBearbeiten([NotNull] Buchung buchung, bool hndMöglich)

	public DlgAusgabenbuchungBearbeiten([NotNull] Buchung buchung, bool hndMöglich)
	{
		InitializeComponent();
		_model = new BuchungbearbeitenViewModel(buchung, hndMöglich);
		// Subscribed before the model becomes the DataContext, so the handler is in place once
		// bindings start working on it.
		_model.FrageMessage += _model_FrageMessage;
		DataContext = _model;
	}

	#endregion

	private void _model_FrageMessage(object sender, FrageEventArgs e)
	{
		// The pressed button is cast to int and written into the event args, which is how the
		// answer reaches the view model that raised the event.
		var dr = MessageBoxEx.Show(Window.GetWindow(this), e.Message, e.Header, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None, null, null);
		e.IntResult = (int)dr;
	}

	#region private void BtnSpeichern(object sender, RoutedEventArgs e)

	private void BtnSpeichern(object sender, RoutedEventArgs e)
	{
		try
		{
			// If BuchungFüllen throws, Close is skipped and the dialog stays open with the error
			// shown, so the user can correct the input and try again.
			_model.BuchungFüllen();
			Close();
		}
		catch (Exception ex)
		{
			ShowException(ex, "Buchung speichern");
		}
	}

	#endregion

	#region private void BtnAbbrechen(object sender, RoutedEventArgs e)

	private void BtnAbbrechen(object sender, RoutedEventArgs e)
	{
		Close();
	}

	#endregion

	private void ShowHelp()
	{
		Hilfe.Show(HilfeId.BuchenAusgaben);
	}

	private void DlgAusgabenbuchungBearbeiten_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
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
