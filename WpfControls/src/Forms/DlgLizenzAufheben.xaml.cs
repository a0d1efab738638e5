/*
 * Modal dialog that cancels the program's licence registration. The static Deregistrieren opens it
 * and reads back a result flag after it closes, and the OK button asks the nested view model to
 * deregister. The view model loads the current licence number from Global.RegSettings. It clears
 * the licence in those settings and through RegistryReader only after the deregistration call
 * reports no error.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms
{
	public partial class DlgLizenzAufheben
	{
		/// <summary>
		/// Set only by the OK handler. It stays false if the user just closes the dialog or
		/// deregistration throws, so Deregistrieren returns false in those cases.
		/// </summary>
		private bool _deregistrierungOk;

		// ReSharper disable once NotNullMemberIsNotInitialized
		public DlgLizenzAufheben()
		{
			try
			{
				// The wait cursor covers InitializeComponent and the view-model load, and the
				// finally resets it even if construction throws.
				Mouse.OverrideCursor = Cursors.Wait;
				InitializeComponent();
				_model = new MyViewModel();
				DataContext = _model;
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		[NotNull]
		private readonly MyViewModel _model;

		public static bool Deregistrieren(Window? owner)
		{
			DlgLizenzAufheben dlg = new()
			{
				Owner = owner
			};
			dlg.ShowDialog();
			return dlg._deregistrierungOk;
		}

		private void BtnOk_OnClick(object? sender, RoutedEventArgs? e)
		{
			try
			{
				Mouse.OverrideCursor = Cursors.Wait;
				// If Deregistriere throws, this assignment is skipped, and the catch shows the
				// error while the dialog stays open.
				_deregistrierungOk = _model.Deregistriere();
				if (_deregistrierungOk)
				{
					MessageBoxEx.Show(this, "Die Registrierung wurde erfolgreich aufgehoben.", "Registrierung", MessageBoxButton.OK, MessageBoxImage.Information);
					_deregistrierungOk = true;
				}

				Close();
			}
			catch (Exception ex)
			{
				ShowException(ex, "Fehler");
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void BtnClose_OnClick(object? sender, RoutedEventArgs? e)
		{
			Close();
		}

		private void ShowException(Exception ex, string header = "Fehler")
		{
			MessageBoxEx.ShowException(this, ex, header);
		}

		private void ShowHelp()
		{
			Hilfe.Show(Lib.Enums.HilfeId.Lizenz);
		}

		private void Dlg_OnKeyDown(object? sender, [NotNull] KeyEventArgs e)
		{
			if (e.Key == Key.F1)
			{
				e.Handled = true;
				ShowHelp();
			}
		}

		public class MyViewModel : BaseViewModel
		{
			private string? _lizenznummer;

			public MyViewModel()
			{
				Lizenznummer = Global.RegSettings.Lizenz;
			}

			public string? Lizenznummer
			{
				get => _lizenznummer;
				set
				{
					if (value == _lizenznummer)
					{
						return;
					}

					_lizenznummer = value;
					OnPropertyChanged();
				}
			}

			public bool Deregistriere()
			{
				if (string.IsNullOrEmpty(Lizenznummer))
				{
					throw new ApplicationException("Lizenznummer ist leer!");
				}

				// Deregistrieren returns its failure instead of throwing. It is rethrown here so
				// the error reaches the dialog before any local licence data is cleared.
				Exception? ex = Lib.Config.MeldungHelper.Deregistrieren();
				if (ex != null)
				{
					throw ex;
				}

				Global.RegSettings.Lizenz = null;
				Lib.Config.RegistryReader.SetLizenz(null);

				return true;
			}
		}
	}
}
