/*
 * Runs the program's start through Programmstart without any window and checks what it leaves in
 * shared global state. The test clears the settings, checks the trial lock, starts with a plain
 * object as main window and empty handlers, then checks the main window, the database path, the
 * database version and the last-used file. The finally block detaches every handler from the
 * static DatabaseFactory and Global events and clears MainWindow, so nothing carries over into
 * later tests.
 */
using System;
using System.IO;
using Lib;
using Lib.DB;
using Lib.Events;
using Lib.Manager;
using Start;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The program's start without its windows: the installer's registry key, licence state,
	/// configuration, main window and database events, then the default database.
	/// </summary>
	public class AppStartTests
	{
		[Fact]
		public void StartÖffnetDieDatenbankHinterDemHauptfensterInDerErwartetenVersion()
		{
			// Clears the shared settings so the lock check sees a fresh installation, not state
			// left behind by another test.
			Global.ResetSettings();
			var hauptfenster = new object();
			var gewechselt = 0;
			EventHandler<StringEventArgs> meldung = (s, e) => { };
			EventHandler<EventArgs> disposeDb = (s, e) => { };
			// Counts DatabaseChanged raises; opening the default database should raise it exactly
			// once.
			EventHandler<EventArgs> changed = (s, e) => gewechselt++;
			EventHandler<EventArgs> closed = (s, e) => { };
			EventHandler<BoolEventArgs> shutdown = (s, e) => { };
			try
			{
				Assert.False(Programmstart.ProgrammIstGesperrt(), "a fresh installation runs as a trial");

				Programmstart.Starten(hauptfenster, IntPtr.Zero, meldung, disposeDb, changed, closed, shutdown);

				var pfad = Path.Combine(Global.ApplicationPath, "QIHausverwaltung.hvd");
				Assert.Same(hauptfenster, Global.MainWindow);
				Assert.Equal(pfad, DatabaseFactory.DbPath);
				Assert.Equal(1, gewechselt);
				Assert.True(Global.Database.IsOpen());
				Assert.Equal("2025.00.0013", new DbVersionManager(Global.Database).SelectById().Version);
				Assert.Equal(pfad, Global.Konfig.LastUsedDbFile);
			}
			finally
			{
				DatabaseFactory.MeldungAusgeben -= meldung;
				DatabaseFactory.DisposeDbAngefordert -= disposeDb;
				DatabaseFactory.DatabaseChanged -= changed;
				DatabaseFactory.DatabasesClosed -= closed;
				Global.Shutdown -= shutdown;
				Global.MainWindow = null;
			}
		}
	}
}
