/*
 * Modal dialog that lists videos from DlgVideosViewModel. Double-clicking the grid opens the
 * selected video's URL through Process.Start. Errors the view model raises through its
 * ExceptionPassiert event are shown in a message box owned by this window.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.ViewModels.dlgVideos;
using WpfElements;

namespace WpfControls.Forms
{
	[SuppressMessage("ReSharper", "UnusedParameter.Local")]
	public partial class DlgVideos
	{
		[NotNull]
		private readonly DlgVideosViewModel _model;

		public static void ShowMe(Window? owner)
		{
			DlgVideos dlg = new()
			{
				Owner = owner
			};
			dlg.ShowDialog();
		}

		// ReSharper disable once NotNullMemberIsNotInitialized
		public DlgVideos()
		{
			// The wait cursor is set before the try, so the finally clears it once the view model
			// exists, and SourceInitialized clears it again when the window handle is created.
			Mouse.OverrideCursor = Cursors.Wait;
			InitializeComponent();
			try
			{
				SourceInitialized += (_, _) =>
				{
					this.HideMinimizeAndMaximizeButtons();
					Mouse.OverrideCursor = null;
				};

				_model = new DlgVideosViewModel();
				// Errors raised through this event are shown with this window as owner.
				_model.ExceptionPassiert += Model_ExceptionPassiert;
				DataContext = _model;
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void Model_ExceptionPassiert(object? sender, [NotNull] ExceptionEventArgs e)
		{
			ShowException(e.Exception, "Fehler");
		}

		private void Grid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// With no video selected, a double-click does nothing. A failed URL lookup or
				// process start is shown as an error instead of escaping the handler.
				if (_model.Video != null)
				{
					string url = _model.GetVideoUrl(_model.Video);
					Process.Start(url);
				}
			}
			catch (Exception ex)
			{
				ShowException(ex, "Fehler");
			}
		}

		private void BtnClose(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void ShowHelp()
		{
			Hilfe.Show(HilfeId.Lizenz);
		}

		private void Dlg_OnKeyDown(object? sender, [NotNull] KeyEventArgs e)
		{
			if (e.Key == Key.F1)
			{
				e.Handled = true;
				ShowHelp();
			}
		}

		private void ShowException(Exception ex, string header = "Fehler")
		{
			MessageBoxEx.ShowException(this, ex, header);
		}
	}
}
