/*
 * Checks the shared database connection behind the managers. The tests cover a rollback of a
 * transaction that spans address, building and apartment changes, the event a manager raises when
 * its transaction ends, whether an unused manager can be garbage collected, and recovery after a
 * failed switch to an unreadable file. Each test first calls TestDatenbank.Öffnen, so
 * Global.Database points at a fresh copy before any manager is built on it.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Xunit;

namespace Tests
{
	public class StammdatenDatenbankTests
	{
		[Fact]
		public void RollbackVerwirftAdresseGebäudeUndWohnung()
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var adressen = new AdressenManager(db);
			var gebäuden = new GebäudenManager(db);
			var wohnungen = new WohnungenManager(db);
			// This address is stored before the transaction opens, so the rollback must restore it
			// rather than remove it.
			var bestehend = adressen.Select(StammdatenVertragTests.NeueAdresse(db, "Bleibt").Id);

			db.BeginTransaction();
			var adresse = new Adresse { Nachname = "Weg" };
			adressen.Update(adresse);
			var gebäude = Gebäude.GetNewGebäude();
			gebäude.Bezeichnung = "Haus";
			gebäuden.Update(gebäude);
			var wohnung = Wohnung.GetNewWohnung();
			wohnung.GebäudeId = gebäude.Id;
			wohnung.Bezeichnung = "Whg";
			wohnungen.Update(wohnung);
			// innerhalb der Transaktion sichtbar
			Assert.Equal("Weg", adressen.Select(adresse.Id).Nachname);
			Assert.Equal(wohnung.Id, Assert.Single(wohnungen.SelectByGebäude(gebäude.Id)).Id);
			// Ort1 is changed before the delete so the final checks can show that the rollback
			// discards the update as well as the delete.
			bestehend.Ort1 = "Bonn";
			adressen.Update(bestehend);
			// Update with EditState.Deleted removes the row, and the null Select below shows that
			// the deletion is already visible inside the open transaction.
			bestehend.EditState = EditState.Deleted;
			adressen.Update(bestehend);
			Assert.Null(adressen.Select(bestehend.Id));
			db.Rollback();

			Assert.False(db.TransactionIsOpen());
			Assert.Null(adressen.Select(adresse.Id));
			Assert.Null(gebäuden.Select(gebäude.Id));
			Assert.Null(wohnungen.Select(wohnung.Id));
			var zurück = adressen.Select(bestehend.Id);
			Assert.Equal("Bleibt", zurück.Nachname);
			// Ort1 was empty when the address was first saved, so null here means the uncommitted
			// edit is gone too.
			Assert.Null(zurück.Ort1);
		}

		[Fact]
		public void ManagerMeldetSeineTransaktionUndWirdOhneÄnderungFreigegeben()
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var gemeldet = 0;
			EventHandler<EventArgs> zählen = (s, e) => gemeldet++;
			// The event is static, so the handler is removed in finally; otherwise it would keep
			// counting in every later test.
			AdressenManager.UpdateTransactionBeendet += zählen;
			try
			{
				db.BeginTransaction();
				new AdressenManager(db).Update(new Adresse { Nachname = "Neu" });
				db.Commit();
			}
			finally
			{
				AdressenManager.UpdateTransactionBeendet -= zählen;
			}
			// Exactly one notice is expected for one committed transaction that held one Update.
			Assert.Equal(1, gemeldet);

			var unbenutzt = UnbenutzterManager(db);
			// The collect, wait and collect sequence also reclaims objects that were only kept
			// until their finalizer ran; IsAlive false shows that a manager which saved nothing is
			// not held by any static state.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			Assert.False(unbenutzt.IsAlive);
		}

		/// <summary>
		/// NoInlining keeps the manager's only strong reference inside this frame, so no local in
		/// the test method can keep it alive.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static WeakReference UnbenutzterManager(Database db) => new WeakReference(new AdressenManager(db));

		[Fact]
		public async Task NachFehlgeschlagenemÖffnenLässtSichDieDateiWiederWechseln()
		{
			var pfad = TestDatenbank.Öffnen();
			var kaputt = Path.Combine(Path.GetDirectoryName(pfad), "Kaputt.hv");
			// The file exists but holds 4096 bytes of text, and the throwing ChangeDatabase below
			// shows that it cannot be opened as a database.
			File.WriteAllText(kaputt, new string('x', 4096));
			Assert.ThrowsAny<Exception>(() => DatabaseFactory.ChangeDatabase(kaputt));
			// A failed switch must leave the previous path in place.
			Assert.Equal(pfad, DatabaseFactory.DbPath);

			// The switch runs on a worker task with a 30 second limit, so a switch that blocks
			// after the failed open fails the test instead of hanging the run.
			var wechsel = Task.Run(() => TestDatenbank.Öffnen());
			Assert.Same(wechsel, await Task.WhenAny(wechsel, Task.Delay(TimeSpan.FromSeconds(30))));
		}
	}
}
