using System;
using Lib;
using Lib.DB;
using Lib.Events;
using Lib.Manager;

namespace Start
{
	/// <summary>
	/// Der Programmstart ohne Oberfläche: Registry und Lizenzstand, Konfiguration, Hauptfenster und
	/// die Ereignisse der Datenbank, dann die Datenbank. App und MainWindow rufen ihn auf.
	/// </summary>
	public static class Programmstart
	{
		/// <summary>
		/// Liest den Schlüssel, den das Setup in die Registry schreibt; ein fehlender Schlüssel ist
		/// der Fehler des RegistryReader. True, wenn die Testzeit abgelaufen oder die Lizenz gesperrt ist.
		/// </summary>
		public static bool ProgrammIstGesperrt()
		{
			Logger.Log("Programmstart.ProgrammIstGesperrt()");
			return Global.RegSettings.ProgrammIstGesperrt;
		}

		/// <summary>
		/// Nach Eingabe oder Aufhebung der Lizenz werden Registry und Lizenz neu gelesen.
		/// </summary>
		public static bool NachLizenzeingabeGesperrt()
		{
			Global.ResetSettings();
			return ProgrammIstGesperrt();
		}

		public static void Starten(object mainWindow, IntPtr mainHandler,
			EventHandler<StringEventArgs> meldungAusgeben, EventHandler<EventArgs> disposeDbAngefordert,
			EventHandler<EventArgs> databaseChanged, EventHandler<EventArgs> databasesClosed,
			EventHandler<BoolEventArgs> shutdown)
		{
			Logger.Log("Programmstart.Starten()");
			_ = Global.Konfig;
			Global.MainWindow = mainWindow;
			Global.MainHandler = mainHandler;
			DatabaseFactory.MeldungAusgeben += meldungAusgeben;
			DatabaseFactory.DisposeDbAngefordert += disposeDbAngefordert;
			DatabaseFactory.DatabaseChanged += databaseChanged;
			DatabaseFactory.DatabasesClosed += databasesClosed;
			Global.Shutdown += shutdown;
			DatabaseFactory.ChangeDatabase(Global.GetMdbName());
			ProgrammstartZählen();
		}

		/// <summary>
		/// Zählt die Programmstarts, nach denen die Datensicherungserinnerung fragt; eine Datenbank im
		/// Lesemodus wird nicht beschrieben.
		/// </summary>
		private static void ProgrammstartZählen()
		{
			var database = Global.Database;
			if (database.DbVersionIstNeuerAlsErwartet || !string.IsNullOrEmpty(database.LesemodulGrund)) return;
			var manager = new SystemdataManager(database);
			var systemdata = manager.SelectById();
			systemdata.AppStartCount++;
			manager.Update(systemdata);
		}
	}
}
