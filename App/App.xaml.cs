using System;
using System.Windows;
using Lib;
using WpfControls.Forms;
using WpfElements;

namespace Start
{
	/// <summary>
	/// Programmstart: Lizenzstand, Hauptfenster, Datenbank. Unbehandelte Fehler zeigt DlgError; wer
	/// dort nicht weitermacht, beendet das Programm.
	/// </summary>
	public partial class App
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			// Der Code liest "Reporting", "Sites" und die zentrale Datenbank relativ zum Programmordner.
			Environment.CurrentDirectory = Global.ApplicationPath;
			DispatcherUnhandledException += (sender, args) =>
			{
				args.Handled = DlgError.ProgrammWeiter(args.Exception);
				if (!args.Handled) Shutdown();
			};
			try
			{
				if (Programmstart.ProgrammIstGesperrt())
				{
					DlgLizenzeingabe.Registrieren(null);
					if (Programmstart.NachLizenzeingabeGesperrt())
					{
						Shutdown();
						return;
					}
				}

				var mainWindow = new MainWindow();
				MainWindow = mainWindow;
				ShutdownMode = ShutdownMode.OnMainWindowClose;
				mainWindow.Show();
				mainWindow.Starten();
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
				MessageBoxEx.ShowException(null, ex, "Programmstart");
				Shutdown();
			}
		}
	}
}
